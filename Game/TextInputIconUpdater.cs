/*
 * Asset that renames icons in TextMeshPro sprite assets so that sprite names become Rewired action
 * names for one controller type. For each target, the first fallback asset is the default naming
 * source. The target is first reset to the default names. Then every action mapping of the
 * "Player" maps renames the sprite whose default name equals the mapped element's name. Keyboard
 * and mouse maps are merged. Finally the lookup tables are rebuilt and OnSpriteAssetUpdated tells
 * listeners such as TextInputIconSwitcher to reapply.
 */
using Rewired;
using System.Linq;
using TMPro;
using UnityEngine;

[CreateAssetMenu(fileName = "new IconUpdater", menuName = "CyberHook/UI/IconUpdater")]
public class TextInputIconUpdater : ScriptableObject
{
    /// <summary>
    /// Callback to indicate that the sprite asset have been updated (at prefabs compile or reconfiguration)
    /// </summary>
    public static System.Action<TMP_SpriteAsset> OnSpriteAssetUpdated;

    /// <summary>
    /// Each entry must have at least one fallback sprite asset, or it is skipped with an error.
    /// </summary>
    public TMP_SpriteAsset[] TargetSpriteAssetsToUpdate;
    public ControllerType TargetControllerType;

    /// <summary>
    /// Update every actions in the target assets with their equivalent controller
    /// </summary>
    public void UpdateActions()
    {
        for (int i = 0; i < TargetSpriteAssetsToUpdate.Length; i++)
        {
            UpdateTargetAsset(TargetSpriteAssetsToUpdate[i]);
        }
    }

    /// <summary>
    /// Update specific icons on the target spriteasset 
    /// </summary>
    /// <param name="targetSpriteAsset"></param>
    private void UpdateTargetAsset(TMP_SpriteAsset targetSpriteAsset)
    {
        if (targetSpriteAsset == null)
        {
            Debug.LogError("<color=red>Target Sprite asset is null</color>", this);
            return;
        }

        if (targetSpriteAsset.fallbackSpriteAssets == null)
        {
            Debug.LogError("<color=red>Target Sprite asset needs to have a fallbackSpriteAsset to properly change it's names</color>", this);
            return;
        }

        if (targetSpriteAsset.fallbackSpriteAssets.Count == 0)
        {
            Debug.LogError("<color=red>Target Sprite asset needs to have a fallbackSpriteAsset to properly change it's names</color>", this);
            return;
        }

        TMP_SpriteAsset defaultAsset = targetSpriteAsset.fallbackSpriteAssets[0];

        // Resetting first clears action names left by an earlier run before new ones are written.
        ResetSpriteAsset(targetSpriteAsset, defaultAsset);

        var targetMaps = ReInput.players.GetPlayer("Player").controllers.maps.GetAllMaps(TargetControllerType);
        if (TargetControllerType == ControllerType.Keyboard || TargetControllerType == ControllerType.Mouse)
        {
            // For keyboard or mouse, both device types are combined, mouse maps first, so a single
            // asset covers either.
            targetMaps = ReInput.players.GetPlayer("Player").controllers.maps.GetAllMaps(ControllerType.Mouse).Concat(ReInput.players.GetPlayer("Player").controllers.maps.GetAllMaps(ControllerType.Keyboard));
        }

        foreach (ControllerMap map in targetMaps)
        {
            for (int i = 0; i < map.AllMaps.Count; i++)
            {
                InputAction inputAction = ReInput.mapping.GetAction(map.AllMaps[i].actionId);

                for (int iDefaultAction = 0; iDefaultAction < defaultAsset.spriteCharacterTable.Count; iDefaultAction++)
                {
                    // This matches the sprite by default name against the element's identifier.
                    // For example, if the "Space" element is bound to "Jump" and the default
                    // sprite at index 5 is named "Space", target index 5 is renamed "Jump", so a
                    // sprite tag naming "Jump" draws that icon. Elements with no same-named
                    // default sprite are skipped.
                    if (defaultAsset.spriteCharacterTable[iDefaultAction].name == map.AllMaps[i].elementIdentifierName)
                    {
                        // Check what's the index of the icon per their keyboard actionName
                        int indexFound = iDefaultAction;

                        // if index is outside the bound when changing controller type then generate outside bounds
                        bool createNewSprite = false;

                        TMP_SpriteCharacter tmp_sprite;
                        // If the index is out of bounds on the target asset then create a new spright to reach the same number of sprites
                        if (indexFound >= targetSpriteAsset.spriteCharacterTable.Count)
                        {
                            Debug.Log("indexFound is outside of the bounds of the child spriteCharacterTable, making a new one");
                            createNewSprite = true;

                            tmp_sprite = new TMP_SpriteCharacter();
                            tmp_sprite.glyph = defaultAsset.spriteCharacterTable[iDefaultAction].glyph;
                        }
                        else
                        {
                            tmp_sprite = targetSpriteAsset.spriteCharacterTable[indexFound];

                            // After the reset a mismatch means this slot was already renamed in
                            // this run. For example, if "Space" is also bound to "Dash", the slot
                            // already reads "Jump", so a copy is appended and named "Dash", and
                            // both actions get the icon.
                            createNewSprite = tmp_sprite.name != defaultAsset.spriteCharacterTable[iDefaultAction].name;
                        }

                        // If its out of bounds (or for some reason mishmatch sprites in odd ways) we create a new sprited based on the default. 
                        if (createNewSprite)
                        {

                            // The copy reuses the default's glyph index, metrics, rect, scale and
                            // atlas index, and its character copies the unicode and scale, so it
                            // draws the same image.
                            TMP_SpriteGlyph g = new TMP_SpriteGlyph(defaultAsset.spriteCharacterTable[iDefaultAction].glyphIndex, defaultAsset.spriteCharacterTable[iDefaultAction].glyph.metrics, defaultAsset.spriteCharacterTable[iDefaultAction].glyph.glyphRect, defaultAsset.spriteCharacterTable[iDefaultAction].glyph.scale, defaultAsset.spriteCharacterTable[iDefaultAction].glyph.atlasIndex);
                            TMP_SpriteCharacter newSC = new TMP_SpriteCharacter(defaultAsset.spriteCharacterTable[iDefaultAction].unicode, g);

                            newSC.scale = defaultAsset.spriteCharacterTable[iDefaultAction].scale;

                            targetSpriteAsset.spriteCharacterTable.Add(newSC);
                            tmp_sprite = newSC;
                        }

                        tmp_sprite.name = inputAction.name;
                    }
                }
            }
        }

        // Rebuilding the tables lets name lookups see the renamed and appended characters.
        targetSpriteAsset.UpdateLookupTables();

        OnSpriteAssetUpdated?.Invoke(targetSpriteAsset);
    }

    /// <summary>
    /// Reset the tmp sprite asset list back to the default one. Removing extra one and replacing existing one
    /// should reset it to default
    /// </summary>
    /// <param name="assetToReset"></param>
    /// <param name="defaultAsset"></param>
    private void ResetSpriteAsset(TMP_SpriteAsset assetToReset, TMP_SpriteAsset defaultAsset)
    {
        if (assetToReset.spriteCharacterTable.Count > defaultAsset.spriteCharacterTable.Count)
        {
            // Extra entries are trimmed. A target of 12 against a default of 10 loses entries 10
            // and 11.
            assetToReset.spriteCharacterTable.RemoveRange(defaultAsset.spriteCharacterTable.Count, assetToReset.spriteCharacterTable.Count - defaultAsset.spriteCharacterTable.Count);
        }

        for (int i = 0; i < defaultAsset.spriteCharacterTable.Count; i++)
        {
            // Only slots that exist are restored. A shorter target is not padded here.
            if (assetToReset.spriteCharacterTable.Count > i)
            {
                assetToReset.spriteCharacterTable[i].name = defaultAsset.spriteCharacterTable[i].name;
                assetToReset.spriteCharacterTable[i].glyphIndex = defaultAsset.spriteCharacterTable[i].glyphIndex;
            }
        }
    }
}
