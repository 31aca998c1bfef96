/*
 * Shows a button that is hidden while an internet connection is available and visible while it is
 * not. The connection state is tested live each time and compared with the last value shown, and
 * the field re-evaluates on start and whenever the backend's ready event fires.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class InternetConnectionTest
{
    /// <summary>
    /// False while no BrainCloudManager instance exists, so the backend is not queried before it is
    /// created.
    /// </summary>
    public bool IsConnected
    {
        get
        {
            if (!GenericSingleton<BrainCloudManager>.IsInstantiated)
            {
                return false;
            }

            return BrainCloudManager.TestInternetCo(true);
        }
    }

    /// <summary>
    /// A null wrapper converts to false; otherwise every conversion runs a fresh connection test.
    /// </summary>
    public static implicit operator bool(InternetConnectionTest self) => self != null && self.IsConnected;
    /// <summary>
    /// Any bool converts to null, so no state is stored in the wrapper and reads go through the
    /// live test.
    /// </summary>
    public static implicit operator InternetConnectionTest(bool self) => null;
}

public class OptionField_Internet : OptionField<InternetConnectionTest, Button>
{
    /// <summary>
    /// Starts false, so a first test that also gives false leaves the object as it is and causes no
    /// navigation rebuild.
    /// </summary>
    private bool _storedInternetValue;
    
    public override void Init(OptionSubPanel parentPanel, System.Reflection.FieldInfo fieldToUpdate, OptionDynamicAttribute attribute)
    {
        base.Init(parentPanel, fieldToUpdate, attribute);

        BrainCloudManager.OnReadyUpdated += OnGameSparksReadyUpdated;
        OnUserChangeValue(BrainCloudManager.TestInternetCo(true));
    }
    
    private void OnGameSparksReadyUpdated(bool obj)
    {
        OnUserChangeValue(obj);
    }

    public override void UpdateDisplayedValue()
    {
        bool internetConnectionTest = BrainCloudManager.TestInternetCo(true);

        if (internetConnectionTest != _storedInternetValue)
        {
            ForceUpdateDisplayedValue(internetConnectionTest);
        }
    }

    private void ForceUpdateDisplayedValue(bool newValue)
    {
        _storedInternetValue = newValue;
        // Shown only while disconnected; panel navigation is rebuilt because the set of visible
        // fields changed.
        gameObject.SetActive(!newValue);
        ParentSubPanel.ProcessNavigation();
    }
    
    public void TryForInternetConnection()
    {
        GenericSingleton<BrainCloudManager>.Instance.DoNXConnect();
    }

    protected override void SelectTargetSelectable()
    {
        // Selecting the field fires the button right away and then gives focus back, with no
        // editing state.
        TargetSelectable.onClick?.Invoke();
        ReselectOwnSelectable();
    }

    public override void OnUserChangeValue(InternetConnectionTest param)
    {
        base.OnUserChangeValue(param);
        UpdateDisplayedValue();
    }

    private void OnDestroy()
    {
        // The event is static, so the handler is removed here.
        BrainCloudManager.OnReadyUpdated -= OnGameSparksReadyUpdated;
    }
}
