using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class LoadingInstance : MonoBehaviour
{
	public static bool IsLoading = false;
	public static LoadingInstance Instance = null;
	public LoadingInstanceState ActiveState;

	// Unity Events
	public UnityEvent OnLoaderInstantiated, OnFadeInDone,
	OnLoadFinished, OnFadeOutStart, OnFadeOutDone;

	#region MonoBehaviour Functions
	private void Awake()
	{
		if (!MainManager.IsInstantiated)
		{
			Debug.LogError("This scene cannot be loaded by itself, no interaction available.");
			return;
		}

		if(FindObjectsOfType<LoadingInstance>().Length != 1)
		{
			SceneManager.UnloadSceneAsync(gameObject.scene);
			Debug.LogError("Multiple Loading instance detected, removing latest.");
			return;
		}

		Instance = this;

		OnLoaderInstantiated.Invoke();
		ActiveState = LoadingInstanceState.FadeIn;
	}
	#endregion

	#region Callbacks
	/// <summary>
	/// Called by animation event from "Blink Eyes Close" animation on FadeIn.
	/// </summary>
	public void __Internal__FadeInDone()
	{
		OnFadeInDone.Invoke();
		ActiveState = LoadingInstanceState.Loading;
		IsLoading = true;
	}

	/// <summary>
	/// Called by animation event from "Blink Eyes Close" animation on FadeOut.
	/// </summary>
	public void __Internal__FadeOutStart()
	{
		OnFadeOutStart.Invoke();
	}

	/// <summary>
	/// Called by animation event from "Blink Eyes Close" animation on FadeOut first frame.
	/// </summary>
	public void __Internal__FadeOutDone()
	{
		OnFadeOutDone.Invoke();
		SceneManager.UnloadSceneAsync(gameObject.scene);
		IsLoading = false;
	}
	#endregion

	#region Static
	/// <summary>
	/// Destroys any loading instance.
	/// </summary>
	public static void CancelLoading()
	{
		if (Instance != null)
		{
			Destroy(Instance.gameObject);
		}
		Instance = null;
		IsLoading = false;
	}
	#endregion

	public void LoadingFinished()
	{
		IsLoading = false;
		GetComponent<Animator>().SetBool("Finished", true);
		OnLoadFinished.Invoke();
		ActiveState = LoadingInstanceState.FadeOut;
	}

	private void OnDestroy()
	{
		IsLoading = false;
	}
}
