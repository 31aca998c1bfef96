/*
 * Animated menu panels whose open state lives in the Animator bool "Open". Every panel adds itself
 * to a static list in Awake and leaves it in OnDestroy, so lookups by GameObject name and the
 * "active panel" query only see panels that have been awake. OpenPanel closes whichever panel is
 * open and opens the target. Once OnIsOpen is invoked after opening, it gives keyboard or gamepad
 * users a focused element and raises OnFinishOpen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Generic Menu with multiple actions and the ability to requests a panel change
/// Panel change can draw panel in/out refer to active animation set in the animator
/// </summary>
[RequireComponent(typeof(Animator))]
public class MenuPanel : MonoBehaviour
{
    #region StaticFunctions
    /// <summary>
    /// Kept in Awake order. If several panels report open at once, the first registered one counts
    /// as active.
    /// </summary>
    protected static List<MenuPanel> _MenuPanelList = new List<MenuPanel>();

    /// <summary>
    /// A static property that return the current active panel
    /// </summary>
    public static MenuPanel ActiveMenuPanel
    {
        get
        {
            return _MenuPanelList.Find((panel) => panel.IsOpen);
        }
    }

    /// <summary>
    /// A static method that return any panel we asked base on string parameter 
    /// </summary>
    public static MenuPanel GetMenuPanel(string panelName)
    {
        // Matches the GameObject name. If names are duplicated, the first registered panel wins.
        return _MenuPanelList.Find((panel) => panel.name == panelName);
    }

    public static void OpenPanel(string panelName)
    {
        MenuPanel panel = GetMenuPanel(panelName);
        if(panel != null)
        {
            // If the requested panel is already active, SwitchTo closes it and then reopens it, so
            // "Open" ends true and both OnBeginClose and OnBeginOpen fire.
            if (ActiveMenuPanel != null)
            {
                ActiveMenuPanel.SwitchTo(panel);
            }
            else
            {
                panel.Open();
            }
        }
        else
        {
            Debug.LogWarning("No Panel found with name => " + panelName);
        }
    }

    /// <summary>
    /// An instance wrapper, so UnityEvents such as button clicks can reach the static OpenPanel.
    /// </summary>
    public void OpenTargetPanel(string panelName)
    {
        OpenPanel(panelName);
    }


    #endregion

    public System.Action OnBeginOpen;
    public System.Action OnFinishOpen;
    public System.Action OnBeginClose;
    
    public bool IsOpen
    {
        get
        {
            // This reads false before Awake has fetched the animator, and also while the animator
            // is not yet initialized, for example on an inactive object.
            if(_animator == null)
            {
                return false;
            }

            if (!_animator.isInitialized)
            {
                return false;
            }

            return _animator.GetBool("Open");
        }
    }

    protected Animator _animator; //Animator reference

    public Selectable FirstSelected;

    protected virtual void Awake()
    {
        _animator = GetComponent<Animator>();
        // Registration happens only in Awake, so a panel whose object has never been active cannot
        // be found by name.
        _MenuPanelList.Add(this);
    }

    protected virtual void Start()
    {
        
    }

    public virtual void Open()
    {
        _animator.SetBool("Open", true);
        OnBeginOpen?.Invoke();
    }

    public virtual void OnIsOpen()
    {
        // When no controller has been used yet, the method returns here, and OnFinishOpen is
        // skipped as well.
        if(GameManager.ActiveRewiredPlayer.controllers.GetLastActiveController() == null)
        {
            return;
        }

        // The first element is selected only when the last input was not the mouse. OnFinishOpen
        // fires either way.
        if (GameManager.ActiveRewiredPlayer.controllers.GetLastActiveController().type != Rewired.ControllerType.Mouse && FirstSelected != null)
        {
            FirstSelected.Select();
        }

        OnFinishOpen?.Invoke();
    }
    public virtual void Close()
    {
        _animator.SetBool("Open", false);
        OnBeginClose?.Invoke();
    }

    public virtual void SwitchTo(MenuPanel targetPanel)
    {
        // Close runs first, so the old panel has cleared "Open" before the target sets it.
        Close();
        targetPanel.Open();
    }

    public void FadeInMainMenu(float time)
    {
        MenuManager.Instance.FadeInMenu(time);
    }

    public virtual void DeselectAllSelectables()
    {
        // The true argument also collects selectables on inactive children.
        Selectable[] GetAllSelectables = GetComponentsInChildren<Selectable>(true);

        foreach (var item in GetAllSelectables)
        {
            Animator anim = item.GetComponentInChildren<Animator>(true);
            if (anim != null)
            {
                if (anim.isInitialized)
                {
                    // This clears any pending Highlighted trigger and returns interactable items
                    // to Normal. Non-interactable items keep whatever state they were in.
                    if (anim.HasParameter("Highlighted"))
                    {
                        anim.ResetTrigger("Highlighted");
                        if (item.interactable)
                        {
                            item.GetComponentInChildren<Animator>(true).SetTrigger("Normal");
                        }
                    }
                }
            }
        }

        // The event system is left with nothing selected.
        EventSystem.current.SetSelectedGameObject(null);
    }

    public virtual void Clear()
    {
        //Nothing
    }

    /// <summary>
    /// Send by detail to the animator
    /// </summary>
    public virtual void OnDetailOpen()
    {
        //Nothing
    }

    /// <summary>
    /// Send by detail to the animator
    /// </summary>
    public virtual void OnDetailClose()
    {
        //Nothing
    }

    /// <summary>
    /// When a mask is open
    /// </summary>
    public virtual void OnMaskOpen()
    {
        // This needs FirstSelected to be assigned.
        FirstSelected.Select();
    }

    public virtual void OnMaskClose()
    {

    }

    protected virtual void OnDestroy()
    {
        // Removal keeps lookups from returning destroyed panels.
        _MenuPanelList.Remove(this);
    }
}
