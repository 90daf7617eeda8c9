// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity cannot run here): sizes and
// pixels held in memory; nothing is drawn. LoadImage reads a PNG's size from its header; EncodeToPNG
// writes the pixels as a PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public partial class Texture : Object
    {
        internal int m_width, m_height;
        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
    }

    public sealed partial class Texture2D : Texture
    {
        Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_width = width;
            m_height = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        // Pixels are made on first use (a new texture is transparent black).
        Color[] Pixels { get { return m_pixels ?? (m_pixels = new Color[m_width * m_height]); } }
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, m_width - 1); y = Mathf.Clamp(y, 0, m_height - 1); }
            else { x = ((x % m_width) + m_width) % m_width; y = ((y % m_height) + m_height) % m_height; }
            return y * m_width + x;
        }

        public Color GetPixel(int x, int y) { return m_width == 0 || m_height == 0 ? Color.clear : Pixels[Index(x, y)]; }
        public void SetPixel(int x, int y, Color color) { if (m_width > 0 && m_height > 0) { Pixels[Index(x, y)] = color; } }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) { for (int i = 0; i < blockWidth; i++) { block[j * blockWidth + i] = GetPixel(x + i, y + j); } }
            return block;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_width * m_height) { throw new ArgumentException("Texture2D.SetPixels: array size does not match the texture"); }
            m_pixels = (Color[])colors.Clone();
        }
        public Color32[] GetPixels32() { return Array.ConvertAll(Pixels, c => (Color32)c); }
        public void Apply() { }

        /// <summary>Copies a block of the screen into the texture: nothing is drawn here, so the screen reads black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x < m_width && y < m_height) { Pixels[y * m_width + x] = Color.black; }
                }
            }
        }

        /// <summary>The pixels as an 8-bit RGBA PNG (rows from the top, as the format stores them).</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = m_height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_width; x++) { Color32 c = Pixels[y * m_width + x]; raw.Write(new[] { c.r, c.g, c.b, c.a }, 0, 4); }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true)) { raw.Position = 0; raw.CopyTo(z); }
            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, m_width);
            WriteInt(header, 4, m_height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        /// <summary>Takes a PNG's size from its header (the pixels are not decoded); other data fails and leaves Unity's 8x8 stand-in image.</summary>
        public bool LoadImage(byte[] data)
        {
            m_pixels = null;
            byte[] png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            bool ok = data != null && data.Length >= 24;
            for (int i = 0; ok && i < png.Length; i++) { ok = data[i] == png[i]; }
            if (!ok) { m_width = m_height = 8; return false; }
            m_width = ReadInt(data, 16);
            m_height = ReadInt(data, 20);
            return true;
        }
        static int ReadInt(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }
        static void WriteInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

        // A PNG chunk: length, type, data, then the CRC-32 of type and data.
        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) { body[i] = (byte)type[i]; }
            Array.Copy(data, 0, body, 4, data.Length);
            var word = new byte[4];
            WriteInt(word, 0, data.Length);
            s.Write(word, 0, 4);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) { crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1; }
            }
            WriteInt(word, 0, (int)~crc);
            s.Write(word, 0, 4);
        }
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_width = width;
            m_height = height;
        }

        public UnityEngine.Rendering.TextureDimension dimension { get; set; } = UnityEngine.Rendering.TextureDimension.Tex2D;
        /// <summary>Nothing is drawn: the texture is always ready.</summary>
        public bool Create() { return true; }
        public void Release() { }
    }
}
