/*
 * Handlers for the glitch ending. One fires the crash display trigger and freezes the player, one
 * stops the game, and one returns to the main menu.
 */
using TMPro;
using UnityEngine;

public class GlitchEnding : MonoBehaviour
{
    public TextMeshProUGUI AllKeysUnlockedText;
    public TextMeshProUGUI KeyIsLockedText;
    public TextMeshProUGUI[] GlitchKeyTextOK;
    public TextMeshProUGUI[] GlitchKeyTextNO;

    private void Start()
    {
    }

    public void ActivateGlitchCrashAnim(Animator TargetAnimator)
    {
        TargetAnimator.SetTrigger("DisplayCrash");
        FindObjectOfType<PlayerController>().ChangeState<PlayerFrozenState>();
    }

    public void CrashCloseApplication()
    {
        // In the editor it only pauses play; a built player is crashed instead.
        if (Application.isEditor)
            Debug.Break();
        else
            Application.ForceCrash(0);
    }

    public void ReturnToMenu()
    {
        GenericSingleton<PauseManager>.Instance.ReturnToMainMenu("");
    }

    public void ProcessKeyUnlock()
    {

    }
}
