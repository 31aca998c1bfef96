/*
 * Sits beside an EventSystem, makes it the current one, and records the last selected Selectable
 * each frame. When nothing is selected and the last input came from a non-mouse controller, the
 * next button press restores focus through a fallback chain. The chain tries the remembered
 * element first. It then tries the active MenuPanel's FirstSelected or any of that panel's active
 * children. When paused, it tries the pause FirstSelected, the replay "next" button, or any
 * Selectable in the scene. With no open panel and no pause, nothing is selected.
 */
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Keep track of the last element selected and select him if the current selected element got lost
/// </summary>
public class SelectLastElement : MonoBehaviour
{
    //Last element that was selected
    private Selectable _latestSelectable;
    private EventSystem _currentEventSystem;

    private Player _activePlayerCache;

    /// <summary>
    /// The Rewired player named "Player" is fetched on first use and then cached.
    /// </summary>
    private Player _activePlayer => _activePlayerCache ?? (_activePlayerCache = ReInput.players.GetPlayer("Player"));


    private void Start()
    {
        _currentEventSystem = GetComponent<EventSystem>();
    }

    private void Update()
    {
        if(_currentEventSystem == null)
        {
            // This is retried every frame in case Start ran before the EventSystem component
            // existed.
            _currentEventSystem = GetComponent<EventSystem>();
        }

        if(_currentEventSystem == null)
        {
            return;
        }

        if(!ReInput.isReady)
        {
            return;
        }

        if(UnityEngine.EventSystems.EventSystem.current != _currentEventSystem)
        {
            // Forcing this as current means other code that reads EventSystem.current uses this
            // event system.
            UnityEngine.EventSystems.EventSystem.current = _currentEventSystem;
        }

        if (_currentEventSystem.currentSelectedGameObject != null)
        {
            // This becomes null if the selected object has no Selectable. The fallback then starts
            // from FirstSelected.
            _latestSelectable = _currentEventSystem.currentSelectedGameObject.GetComponent<Selectable>();
            return;
        }

        // If it was still last selected find a new one
        if (_activePlayer.controllers.GetLastActiveController() != null && _activePlayer.controllers.GetLastActiveController().type != ControllerType.Mouse)
        {
            // If the any button got pressed then grab a new element from last selected or on the scene
            if (_activePlayer.GetAnyButtonDown() || _activePlayer.GetAnyNegativeButtonDown())
            {
                // A press is required, so focus comes back on the first button after selection is
                // lost, not the moment it is lost.
                SelectAppropriateElement();
            }
        }
    }

    private void SelectAppropriateElement()
    {
        if (TryToSelectSelectable(_latestSelectable))
        {
            return;
        }

        // If last selected element fails; then it should try to select the next one
        if (MenuPanel.ActiveMenuPanel != null)
        {
            if (!TryToSelectSelectable(MenuPanel.ActiveMenuPanel.FirstSelected))
            {
                SelectAny(MenuPanel.ActiveMenuPanel.GetComponentsInChildren<Selectable>(false));
            }

        }
        else if (PauseManager.IsInstantiated && PauseManager.IsPaused)
        {
            if (!TryToSelectSelectable(PauseManager.Instance.FirstSelected))
            {
                // If we're watching a replay then select the next replay button because the normal selected button for replay isn't added 
                if (GameManager.IsInReplay)
                {
                    if (!TryToSelectSelectable(PauseManager.Instance.ReplayButtonNext))
                    {
                        SelectAny();
                    }
                }
                else
                {
                    SelectAny();
                }
            }
        }
    }

    //Return true or false whether it selected a gameObject or not.
    // Can't select if its inactive / not interactable / canvas group up in the hierarchy isn't enable
    private bool TryToSelectSelectable(Selectable targetSelectable)
    {
        // The target must be active in the hierarchy, enabled and interactable.
        if (targetSelectable != null && targetSelectable.gameObject.activeInHierarchy && targetSelectable.IsActive() && targetSelectable.IsInteractable())
        {
            CanvasGroup Parent = targetSelectable.GetComponentInParent<CanvasGroup>();

            if (Parent != null)
            {
                // Only the nearest CanvasGroup, including one on the target itself, is checked. A
                // hidden, non-interactable or raycast-blocking-off group rejects the target.
                if (Parent.alpha == 0 || !Parent.interactable || !Parent.blocksRaycasts)
                {
                    return false;
                }
            }

            targetSelectable.Select();

            Debug.Log("Selected => " + targetSelectable, targetSelectable.gameObject);
            return true;
        }

        return false;
    }

    private void SelectAny()
    {
        // FindObjectsOfType returns only active objects.
        Selectable[] selectableList = FindObjectsOfType<Selectable>();
        SelectAny(selectableList);
    }

    private bool SelectAny(Selectable[] selectableList)
    {
        // The first element that passes TryToSelectSelectable wins, so array order decides which
        // one gets focus.
        for (int i = 0; i < selectableList.Length; i++)
        {
            if (TryToSelectSelectable(selectableList[i]))
            {
                return true;
            }
        }

        return false;
    }
}
