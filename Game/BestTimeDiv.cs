/*
 * Lists best-time replays for each completed, uploaded level in the level pack, built once and
 * kept until UnPopulate. AskForObjectLoad has nothing to fetch, so the base LoadPopulate goes
 * straight to OnPopulateReady, which adds one ReplayField per qualifying LevelData.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BestTimeDiv : ReplayDivNew {

    /// <summary>
    /// Set when Populate starts, so repeated requests add no duplicate rows.
    /// </summary>
    bool isPopulated = false;
    bool hasWarnedAboutRepopulation = false;

    #region requestsTypes 
    public override void CheckNeedPopulate() {
        base.CheckNeedPopulate();
        if (!isPopulated) Populate();
        else if (!hasWarnedAboutRepopulation) {
            hasWarnedAboutRepopulation = true;
            Debug.Log("BestTimeDiv will not repopulate");
        }
    }

    protected override System.Threading.Tasks.Task AskForObjectLoad() => System.Threading.Tasks.Task.CompletedTask;
    protected override void Populate() {
        isPopulated = true;
        base.Populate();
    }

    protected override void OnPopulateReady() {
        base.OnPopulateReady();

        List<LevelData> allLevelsRef = new List<LevelData>();

        // Skips null and SO_Level_Override entries, then keeps only data that is complete and has
        // a non-blank UploadURL.
        for (int i = 0, iLength = GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren.Count; i < iLength; i++)
            allLevelsRef.AddRange(GenericSingleton<GameManager>.Instance.LevelPack.GetWorldListWithChildren[i]
                .GetInstantiatedLevelList.Where(level => level != null && !(level is SO_Level_Override)).ToList()
                .ConvertAll((so_level) => so_level.SerializedData)
                .Where(a => a != null && a.IsComplete && !string.IsNullOrWhiteSpace(a.UploadURL)).ToList());

        if (allLevelsRef.Count == 0) AddNoDivFound();
        for (int i = 0; i < allLevelsRef.Count; i++) PopulateIndividual(allLevelsRef[i]);

        ApplyChildNavigation();
    }
    #endregion requestsTypes 

    void PopulateIndividual(LevelData targetLevel) {
        if (!targetLevel.IsComplete) return;
        if (string.IsNullOrWhiteSpace(targetLevel.UploadURL)) {
            Debug.Log("uploadID is empty");
            return;
        }

        // The row needs the level asset, so a LevelData whose ID has no level in the pack is
        // skipped.
        SO_Level targetSo = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(targetLevel.LevelUniqueID);

        if (targetSo == null) {
            Debug.Log("Could not find any level for ID => " + targetLevel.LevelUniqueID);
            return;
        }

        ReplayField instantiatedReplayField = Instantiate(ReplayFieldPrefab, BodyDiv, false);
        instantiatedReplayField.ReplayURL = targetLevel.UploadURL;

        // The time is formatted with ToTimerString and the date as a short date string.
        instantiatedReplayField.Init(targetSo, targetLevel.PlayerName, targetLevel.BestTime.ToTimerString(),
            targetLevel.DateBestTime.ToShortDateString(), false, this);
    }

    public override void UnPopulate() {
        base.UnPopulate();
        // Lets the next CheckNeedPopulate build the list again.
        isPopulated = false;
    }

}
