/*
 * Builds the hub once game data and levels are ready. It decides whether a story sequence must
 * play, instantiates the stage-select panel and, from main-story requested index 8 upward, the
 * marathon panel. Each panel is recorded together with the crystal that opens it. After a short
 * delay, it opens the panel whose type matches LandingPanelType, unless a story is due. Opening
 * any panel freezes the player and blocks pausing. The panel's OnBeginClose then restores player
 * movement, the Default input map and pausing, and deactivates the crystal.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;

public class HubManager : GenericSingleton<HubManager>
{
    #region Members

    [Header("Static refs")]
    public StageSelectPanel LevelSelectPrefab;
    public GameObject       WorkshopPanelPrefab;
    public GameObject MarathonPanelPrefab;

    [Header("Story Sequences")]
    public StorySequence DefaultIntro;

    [Header("Scene References")]
    public PlayerController PlayerTarget;
    public LevelCrystal _stageSelectorCrystal;
    public LevelCrystal _marathonSelectorCrystal;
    public LevelCrystal _workshopCrystal;
    public GameObject   _miniNumeroRef;
    public SerializableDictionaryStringGameObject SceneReferences;


    private StageSelectPanel _stageSelectorInstance;
    private MarathonPanel _marathonPanelInstance;
    private WorkshopPanel    _workshopPanelInstance;

    /// <summary>
    /// Static, so it outlives the hub. Start clears it before registering this hub's panels, so no
    /// entries remain whose panels belong to an earlier scene.
    /// </summary>
    private static List<PanelActivatorPair> _panelCrystalPairs = new List<PanelActivatorPair>(10);
    /// <summary>
    /// Assigned outside this class. The next hub start auto-opens the registered panel whose exact
    /// runtime type matches, then resets this field to null.
    /// </summary>
    public static  System.Type              LandingPanelType    = null;
    public static bool                      IsAutoOpenningPanel = false;

    #endregion
    #region Monobehaviour CallBacks

    private bool _needToShowStory = false;

    private IEnumerator Start()
    {
        // Cleared before the wait, so pairs left by a previous hub are gone before any new ones
        // are added.
        _panelCrystalPairs.Clear();
        yield return new WaitUntil(() => OptionManager.GameDataIsLoaded && LevelManager.IsReady);

        MarathonManager.StopMarathon();

        var storyProgression = GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main);
        storyProgression.SafeSetRequestedIndex(0);
        if (GenericSingleton<StoryManager>.Instance.AnyStoryNeedDisplay())
        {
            // When the story manager loads another scene, the hub disables itself and builds no
            // panels.
            if (GenericSingleton<StoryManager>.Instance.CheckCustomSceneToLoad())
            {
                enabled = false;
                yield break;
            }
            // Suppresses panel auto-open in CheckAutoOpen, so the story sequence is not covered by
            // a panel.
            _needToShowStory = true;
        }

        IsAutoOpenningPanel = false;
        
        LoadPanel(LevelSelectPrefab.gameObject, _stageSelectorCrystal, ref _stageSelectorInstance);

        CheckAchievements();

        _workshopCrystal?.gameObject.SetActive(false);
        // The marathon panel and its crystal are created only from main-story requested index 8
        // upward.
        if (GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main).RequestedIndex >= 8)
        {
            _miniNumeroRef.SetActive(true);
            _marathonSelectorCrystal?.gameObject.SetActive(true);
            LoadPanel(MarathonPanelPrefab,_marathonSelectorCrystal, ref _marathonPanelInstance);
        }
        else
        {
            _miniNumeroRef.SetActive(false);
            _marathonSelectorCrystal?.gameObject.SetActive(false);
        }

        ProcessRequestedStorySequence();

        // Auto-open runs 0.1 s of scaled time after the panels and the story sequence are created.
        yield return new WaitForSeconds(0.1f);

        ProcessPanelAutoOpen();
    }

    private void CheckAchievements()
    {
        AchievementData.Instance.UpdateValue("stars_every_level", GenericSingleton<GameManager>.Instance.LevelPack.GetLocalWorlLowestStarCount(), false);
        if (GenericSingleton<StoryManager>.Instance.GetTargetStoryProgression(StoryKeys.Main).ShownIndex >= 8)
            AchievementData.Instance.UpdateValue("game_finished", 1, true);
    }

    #endregion
    #region Story Sequence

    private void ProcessRequestedStorySequence()
    {
        var storySeqToShow = GenericSingleton<StoryManager>.Instance.GetStorySequenceToSpawn(StoryKeys.Main);
        // When no sequence is due, the default intro plays and the active progression is marked as
        // shown and saved.
        if(storySeqToShow == null)
            ForceDefaultStorySequence();
        else
            Instantiate(storySeqToShow, transform);
    }

    public void ForceDefaultStorySequence()
    {
        GenericSingleton<StoryManager>.Instance.GetActiveStoryProgression().SetHasShownSequence();
        OptionManager.SaveGameData();
        Instantiate(DefaultIntro, transform);
    }

    #endregion
    #region Tutorial / Panel Management
    
    private void ProcessPanelAutoOpen()
    {
        for (int i = 0; i < _panelCrystalPairs.Count; i++)
        {
            CheckAutoOpen(_panelCrystalPairs[i], OpenTargetPanel);
        }
    }
    
    private void SetTutorialPhase()
    {
        if (OptionManager.GameDataLoaded.TutorialPhaseDone != 3)
        {
            OptionManager.GameDataLoaded.TutorialPhaseDone = 3;
            OptionManager.SaveGameData();
        }
    }

    private void LoadPanel<T>(GameObject prefab, LevelCrystal targetCrystal, ref T instanceVar) where T : MenuPanel
    {
        instanceVar = Instantiate(prefab).GetComponentInChildren<T>(true);
        // Passing true to GetComponentInChildren also finds a panel on an inactive child. The pair
        // stores that panel's runtime type, which auto-open compares against.
        _panelCrystalPairs.Add(new PanelActivatorPair(targetCrystal, instanceVar));
    }

    private void CheckAutoOpen(PanelActivatorPair panelActivatorPair, System.Action<MenuPanel, LevelCrystal> callBack)
    {
        // Clearing LandingPanelType on the first match means at most one panel auto-opens.
        if (!_needToShowStory && panelActivatorPair.TypeOfPanel == LandingPanelType)
        {
            IsAutoOpenningPanel = true;
            LandingPanelType = null;
            callBack.Invoke(panelActivatorPair.Panel,panelActivatorPair.Crystal);
        }
    }
    
    public void OpenStageSelect()
    {
        OpenTargetPanel(_stageSelectorInstance, _stageSelectorCrystal);
    }

    public void OpenMarathonPanel()
    {
        OpenTargetPanel(_marathonPanelInstance, _marathonSelectorCrystal);
    }

    public void OpenWorkshopPanel()
    {
        OpenTargetPanel(_workshopPanelInstance,_workshopCrystal);
    }

    private void OpenTargetPanel(MenuPanel targetPanel, LevelCrystal crystalActivator)
    {
        targetPanel.Open();
        PlayerTarget.ChangeState<PlayerFrozenState>();
        // Removing each handler before adding it keeps exactly one copy when a panel is opened
        // repeatedly, so ReleasePlayer and Deactivate run once per close.
        targetPanel.OnBeginClose -= ReleasePlayer;
        targetPanel.OnBeginClose += ReleasePlayer;
        targetPanel.OnBeginClose -= crystalActivator.Deactivate;
        targetPanel.OnBeginClose += crystalActivator.Deactivate;
        PauseManager.CanPause = false;
    }
    
    private void ReleasePlayer()
    {
        PlayerTarget.ChangeState<PlayerAirborneState>();
        PlayerTarget.AllowInput = true;
        // Control returns in the airborne state with the Default Rewired map, with pausing
        // re-enabled and the cursor hidden.
        GameManager.ActiveRewiredPlayer.controllers.maps.SwitchToRewiredMap("Default");
        PauseManager.CanPause = true;
        GameManager.Instance.SetCursorVisible(false);
    }

    #endregion

    private class PanelActivatorPair
    {
        public LevelCrystal Crystal;
        public MenuPanel Panel;
        public System.Type TypeOfPanel;

        public PanelActivatorPair(LevelCrystal crystal, MenuPanel panel)
        {
            Crystal = crystal;
            Panel = panel;
            // Stores the exact runtime type, so a subclass of a panel does not match its base type
            // in CheckAutoOpen.
            TypeOfPanel = panel.GetType().UnderlyingSystemType;
        }
    }
}
