// Stand-in for Unity's textures (UnityEngine.Texture, Texture2D, RenderTexture, Graphics.Blit,
// Sprite): each texture holds real RGBA pixels, rows from the bottom up as in Unity, so that a
// Blit into a RenderTexture and a ReadPixels back really copy them.
using System;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        /// <summary>Les pixels, ligne du bas d'abord (stand-in only).</summary>
        internal Color32[] pixels;

        protected Texture(int largeur, int hauteur)
        {
            width = largeur;
            height = hauteur;
            pixels = new Color32[largeur * hauteur];
        }

        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : base(width, height) { }
        /// <summary>
        /// Format, mip chain and linear flag are ignored; Unity stores pixels in textureFormat.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : base(width, height) { }

        /// <summary>Octets RGBA bruts, ligne du bas d'abord.</summary>
        public void LoadRawTextureData(byte[] data)
        {
            // Always reads four RGBA bytes per pixel, whatever the format, unlike Unity.
            if (data == null || data.Length < pixels.Length * 4)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
        }

        public void LoadRawTextureData(Il2CppStructArray<byte> data) => LoadRawTextureData((byte[])data);

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("SetPixels32: wrong array size.");
            Array.Copy(colors, pixels, pixels.Length);
        }

        public Il2CppStructArray<Color32> GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>Lit un rectangle de <see cref="RenderTexture.active"/> (origine en bas à gauche).</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            // Throws without an active RenderTexture; Unity then reads the screen.
            if (rt == null) throw new InvalidOperationException("ReadPixels: no active RenderTexture.");
            int x0 = (int)source.x, y0 = (int)source.y, l = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < l; i++)
                {
                    int sx = x0 + i, sy = y0 + j, dx = destX + i, dy = destY + j;
                    if (sx < 0 || sy < 0 || sx >= rt.width || sy >= rt.height || dx >= width || dy >= height) continue;
                    pixels[dy * width + dx] = rt.pixels[sy * rt.width + sx];
                }
        }

        /// <summary>
        /// No-op: Blit sees pixel changes even without Apply, unlike Unity.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : base(width, height) { }

        public static RenderTexture active { get; set; }

        /// <summary>
        /// No pooling, and format and readWrite are ignored, so no sRGB conversion happens, unlike
        /// Unity.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) =>
            new RenderTexture(width, height, depthBuffer);

        public static void ReleaseTemporary(RenderTexture temp) => Destroy(temp);
    }

    public static class Graphics
    {
        /// <summary>Copie la source dans la cible, au plus proche pixel si les tailles diffèrent.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            // Takes the nearest pixel whatever filterMode is, and leaves active unchanged, unlike
            // Unity's Blit, which makes dest active.
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                {
                    int sx = Math.Min(source.width - 1, x * source.width / dest.width);
                    int sy = Math.Min(source.height - 1, y * source.height / dest.height);
                    dest.pixels[y * dest.width + x] = source.pixels[sy * source.width + sx];
                }
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        /// <summary>Bordures de découpe : gauche, bas, droite, haut.</summary>
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            return new Sprite { texture = texture, border = border };
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
    }
}
