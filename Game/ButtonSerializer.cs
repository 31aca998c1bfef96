/*
 * Stores a LevelCrystal's two events and timer. Reading returns the object from the base
 * DeSerialize, and the events are wired to other objects only after the level finishes loading.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class ButtonSerializer : GOSerializer
{

    [Space]
    public UnityEventSerialized OnActivate;
    public UnityEventSerialized OnDeactivate;
    /// <summary>
    /// Kept out of the stream. DeSerialize sets it and AfterDeSerialize needs it, so the callback
    /// must not fire before DeSerialize.
    /// </summary>
    [System.NonSerialized] public LevelCrystal InstantiatedCrystalRef;
    public override string PrefabName => "_internal_cyberhook_button_";
    public override bool AllowChildren => false;

    public float _Timer = 1;

    public ButtonSerializer(LevelCrystal crystal) : base(crystal)
    {
        OnActivate = crystal.OnActivate;
        OnDeactivate = crystal.OnDeactivate;
        _Timer = crystal._Timer;
    }
    public ButtonSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }

    /// <summary>
    /// These reuse the names of AbstractLevelSerializer's statics, giving this type 10 where the
    /// base has 0.
    /// </summary>
    public static int SerializePriority = 10;
    public static int DeSerializePriority = 10;
    private void AfterDeSerialize(LevelMap map) {
        // Removing itself here doesn't stop the current call, because a delegate's invocation list
        // is fixed when it is invoked.
        AbstractLevelSerializer.PostDeSerializationCallback -= AfterDeSerialize;
        OnActivate.ToEvent(map, ref InstantiatedCrystalRef.OnActivate);
        OnDeactivate.ToEvent(map, ref InstantiatedCrystalRef.OnDeactivate);
    }
    public override GameObject DeSerialize(GOSerializer obj, Transform parent)
    {
        InstantiatedCrystalRef = base.DeSerialize(obj, parent).GetComponent<LevelCrystal>();
        
        AbstractLevelSerializer.PostDeSerializationCallback += AfterDeSerialize;
        return InstantiatedCrystalRef.gameObject;
    }
}
