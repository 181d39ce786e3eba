using Exil.Coeur;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine;

namespace Exil.Interface;

internal static partial class Textures
{
    /// <summary>
    /// Un sprite Unity tiré de pixels rangés de haut en bas. Unity veut les
    /// lignes de bas en haut : elles sont retournées. La texture et le sprite,
    /// avec ses bords de découpe, sont gardés par <see cref="TenueUnity"/>.
    /// </summary>
    private static Sprite Creer(Pixels p, string nom, Vector4 bords)
    {
        var tex = TenueUnity.Garder(new Texture2D(p.L, p.H, TextureFormat.RGBA32, false, false), "texture " + nom);
        tex.name = "Exil_" + nom;
        tex.filterMode = FilterMode.Bilinear;
        tex.wrapMode = TextureWrapMode.Clamp;
        tex.LoadRawTextureData((Il2CppStructArray<byte>)Png.Retourner(p));
        tex.Apply(false, false);
        var sprite = TenueUnity.Garder(
            Sprite.Create(tex, new Rect(0, 0, p.L, p.H), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, bords),
            "sprite " + nom);
        sprite.name = "Exil_" + nom;
        return sprite;
    }
}
