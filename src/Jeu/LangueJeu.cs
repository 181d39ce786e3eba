using System.IO;
using Exil.Coeur;
using Exil.Interface;

namespace Exil.Jeu
{
    /// <summary>
    /// La langue de l'interface : la table embarquée chargée dans <see cref="Langue"/>, puis la
    /// langue forcée par la config ou, à défaut, celle du jeu, suivie en direct.
    /// </summary>
    internal static class LangueJeu
    {
        /// <summary>La langue voulue n'est relue qu'une fois par demi-seconde.</summary>
        private static double prochaineLecture;

        public static void Charger()
        {
            using (var flux = typeof(LangueJeu).Assembly.GetManifestResourceStream("Exil.langue.tsv"))
            using (var lecteur = new StreamReader(flux))
                Langue.Charger(lecteur.ReadToEnd());
            Langue.Choisir(Voulue());
        }

        /// <summary>Un changement de langue (jeu ou config) rhabille les polices, le menu et le HUD.</summary>
        public static void Image(double t)
        {
            if (t < prochaineLecture) return;
            prochaineLecture = t + 0.5;
            if (!Langue.Choisir(Voulue())) return;
            Plugin.Log_.LogInfo($"Langue de l'interface : {Langue.Code}.");
            Polices.Charger();
            Menu.AppliquerLangue();
            Hud.AppliquerLangue();
        }

        /// <summary>Le code voulu : celui de la config, sinon celui du jeu.</summary>
        private static string Voulue() =>
            Langue.CodeDepuisJeu(Reglages.LangueForcee ?? Stunlock.Localization.Localization.CurrentLanguage.ToString());
    }
}
