/*
 * Controls sub-panel for the options menu. It shows either a default view or a keyboard-only
 * object, depending on the type of the last active Rewired controller. On close it stops any
 * running input mappers and saves Rewired user data. It can also reset every controller map of the
 * active player to its default. In the editor, its field list is rebuilt from its children.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;

public class OptionSubPanel_Controls : OptionSubPanel
{
    public GameObject DefaultViewPort;
    public GameObject KeyboardOnlyObject;

    Animator _animator;
    void Start()
    {
        _animator = GetComponent<Animator>();

        ReInput.controllers.AddLastActiveControllerChangedDelegate(OnControllerChange);
    }

    void OnControllerChange(Controller controller)
    {
        // The flag is true for a joystick: a joystick hides DefaultViewPort and shows
        // KeyboardOnlyObject, and any other controller type shows the default view.
        bool keyboardObjOn = controller.type == ControllerType.Joystick;

        DefaultViewPort.SetActive(!keyboardObjOn);
        KeyboardOnlyObject.SetActive(!DefaultViewPort.activeSelf);
    }

    public override void OnOpen()
    {
        base.OnOpen();
        OptionManager.Instance.UpdateTextIcons();
    }

    public override void OnClose()
    {
        // Stop all map waiting for specific reason. Eg : Some map can be waiting for input, 
        // but for some reason, the panel is closed without waiting for the input, without stopping the map
        // so the input mapper needs to be stopped. It could be a popup appearing, like a warning for the network !
        for (int i = 0; i < ChildOptionFields.Count; i++)
        {
            // Every control field has its mappers stopped, whether or not the panel is open.
            if (ChildOptionFields[i] is OptionField_Control)
            {
                ((OptionField_Control)ChildOptionFields[i]).StopAllMappers();
            }
        }

        // Checked before base.OnClose disables the canvas, so data is saved only when the panel
        // was actually open.
        if (IsOpen)
        {
            ReInput.userDataStore.Save();
        }

        base.OnClose();
    }

    public void SetWaitForInputState(bool active, float animationTimeScale = 1f)
    {
        _animator.SetBool("Open", active);
        _animator.SetFloat("Wait Timescale", animationTimeScale);
    }

    public void ResetToDefault()
    {
        // Deletes every PlayerPrefs key, not only the ones for bindings.
        PlayerPrefs.DeleteAll();

        Player.ControllerHelper controllerHelper = GameManager.ActiveRewiredPlayer.controllers;

        int actionCategoryNumber = ReInput.mapping.ActionCategories.Count;

        foreach (var controller in controllerHelper.Controllers)
        {
            // Each index from 0 to Count-1 is used as a map category id with layout 0. The
            // player's current map is removed and replaced by that default instance.
            for (int i = 0; i < actionCategoryNumber; i++)
            {
                // Get default
                var mapDefault = ReInput.mapping.GetControllerMapInstance(controller, i, 0);
                GameManager.ActiveRewiredPlayer.controllers.maps.RemoveMap(controller.type, controller.id, i);

                GameManager.ActiveRewiredPlayer.controllers.maps.AddMap(controller, mapDefault);
            }
        }

        // The restored maps are saved, then the fields are refreshed to show them.
        ReInput.userDataStore.Save();

        UpdateFields();
    }


    private void OnValidate()
    {
        if (ChildOptionFields == null)
        {
            ChildOptionFields = new List<OptionFieldBase>();
        }

        // Rebuilt on every editor validation, inactive children included, so manual edits to the
        // list are overwritten.
        ChildOptionFields.Clear();
        ChildOptionFields.AddRange(GetComponentsInChildren<OptionFieldBase>(true));
    }

    private void OnDestroy()
    {
        // Guarded because Rewired may already be shut down when this object is destroyed.
        if (ReInput.isReady && ReInput.controllers != null)
        {
            ReInput.controllers.RemoveLastActiveControllerChangedDelegate(OnControllerChange);
        }
    }
}
