namespace Exil.Coeur;

/// <summary>Les pixels d'une image, en RGBA, de haut en bas.</summary>
public sealed class Pixels
{
    public readonly int L, H;
    public readonly byte[] Rgba;

    public Pixels(int l, int h, byte[]? rgba = null)
    {
        L = l;
        H = h;
        // A given array is kept without a length check.
        Rgba = rgba ?? new byte[l * h * 4];
    }
}
