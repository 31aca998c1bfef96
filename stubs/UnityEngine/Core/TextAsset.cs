// Stand-in for UnityEngine.TextAsset: a text file asset.
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the text as UTF-8 bytes.
    /// </summary>
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text); }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }
}
