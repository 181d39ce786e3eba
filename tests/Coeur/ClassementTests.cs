/*
 * Checks Classement's rules for game items: the tab category given by the game's ItemType and
 * ItemCategory flag values, whether an item may be dropped and why not, which internal names are
 * excluded, and the fallback display name. It also covers the list order. The constants copy the
 * game's flag values so rows can combine them.
 */
using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

public class ClassementTests
{
    // Les valeurs d'ItemCategory et d'ItemType du jeu.
    private const long Weapon = 1, Armor = 2, Gem = 4, BloodBound = 8, Flower = 16, Lumber = 32, Stone = 64,
        BloodEssence = 128, SoulBound = 256, Silver = 1024, Blood = 8192, Relic = 16384;
    private const int Stackable = 0, Consumable = 1, Equippable = 2, ItemBuilding = 3, Memory = 4;

    /// <summary>
    /// The rows fix precedence: Weapon or Equippable gives Equipement, and Armor with SoulBound
    /// still gives Equipement. BloodEssence beats the Memory type. Without flags, Stackable gives
    /// Ressources, but ItemBuilding and Memory give Divers.
    /// </summary>
    [Theory]
    [InlineData(Stackable, Weapon, Categorie.Equipement)]
    [InlineData(Equippable, 0L, Categorie.Equipement)]
    [InlineData(Stackable, Armor | SoulBound, Categorie.Equipement)]
    [InlineData(Stackable, Gem, Categorie.Joyaux)]
    [InlineData(Stackable, Flower, Categorie.Recoltes)]
    [InlineData(Consumable, BloodBound, Categorie.Consommables)]
    [InlineData(Stackable, Lumber, Categorie.Ressources)]
    [InlineData(Memory, BloodEssence, Categorie.Ressources)]
    [InlineData(Stackable, 0L, Categorie.Ressources)]
    [InlineData(Stackable, Relic, Categorie.Divers)]
    [InlineData(ItemBuilding, 0L, Categorie.Divers)]
    [InlineData(Memory, 0L, Categorie.Divers)]
    public void Categorise(int type, long categorie, Categorie attendue) =>
        Assert.Equal(attendue, Classement.Categoriser(type, categorie));

    /// <summary>
    /// BloodBound alone does not block a drop; SoulBound and Relic do, each with its own reason,
    /// and a droppable item gets an empty reason.
    /// </summary>
    [Theory]
    [InlineData(0L, true, "")]
    [InlineData(Weapon | BloodBound, true, "")]
    [InlineData(Armor | SoulBound, false, "raison_liee")]
    [InlineData(Relic, false, "raison_relique")]
    public void Jetable(long categorie, bool jetable, string raison)
    {
        Assert.Equal(jetable, Classement.Jetable(categorie, out var r));
        Assert.Equal(raison, r);
    }

    [Fact]
    public void ExclutLesFauxObjetsEtNommeLesAutres()
    {
        Assert.True(Classement.Exclure("Item_Weapon_Sword_TestT01"));
        Assert.True(Classement.Exclure("Item_Debug_Potion"));
        Assert.True(Classement.Exclure("Item_NPCSword_Bandit"));
        Assert.True(Classement.Exclure("Item_Ingredient_Unused_Thing"));
        Assert.False(Classement.Exclure("Item_Weapon_Sword_Devourer"));
        Assert.False(Classement.Exclure("Item_Ingredient_Gold"));
        Assert.Equal(0, Classement.DoublonDe(-123456));

        // Drops Item_ and an Ingredient_ or Weapon_ segment, turns camel case and underscores into
        // spaces and keeps T01 whole; Item_ with nothing after it comes back unchanged.
        Assert.Equal("Plant Fiber", Classement.NomDeSecours("Item_Ingredient_PlantFiber"));
        Assert.Equal("Sword T01 Copper", Classement.NomDeSecours("Item_Weapon_Sword_T01_Copper"));
        Assert.Equal("Blood Rose", Classement.NomDeSecours("Item_BloodRose"));
        Assert.Equal("Item_", Classement.NomDeSecours("Item_"));
        Assert.Equal("Épée de fer", Classement.Nettoyer("  <color=#ff0000>Épée</color>\n de   <b>fer</b> "));
    }

    [Fact]
    public void RangeParCategorieNomPuisGuid()
    {
        Objet O(int g, string n, Categorie c) => new() { Guid = g, NomNorm = n, Categorie = c };
        var l = new List<Objet> { O(5, "b", Categorie.Divers), O(4, "b", Categorie.Ressources),
            O(3, "a", Categorie.Ressources), O(2, "b", Categorie.Ressources), O(1, "B", Categorie.Joyaux) };
        // Ressources, then Joyaux, then Divers; within Ressources 3 (a) leads, then the two b by
        // guid, 2 before 4.
        Classement.Ranger(l);
        Assert.Equal(new[] { 3, 2, 4, 1, 5 }, l.Select(o => o.Guid));
    }
}
