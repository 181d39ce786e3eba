/*
 * Plays the automatic drop end to end: the catalogue and object discovery, dropping listed items
 * after the delay, sparing the action bar, pausing an item that keeps coming back, resetting on a
 * new world, and writing and reading the list file. Nothing drops unless Reglages.Actif is on,
 * either set directly or through F4.
 */
using Banc;
using BepInEx.Logging;
using Exil.Coeur;
using Exil.Interface;
using Exil.Jeu;
using Xunit;

namespace Exil.Tests.Jeu;

/// <summary>Le catalogue, le jet automatique, le changement de monde, le fichier de la liste.</summary>
public sealed partial class PartieTests
{
    private const int Pierre = 862477668;          // pile de 250
    private const int Chardon = 1646489863;         // pile de 100
    private const int PerleNoire = 7100001;         // absente de ObjetsVerifies : cachée jusqu'à ce qu'on la voie

    /// <summary>
    /// Toggles the catalogue entry at the current real time; each test calls it once per item, so
    /// each call adds the item.
    /// </summary>
    private static void Lister(int guid) => Noyau.Basculer(CatalogueJeu.Trouver(guid), UnityEngine.Time.realtimeSinceStartupAsDouble);

    [Fact]
    public void LeCatalogueMontreLesObjetsEtDecouvreUnInconnuDonne() => partie.Faire(() =>
    {
        Neuf();
        Assert.True(CatalogueJeu.Pret);
        // The lantern and debug entries must be filtered out of the catalogue.
        Assert.InRange(CatalogueJeu.Objets.Count, 50, 58);
        Assert.DoesNotContain(CatalogueJeu.Objets, o => o.Interne == "Item_Misc_Lanterne" || o.Interne == "Item_Test_Debug");
        Assert.NotNull(CatalogueJeu.Trouver(PerleNoire));
        Assert.DoesNotContain(CatalogueJeu.Objets, o => o.Guid == PerleNoire);
        // Receiving the item makes it visible within two seconds and records it in
        // objets_vus.json.
        Hote.Donner(PerleNoire, 1);
        Partie.Jouer(2);
        Assert.Contains(CatalogueJeu.Objets, o => o.Guid == PerleNoire);
        Assert.Contains(PerleNoire.ToString(), File.ReadAllText(Path.Combine(partie.Dossier, "Exil", "objets_vus.json")));
    });

    [Fact]
    public void UnObjetListeDonneEstJeteApresLeDelaiCompteEtMontre() => partie.Faire(() =>
    {
        Neuf();
        Lister(Pierre);
        Reglages.Delai = 0.5f;
        var total = Noyau.TotalJetes;
        // The session count before the test, zero when the item is absent.
        Noyau.JetesSession.TryGetValue(Pierre, out var session);
        Touche("F4");
        Assert.True(Reglages.Actif);
        Assert.Contains("EXIL ACTIVÉ", Partie.Ecran());
        Hote.Donner(Pierre, 10);
        // After 0.3 s the stack is still there. By 0.8 s, past the 0.5 s delay, slot 0 has been
        // emptied onto the ground.
        Partie.Jouer(0.3);
        Assert.Equal(10, Hote.Inventaire()[0].Quantite);
        Partie.Jouer(0.5);
        Assert.Equal(0, Hote.Inventaire()[0].Quantite);
        // Each AuSol tuple holds the Guid, the quantity and the slot.
        Assert.Contains((Pierre, 10, 0), Hote.AuSol);
        Assert.Equal(session + 10, Noyau.JetesSession[Pierre]);
        Assert.Equal(total + 10, Noyau.TotalJetes);
        Assert.Contains("Pierre  × 10", Partie.Ecran());
        Touche("F4");
        Assert.False(Reglages.Actif);
    });

    [Fact]
    public void LaBarreDActionEstEpargneeQuandOnLeDemande() => partie.Faire(() =>
    {
        Neuf();
        Lister(Chardon);
        Reglages.ProtegerBarre = true;
        Reglages.Actif = true;
        // 900 thistles make nine stacks of 100.
        Hote.Donner(Chardon, 900);                  // cases 0 à 8
        Partie.Jouer(1);
        var cases = Hote.Inventaire();
        // Bar slots keep their stacks; only the slot at index Barre is dropped.
        Assert.All(cases.Take(Inventaire.Barre), c => Assert.Equal(100, c.Quantite));
        Assert.Equal(0, cases[Inventaire.Barre].Quantite);
        Assert.Contains((Chardon, 100, Inventaire.Barre), Hote.AuSol);
    });

    [Fact]
    public void UnObjetQuiRevientSansCesseEstMisEnPause() => partie.Faire(() =>
    {
        Neuf();
        Lister(Pierre);
        Reglages.Actif = true;
        // On le ramasse un dixième de seconde après chaque jet.
        var vide = 0;
        // Runs at most 600 frames. Whenever slot 0 stays empty for six frames the item is given
        // back, so drop and pickup repeat until the scheduler pauses the item.
        for (var i = 0; i < 60 * 10 && !Noyau.Ordo.EnPause(Pierre, UnityEngine.Time.realtimeSinceStartupAsDouble); i++)
        {
            vide = Hote.Inventaire()[0].Quantite == 0 ? vide + 1 : 0;
            if (vide >= 6) { Hote.Donner(Pierre, 1); vide = 0; }
            Hote.Image();
        }
        Assert.True(Noyau.Ordo.EnPause(Pierre, UnityEngine.Time.realtimeSinceStartupAsDouble));
        Partie.Jouer(0.1);
        Assert.Contains("BOUCLE DE RAMASSAGE", Partie.Ecran());
        // While the item is paused, a new stack stays put.
        Hote.Donner(Pierre, 1);
        Partie.Jouer(1);
        Assert.Equal(1, Hote.Inventaire()[0].Quantite);
        // Clears the pause so later tests sharing the game do not inherit it.
        Noyau.Ordo.Oublier(Pierre);
    });

    [Fact]
    public void UnNouveauMondeRepartAZero() => partie.Faire(() =>
    {
        Neuf();
        Ouvrir();
        Lister(Pierre);
        Reglages.Delai = 3;
        Reglages.Actif = true;
        Hote.Donner(Pierre, 5);
        // Two of the three seconds of delay pass before the world changes.
        Partie.Jouer(2);
        var catalogue = CatalogueJeu.Version;
        Hote.EntrerMonde();
        Hote.Donner(Pierre, 5);
        Hote.Image();
        Assert.False(Menu.Ouvert);
        // Entering a world closes the menu and rebuilds the catalogue.
        Assert.True(CatalogueJeu.Version > catalogue);
        // Sans remise à zéro, la case vue depuis deux secondes serait vidée avant la fin du délai.
        Partie.Jouer(1.5);
        // 1.5 s into the new world the stack is still there; at 3.5 s it is gone.
        Assert.Equal(5, Hote.Inventaire()[0].Quantite);
        Partie.Jouer(2);
        Assert.Equal(0, Hote.Inventaire()[0].Quantite);
    });

    [Fact]
    public void LaListeEstEcriteApresLaRafaleEtRelueAuChargement() => partie.Faire(() =>
    {
        Neuf();
        var chemin = Noyau.CheminListe;
        File.Delete(chemin);
        Lister(Pierre);
        Partie.Jouer(0.5);
        Lister(Chardon);
        Partie.Jouer(0.5);
        // One second after the first toggle and 0.5 s after the second, nothing has been written,
        // because the write waits for the burst to end.
        Assert.False(File.Exists(chemin));
        Partie.Jouer(0.5);
        // Half a second later the file holds the list.
        Assert.Contains(Chardon.ToString(), File.ReadAllText(chemin));
        // Empties the list in memory so that only the reload can restore both entries.
        Noyau.Liste.Vider();
        Noyau.ChargerListe();
        Assert.True(Noyau.Liste.Contient(Pierre) && Noyau.Liste.Contient(Chardon));
    });

    [Fact, Rang(1)]
    public void LeDechargementEnregistreLaListe() => partie.Faire(() =>
    {
        Neuf();
        Lister(Pierre);
        // Unloading succeeds, saves the list and removes every Moteur.
        Assert.True(partie.Plugin.Unload());
        Assert.Contains(Pierre.ToString(), File.ReadAllText(Noyau.CheminListe));
        Assert.Empty(UnityEngine.Resources.FindObjectsOfTypeAll<Moteur>());
    });
}
