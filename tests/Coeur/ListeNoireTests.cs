/*
 * Tests ListeNoire, a blacklist of items by guid with name and internal name: toggling,
 * newest-first order, JSON round trips, lenient reading, and file loading and saving. Each test
 * gets its own temporary folder, deleted in Dispose, since xUnit makes a new instance per test.
 */
using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

public class ListeNoireTests : IDisposable
{
    private readonly string dossier = Directory.CreateTempSubdirectory("exil_liste_").FullName;

    public void Dispose() => Directory.Delete(dossier, true);

    [Fact]
    public void BasculeEtOrdonneLesDerniersEnTete()
    {
        var l = new ListeNoire();
        Assert.True(l.Basculer(1, "Pierre", "Item_Stone"));
        Assert.True(l.Basculer(2, "Bois", "Item_Wood"));
        Assert.True(l.Basculer(3, "Fer", "Item_Iron"));
        // Toggling a guid already present removes it and returns false; guid 0 is never added.
        Assert.False(l.Basculer(2, "", ""));
        Assert.False(l.Contient(2));
        Assert.False(l.Ajouter(0, "rien", ""));
        // Newest first: 3, then 1, with 2 gone.
        Assert.Equal(new[] { 3, 1 }, l.Ordonnees().Select(e => e.Guid));
    }

    [Fact]
    public void AllerRetourJson()
    {
        var l = new ListeNoire();
        l.Ajouter(10, "Épée « fine »", "Item_Weapon_Sword");
        l.Ajouter(20, "Fleur", "Item_Flower");
        var relue = ListeNoire.DepuisJson(l.VersJson(), out var erreur);
        Assert.Null(erreur);
        Assert.Equal(new[] { (20, "Fleur"), (10, "Épée « fine »") },
            relue.Ordonnees().Select(e => (e.Guid, e.Nom)));
        // Accented and « » characters are written as they are, not escaped.
        Assert.Contains("Épée « fine »", l.VersJson());
    }

    [Fact]
    public void LitUnFichierEcritALaMain()
    {
        const string json = """
            {
              // ma liste
              "format": 1,
              "objets": [
                { "Guid": 5, "Nom": "Cinq", "Ordre": 2, },
                /* doublon ignoré */ { "Guid": 5, "Nom": "Autre", "Ordre": 9 },
                { "Guid": 0, "Nom": "sans guid" },
                { "Guid": 7, "Nom": "Sept", "Ordre": 1 },
              ],
            }
            """;
        // Comments and trailing commas are accepted, and a repeated guid keeps its first entry.
        // Guid 0 is skipped, and higher Ordre comes first, so 5 (Ordre 2) leads 7 (Ordre 1).
        var l = ListeNoire.DepuisJson(json, out var erreur);
        Assert.Null(erreur);
        Assert.Equal(new[] { (5, "Cinq"), (7, "Sept") }, l.Ordonnees().Select(e => (e.Guid, e.Nom)));
    }

    [Fact]
    public void UnFichierIllisibleEstMisDeCote()
    {
        var chemin = Path.Combine(dossier, "liste.json");
        File.WriteAllText(chemin, "{ \"objets\": [ { \"Guid\": ");
        var l = ListeNoire.Charger(chemin, out var erreur);
        // An unreadable file gives an empty list and an error, and a copy is set aside as
        // liste.json.illisible_* while the original stays; a missing file gives an empty list and
        // no error.
        Assert.NotNull(erreur);
        Assert.Equal(0, l.Count);
        var cote = Assert.Single(Directory.GetFiles(dossier, "liste.json.illisible_*"));
        Assert.Equal(File.ReadAllText(chemin), File.ReadAllText(cote));
        Assert.Equal(0, ListeNoire.Charger(Path.Combine(dossier, "absent.json"), out erreur).Count);
        Assert.Null(erreur);
    }

    [Fact]
    public void EnregistrerGardeLaVersionPrecedenteEnBak()
    {
        var chemin = Path.Combine(dossier, "sous", "liste.json");
        var l = new ListeNoire();
        l.Ajouter(1, "Un", "Item_Un");
        l.Enregistrer(chemin);
        var premier = File.ReadAllText(chemin);
        // The missing sous folder is created, and the first save makes no .bak; the next save
        // moves the previous content there and leaves no .tmp.
        Assert.False(File.Exists(chemin + ".bak"));
        l.Ajouter(2, "Deux", "Item_Deux");
        l.Enregistrer(chemin);
        Assert.Equal(premier, File.ReadAllText(chemin + ".bak"));
        Assert.False(File.Exists(chemin + ".tmp"));
        Assert.Equal(2, ListeNoire.Charger(chemin, out _).Count);
    }
}
