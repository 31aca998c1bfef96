/*
 * A button for one replay entry in a ReplayDiv. Init finds the level from the LevelData ID and
 * fills in the image, title, best time and date. Selecting the button tells the parent div to
 * scroll to it, and PopulateViewDiv shows it in the div's detail view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ReplaySelectable : Button
{
    [HideInInspector] public SO_Level TargetLevel;
    [HideInInspector] public LevelData Data;

    [Space]
    public Image LevelImage;
    public StringParser Title;
    public TextMeshProUGUI Time;
    public TextMeshProUGUI Date;

    private ReplayDiv _parentDiv;

    protected override void Awake()
    {
        base.Awake();
        // The parent is found once, so the button must sit under a ReplayDiv for selection and the
        // detail view to work.
        _parentDiv = GetComponentInParent<ReplayDiv>();
    }

    public void Init(LevelData targetData)
    {
        Data = targetData;
        TargetLevel = GenericSingleton<GameManager>.Instance.LevelPack.GetLevelFromID(targetData.LevelUniqueID);

        // An entry whose level ID is not in the level pack destroys itself.
        if (TargetLevel == null)
        {
            Debug.LogWarning($"SO_Level was not found from levelData, it could be an old level. => {targetData}");
            Destroy(gameObject);
            return;
        }

        LevelImage.sprite = TargetLevel.LevelDescSprite;
        Title.SetLocalisationKey(TargetLevel.LevelNameKey);
        // A best time of zero or less, or a date before the year 2000, shows as a dash.
        Time.text =  Data.BestTime <= 0 ? "-" : Data.BestTime.ToTimerString();
        Date.text = Data.DateBestTime.Year < 2000 ? "-" : Data.DateBestTime.ToShortDateString(); // || seems pretty bad but ok
    }

    public void PopulateViewDiv()
    {
        _parentDiv.DetailDiv.SwitchTo(this);
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        _parentDiv.OnChildSelected((RectTransform)transform);
    }

    protected override void OnDestroy()
    {
        Data = null;
    }

}
