/*
 * Describes a level for saving and listing: its name, creator, star times and preview sprite.
 * BaseSerializer serializes members by reflection. The overrides here store LevelSprite as a
 * Texture2DSerialized under "LevelImage" when writing, rebuild the sprite from it when reading,
 * and skip fields missing from the stored data. GenerateNewSO builds the runtime SO_Level from
 * these values.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using UnityEngine;

[Serializable]
public class LevelMetaData : BaseSerializer
{
    [OptionalField] public int Version = 0;
    
    public Sprite LevelSprite;
    [HideInInspector] public Texture2DSerialized LevelImage;
    
    public string LevelName = "### Level Name ###";
    public string CreatorName = "Unnamed";
    
    public float[] TimeForStars = new float[] {60f, 30f,  15f};

    [ReadOnly] public ulong _steamFileID = 0;

    [HideInInspector, Obsolete("We'll use steamfileID to make sure it's unique")] public string LevelID = System.Guid.NewGuid().ToString();

    [NonSerialized]
    public SO_Level SO_Level_Generated;
    

    public LevelMetaData() : base(){}
    public LevelMetaData(SerializationInfo info, StreamingContext context) : base(info, context){}

    /// <summary>
    /// Returns the name we'll use to save the level into it's local path
    /// </summary>
    public string GetFolderNameFromLevel()
    {
        // Splits the name on characters that are invalid in file names, drops empty pieces, joins
        // the rest with underscores and trims trailing dots. For example, "My:Level." becomes
        // "My_Level".
        return String.Join("_", LevelName.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries)).TrimEnd('.');
    }

    public string ExportString()
    {
        return $"Name: {LevelName}\nCreator: {CreatorName}\nVersion: {Version.ToString()}";
    }

    #region Sprite Serialize/Deserialize

    protected override void ReflectionParse(SerializationInfo info, System.Reflection.MemberInfo field)
    {
        if (field.Name == "LevelSprite")
        {
            // Data without an image leaves LevelSprite unset.
            if (!info.Contains("LevelImage")) return;
            LevelImage = info.GetValue("LevelImage", typeof(Texture2DSerialized)) as Texture2DSerialized;
            // The sprite covers the whole image, with its pivot at the bottom-left corner.
            LevelSprite = Sprite.Create(LevelImage, new Rect(0, 0, LevelImage.Width, LevelImage.Height),
                new Vector2(0, 0));
            return;
        }

        if (field.Name == "LevelImage")
        {
            // LevelImage is already read together with LevelSprite, so its own entry is skipped.
            return;
        }

        // Fields missing from the stored data keep their initializer values.
        if (info.Contains(field.Name))
        {
            base.ReflectionParse(info, field);
        }
    

        
    }

    protected override void ReflectionSerialize(SerializationInfo info, System.Reflection.MemberInfo field)
    {
        if (field.Name == "LevelSprite")
        {
            // A null sprite is still written, as a Texture2DSerialized built from null.
            LevelImage = new Texture2DSerialized(LevelSprite == null ? null : LevelSprite.texture);
            info.AddValue("LevelImage", LevelImage);
            return;
        }

        if (field.Name == "LevelImage")
        {
            return;
        }

        base.ReflectionSerialize(info, field);
    }
    #endregion

    public void GenerateNewSO()
    {
        SO_Level_Generated = ScriptableObject.CreateInstance<SO_Level>().PopulateWithMetaData(this);
    }
}
