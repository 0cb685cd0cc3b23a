// Stand-in for part of the game engine (UnityEngine): textures, render textures and sprites.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, ARGB32, RGB24, RG16, RGBAHalf, RGBAFloat, DXT1, DXT5 }

    public enum RenderTextureFormat { Default, ARGB32, ARGBHalf, ARGBFloat, RG16, RGFloat, RHalf, R8, R16, RInt }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
    }

    public class Texture2D : Texture
    {
        Color[] pixels;
        readonly bool mipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
            format = textureFormat;
            this.mipChain = mipChain;
            pixels = new Color[this.width * this.height];
        }

        public TextureFormat format { get; private set; }

        public int mipmapCount
        {
            get
            {
                int n = 1;
                for (int s = Math.Max(width, height); mipChain && s > 1; s >>= 1)
                {
                    n++;
                }
                return n;
            }
        }

        bool EightBit => format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.RGB24 || format == TextureFormat.RG16;

        Color Store(Color c)
        {
            if (!EightBit)
            {
                return c;
            }
            float Q(float v) => Mathf.Round(Mathf.Clamp01(v) * 255f) / 255f;
            return new Color(Q(c.r), Q(c.g), Q(c.b), format == TextureFormat.RGB24 ? 1f : Q(c.a));
        }

        /// <summary>
        /// Unity clamps or repeats out-of-range coordinates according to wrapMode; this stub always
        /// clamps, so x = -1 on a 4-wide texture reads column 0.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = Store(color);
            }
        }

        public Color[] GetPixels() => GetPixels(0);

        public Color[] GetPixels(int miplevel)
        {
            int mw = Math.Max(1, width >> miplevel), mh = Math.Max(1, height >> miplevel);
            return GetPixels(0, 0, mw, mh, miplevel);
        }

        /// <summary>
        /// Unity reads the mip levels stored by Apply; this stub box-averages level 0 on every
        /// call, so a 4x4 texture at level 1 gives a 2x2 result whose pixels each average a 2x2
        /// block, and mip data reflects SetPixel at once.
        /// </summary>
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel = 0)
        {
            int mw = Math.Max(1, width >> miplevel), mh = Math.Max(1, height >> miplevel);
            int sx = Math.Max(1, width / mw), sy = Math.Max(1, height / mh);
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    var sum = new Color(0f, 0f, 0f, 0f);
                    int px = Math.Min(x + i, mw - 1) * sx, py = Math.Min(y + j, mh - 1) * sy;
                    for (int b = 0; b < sy; b++)
                    {
                        for (int a = 0; a < sx; a++)
                        {
                            sum += GetPixel(px + a, py + b);
                        }
                    }
                    r[j * blockWidth + i] = sum / (sx * sy);
                }
            }
            return r;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length && i < colors.Length; i++)
            {
                pixels[i] = Store(colors[i]);
            }
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here and can make them unreadable; this stub does
        /// nothing, so both arguments are ignored and pixel reads keep working.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        // Block compression: DXT1 without alpha, DXT5 with it; pixels stay readable.
        public void Compress(bool highQuality)
        {
            format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5;
        }

        /// <summary>
        /// Unity copies real pixels from the active render target; this stub fills the area with
        /// the single contents colour of RenderTexture.active, or with opaque black when none is
        /// active.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var c = RenderTexture.active != null ? RenderTexture.active.contents : new Color(0f, 0f, 0f, 1f);
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            try
            {
                using (var bmp = new Bitmap(new MemoryStream(data)))
                {
                    width = bmp.Width;
                    height = bmp.Height;
                    format = TextureFormat.RGBA32;
                    pixels = new Color[width * height];
                    var raw = new byte[width * height * 4];
                    var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                    for (int y = 0; y < height; y++)
                    {
                        Marshal.Copy(bd.Scan0 + y * bd.Stride, raw, y * width * 4, width * 4);
                    }
                    bmp.UnlockBits(bd);
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            int o = ((height - 1 - y) * width + x) * 4;
                            pixels[y * width + x] = new Color32(raw[o + 2], raw[o + 1], raw[o], raw[o + 3]);
                        }
                    }
                    return true;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        public byte[] EncodeToPNG()
        {
            using (var bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                var raw = new byte[width * height * 4];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        int o = ((height - 1 - y) * width + x) * 4;
                        raw[o] = c.b;
                        raw[o + 1] = c.g;
                        raw[o + 2] = c.r;
                        raw[o + 3] = c.a;
                    }
                }
                var bd = bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(raw, y * width * 4, bd.Scan0 + y * bd.Stride, width * 4);
                }
                bmp.UnlockBits(bd);
                var ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }

    public sealed class Texture2DArray : Texture
    {
    }

    public sealed class Cubemap : Texture
    {
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            this.width = height = Math.Max(1, width);
            dimension = TextureDimension.Cube;
        }
    }

    public class RenderTexture : Texture
    {
        internal Color contents = new Color(0f, 0f, 0f, 0f);
        bool created;

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format == RenderTextureFormat.Default ? RenderTextureFormat.ARGB32 : format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int volumeDepth { get; set; } = 1;
        public bool enableRandomWrite { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;

        /// <summary>
        /// Unity allocates the GPU texture here; this stub only sets a flag, and GenerateMips and
        /// DiscardContents below do nothing.
        /// </summary>
        public bool Create() => created = true;

        public bool IsCreated() => created;

        public void Release()
        {
            created = false;
            contents = new Color(0f, 0f, 0f, 0f);
        }

        public void GenerateMips()
        {
        }

        public void DiscardContents()
        {
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
        }
    }
}
