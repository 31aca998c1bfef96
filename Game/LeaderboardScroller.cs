/*
 * Scrolls a ScrollRect vertically from the Rewired "UIMoveY" axis, but only while the selected UI
 * object sits under ParentForScrollTarget. It caches EventSystem.current the first time it is
 * found and reads the static active player each frame.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
///  Make a scroll rect scroll vertically according to a specified axis if the current UI element selected is a child of a parent.
/// </summary>
public class LeaderboardScroller : MonoBehaviour
{
    public Transform ParentForScrollTarget;
    public ScrollRect ScrollRectTarget;

    private UnityEngine.EventSystems.EventSystem _eventSystemTarget;

    private void Update()
    {
        _eventSystemTarget = _eventSystemTarget != null ? _eventSystemTarget : UnityEngine.EventSystems.EventSystem.current;
        if(_eventSystemTarget == null || GameManager.ActiveRewiredPlayer == null)
        {
            return;
        }

        if(_eventSystemTarget.currentSelectedGameObject == null)
        {
            return;
        }

        if(_eventSystemTarget.currentSelectedGameObject.transform.IsChildOf(ParentForScrollTarget) && ScrollRectTarget.preferredHeight != 0)
        {
            // The step is axis times 50 divided by the preferred height, applied every frame and
            // not scaled by frame time. For example, axis 1 on a 500-high list moves 0.1 of the
            // range per frame, and a positive axis pushes the position toward 0, the bottom. The
            // zero-height check above keeps this from dividing by zero.
            ScrollRectTarget.verticalNormalizedPosition -= (GameManager.ActiveRewiredPlayer.GetAxis("UIMoveY") * 50f) / (ScrollRectTarget.preferredHeight);
        }
    }

    private void OnValidate()
    {
        if(ParentForScrollTarget == null)
        {
            // In the editor an empty parent defaults to this object's own transform.
            ParentForScrollTarget = transform;
        }
    }
}
