// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, ImageConversion and texture enums: real RGBA32 pixels, PNG/JPEG through StbImageSharp.
using System;
using System.IO;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8A8_SRGB = 4,
        R8G8B8A8_UNorm = 8,
        B8G8R8A8_SRGB = 56,
        B8G8R8A8_UNorm = 60
    }

    [Flags]
    public enum TextureCreationFlags
    {
        None = 0,
        MipChain = 1
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        DXT5 = 12,
        BGRA32 = 14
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
        internal int w, h;

        public virtual int width { get => w; set => throw new NotSupportedException("Texture size is fixed at creation."); }
        public virtual int height { get => h; set => throw new NotSupportedException("Texture size is fixed at creation."); }
        public GraphicsFormat graphicsFormat { get; set; } = GraphicsFormat.R8G8B8A8_UNorm;
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels are stored bottom row first, as the engine's GetPixels32 returns them.</summary>
    public class Texture2D : Texture
    {
        internal Color32[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Reinitialize(width, height);
        }

        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags)
        {
            this.format = TextureFormat.RGBA32;
            graphicsFormat = format;
            Reinitialize(width, height);
        }

        public TextureFormat format { get; private set; }
        /// <summary>
        /// Always true here, whereas in Unity a texture can be non-readable, for example after
        /// Apply with makeNoLongerReadable set.
        /// </summary>
        public bool isReadable => true;

        public bool Reinitialize(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color32[width * height];
            return true;
        }

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            return Reinitialize(width, height);
        }

        /// <summary>
        /// miplevel is ignored and the full-size pixels are returned, whereas Unity returns the
        /// pixels of the requested mip level.
        /// </summary>
        public Color32[] GetPixels32(int miplevel = 0) => (Color32[])pixels.Clone();

        /// <summary>Copies a pixel rect (bottom-left origin) of RenderTexture.active to (destX, destY), clipped to both.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            var src = rt.Pixels;
            int sx0 = (int)source.x, sy0 = (int)source.y;
            for (int y = 0; y < (int)source.height; y++)
            {
                int sy = sy0 + y, dy = destY + y;
                if (sy < 0 || sy >= rt.height || dy < 0 || dy >= h) continue;
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = sx0 + x, dx = destX + x;
                    if (sx >= 0 && sx < rt.width && dx >= 0 && dx < w) pixels[dy * w + dx] = src[sy * rt.width + sx];
                }
            }
        }

        /// <summary>
        /// Does nothing and ignores makeNoLongerReadable, whereas Unity uploads the pixels to the
        /// GPU and can drop the CPU copy.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// Leaves format and pixels unchanged, whereas Unity converts the texture to a compressed
        /// format.
        /// </summary>
        public void Compress(bool highQuality) { }

        /// <summary>Pixels from encoded PNG/JPEG bytes (top row first in the file), or null when they can't be decoded.</summary>
        internal static Color32[] Decode(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length == 0) return null;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return null;
            }
            if (image?.Data == null) return null;
            width = image.Width;
            height = image.Height;
            var result = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                int src = (height - 1 - y) * width * 4;
                for (int x = 0; x < width; x++, src += 4)
                    result[y * width + x] = new Color32(image.Data[src], image.Data[src + 1], image.Data[src + 2], image.Data[src + 3]);
            }
            return result;
        }

        internal void SetDecoded(Color32[] decoded, int width, int height)
        {
            w = width;
            h = height;
            pixels = decoded;
            format = TextureFormat.RGBA32;
        }
    }

    public static class ImageConversion
    {
        /// <summary>Replaces size and pixels with the decoded image; false (texture unchanged) when the bytes are no PNG/JPEG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            var decoded = Texture2D.Decode(data, out int width, out int height);
            if (decoded == null) return false;
            tex.SetDecoded(decoded, width, height);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var rgba = new byte[w * h * 4];
            for (int y = 0; y < h; y++)
            {
                int dst = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++, dst += 4)
                {
                    var c = tex.pixels[y * w + x];
                    rgba[dst] = c.r;
                    rgba[dst + 1] = c.g;
                    rgba[dst + 2] = c.b;
                    rgba[dst + 3] = c.a;
                }
            }
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(rgba, w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    /// <summary>A render target holding a Color32 buffer (bottom row first) that command buffers draw into.</summary>
    public class RenderTexture : Texture
    {
        private Color32[] _pixels;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, GraphicsFormat.R8G8B8A8_UNorm) { }

        public RenderTexture(int width, int height, int depth, GraphicsFormat format)
        {
            w = width;
            h = height;
            this.depth = depth;
            graphicsFormat = format;
        }

        public static RenderTexture active { get; set; }

        public override int width { get => w; set { w = value; _pixels = null; } }
        public override int height { get => h; set { h = value; _pixels = null; } }
        public int depth { get; set; }

        internal Color32[] Pixels => _pixels ??= new Color32[w * h];

        /// <summary>
        /// Always allocates a new texture, whereas Unity reuses pooled temporaries that match in
        /// size and format; ReleaseTemporary below only frees the pixels.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0) => new RenderTexture(width, height, depthBuffer);

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format)
            => new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp) => temp?.Release();

        public bool Create()
        {
            _ = Pixels;
            return true;
        }

        public bool IsCreated() => _pixels != null;
        public void Release() => _pixels = null;
    }
}
