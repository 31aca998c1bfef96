/*
 * Asset holding a list of ShakeData assets that are looked up by name. The first lookup builds a
 * dictionary keyed by lower-cased asset name, skipping null entries and later duplicates; lookups
 * after that use the dictionary. GetShakeData casts the found asset to the requested type and
 * returns null when the name is absent.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ShakePack", menuName = "CyberHook/Shake/ShakePack", order = 1)]
[System.Serializable]
public class ShakePack : ScriptableObject
{
    [SerializeField]
    List<ShakeData> ShakeList = new List<ShakeData>();
    [System.NonSerialized]
    Dictionary<string, ShakeData> ShakeDico = new Dictionary<string, ShakeData>();
    [System.NonSerialized]
    bool isInit = false;

    public ShakeData GetShakeData(string shakeName)
    {
        return GetShakeData<ShakeData>(shakeName);
    }

    public T GetShakeData<T>(string shakeName) where T : ShakeData
    {
        if (!isInit)
        {
            Init();
        }

        if (ShakeDico.ContainsKey(shakeName.ToLower()))
        {
            // A direct cast, so it throws InvalidCastException when the stored asset is not a T.
            return (T)ShakeDico[shakeName.ToLower()];

        } else
        {
            Debug.Log("Shake \"" + shakeName + "\" not found.");
        }

        return null;
    }

    void Init()
    {
        if (ShakeDico == null)
        {
            ShakeDico = new Dictionary<string, ShakeData>();
        } else
        {
            ShakeDico.Clear();
        }

        for (int i = 0; i < ShakeList.Count; i++)
        {
            if (ShakeList[i] == null)
            {
                continue;
            }


            // Names are compared after ToLower, so "Hit" and "hit" collide and the one earlier in
            // the list is kept.
            if (ShakeDico.ContainsKey(ShakeList[i].name.ToLower()))
            {
                Debug.Log(ShakeDico[ShakeList[i].name.ToLower()].GetType() + " with name => " + ShakeList[i].name + " already present.\nPreventing add of " + ShakeList[i].GetType() + " with name => " + ShakeList[i].name);
                continue;
            }

            ShakeDico.Add(ShakeList[i].name.ToLower(), ShakeList[i]);
        }

        isInit = true;
    }
}
