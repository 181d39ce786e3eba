/*
 * Tests Empreintes: a 64-byte fingerprint of an image (4 × 4 cells of mean RGBA), read from hex
 * and compared by distance. It also tests a vote over images read back beside their expected
 * fingerprints, which picks the flip and colour read that undo a damaged copy. GarderLignes keeps
 * chosen row ranges.
 */
using Exil.Coeur;
using Xunit;
using static Exil.Coeur.Empreintes;

namespace Exil.Tests.Coeur;

public class EmpreintesTests
{
    // L'empreinte de la fiche « fenetre » de Textures.Fiches.
    private const string Fenetre = "09090bd3080809ea08080aea0a0a0cc40c0c0fe60b0a0dff0b0a0dff0c0c0fd6101013e60c0b0eff0c0b0eff101013d6060607bb050506d0050506d0050506ae";

    /// <summary>Un dessin inventé, coloré et sans symétrie haut-bas.</summary>
    private static Pixels Dessin(int l, int h, int graine)
    {
        var p = new Pixels(l, h);
        for (var y = 0; y < h; y++)
        for (var x = 0; x < l; x++)
        {
            var i = (y * l + x) * 4;
            // Red and blue follow the row and alpha is 255 only in the first third of rows; green
            // follows column and seed.
            p.Rgba[i] = (byte)(40 + 200 * y / h);
            p.Rgba[i + 1] = (byte)((x * 7 + graine * 31) % 256);
            p.Rgba[i + 2] = (byte)(230 - 180 * y / h + graine);
            p.Rgba[i + 3] = (byte)(y < h / 3 ? 255 : 120);
        }
        return p;
    }

    [Fact]
    public void HexaCalculEtDistance()
    {
        var e = DepuisHex(Fenetre);
        // 128 hex digits give 64 bytes; a string two digits short or holding a non-hex digit gives
        // null.
        Assert.Equal(64, e.Length);
        Assert.Equal(new byte[] { 9, 9, 11, 0xd3 }, e[..4]);
        Assert.Null(DepuisHex(Fenetre[..126]));
        Assert.Null(DepuisHex(Fenetre[..127] + "g"));

        // Sur 4 × 4 pixels, chaque case est un pixel ; sur 6 lignes, les cases prennent 1, 2, 1 puis 2 lignes.
        var p = Dessin(4, 4, 1);
        Assert.Equal(p.Rgba, Calculer(p));
        var q = new Pixels(8, 6);
        for (var i = 0; i < q.Rgba.Length; i += 4) q.Rgba[i] = (byte)(i / 32 * 10);
        // Red is 10 × the row, and each cell averages its rows: 0, (10+20)/2 = 15, 30, (40+50)/2 =
        // 45; one row of cells spans 16 bytes, hence cy * 16.
        Assert.Equal(new byte[] { 0, 15, 30, 45 }, Enumerable.Range(0, 4).Select(cy => Calculer(q)[cy * 16]));
        Assert.Equal(0, Distance(e, e));
        // Distance is the mean absolute byte gap: (5 + 0) / 2 = 2.5.
        Assert.Equal(2.5, Distance(new byte[] { 0, 10 }, new byte[] { 5, 10 }));
    }

    [Theory]
    [InlineData(false, LectureCouleur.Directe, false, LectureCouleur.Directe)]
    [InlineData(true, LectureCouleur.RougeBleuEchanges, true, LectureCouleur.RougeBleuEchanges)]
    [InlineData(true, LectureCouleur.VersLineaire, true, LectureCouleur.VersSrgb)]
    [InlineData(false, LectureCouleur.VersSrgb, false, LectureCouleur.VersLineaire)]
    public void LeVoteTrouveLaTransformation(bool retournee, LectureCouleur abimee, bool retourner, LectureCouleur lecture)
    {
        // La copie a abîmé les dessins ; la transformation votée doit les rendre.
        var sources = new List<(Pixels, byte[])>();
        for (var g = 0; g < 5; g++)
        {
            var dessin = Dessin(30 + g * 7, 20 + g * 5, g);
            sources.Add((Appliquer(dessin, new(retournee, abimee)), Calculer(dessin)));
        }
        // Un dessin gris et symétrique ne départage rien.
        sources.Add((new Pixels(8, 8), new byte[64]));

        var vote = Voter(sources);
        // Swapping red and blue undoes itself, while a copy damaged by the linear read is restored
        // by the sRGB read, and the reverse.
        Assert.Equal(new Transformation(retourner, lecture), vote.Choix);
        Assert.Equal(retourner ? (5, 0) : (0, 5), (vote.PourRetourner, vote.ContreRetourner));
        Assert.Contains(lecture + " 5", vote.ParCouleur);
        foreach (var (src, emp) in sources)
            Assert.True(Distance(Calculer(Appliquer(src, vote.Choix)), emp) < 2);
    }

    [Fact]
    public void SansSourceNiRetournementNiCouleur()
    {
        var vote = Voter(new());
        Assert.Equal(default, vote.Choix);
        Assert.Equal("droite, couleurs Directe", vote.Choix.ToString());
    }

    [Fact]
    public void GarderLignesDeLaFicheFenetre()
    {
        var p = new Pixels(280, 241);
        for (var y = 0; y < 241; y++) p.Rgba[y * 280 * 4] = (byte)y;
        // Inclusive ranges: 5 + 163 + 13 = 181 rows kept in order, so kept row 5 is source row 30
        // and kept row 167 is source row 192.
        var g = GarderLignes(p, "0-4,30-192,228-240");
        Assert.Equal((280, 181), (g.L, g.H));
        byte Ligne(int y) => g.Rgba[y * 280 * 4];
        Assert.Equal(new byte[] { 4, 30, 192, 228, 240 }, new[] { Ligne(4), Ligne(5), Ligne(167), Ligne(168), Ligne(180) });
        // An empty spec returns the same instance; a range past the end stops at row 240.
        Assert.Same(p, GarderLignes(p, ""));
        Assert.Equal(3, GarderLignes(p, "238-300").H);
    }
}
