/*
 * Serializes a ButtonListener component through the generic field copy. Its four UnityEvents and
 * its target object list are relinked only after the whole level has been read, because they refer
 * to other serialized objects by instance ID.
 */
using System.Runtime.Serialization;
using UnityEngine;

[System.Serializable]
public class ButtonListenerSerializer : GenericComponentSerializer<ButtonListener>
{
    public GameObjectRefSerialized[] TargetObjects;
    public UnityEventSerialized OnValidated;
    public UnityEventSerialized OnDeactivate;
    public UnityEventSerialized OnRestartEvent;
    public UnityEventSerialized On_HARD_RestartEvent;
    public string ActivateEvent = "event:/SFX/Environment/sfx_env_button_listener_activate";
    public bool TargetState = true;

    public ButtonListenerSerializer(ButtonListener obj) : base(obj)
    {

    }
    public ButtonListenerSerializer(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }

    public override ButtonListener DeSerialize(GameObject sourceObject)
    {
        // Subscribing here defers linking until PostDeSerializationCallback is raised;
        // AfterDeSerialize removes itself, so it runs once per DeSerialize.
        AbstractLevelSerializer.PostDeSerializationCallback += AfterDeSerialize;
        return base.DeSerialize(sourceObject);
    }

    void AfterDeSerialize(LevelMap map) {
        AbstractLevelSerializer.PostDeSerializationCallback -= AfterDeSerialize;
        OnValidated.ToEvent(map, ref TargetComponentRef.OnValidated);
        OnDeactivate.ToEvent(map, ref TargetComponentRef.OnDeactivate);
        OnRestartEvent.ToEvent(map, ref TargetComponentRef.OnRestartEvent);
        On_HARD_RestartEvent.ToEvent(map, ref TargetComponentRef.On_HARD_RestartEvent);

        // Entries are written by index into the component's existing TargetObjects array, each
        // resolved through the map.
        for (int i = 0; i < TargetObjects.Length; i++)
        {
            TargetComponentRef.TargetObjects[i] = TargetObjects[i].ToGameObject(map);
        }
    }
}
