/*
 * Game-level PartieTests run inside partie.Faire against the simulated host Hote. They cover
 * loading and settings binding, refusal to install on a server, live language switching, the
 * choice between game sounds and generated ones, and game texture copies with a drawn fallback. A
 * final test scans the sources to check that every translation key exists in langue.tsv. Tests
 * that change shared settings or the product name restore them before ending.
 */
using Banc;
using BepInEx.Logging;
using Exil.Coeur;
using Exil.Interface;
using Exil.Jeu;
using Stunlock.Localization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Exil.Tests.Jeu;

/// <summary>Le chargement, la langue, les sons et les textures du jeu.</summary>
public sealed partial class PartieTests
{
    [Fact]
    public void LeChargementLieLesReglagesEtNInstalleRienSurUnServeur() => partie.Faire(() =>
    {
        var cfg = File.ReadAllText(Path.Combine(partie.Dossier, "teldevo.exil.cfg"));
        Assert.Contains("OuvrirMenu = F3", cfg);
        Assert.Contains("ActiverDesactiver = F4", cfg);
        // The log must mention a rejected key named Bidule, so the loaded configuration held a
        // binding that could not be parsed, and loading continued anyway.
        Assert.Contains(ManualLogSource.Journal, l => l.Contains("Touche « Bidule » refusée"));
        Assert.Contains(ManualLogSource.Journal, l => l.Contains("Exil 1.0.0 chargé"));

        var moteurs = Resources.FindObjectsOfTypeAll<Moteur>().Length;
        // Reporting the server product name makes Load log the client-only message, and the
        // finally block restores the name even if Load throws.
        Application.productName = "VRisingServer";
        try { new Plugin().Load(); }
        finally { Application.productName = "VRising"; }
        Assert.Contains(ManualLogSource.Journal, l => l.Contains("mod CLIENT"));
        // The Moteur count is unchanged, so nothing was installed.
        Assert.Equal(moteurs, Resources.FindObjectsOfTypeAll<Moteur>().Length);
    });

    [Fact]
    public void LaLangueDuJeuRhabilleLeMenuOuvert() => partie.Faire(() =>
    {
        Neuf();
        Ouvrir();
        Assert.Contains("LISTE NOIRE", Partie.Ecran());
        Hote.Langue = Language.English;
        // Playing 0.6 s gives the open menu time to pick up the new language and redraw.
        Partie.Jouer(0.6);
        Assert.Equal("en", Langue.Code);
        Assert.Contains("BLACKLIST", Partie.Ecran());
        Assert.Contains("Blacklist", Partie.Ecran());
    });

    [Fact]
    public void UnSonJoueParLeJeuOuFabrique() => partie.Faire(() =>
    {
        Neuf();
        var avant = Hote.SonsJoues.Count;
        Ouvrir();                                       // Ouvrir : un événement du jeu
        Clic(675, 752);                                 // la touche du menu : capture
        Hote.VolumeInterface = 0.5f;                    // le volume de l'interface règle le son fabriqué
        Touche("F6");                                   // Touche : le jeu n'a pas d'événement, le son fabriqué
        Hote.VolumeInterface = 1f;
        Touche("Escape");
        var joues = Hote.SonsJoues.Skip(avant).ToList();
        Assert.Contains(joues, s => s.StartsWith("jeu "));
        // With the interface volume at 0.5, the generated sound must be logged at volume 0.425.
        Assert.Contains(joues, s => s.StartsWith("fabriqué ") && s.EndsWith("volume 0.425"));
        // Restores F3, since the capture moved the menu key to F6.
        Reglages.ChangerToucheMenu(Raccourci.Analyser("F3"));
    });

    [Fact]
    public void UneTextureDuJeuEstCopieeParLeVoteEtUneAbsenteDessinee() => partie.Faire(() =>
    {
        Neuf();
        Ouvrir();
        // The log must report how the copy was transformed, flipped with red and blue swapped, and
        // must contain no complaint about unexpected colours.
        Assert.Contains("Copie des textures du jeu : retournée, couleurs RougeBleuEchanges", string.Join("\n", ManualLogSource.Journal));
        Assert.DoesNotContain(ManualLogSource.Journal, l => l.Contains("différentes de celles attendues"));
        var fenetre = Textures.Jeu("fenetre");
        Assert.Equal("Exil_fenetre", fenetre.name);
        Assert.Equal(181, fenetre.texture.height);
        // bulle is absent from the game, so its texture is drawn and named with the secours
        // prefix.
        Assert.Equal("Exil_secours_bulle", Textures.Jeu("bulle").name);
    });

    [Fact]
    public void ChaqueCleDemandeeALaTable()
    {
        // Walks four levels up from the test output directory to the source folder.
        var src = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "src");
        // Every line calling Langue.T or Langue.P contributes the lowercase literals found after
        // its first "Langue.". Any line also contributes literals starting with k_, option_,
        // raison_, onglet_ or cat_ that are followed by a comma, semicolon, brace or parenthesis.
        var code = Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories).SelectMany(File.ReadAllLines).ToList();
        // Les littéraux des lignes qui appellent Langue.T ou Langue.P, et les clés nommées à part
        // (touches, options, onglets, catégories, raisons de ne pas jeter).
        var demandees = code.Where(l => l.Contains("Langue.T(") || l.Contains("Langue.P("))
            .SelectMany(l => Regex.Matches(l[l.IndexOf("Langue.", StringComparison.Ordinal)..], "\"([a-z]+(?:_[a-z0-9]+)*)\""))
            .Concat(code.SelectMany(l => Regex.Matches(l, "\"((?:k|option|raison|onglet|cat)_[a-z_]+)\"\\s*[,;})]")))
            .Select(m => m.Groups[1].Value).Distinct();
        // The known keys are the first tab-separated column of each line.
        var table = File.ReadAllLines(Path.Combine(src, "langue.tsv")).Select(l => l.Split('\t')[0]).ToHashSet();
        // Comparing the joined missing keys with an empty string makes a failure list all of them.
        Assert.Equal("", string.Join(" ", demandees.Where(c => !table.Contains(c))));
    }
}
