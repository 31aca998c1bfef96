/*
 * Maps FMOD Studio event emitters by their GameObject name so that sounds can be played, stopped
 * or checked by string. The lookup is built lazily. Init can fill it from a parent object or from
 * an emitter array, and otherwise the first GetEvent or HasEvent call fills it from the serialized
 * emitters.
 */
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

[System.Serializable]
public class SoundList
{
    [SerializeField] private StudioEventEmitter[] _eventEmitters;

    [System.NonSerialized]
    private Dictionary<string, StudioEventEmitter> EventDico;

    public void Init(GameObject _parentObject)
    {
        Init(_parentObject.GetComponentsInChildren<StudioEventEmitter>(true));
    }

    public void Init(StudioEventEmitter[] childEmitters)
    {
        if (EventDico == null) { EventDico = new Dictionary<string, StudioEventEmitter>(); }

        if (childEmitters == null) { return; }

        for (int i = 0; i < childEmitters.Length; i++)
        {
            // When names repeat, the first emitter found is kept and later ones are skipped
            // instead of throwing.
            if(!EventDico.ContainsKey(childEmitters[i].name))
                EventDico.Add(childEmitters[i].name, childEmitters[i]);
        }
    }

    public StudioEventEmitter GetEvent(string emitterName)
    {
        // Also rebuilds when the lookup is empty, so an Init call given no emitters does not leave
        // every lookup failing.
        if (EventDico == null)
            Init(_eventEmitters);
        else if (EventDico.Count == 0)
            Init(_eventEmitters);

        if (!EventDico.ContainsKey(emitterName)) { return null; }
        return EventDico[emitterName];
    }

    public void PlayEvent(string emitterName)
    {
        StudioEventEmitter eventEmitter = GetEvent(emitterName);

        // Emitters on inactive objects are skipped silently.
        if(eventEmitter != null && eventEmitter.gameObject.activeInHierarchy)
            eventEmitter.Play();
    }

    public void StopEvent(string emitterName)
    {
        StudioEventEmitter eventEmitter = GetEvent(emitterName);

        if (eventEmitter != null && eventEmitter.IsPlaying())
            eventEmitter.Stop();
    }

    public bool HasEvent(string emitterName)
    {
        if (EventDico == null || EventDico.Count == 0) { Init(_eventEmitters); }

        return EventDico.ContainsKey(emitterName);
    }

    public StudioEventEmitter this[string i] => GetEvent(i);
}
