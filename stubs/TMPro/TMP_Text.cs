// Stand-in for TMPro text components (TMP_Text, TextMeshProUGUI, TextMeshPro) and their text info: the text is parsed for rich-text tags and links; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    [Flags]
    public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Colors32 = 16 }

    public struct TMP_CharacterInfo
    {
        public bool isVisible;
        public int vertexIndex, materialReferenceIndex, pageNumber;
    }

    public struct TMP_LinkInfo
    {
        internal string m_LinkID;
        public int linkTextfirstCharacterIndex, linkTextLength;
        public string GetLinkID() => m_LinkID;
    }

    public struct TMP_PageInfo
    {
        public int firstCharacterIndex, lastCharacterIndex;
    }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
        public Color32[] colors32;
    }

    public class TMP_TextInfo
    {
        internal string m_Source;
        public int characterCount, linkCount, pageCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[1];
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_PageInfo[] pageInfo = new TMP_PageInfo[1];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[1];

        public TMP_MeshInfo[] CopyMeshInfoVertexData() => Array.ConvertAll(meshInfo, m => new TMP_MeshInfo { vertices = (Vector3[])m.vertices?.Clone(), colors32 = (Color32[])m.colors32?.Clone() });
    }

    public class FastAction<A>
    {
        readonly List<Action<A>> m_Delegates = new List<Action<A>>();
        public void Add(Action<A> rhs) { if (!m_Delegates.Contains(rhs)) m_Delegates.Add(rhs); }
        public void Remove(Action<A> rhs) => m_Delegates.Remove(rhs);
        public void Call(A param) { foreach (Action<A> d in m_Delegates.ToArray()) d(param); }
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<UnityEngine.Object> TEXT_CHANGED_EVENT = new FastAction<UnityEngine.Object>();
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();

        public virtual string text { get; set; } = "";

        public TMP_FontAsset font { get; set; }
        public TMP_SpriteAsset spriteAsset { get; set; }
        public int maxVisibleCharacters { get; set; } = 99999;
        public int pageToDisplay { get; set; } = 1;
        public float alpha { get => color.a; set { Color c = color; c.a = value; color = c; } }

        // The text info of the last mesh; with no renderer, the text is laid out when it is read.
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_TextInfo.m_Source != text) ForceMeshUpdate();
                return m_TextInfo;
            }
        }

        // Takes out the rich-text tags: a sprite counts as one character, a link records the characters it spans.
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_TextInfo.m_Source = text;
            var chars = new List<char>();
            var links = new List<TMP_LinkInfo>();
            string s = text ?? "";
            for (int i = 0; i < s.Length; i++)
            {
                int end = s[i] == '<' ? s.IndexOf('>', i) : -1;
                if (end > i + 1)
                {
                    string tag = s.Substring(i + 1, end - i - 1);
                    // Every well-formed tag is dropped here, even one TMP does not know and would
                    // show as plain text.
                    if (tag.IndexOf('<') < 0)
                    {
                        if (tag.StartsWith("sprite")) chars.Add('\u200B');
                        else if (tag.StartsWith("link=")) links.Add(new TMP_LinkInfo { m_LinkID = tag.Substring(5).Trim('"', '\''), linkTextfirstCharacterIndex = chars.Count });
                        else if (tag == "/link" && links.Count > 0)
                        {
                            TMP_LinkInfo l = links[links.Count - 1];
                            l.linkTextLength = chars.Count - l.linkTextfirstCharacterIndex;
                            links[links.Count - 1] = l;
                        }
                        i = end;
                        continue;
                    }
                }
                chars.Add(s[i]);
            }
            int n = chars.Count;
            var info = new TMP_CharacterInfo[n + 1];
            for (int i = 0; i < n; i++)
                info[i] = new TMP_CharacterInfo { isVisible = !char.IsWhiteSpace(chars[i]), vertexIndex = 4 * i };
            Color32[] colors = new Color32[4 * (n + 1)];
            for (int i = 0; i < colors.Length; i++) colors[i] = color;
            m_TextInfo.characterCount = n;
            m_TextInfo.characterInfo = info;
            m_TextInfo.linkCount = links.Count;
            m_TextInfo.linkInfo = links.ToArray();
            // This stub always makes a single page, unlike TMP, which splits the text into pages
            // under the Page overflow mode or page tags.
            m_TextInfo.pageCount = 1;
            m_TextInfo.pageInfo = new[] { new TMP_PageInfo { lastCharacterIndex = n - 1 } };
            // The vertices all stay at zero because nothing is laid out here, unlike TMP, whose
            // mesh holds a positioned quad for each visible character.
            m_TextInfo.meshInfo = new[] { new TMP_MeshInfo { vertices = new Vector3[colors.Length], colors32 = colors } };
            TMPro_EventManager.TEXT_CHANGED_EVENT.Call(this);
        }

        // The mesh is not drawn: the vertex data stays as the caller changed it.
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
