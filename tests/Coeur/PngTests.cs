/*
 * Checks the Png reader against images built in memory by a small encoder. The encoder applies a
 * chosen row filter to each row, compresses the result with zlib and splits the data over two IDAT
 * chunks. Lire must return the width, the height and RGBA bytes identical to the source pixels,
 * and Retourner must reverse the row order. Unsupported or malformed input must raise
 * InvalidDataException.
 */
using System.IO.Compression;
using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

public class PngTests
{
    /// <summary>Un PNG fait main : chaque ligne filtrée par le filtre donné (CRC laissés à zéro, Png ne les lit pas).</summary>
    private static byte[] Fabriquer(int l, int h, int voie, byte[] px, int[] filtres,
        int profondeur = 8, int entrelace = 0)
    {
        // Bytes per row. Filters work byte by byte, and the left neighbour is one pixel, or voie
        // bytes, back.
        var rang = l * voie;
        var brut = new MemoryStream();
        for (var y = 0; y < h; y++)
        {
            var f = filtres[y % filtres.Length];
            brut.WriteByte((byte)f);
            for (var k = 0; k < rang; k++)
            {
                // Positions left of the first pixel or above the first row read as 0, as the PNG
                // filters require.
                int P(int yy, int kk) => yy < 0 || kk < 0 ? 0 : px[yy * rang + kk];
                int a = P(y, k - voie), b = P(y - 1, k), c = P(y - 1, k - voie);
                var p = a + b - c;
                // Ties go to a, then to b, which is the order the Paeth predictor needs for the
                // decoder to rebuild the same value.
                var paeth = Math.Abs(p - a) <= Math.Abs(p - b) && Math.Abs(p - a) <= Math.Abs(p - c) ? a
                    : Math.Abs(p - b) <= Math.Abs(p - c) ? b : c;
                var pred = f switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => paeth, _ => 0 };
                // The byte cast wraps the difference modulo 256, matching the decoder's modulo
                // addition.
                brut.WriteByte((byte)(px[y * rang + k] - pred));
            }
        }
        var z = new MemoryStream();
        // leaveOpen keeps z readable after the zlib stream is disposed, and disposing it flushes
        // the compressed data.
        using (var zl = new ZLibStream(z, CompressionLevel.Optimal, true)) zl.Write(brut.ToArray());

        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        void Bloc(string type, byte[] d)
        {
            // The chunk length is written big-endian.
            png.Write(new[] { (byte)(d.Length >> 24), (byte)(d.Length >> 16), (byte)(d.Length >> 8), (byte)d.Length });
            png.Write(System.Text.Encoding.ASCII.GetBytes(type));
            png.Write(d);
            png.Write(new byte[4]);
        }
        // Width and height fill only their low byte, so sizes are limited to 255. The colour type
        // is 6 for four channels and 2 for three.
        Bloc("IHDR", new byte[] { 0, 0, 0, (byte)l, 0, 0, 0, (byte)h, (byte)profondeur, (byte)(voie == 4 ? 6 : 2), 0, 0, (byte)entrelace });
        // Les données coupées en deux IDAT, que Png doit recoller.
        var donnees = z.ToArray();
        Bloc("IDAT", donnees[..(donnees.Length / 2)]);
        Bloc("IDAT", donnees[(donnees.Length / 2)..]);
        Bloc("IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static byte[] Hasard(int n, int graine)
    {
        var r = new byte[n];
        new Random(graine).NextBytes(r);
        return r;
    }

    [Fact]
    public void LitLeRgbEnOpaque()
    {
        var px = Hasard(3 * 2 * 3, 1);
        // With three channels, each pixel gains an opaque alpha of 255.
        var p = Png.Lire(Fabriquer(3, 2, 3, px, new[] { 0 }));
        Assert.Equal((3, 2), (p.L, p.H));
        for (var i = 0; i < 6; i++)
        {
            Assert.Equal(px[(i * 3)..(i * 3 + 3)], p.Rgba[(i * 4)..(i * 4 + 3)]);
            Assert.Equal(255, p.Rgba[i * 4 + 3]);
        }
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    public void LitLeRgbaAvecChaqueFiltre(int filtre)
    {
        var px = Hasard(5 * 4 * 4, filtre + 10);
        // Rows use filtre, none, filtre and Paeth, so each filter is decoded both after and before
        // rows filtered differently.
        var p = Png.Lire(Fabriquer(5, 4, 4, px, new[] { filtre, 0, filtre, 4 }));
        Assert.Equal(px, p.Rgba);
        // Twenty bytes are one row of five RGBA pixels, so the last source row must come first
        // once the image is flipped.
        Assert.Equal(px[^20..], Png.Retourner(p)[..20]);
    }

    [Fact]
    public void RefuseCeQuIlNeSaitPasLire()
    {
        var px = Hasard(2 * 2 * 4, 3);
        // Forty zero bytes carry no signature.
        Assert.Throws<InvalidDataException>(() => Png.Lire(new byte[40]));
        Assert.Throws<InvalidDataException>(() => Png.Lire(Fabriquer(2, 2, 4, px, new[] { 0 }, profondeur: 16)));
        Assert.Throws<InvalidDataException>(() => Png.Lire(Fabriquer(2, 2, 4, px, new[] { 0 }, entrelace: 1)));
        Assert.Throws<InvalidDataException>(() => Png.Lire(Fabriquer(2, 2, 4, px, new[] { 5 })));
        // Cut at 40 bytes: the signature and the IHDR chunk take 33, which leaves the first IDAT
        // chunk truncated.
        Assert.Throws<InvalidDataException>(() => Png.Lire(Fabriquer(2, 2, 4, px, new[] { 0 })[..40]));
        // Un IHDR qui annonce plus de lignes que les données n'en portent.
        var court = Fabriquer(2, 2, 4, px, new[] { 0 });
        // The first 8 bytes are the signature and the next 8 are the IHDR length and type. Byte 7
        // of the IHDR data is the low byte of the height, now set to 9 while only 2 rows are
        // encoded.
        court[8 + 8 + 7] = 9;
        Assert.Throws<InvalidDataException>(() => Png.Lire(court));
    }
}
