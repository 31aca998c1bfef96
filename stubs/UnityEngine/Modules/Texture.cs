// Stand-in for UnityEngine's textures and sprites: keep their size, format and the raw bytes they are given; nothing is uploaded or drawn.
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, ARGB32 = 5, DXT5 = 12, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        internal byte[] m_Data = new byte[0];
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Makes a new texture on every call, and release does nothing, whereas Unity may hand back
        /// one from its pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture { width = width, height = height };
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Texture2D : Texture
    {
        byte[] m_Data = new byte[0];
        readonly bool m_Mips;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            m_Mips = mipChain;
        }

        /// <summary>
        /// The format property keeps its default here, whereas Unity derives it from the graphics
        /// format.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
        {
            this.width = width;
            this.height = height;
            m_Mips = (flags & TextureCreationFlags.MipChain) != 0;
        }

        public TextureFormat format { get; }
        public int mipmapCount => m_Mips ? 1 + (int)System.Math.Log2(System.Math.Max(1, System.Math.Max(width, height))) : 1;
        public byte[] GetRawTextureData() => (byte[])m_Data.Clone();
        public void LoadRawTextureData(byte[] data) => m_Data = (byte[])data.Clone();
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        // Reads the bytes last blitted into the active render texture, unconverted.
        public void ReadPixels(Rect source, int destX, int destY) => m_Data = (byte[])(RenderTexture.active?.m_Data ?? m_Data).Clone();
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8 }

    [System.Flags]
    public enum TextureCreationFlags { None = 0, MipChain = 1 }
}
