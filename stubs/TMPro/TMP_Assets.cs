// Stand-in for TMPro font and sprite assets and the TextCore glyph types they hold: assets that keep their names and tables; no atlas is drawn.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;

namespace UnityEngine.TextCore
{
    [System.Serializable] public struct GlyphMetrics { }
    [System.Serializable] public struct GlyphRect { }

    [System.Serializable]
    public class Glyph
    {
        public uint index { get; set; }
        public GlyphMetrics metrics { get; set; }
        public GlyphRect glyphRect { get; set; }
        public float scale { get; set; } = 1f;
        public int atlasIndex { get; set; }
    }
}

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    [System.Serializable]
    public class TMP_SpriteGlyph : Glyph
    {
        public TMP_SpriteGlyph(uint index, GlyphMetrics metrics, GlyphRect glyphRect, float scale, int atlasIndex)
        {
            this.index = index;
            this.metrics = metrics;
            this.glyphRect = glyphRect;
            this.scale = scale;
            this.atlasIndex = atlasIndex;
        }
    }

    [System.Serializable]
    public class TMP_SpriteCharacter
    {
        public TMP_SpriteCharacter() { }
        public TMP_SpriteCharacter(uint unicode, TMP_SpriteGlyph glyph)
        {
            this.unicode = unicode;
            this.glyph = glyph;
            glyphIndex = glyph.index;
        }

        public string name { get; set; }
        public uint unicode { get; set; }
        public uint glyphIndex { get; set; }
        public Glyph glyph { get; set; }
        public float scale { get; set; } = 1f;
    }

    public class TMP_SpriteAsset : ScriptableObject
    {
        public List<TMP_SpriteAsset> fallbackSpriteAssets = new List<TMP_SpriteAsset>();
        public List<TMP_SpriteCharacter> spriteCharacterTable { get; set; } = new List<TMP_SpriteCharacter>();

        // Names are looked up from the table as it stands: there is no lookup cache to rebuild.
        public void UpdateLookupTables() { }
    }
}
