/*
 * Tests Filtre.Appliquer, which fills a results list with the items that fit a tab and every word
 * of a search, and Recherche.Normaliser, applied to both sides before matching. The helper seeds
 * results with item 1, so rows expecting it absent show that the list is cleared first.
 */
using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

public class FiltreTests
{
    private static Objet O(int guid, string nom, string interne, Categorie c) => new()
    {
        Guid = guid, Nom = nom, NomNorm = Recherche.Normaliser(nom),
        Interne = interne, InterneNorm = Recherche.Normaliser(interne), Categorie = c,
    };

    private static readonly List<Objet> Objets = new()
    {
        O(1, "Épée de fer", "Item_Weapon_Sword_T02_Iron", Categorie.Equipement),
        O(2, "Fleur de sang", "Item_Ingredient_Plant_BloodRose", Categorie.Recoltes),
        O(3, "Minerai de fer", "Item_Ingredient_Mineral_IronOre", Categorie.Ressources),
        O(4, "Potion de soin", "Item_Consumable_HealingPotion", Categorie.Consommables),
    };

    private static int[] Filtrer(string recherche, Onglet onglet, Func<int, bool> estListe = null)
    {
        var resultats = new List<Objet> { Objets[0] };
        Filtre.Appliquer(Objets, recherche, onglet, estListe ?? (_ => false), resultats);
        return resultats.Select(o => o.Guid).ToArray();
    }

    [Fact]
    public void NormaliseSansAccentsNiCasse()
    {
        // Lowercases, strips accents and trims; null gives an empty string.
        Assert.Equal("epee a deux mains", Recherche.Normaliser("  ÉPÉE à Deux MAINS "));
        Assert.Equal("cesky ucet", Recherche.Normaliser("Český účet"));
        Assert.Equal("", Recherche.Normaliser(null));
    }

    /// <summary>
    /// Every word must match, in any order, in the display name or the internal name. So ironore
    /// hits only the internal name of 3, de sang needs both words so only 2 remains, and fer rose
    /// fits no single item.
    /// </summary>
    [Theory]
    [InlineData("", Onglet.Tout, new[] { 1, 2, 3, 4 })]
    [InlineData("FER", Onglet.Tout, new[] { 1, 3 })]
    [InlineData("fer  epée", Onglet.Tout, new[] { 1 })]
    [InlineData("ironore", Onglet.Tout, new[] { 3 })]
    [InlineData("de sang", Onglet.Tout, new[] { 2 })]
    [InlineData("fer rose", Onglet.Tout, new int[0])]
    [InlineData("", Onglet.Ressources, new[] { 3 })]
    [InlineData("fer", Onglet.Equipement, new[] { 1 })]
    [InlineData("", Onglet.Recoltes, new[] { 2 })]
    [InlineData("", Onglet.Consommables, new[] { 4 })]
    [InlineData("", Onglet.Joyaux, new int[0])]
    public void OngletPuisRecherche(string recherche, Onglet onglet, int[] attendus) =>
        Assert.Equal(attendus, Filtrer(recherche, onglet));

    [Fact]
    public void LOngletListeNoireSuitLaListe()
    {
        // The blacklist tab keeps only the guids the callback accepts, 2 and 4, whatever their
        // category, and the search still narrows them.
        Assert.Equal(new[] { 2, 4 }, Filtrer("", Onglet.ListeNoire, g => g % 2 == 0));
        Assert.Equal(new[] { 4 }, Filtrer("potion", Onglet.ListeNoire, g => g % 2 == 0));
    }
}
