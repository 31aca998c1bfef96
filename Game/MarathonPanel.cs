/*
 * Menu panel holding several MarathonDiv tabs and their MarathonButtons, with one div active at a
 * time. Open plays the detail animation, switches input to the menu map and reopens the last
 * active div, or else the first one. OpenMarathonDiv closes the other divs, tells every button
 * which div is selected and opens the target. While the panel is open, Update keeps pausing and
 * player input off and closes the panel on the UnPause action.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MarathonPanel : MenuPanel {
    public Image[] ImageArrayTitle;
    public MarathonDetail MarathonDetail;

    private MarathonButton[] _marathonButtonChildren;
    private MarathonDiv[] _marathonDivChildren;
    private MarathonDiv _marathonDivActive;

    #region Properties
    public Animator AnimatorSelf => _animator;
    public MarathonDiv MarathonDivActive => _marathonDivActive;

    /// <summary>
    /// Looks up stored data by the active div's seed and leaderboard version; when nothing is
    /// found, it returns whatever TryGetSerializedData left in the out value.
    /// </summary>
    public MarathonSerializedData GetOpenMarathonData {
        get {
            MarathonManager.OwnMarathonSerializer.TryGetSerializedData(_marathonDivActive.MarathonSeed, _marathonDivActive.GetLeaderboardVersion, out MarathonSerializedData marathonData);
            return marathonData;
        }
    }

    #endregion

    protected override void Awake() {
        base.Awake();

        // Includes inactive children, so tabs hidden at startup are still managed.
        _marathonDivChildren = GetComponentsInChildren<MarathonDiv>(true);
        _marathonButtonChildren = GetComponentsInChildren<MarathonButton>(true);

        #region Tournament Shipped Mode changes
        // In this mode the panel switches itself off right after caching its children.
        if (MainManager.CONVENTION_MODE) {
            gameObject.SetActive(false);
            return;
        }
        #endregion
    }

    public void StartMarathon() {
        if (_marathonDivActive == null) {
            Debug.LogError("No active marathon div found !");
            return;
        }
        _marathonDivActive.StartMarathon();
    }

    private void Update() {
        if (IsOpen) {
            // These are applied every frame rather than once in Open, so they hold for as long as
            // IsOpen is true.
            PauseManager.CanPause = false;
            if (GenericSingleton<GameManager>.IsInstantiated) {
                LevelManager.Instance.Player.AllowInput = false;
                GenericSingleton<GameManager>.Instance.SetCursorVisible(true);
                if (GameManager.ActiveRewiredPlayer.GetButtonDown("UnPause")) Close();
            }
        }
    }

    public override void Open() {
        base.Open();
        // Clearing the trigger first drops any earlier unconsumed reload. If the detail view is
        // already open, the trigger fires so it reloads; otherwise the bool alone opens it.
        _animator.ResetTrigger("Detail Reload");

        if (_animator.GetBool("Detail IsOpen")) _animator.SetTrigger("Detail Reload");
        _animator.SetBool("Detail IsOpen", true);


        HidSixAxisSensor.StopAllVibrations();
        PauseManager.CanPause = false;

        if (GenericSingleton<GameManager>.IsInstantiated) {
            GameManager.ActiveRewiredPlayer.controllers.maps.SwitchToRewiredMap("Menu");
            GenericSingleton<GameManager>.Instance.SetCursorVisible(true);
        }

        UnityEngine.EventSystems.EventSystem.current.UpdateModules();

        // Reopens the last viewed div. First throws if the panel has no MarathonDiv children.
        MarathonDiv defaultDiv = _marathonDivActive ?? _marathonDivChildren.First();

        OpenMarathonDiv(defaultDiv);
        defaultDiv.OnClosedFinished();
    }

    public override void Close() {
        base.Close();
        _animator.SetBool("Detail IsOpen", false);
        _animator.ResetTrigger("Detail Reload");
    }

    public void OpenMarathonDiv(MarathonDiv targetDiv) {

        if (targetDiv == null) {
            Debug.LogError("Target Marathon div is null");
            return;
        }

        // Only the other divs are closed, so the target is not closed and reopened.
        for (int i = 0; i < _marathonDivChildren.Length; i++)
            if (_marathonDivChildren[i] != targetDiv) _marathonDivChildren[i].Close();

        for (int i = 0; i < _marathonButtonChildren.Length; i++)
            _marathonButtonChildren[i].OnMarathonDivSelected(targetDiv);



        _marathonDivActive = targetDiv;
        targetDiv.Open();
    }

    #region ANIMATOR_THINGS
    public override void OnMaskClose() {
        base.OnMaskClose();

        // Forwarded to every div, active or not.
        for (int i = 0; i < _marathonDivChildren.Length; i++)
            _marathonDivChildren[i].OnClosedFinished();
    }
    #endregion
}
