// Stand-in for the Unity engine API (assets: Texture, Texture2D, TextAsset, Material, Shader, AudioClip, Mesh, AnimationClip; data only, nothing drawn or heard), written for this game's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
        }

        // Pixels start white (a blank placeholder) until they are set.
        private Color[] Pixels
        {
            get
            {
                if (m_Pixels == null || m_Pixels.Length != width * height)
                {
                    m_Pixels = new Color[width * height];
                    for (int i = 0; i < m_Pixels.Length; i++)
                        m_Pixels[i] = Color.white;
                }
                return m_Pixels;
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])Pixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != width * height)
                throw new ArgumentException("SetPixels: array size does not match the texture size");
            m_Pixels = (Color[])colors.Clone();
        }

        // Nothing is uploaded anywhere: the pixels are already where they are read from.
        public void Apply()
        {
        }

        // Takes the size of a PNG, JPEG or GIF image; its pixels stay blank.
        internal bool LoadImage(byte[] data)
        {
            int w, h;
            if (!ImageSize.TryRead(data, out w, out h))
                return false;
            width = w;
            height = h;
            m_Pixels = null;
            return true;
        }

        // An RGBA PNG of the pixels (rows stored bottom-up, as the engine does).
        internal byte[] EncodeToPNG()
        {
            Color[] pixels = Pixels;
            byte[] raw = new byte[height * (1 + width * 4)];
            int o = 0;
            for (int row = height - 1; row >= 0; row--)
            {
                raw[o++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[row * width + x];
                    raw[o++] = c.r;
                    raw[o++] = c.g;
                    raw[o++] = c.b;
                    raw[o++] = c.a;
                }
            }
            byte[] compressed;
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZLibStream z = new ZLibStream(ms, CompressionLevel.Fastest))
                    z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                byte[] ihdr = new byte[13];
                WriteBE(ihdr, 0, width);
                WriteBE(ihdr, 4, height);
                ihdr[8] = 8;
                ihdr[9] = 6;
                WriteChunk(png, "IHDR", ihdr);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteBE(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        private static uint[] s_CrcTable;

        private static uint Crc(byte[] type, byte[] data)
        {
            if (s_CrcTable == null)
            {
                uint[] table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte[] part in new[] { type, data })
            {
                foreach (byte b in part)
                    crc = s_CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFFu;
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] len = new byte[4];
            WriteBE(len, 0, data.Length);
            byte[] t = Encoding.ASCII.GetBytes(type);
            byte[] crc = new byte[4];
            WriteBE(crc, 0, (int)Crc(t, data));
            s.Write(len, 0, 4);
            s.Write(t, 0, 4);
            s.Write(data, 0, data.Length);
            s.Write(crc, 0, 4);
        }
    }

    // Width and height from the header of a PNG, JPEG or GIF file.
    internal static class ImageSize
    {
        internal static bool TryRead(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null || d.Length < 24)
                return false;
            if (d[0] == 137 && d[1] == 80 && d[2] == 78 && d[3] == 71)
            {
                width = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
                height = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
                return width > 0 && height > 0;
            }
            if (d[0] == (byte)'G' && d[1] == (byte)'I' && d[2] == (byte)'F')
            {
                width = d[6] | (d[7] << 8);
                height = d[8] | (d[9] << 8);
                return width > 0 && height > 0;
            }
            if (d[0] == 0xFF && d[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < d.Length)
                {
                    if (d[i] != 0xFF)
                        return false;
                    byte marker = d[i + 1];
                    int length = (d[i + 2] << 8) | d[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = (d[i + 5] << 8) | d[i + 6];
                        width = (d[i + 7] << 8) | d[i + 8];
                        return width > 0 && height > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] m_Bytes;

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                // A UTF-8 byte order mark is not part of the text.
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public override string ToString()
        {
            return text;
        }
    }

    public sealed class Shader : Object
    {
        private Shader(string name)
        {
            this.name = name;
        }

        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        /// <summary>No shader is compiled; a named handle is kept per name.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            // Any non-empty name gives a shader here, even a name no shader has; Unity returns
            // null for a shader it cannot find.
            Shader s;
            if (!s_Shaders.TryGetValue(name, out s) || !s)
            {
                s = new Shader(name);
                s_Shaders[name] = s;
            }
            return s;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            m_Properties["_MainTex"] = null;
            m_Properties["_Color"] = Color.white;
            this.shader = shader;
        }

        public Material(Material source)
        {
            m_Properties["_MainTex"] = null;
            m_Properties["_Color"] = Color.white;
            shader = source.shader;
            renderQueue = source.renderQueue;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.m_Properties)
                m_Properties[p.Key] = p.Value;
        }

        public Shader shader { get; set; }

        public int renderQueue { get; set; } = -1;

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public bool HasProperty(string name)
        {
            // True here for _MainTex, _Color and any name set earlier, whatever the shader; Unity
            // asks the material's shader whether it declares that property.
            return m_Properties.ContainsKey(name);
        }

        public Texture GetTexture(string name)
        {
            object v;
            return m_Properties.TryGetValue(name, out v) ? v as Texture : null;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Properties[name] = value;
        }

        private Color GetColor(string name)
        {
            object v;
            return m_Properties.TryGetValue(name, out v) && v is Color c ? c : default(Color);
        }

        private void SetColor(string name, Color value)
        {
            m_Properties[name] = value;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_Properties[name + "_ST.offset"] = value;
        }
    }

    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; private set; }

        // The play time of a PCM WAV file from its header; other formats report 0.
        internal static float WavLength(byte[] d)
        {
            if (d == null || d.Length < 44 || Encoding.ASCII.GetString(d, 0, 4) != "RIFF" || Encoding.ASCII.GetString(d, 8, 4) != "WAVE")
                return 0f;
            int byteRate = 0;
            int i = 12;
            while (i + 8 <= d.Length)
            {
                string id = Encoding.ASCII.GetString(d, i, 4);
                int size = BitConverter.ToInt32(d, i + 4);
                if (id == "fmt " && i + 16 <= d.Length)
                    byteRate = BitConverter.ToInt32(d, i + 16);
                else if (id == "data")
                    return byteRate > 0 ? (float)size / byteRate : 0f;
                i += 8 + size + (size & 1);
            }
            return 0f;
        }
    }

    public sealed class Mesh : Object
    {
    }

    public sealed class AnimationClip : Object
    {
        // No clip data is loaded, so a clip has no length.
        internal float length { get; set; }
    }
}
