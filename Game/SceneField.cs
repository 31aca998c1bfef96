/*
 * A serializable scene reference that keeps a scene asset next to its name. It converts implicitly
 * to that name, so it can be passed wherever a scene name string is expected.
 */
using UnityEngine;

/// <summary>
/// A Serializable SceneField, to store and drag|drop a scene friendly way in the inspector
/// </summary>
[System.Serializable]
public class SceneField
{
    [SerializeField] private Object m_SceneAsset;
    [SerializeField] private string m_SceneName = "";
    public string SceneName
    {
        get { return m_SceneName; }
        set { m_SceneName = value; }
    }

    // makes it work with the existing Unity methods (LoadLevel/LoadScene)
    public static implicit operator string(SceneField sceneField)
    {
        return sceneField.SceneName;
    }

    public SceneField(string newSceneTarget)
    {
        m_SceneName = newSceneTarget;
    }

    public void SetSceneAsset(Object newScene)
    {
        m_SceneAsset = newScene;
        // A null asset also sets the name to null.
        m_SceneName = newScene?.name;
    }
}
