// Stand-in for the Unity engine: textures (Texture, Texture2D, RenderTexture with cube maps) holding pixels in memory.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, RFloat = 14 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    /// <summary>
    /// A texture's pixels, one layer per face (six for a cube map), rows from the bottom up.
    /// A layer that is null is uniform: every pixel is its fill colour (a blank texture costs nothing).
    /// </summary>
    public class Texture : Object
    {
        int widthValue, heightValue;
        Color[][] layers = new Color[1][];
        Color[] layerFill = new Color[1];

        public int width { get { return widthValue; } }
        public int height { get { return heightValue; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal int FaceCount { get { return layers.Length; } }

        internal void Allocate(int w, int h, int faces)
        {
            widthValue = Math.Max(0, w);
            heightValue = Math.Max(0, h);
            layers = new Color[faces][];
            layerFill = new Color[faces];
        }

        internal Color Pixel(int face, int x, int y)
        {
            if (widthValue == 0 || heightValue == 0) return Color.clear;
            x = Mathf.Clamp(x, 0, widthValue - 1);
            y = Mathf.Clamp(y, 0, heightValue - 1);
            Color[] p = layers[face];
            return p == null ? layerFill[face] : p[y * widthValue + x];
        }

        internal Color[] LayerForWrite(int face)
        {
            if (layers[face] == null)
            {
                var p = new Color[widthValue * heightValue];
                Color c = layerFill[face];
                for (int i = 0; i < p.Length; i++) p[i] = c;
                layers[face] = p;
            }
            return layers[face];
        }

        internal void FillLayer(int face, Color c)
        {
            layers[face] = null;
            layerFill[face] = c;
        }

        /// <summary>Copies the pixels of source into dest, layer by layer, scaled to the nearest pixel when the sizes differ.</summary>
        internal static void CopyPixels(Texture source, Texture dest)
        {
            for (int f = 0; f < dest.FaceCount; f++)
            {
                int sf = Math.Min(f, source.FaceCount - 1);
                Color[] src = source.layers[sf];
                if (src == null)
                {
                    dest.FillLayer(f, source.layerFill[sf]);
                    continue;
                }
                if (source.widthValue == dest.widthValue && source.heightValue == dest.heightValue)
                {
                    dest.layers[f] = (Color[])src.Clone();
                    continue;
                }
                Color[] dst = dest.LayerForWrite(f);
                for (int y = 0; y < dest.heightValue; y++)
                    for (int x = 0; x < dest.widthValue; x++)
                        dst[y * dest.widthValue + x] = source.Pixel(sf, x * source.widthValue / dest.widthValue, y * source.heightValue / dest.heightValue);
            }
        }
    }

    public class Texture2D : Texture
    {
        Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format is only recorded and mipmap is ignored. Pixels are kept as full float Color
        /// values, so an RGB24 texture reads back the alpha that was set and RGBA32 keeps values
        /// finer than 8 bits. Unity's RGB24 stores no alpha and reads back 1, and RGBA32 rounds
        /// each channel to a byte.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            Allocate(width, height, 1);
            this.format = format;
        }

        public TextureFormat format { get; private set; }

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            return y * width + x;
        }

        public Color GetPixel(int x, int y)
        {
            int i = Index(x, y);
            return Pixel(0, i % width, i / width);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            LayerForWrite(0)[y * width + x] = color;
        }

        public Color[] GetPixels() { return GetPixels(0, 0, width, height); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = Pixel(0, x + i, y + j);
            return result;
        }

        public Color32[] GetPixels32()
        {
            Color[] p = GetPixels();
            var result = new Color32[p.Length];
            for (int i = 0; i < p.Length; i++) result[i] = p[i];
            return result;
        }

        public void SetPixels(Color[] colors) { SetPixels(0, 0, width, height, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            Color[] p = LayerForWrite(0);
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                {
                    int px = x + i, py = y + j;
                    if (px >= 0 && py >= 0 && px < width && py < height) p[py * width + px] = colors[j * blockWidth + i];
                }
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < width * height) throw new ArgumentException("Array size must be at least width*height");
            Color[] p = LayerForWrite(0);
            for (int i = 0; i < p.Length; i++) p[i] = colors[i];
        }

        /// <summary>Changes the size; as in the engine, the old pixels are not kept.</summary>
        public bool Resize(int width, int height) { return Resize(width, height, format, true); }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            Allocate(width, height, 1);
            this.format = format;
            return true;
        }

        /// <summary>
        /// Does nothing here, since reads come straight from the kept pixels; in Unity, Apply
        /// uploads changes made with SetPixel or SetPixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Copies a block of the active render texture (the screen, blank, when none is active) to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture from = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            Color[] p = LayerForWrite(0);
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    p[dy * width + dx] = from != null ? from.Pixel(Math.Min(Graphics.activeFace, from.FaceCount - 1), sx + i, sy + j) : Color.clear;
                }
        }

        public byte[] EncodeToPNG()
        {
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = Pixel(0, x, y);
                    int at = ((height - 1 - y) * width + x) * 4;
                    rgba[at] = c.r; rgba[at + 1] = c.g; rgba[at + 2] = c.b; rgba[at + 3] = c.a;
                }
            return Png.Encode(width, height, rgba);
        }
    }

    public class RenderTexture : Texture
    {
        bool created, cubemap;

        RenderTexture() : this(256, 256, 0) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            Allocate(width, height, 1);
            this.depth = depth;
            this.format = format;
        }

        static RenderTexture activeValue;

        /// <summary>The render target; setting it directly targets its first face.</summary>
        public static RenderTexture active
        {
            get { return activeValue; }
            set { activeValue = value; Graphics.activeFace = 0; }
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool isPowerOfTwo { get; set; }
        public bool useMipMap { get; set; }
        public bool generateMips { get; set; } = true;
        /// <summary>A cube map holds six faces of width by height pixels.</summary>
        public bool isCubemap
        {
            get { return cubemap; }
            set { cubemap = value; Allocate(width, height, value ? 6 : 1); }
        }

        /// <summary>
        /// Only sets the flag that IsCreated reads, as the pixels already exist from construction;
        /// Unity allocates the GPU surface here.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() { created = false; Allocate(width, height, FaceCount); }
        public bool IsCreated() { return created; }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        /// <summary>
        /// Builds a new texture on every call, whereas Unity hands out a released pooled texture
        /// with matching settings when one exists. ReleaseTemporary here only releases it, with no
        /// pool to return it to.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            rt.Create();
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) temp.Release();
        }

        static void ResetStatics() { activeValue = null; }
    }
}
