using System.Collections.Concurrent;
using Banc;
using BepInEx;
using Exil.Coeur;
using Exil.Interface;
using Stunlock.Localization;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Exil.Tests.Jeu;

/// <summary>
/// La partie de tout le processus : un seul plug-in chargé comme le fait BepInEx, dans un monde
/// fait des objets de l'exemple, et toutes ses images jouées par un seul fil (les classes du mod
/// sont statiques, et TenueUnity ne crée d'objets Unity que depuis le fil de la première image).
/// </summary>
public sealed class Partie
{
    private readonly BlockingCollection<(Action Action, TaskCompletionSource Fin)> file = new();

    public string Dossier { get; } = Directory.CreateTempSubdirectory("exil_").FullName;
    internal Plugin Plugin { get; private set; }

    public Partie()
    {
        new Thread(() =>
        {
            foreach (var (action, fin) in file.GetConsumingEnumerable())
                try { action(); fin.SetResult(); }
                catch (Exception e) { fin.SetException(e); }
        }) { IsBackground = true }.Start();
        Faire(() =>
        {
            Paths.ConfigPath = Dossier;
            // Une touche écrite à la main et inconnue : le chargement doit la remplacer.
            File.WriteAllText(Path.Combine(Dossier, "teldevo.exil.cfg"), "[Touches]\nOuvrirMenu = Bidule\n");
            Hote.Demarrer();
            Hote.Langue = Language.French;
            Hote.ChargerObjets("objets.tsv");
            TextureDuJeu();
            Plugin = new Plugin();
            Plugin.Load();
            Hote.EntrerMonde();
            Jouer(2);
        });
    }

    /// <summary>
    /// La texture « Window_Background » du jeu, faite de l'empreinte de la fiche « fenetre » :
    /// rangée la tête en bas, rouge et bleu échangés, pour que le vote ait à retrouver les deux.
    /// </summary>
    private static void TextureDuJeu()
    {
        var f = Textures.Fiches.First(x => x.Alias == "fenetre");
        var e = Empreintes.DepuisHex(f.Empreinte);
        var px = new Color32[f.TexL * f.TexH];
        // Unity range les lignes depuis le bas : la ligne du haut de l'empreinte va en bas.
        for (var y = 0; y < f.TexH; y++)
            for (var x = 0; x < f.TexL; x++)
            {
                var k = (y * 4 / f.RectH * 4 + Math.Clamp((x - f.X) * 4 / f.RectL, 0, 3)) * 4;
                px[y * f.TexL + x] = new Color32(e[k + 2], e[k + 1], e[k], e[k + 3]);
            }
        var t = new Texture2D(f.TexL, f.TexH) { name = f.NomJeu };
        t.SetPixels32(px);
        t.Apply();
    }

    /// <summary>Exécute sur le fil du jeu ; une assertion ratée y remonte telle quelle.</summary>
    public void Faire(Action action)
    {
        var fin = new TaskCompletionSource();
        file.Add((action, fin));
        fin.Task.GetAwaiter().GetResult();
    }

    /// <summary>Joue des images à 60 par seconde de jeu (à appeler depuis <see cref="Faire"/>).</summary>
    public static void Jouer(double secondes)
    {
        for (var i = 0; i < Math.Max(1, (int)Math.Round(secondes * 60)); i++) Hote.Image();
    }

    /// <summary>Ce que le joueur lit à l'écran, en une ligne.</summary>
    public static string Ecran() => string.Join(" | ", Hote.TextesAffiches());
}

[CollectionDefinition("Partie")]
public sealed class CollectionPartie : ICollectionFixture<Partie> { }

/// <summary>Le rang d'un test dans la partie : le déchargement, qui arrête le mod, passe en dernier.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class RangAttribute : Attribute
{
    public RangAttribute(int rang) { Rang = rang; }
    public int Rang { get; }
}

public sealed class ParRang : ITestCaseOrderer
{
    public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> cas) where T : ITestCase =>
        cas.OrderBy(c => c.TestMethod.Method.GetCustomAttributes(typeof(RangAttribute).AssemblyQualifiedName)
                .Select(a => (int)a.GetConstructorArguments().First()).FirstOrDefault())
            .ThenBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
}

/// <summary>Ce que fait le joueur, joué dans la partie du processus.</summary>
[Collection("Partie")]
[TestCaseOrderer("Exil.Tests.Jeu.ParRang", "Exil.Tests")]
public sealed partial class PartieTests
{
    private readonly Partie partie;

    public PartieTests(Partie partie) { this.partie = partie; }

    /// <summary>Repart d'un monde neuf, mode éteint, liste vide, réglages d'origine.</summary>
    private static void Neuf()
    {
        Hote.Langue = Language.French;
        Reglages.Actif = false;
        Reglages.Delai = 0;
        Reglages.ProtegerBarre = false;
        Noyau.Liste.Vider();
        Hote.EntrerMonde();
        Partie.Jouer(1);
        // La recherche reste d'une ouverture à l'autre : Échap la vide, puis ferme.
        Ouvrir();
        Touche("Escape");
        if (Menu.Ouvert) Touche("Escape", 0.3);
    }

    /// <summary>Une touche (ou une combinaison), puis un peu de jeu.</summary>
    private static void Touche(string touche, double secondes = 0.1)
    {
        Hote.Appuyer(touche);
        Partie.Jouer(secondes);
    }

    /// <summary>Un clic aux coordonnées de la fenêtre du menu (1280 × 850, centrée sur l'écran 1920 × 1080).</summary>
    private static void Clic(float x, float y)
    {
        Hote.Clic(320 + x, 129 + y);
        Partie.Jouer(0.1);
    }

    private static void Ouvrir()
    {
        if (!Menu.Ouvert) Touche("F3", 0.4);
        Assert.True(Menu.Ouvert);
    }

    /// <summary>Le centre de la case <paramref name="i"/> de la grille, défilement à zéro.</summary>
    private static void ClicCase(int i) => Clic(50 + 90 * (i % 9) + 45, 206 + 106 * (i / 9) + 38);
}
