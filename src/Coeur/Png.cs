/*
 * Decodes an 8-bit, non-interlaced RGB or RGBA PNG into top-down RGBA Pixels, and can flip those
 * rows bottom-up for Unity. Lire walks the chunks, keeps the IHDR fields and appends every IDAT
 * payload to one stream. It then inflates that stream with ZLibStream into one filter byte plus
 * the pixel bytes for each scanline. Each row is unfiltered against the previous rebuilt row,
 * which two swapped buffers hold. Each pixel is then widened to four bytes, with alpha 255 when
 * the source has none.
 */
using System.IO.Compression;

namespace Exil.Coeur;

/// <summary>
/// Lecture d'un PNG 8 bits, RGB ou RGBA, non entrelacé, en pixels RGBA.
/// </summary>
public static class Png
{
    public static Pixels Lire(byte[] png)
    {
        // Needs at least the 8-byte signature and a whole IHDR chunk: 8 header, 13 data and 4 CRC
        // bytes make 33. Only the first four signature bytes are compared.
        if (png.Length < 33 || png[0] != 137 || png[1] != 80 || png[2] != 78 || png[3] != 71)
            throw new InvalidDataException("pas un PNG");
        // Chunks begin right after the 8-byte signature.
        var i = 8;
        var l = 0;
        var h = 0;
        var p = 0;
        var c = 0;
        var entrelace = 0;
        using var idat = new MemoryStream();

        while (i + 8 <= png.Length)
        {
            // Big-endian chunk length; a value with the top bit set comes out negative and is
            // rejected below.
            var n = (png[i] << 24) | (png[i + 1] << 16) | (png[i + 2] << 8) | png[i + 3];
            var t = System.Text.Encoding.ASCII.GetString(png, i + 4, 4);
            var d = i + 8;
            if (n < 0 || d + n > png.Length) throw new InvalidDataException("bloc PNG tronqué");
            if (t == "IHDR")
            {
                l = (png[d] << 24) | (png[d + 1] << 16) | (png[d + 2] << 8) | png[d + 3];
                h = (png[d + 4] << 24) | (png[d + 5] << 16) | (png[d + 6] << 8) | png[d + 7];
                p = png[d + 8];
                c = png[d + 9];
                entrelace = png[d + 12];
            }
            else if (t == "IDAT") idat.Write(png, d, n);
            else if (t == "IEND") break;
            // Moves to the next chunk, past the data and its 4-byte CRC, which is skipped unread.
            i = d + n + 4;
        }
        // Only bit depth 8, colour type 6 (RGBA) or 2 (RGB), no interlace and sides from 1 to 4096
        // get through.
        if (p != 8 || (c != 6 && c != 2) || entrelace != 0 || l <= 0 || h <= 0
            || l > 4096 || h > 4096)
            throw new InvalidDataException($"PNG non pris en charge (profondeur {p}, type {c}, entrelacé {entrelace})");

        // Octets par pixel : 4 en RGBA, 3 en RGB.
        int voie = c == 6 ? 4 : 3;
        var rang = l * voie;
        // Each scanline is one filter-type byte followed by its pixel bytes; a 10-wide RGB image
        // gives 31 bytes per row.
        var brut = new byte[(rang + 1) * h];
        idat.Position = 0;
        using (var flux = new ZLibStream(idat, CompressionMode.Decompress))
        {
            var lu = 0;
            // Loops because one Read may return fewer bytes than asked; inflated data past the
            // expected size is ignored.
            while (lu < brut.Length)
            {
                var n = flux.Read(brut, lu, brut.Length - lu);
                if (n <= 0) break;
                lu += n;
            }
            if (lu < brut.Length) throw new InvalidDataException("PNG : données incomplètes");
        }

        // prec starts all zero, so the first row sees the bytes above it as 0.
        var prec = new byte[rang];
        var cur = new byte[rang];
        var px = new Pixels(l, h);
        for (var y = 0; y < h; y++)
        {
            var filtre = brut[y * (rang + 1)];
            for (var k = 0; k < rang; k++)
            {
                var brute = brut[y * (rang + 1) + 1 + k];
                // a is the same channel one pixel to the left, 0 for the first pixel; cc is the
                // same position in the row above.
                var a = k < voie ? 0 : cur[k - voie];
                var b = prec[k];
                var cc = k < voie ? 0 : prec[k - voie];
                int v;
                switch (filtre)
                {
                    case 0: v = brute; break;
                    case 1: v = brute + a; break;
                    case 2: v = brute + b; break;
                    // Average filter: the integer mean of left and above, so a=10 and b=5 add 7.
                    case 3: v = brute + ((a + b) / 2); break;
                    case 4: v = brute + Paeth(a, b, cc); break;
                    default: throw new InvalidDataException("PNG : filtre " + filtre);
                }
                // The byte cast keeps the sum modulo 256.
                cur[k] = (byte)v;
            }
            for (var x = 0; x < l; x++)
            {
                var d = (y * l + x) * 4;
                px.Rgba[d] = cur[x * voie];
                px.Rgba[d + 1] = cur[x * voie + 1];
                px.Rgba[d + 2] = cur[x * voie + 2];
                px.Rgba[d + 3] = voie == 4 ? cur[x * voie + 3] : (byte)255;
            }
            // The row just rebuilt becomes the row above for the next line.
            var tmp = prec;
            prec = cur;
            cur = tmp;
        }
        return px;
    }

    private static int Paeth(int a, int b, int c)
    {
        // Picks whichever of left, above or upper-left is closest to a+b-c, ties going to a, then
        // b. With a=10, b=20, c=15, p=15 and the distances are 5, 5, 0, so c wins.
        var p = a + b - c;
        var pa = Math.Abs(p - a);
        var pb = Math.Abs(p - b);
        var pc = Math.Abs(p - c);
        return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
    }

    /// <summary>Les lignes dans l'ordre inverse, du bas vers le haut, comme le veut Unity.</summary>
    public static byte[] Retourner(Pixels p)
    {
        var r = new byte[p.Rgba.Length];
        var l = p.L * 4;
        for (var y = 0; y < p.H; y++)
            Buffer.BlockCopy(p.Rgba, y * l, r, (p.H - 1 - y) * l, l);
        return r;
    }
}
