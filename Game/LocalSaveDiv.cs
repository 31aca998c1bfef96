/*
 * Shows replays saved on this device, in pages of 50 starting at lastLoadedIndex. Each finished
 * load advances the index and compares it with the count from SaveLoadManager. While entries
 * remain it adds a LoadMore button, and that button calls CheckNeedPopulate for the next page.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalSaveDiv : ReplayDivNew {
    bool canLoadMore = true;
    int lastLoadedIndex = 0;

    public override void CheckNeedPopulate() {
        base.CheckNeedPopulate();
        if (canLoadMore) 
            Populate();
    }


    protected override bool TryGetMaxIndex(out int maxIndex) {
        maxIndex = SaveLoadManager.Instance.MaxReplayDataAtPath();
        return maxIndex != -1;
    }

    protected override System.Threading.Tasks.Task AskForObjectLoad() => SaveLoadManager.Instance.LoadLocalReplayDataPack(lastLoadedIndex, lastLoadedIndex + 50);

    protected override void OnPopulateReady() {
        base.OnPopulateReady();

        // Counts every loaded slot, nulls included. With 120 saved, loads return 50, 50 and 20,
        // the index reaches 120, and canLoadMore turns false.
        lastLoadedIndex += SaveLoadManager.Instance.GetLoadedLocalReplays().Length;
        TryGetMaxIndex(out _maxIndexLoaded);
        // A max index of -1 makes this false, so no LoadMore is added.
        canLoadMore = lastLoadedIndex < _maxIndexLoaded;

        List<ReplayData> loadedData = ProcessPopulationArray(SaveLoadManager.Instance.GetLoadedLocalReplays());
        // Oldest best time first, sorted within this page only.
        loadedData.Sort((a,b) => a.DateBestTime.CompareTo(b.DateBestTime));

        for (int i = 0; i < loadedData.Count; i++) 
            PopulateIndividual(loadedData[i]);

        if (canLoadMore) AddLoadMore();
        if (BodyDiv.childCount == 0) AddNoDivFound();

        ApplyChildNavigation();
    }

    void PopulateIndividual(ReplayData targetLevel) {
        SO_Level targetSo = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(targetLevel.SingleLevelUniqueID);

        if (targetSo == null) {
            Debug.Log("Could not find any level for ID => " + targetLevel.SingleLevelUniqueID);
            return;
        }

        ReplayField instantiatedReplayField = Instantiate(ReplayFieldPrefab, BodyDiv, false);
        instantiatedReplayField.ReplayURL = "Pre loaded";

        instantiatedReplayField.Init(targetSo, targetLevel, this);
    }

    public override void UnPopulate() {
        base.UnPopulate();
        // Only the index is reset; canLoadMore keeps its last value.
        lastLoadedIndex = 0;
    }

}
