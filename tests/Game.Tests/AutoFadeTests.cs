/*
 * Each test runs the engine loop frame by frame and converts a fade's length to seconds as frames
 * times the unscaled frame time, so the fade is measured in real time whatever the time scale.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AutoFadeTests : GameTest
{
    /// <summary>
    /// Counts frames until the condition holds, checking it before each frame; the 1000-frame cap
    /// ends the wait when the condition never holds.
    /// </summary>
    private static int FramesUntil(Func<bool> condition)
    {
        int frames = 0;
        for (; !condition() && frames < 1000; frames++)
        {
            EngineLoop.RunFrame();
        }
        return frames;
    }

    [Fact]
    public void StartFade_IsFadingUntilItsThreeDurationsHavePassed_EvenWhenTimeIsStopped()
    {
        Time.timeScale = 0f;
        AutoFade.StartFade(0.1f, 0.2f, 0.3f, Color.white);
        Assert.True(AutoFade.IsFading);
        // The three durations add up to 0.6 s, the lower bound.
        Assert.InRange(FramesUntil(() => !AutoFade.IsFading) * Time.unscaledDeltaTime, 0.6f, 0.7f);
        Time.timeScale = 1f;
    }

    [Fact]
    public void YieldFade_KeepsTheScreenCoveredUntilItsConditionHolds()
    {
        bool isLoaded = false;
        AutoFade.YieldFade(0f, new WaitUntil(() => isLoaded), 0.5f, Color.black);
        FramesUntil(() => false);
        Assert.True(AutoFade.IsFading);
        Assert.Equal(1f, UnityEngine.Object.FindObjectOfType<Image>().color.a);
        isLoaded = true;
        Assert.InRange(FramesUntil(() => !AutoFade.IsFading) * Time.unscaledDeltaTime, 0.5f, 0.6f);
        Assert.Equal(0f, UnityEngine.Object.FindObjectOfType<Image>().color.a);
    }
}
