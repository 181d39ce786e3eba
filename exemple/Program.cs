// The example host: it does the host's part here, where neither the game nor BepInEx can run.
// It loads the plug-in as BepInEx does (config under the working folder), enters a world whose
// items come from objets.tsv, then plays frames at 60 per second of game time, fed by the
// player's commands on standard input, one a line. The log and the sounds print as they happen.
using System.Globalization;
using Banc;
using Exil;
using Stunlock.Localization;
using UnityEngine;

const int ImagesParCommande = 15;     // un quart de seconde de jeu après chaque commande

Hote.Demarrer();
Hote.ChargerObjets(Path.Combine(AppContext.BaseDirectory, "objets.tsv"));
var plugin = new Plugin();
plugin.Load();
Hote.EntrerMonde();
Jouer(1);
Console.WriteLine("Exil est chargé. Commandes : F3, Ctrl+V, Shift+Tab… · texte <caractères> · souris x y · clic x y · clicd x y · " +
                  "appui x y · relache · molette n · tenir <touche> · lacher <touche> · donner <guid> <n> · inventaire · " +
                  "attendre <s> · ecran · langue <nom> · presse-papier <texte> · partir · revenir · quitter");

string ligne;
while ((ligne = Console.ReadLine()) != null)
{
    ligne = ligne.Trim();
    if (ligne.Length == 0 || ligne.StartsWith('#')) continue;
    Console.WriteLine("> " + ligne);
    var mots = ligne.Split(' ', 2);
    var reste = mots.Length > 1 ? mots[1] : "";
    var n = reste.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    float F(int i) => float.Parse(n[i], CultureInfo.InvariantCulture);
    try
    {
        switch (mots[0])
        {
            case "texte": Hote.Taper(reste); break;
            case "souris": Hote.Souris(F(0), F(1)); break;
            case "clic": Hote.Clic(F(0), F(1)); break;
            case "clicd": Hote.ClicDroit(F(0), F(1)); break;
            case "appui": Hote.Appui(F(0), F(1)); break;
            case "relache": Hote.Relache(); break;
            case "molette": Hote.Molette(F(0)); break;
            case "tenir": Hote.Tenir(reste); break;
            case "lacher": Hote.Lacher(reste); break;
            case "donner":
                var nonDonnes = Hote.Donner(int.Parse(n[0]), int.Parse(n[1]));
                if (nonDonnes > 0) Console.WriteLine($"(inventaire plein : {nonDonnes} non donné(s))");
                break;
            case "inventaire":
                var cases = Hote.Inventaire();
                for (var i = 0; i < cases.Count; i++)
                    if (cases[i].Guid != 0) Console.WriteLine($"case {i} : {cases[i].Quantite} × {cases[i].Guid}");
                break;
            case "attendre": Jouer(F(0)); continue;
            case "ecran": foreach (var t in Hote.TextesAffiches()) Console.WriteLine("  « " + t.Replace("\n", " ") + " »"); continue;
            case "langue": Hote.Langue = Enum.Parse<Language>(reste, true); break;
            case "presse-papier": GUIUtility.systemCopyBuffer = reste; break;
            case "partir": Hote.QuitterMonde(); break;
            case "revenir": Hote.EntrerMonde(); break;
            case "quitter": Hote.Quitter(); plugin.Unload(); return;
            default: Hote.Appuyer(ligne); break;
        }
    }
    catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or KeyNotFoundException)
    {
        Console.WriteLine("(commande incomprise : " + e.Message + ")");
        continue;
    }
    Jouer(ImagesParCommande / 60.0);
}
plugin.Unload();

static void Jouer(double secondes)
{
    for (var i = 0; i < (int)Math.Round(secondes * 60); i++) Hote.Image();
}
