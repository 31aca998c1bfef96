/*
 * Fills a detail view for the replay entry that a ReplaySelectable stands for, and launches that
 * replay. SwitchTo plays either the open or the toggle animation, then Populate waits 0.2 seconds
 * before it copies the level sprite, name key, time, player and date into the view. Populate also
 * links the view's first Selectable to the left back to the entry. LaunchReplay uses the level
 * that Populate stored, so a SwitchTo must have finished first. When no MainManager exists yet,
 * LaunchReplay first loads the root scene additively.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReplayDetail : MonoBehaviour
{
    public Image LevelImage;
    public StringParser LevelName;
    public TextMeshProUGUI Time;
    public TextMeshProUGUI PlayerName;
    public TextMeshProUGUI Date;
    public TextMeshProUGUI Missed;

    private Animator _animator;
    private ReplaySelectable _displayedReplayDiv;
    private SO_Level _displayedLevelSO;

    private void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    public void SwitchTo(ReplaySelectable targetReplayDiv)
    {
        // Selecting the entry that is already shown returns at once, so the animation does not
        // play again.
        if (_displayedReplayDiv == targetReplayDiv)
        {
            return;
        }

        if (_animator.GetBool("Open"))
        {
            _animator.SetTrigger("Toggle");
        }
        else
        {
            _animator.SetBool("Open", true);
        }

        StartCoroutine(Populate(targetReplayDiv));
    }

    private IEnumerator Populate(ReplaySelectable targetReplayDiv)
    {
        // The entry is stored before the wait, so a second SwitchTo for the same entry during the
        // delay returns early.
        _displayedReplayDiv = targetReplayDiv;
        // The view's contents change 0.2 seconds after the animation call.
        yield return new WaitForSeconds(0.2f);

        _displayedLevelSO = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(_displayedReplayDiv.Data.LevelUniqueID);

        LevelImage.sprite = _displayedLevelSO.LevelDescSprite;
        LevelName.SetLocalisationKey(_displayedLevelSO.LevelNameKey);

        Time.text = targetReplayDiv.Time.text;
        PlayerName.text = _displayedReplayDiv.Data.PlayerName;
        Date.text = targetReplayDiv.Date.text;

        // Moving left from the view's first Selectable returns focus to the list entry that opened
        // it.
        Selectable firstSelectable = GetComponentInChildren<Selectable>(true);
        var firstNav = firstSelectable.navigation;
        firstNav.selectOnLeft = _displayedReplayDiv;
        firstSelectable.navigation = firstNav;

        Missed.alpha = 0;
    }

    public void LaunchReplay()
    {
        if (GenericSingleton<SaveLoadManager>.Instance.FindReplayDataForLevel(_displayedReplayDiv.Data) == false)
        {
            Debug.LogError("No replay found for LevelData => " + _displayedReplayDiv);
            return;
        }

        GameManager.IsInReplay = true;

        Debug.Log($"Request level load => {_displayedLevelSO.LevelNameKey} + Pause scene");

        if (GenericSingleton<MainManager>.IsInstantiated)
        {
            _displayedLevelSO.Launch();
        }
        else
        {
            StartCoroutine(WaitForMainManager());
        }
    }

    private IEnumerator WaitForMainManager()
    {
        yield return SceneManager.LoadSceneAsync("Scene Root", LoadSceneMode.Additive);

        GenericSingleton<MainManager>.Instance.AddSceneToActiveGroup(gameObject.scene);

        _displayedLevelSO.Launch();
    }

}
