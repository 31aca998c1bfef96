/*
 * Declares the loading-screen phases, from waiting through fading in, loading and fading out.
 */
using TMPro;
using UnityEngine;

public enum LoadingInstanceState { Waiting, FadeIn, Loading, FadeOut }

/// <summary>
/// Keys for the different stories, with None meaning no story.
/// </summary>
public enum StoryKeys { None, Main, DLC_01, GMIF }
