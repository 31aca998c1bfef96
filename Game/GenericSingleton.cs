/*
 * Base class for components that must exist only once per type. The first instance to run Awake
 * stores itself in a static slot held separately for each T, and any later instance throws.
 * Instance logs a warning and returns null when nothing is registered. IsInstantiated lets callers
 * poll without that warning.
 */
using UnityEngine;

public abstract class GenericSingleton<T> : MonoBehaviour where T : Component
{
    protected static T _instance;
    public static bool IsInstantiated => _instance != null;
    public bool _isInstantiated => _instance != null;

    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                Debug.LogWarning("Manager of type \"" + typeof(GenericSingleton<T>).ToString() + "\" was not found!");
            }
            return _instance;
        }
    }

    protected virtual void Awake()
    {
        if (_instance == null)
        {
            _instance = this as T;
        }
        else
        {
            // The throw leaves Awake before Init runs, so a duplicate never initializes.
            throw new System.Exception("An instance of manager " + name + " already exists, cancelling creation");
        }

        Init();
    }

    /// <summary>
    /// Subclasses put their setup here rather than overriding Awake, so it runs only after
    /// registration succeeds.
    /// </summary>
    protected virtual void Init()
    {

    }
}
