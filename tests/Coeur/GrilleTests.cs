using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

/// <summary>Les nombres du menu : vue de 810 × 476, cellules de 88 au moins, lignes de 106.</summary>
public class GrilleTests
{
    [Fact]
    public void ColonnesLignesEtLignesVisibles()
    {
        Assert.Equal(9, Grille.Colonnes(810f, 88f));
        Assert.Equal(1, Grille.Colonnes(50f, 88f));
        Assert.Equal(3, Grille.Lignes(25, 9));
        Assert.Equal(0, Grille.Lignes(0, 9));
        Assert.Equal((0, 3), Grille.LignesVisibles(0f, 476f, 106f, 0f, 3));
        Assert.Equal((0, 5), Grille.LignesVisibles(0f, 476f, 106f, 0f, 20));
        // Six lignes au plus : la réserve de tuiles du menu en a ceil(476 / 106) + 1 = 6.
        Assert.Equal((0, 6), Grille.LignesVisibles(100f, 476f, 106f, 0f, 20));
        Assert.Equal((2, 5), Grille.LignesVisibles(212f, 476f, 106f, 0f, 20));
        Assert.Equal((16, 4), Grille.LignesVisibles(1800f, 476f, 106f, 0f, 20));
    }

    [Theory]
    [InlineData(45f, 50f, 0f, 0)]       // le centre de la première case
    [InlineData(135f, 50f, 0f, 1)]      // la case voisine (cellules de 90)
    [InlineData(8f, 2f, 0f, 0)]         // le coin de la zone sensible de 76 × 104
    [InlineData(6f, 50f, 0f, -1)]       // entre deux cases
    [InlineData(45f, 0.5f, 0f, -1)]     // entre deux lignes
    [InlineData(45f, 50f, 106f, 9)]     // défilé d'une ligne
    [InlineData(765f, 150f, 0f, 17)]    // dernière colonne, deuxième ligne
    [InlineData(45f, 262f, 0f, 18)]     // troisième ligne
    [InlineData(135f, 262f, 0f, -1)]    // au-delà des 19 objets
    [InlineData(815f, 50f, 0f, -1)]     // au-delà de la dernière colonne
    public void ToucherUneCase(float x, float y, float position, int attendu) =>
        Assert.Equal(attendu, Grille.Toucher(x, y, position, 90f, 106f, 0f, 9, 19, 76f, 104f));

    [Fact]
    public void DefilementBorneEtAdoucit()
    {
        var d = new Defilement { Vue = 476f, Contenu = Grille.Lignes(25, 9) * 106f + 8f };
        Assert.False(d.Utile);
        d.Molette(-1f, 95.4f);
        Assert.Equal(0f, d.Cible);

        d.Contenu = 20 * 106f + 8f;   // 2128 : jusqu'à 1652
        Assert.True(d.Utile);
        d.Molette(-1f, 106f * 0.9f);
        Assert.Equal(95.4f, d.Cible, 3);
        Assert.Equal(0f, d.Position);
        d.Molette(+1f, 1000f);
        Assert.Equal(0f, d.Cible);
        d.Aller(5000f, false);
        Assert.Equal(1652f, d.Cible);
        for (var i = 0; i < 60; i++) d.Avancer(1f / 60f);
        Assert.Equal(1652f, d.Position);

        // Le contenu rétrécit : la cible est rebornée.
        d.Contenu = 1000f;
        d.Avancer(1f / 60f);
        Assert.Equal(524f, d.Cible);
        d.Aller(-3f, true);
        Assert.Equal((0f, 0f), (d.Position, d.Cible));
    }

    [Fact]
    public void LaPoigneeEtSonRetour()
    {
        var d = new Defilement { Vue = 476f, Contenu = 2128f };
        var (decalage, hauteur) = d.Poignee(468f, 44f);
        Assert.Equal(0f, decalage);
        Assert.Equal(468f * 476f / 2128f, hauteur, 3);
        d.Aller(1652f, true);
        Assert.Equal(468f - hauteur, d.Poignee(468f, 44f).Decalage, 3);
        Assert.Equal(1652f, d.DepuisPoignee(468f - hauteur, 468f, hauteur), 3);
        Assert.Equal(826f, d.DepuisPoignee((468f - hauteur) / 2, 468f, hauteur), 3);
        Assert.Equal(0f, d.DepuisPoignee(-50f, 468f, hauteur));
        // Un long contenu garde une poignée de 44 au moins.
        d.Contenu = 100_000f;
        Assert.Equal(44f, d.Poignee(468f, 44f).Hauteur);
        d.Contenu = 300f;
        Assert.Equal((0f, 468f), d.Poignee(468f, 44f));
    }

    [Fact]
    public void Courbes()
    {
        // Le HUD attend que la pastille arrive exactement à 0.
        var v = 1f;
        var images = 0;
        while (v > 0f && images < 200) { v = Anim.Approcher(v, 0f, 10f, 1f / 60f); images++; }
        Assert.Equal(0f, v);
        Assert.InRange(images, 20, 60);
        Assert.Equal(1f - MathF.Exp(-1f), Anim.Approcher(0f, 1f, 10f, 0.1f), 4);
        Assert.Equal(0.875f, Anim.SortieCubique(0.5f), 4);
        Assert.Equal(1f, Anim.SortieCubique(3f));
        Assert.Equal(0f, Anim.SortieDos(0f), 4);
        Assert.Equal(1f, Anim.SortieDos(1f), 4);
        Assert.True(Anim.SortieDos(0.6f) > 1.05f);
        Assert.Equal(0f, Anim.Pouls(0, 2), 4);
        Assert.Equal(1f, Anim.Pouls(1, 2), 4);
    }
}
