/*
 * Loads the flag sprites once from the resources and finds a country's flag by its code, whatever its
 * case. A null, empty or unknown code gives no flag, and the callers hide the image then.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class CountriesFlags
{
    private const string FlagAtlasPath = "Flags";
    private static Dictionary<string, Sprite> _flags = new Dictionary<string, Sprite>(StringComparer.OrdinalIgnoreCase);

    public static void LoadSpriteAtlas()
    {
        _flags.Clear();
        foreach (Sprite flag in Resources.LoadAll<Sprite>(FlagAtlasPath))
            _flags[flag.name] = flag;
    }

    public static Sprite LoadFlag(string countryCode)
    {
        if (string.IsNullOrEmpty(countryCode))
            return null;
        _flags.TryGetValue(countryCode, out Sprite flag);
        return flag;
    }
}
