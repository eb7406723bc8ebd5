// Stand-in for UnityEngine's Texture, Texture2D and their enums (Unity engine): CPU-side pixel buffers (Color32, bottom-up rows), PNG/JPEG loading.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        BGRA32 = 14
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public class Texture : Object
    {
        protected int m_Width;
        protected int m_Height;

        public virtual int width
        {
            get { return m_Width; }
            set { m_Width = value; }
        }

        public virtual int height
        {
            get { return m_Height; }
            set { m_Height = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// mipChain is ignored, so no mip levels exist; Unity would allocate them.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            m_Width = Math.Max(width, 0);
            m_Height = Math.Max(height, 0);
            pixels = new Color32[m_Width * m_Height];
        }

        public TextureFormat format { get; private set; }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            Array.Copy(colors, pixels, pixels.Length);
        }

        /// <summary>
        /// Both overloads do nothing, unlike Unity, which uploads the pixels to the GPU; here the
        /// buffer itself is the texture's only copy.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
        }

        // Unity's ImageConversion.LoadImage: replaces size and contents with the decoded PNG/JPEG; false when the bytes can't be decoded.
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            int decodedWidth;
            int decodedHeight;
            Color32[] decoded;
            if (!ImageDecoding.TryDecode(data, out decodedWidth, out decodedHeight, out decoded))
            {
                return false;
            }
            // markNonReadable is ignored, so the pixels stay readable; Unity frees the CPU-side
            // copy when it is true.
            format = TextureFormat.RGBA32;
            m_Width = decodedWidth;
            m_Height = decodedHeight;
            pixels = decoded;
            return true;
        }

        // Raw bytes in the texture's format, rows bottom-up.
        public void LoadRawTextureData(byte[] data)
        {
            int bytesPerPixel = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 ? 1 : 4;
            if (data == null || data.Length < pixels.Length * bytesPerPixel)
            {
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            }
            for (int i = 0, offset = 0; i < pixels.Length; i++, offset += bytesPerPixel)
            {
                switch (format)
                {
                    case TextureFormat.Alpha8:
                        pixels[i] = new Color32(255, 255, 255, data[offset]);
                        break;
                    case TextureFormat.RGB24:
                        pixels[i] = new Color32(data[offset], data[offset + 1], data[offset + 2], 255);
                        break;
                    case TextureFormat.ARGB32:
                        pixels[i] = new Color32(data[offset + 1], data[offset + 2], data[offset + 3], data[offset]);
                        break;
                    case TextureFormat.BGRA32:
                        pixels[i] = new Color32(data[offset + 2], data[offset + 1], data[offset], data[offset + 3]);
                        break;
                    default:
                        pixels[i] = new Color32(data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
                        break;
                }
            }
        }
    }
}
