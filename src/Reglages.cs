/*
 * Binds the mod's settings to the BepInEx config file and exposes them as typed static properties
 * that the rest of the mod reads. Lier must run before any property is used, as Plugin.Load does,
 * because each property dereferences an entry it creates. The two shortcuts are parsed once into
 * cached Raccourci values, validated and kept distinct; later changes go through the Changer
 * methods so cache and file agree. Numeric settings are clamped again on read.
 */
using System;
using BepInEx.Configuration;
using Exil.Coeur;
using Exil.Interface;
using Exil.Jeu;

namespace Exil
{
    /// <summary>Réglages persistés dans le fichier de configuration BepInEx du mod.</summary>
    internal static class Reglages
    {
        /// <summary>
        /// Parsed forms of toucheMenu and toucheActiver, read directly by input handling instead of
        /// reparsing the string each time.
        /// </summary>
        public static Raccourci ToucheMenu { get; private set; }
        public static Raccourci ToucheActiver { get; private set; }
        private static ConfigEntry<string> toucheMenu, toucheActiver, langue;
        private static ConfigEntry<bool> actif, notifications, pastille, protegerBarre, sons;
        private static ConfigEntry<float> echelle, delai;

        public static void Lier(ConfigFile cfg)
        {
            toucheMenu    = cfg.Bind("Touches", "OuvrirMenu", "F3",
                "Ouvre ou ferme le menu d'Exil. Se change dans le menu (clic sur la touche). Exemples : F3, Insert, Numpad7, Mouse4, Ctrl+F3.");
            toucheActiver = cfg.Bind("Touches", "ActiverDesactiver", "F4",
                "Active ou désactive le jet automatique des objets de la liste noire. Se change dans le menu.");
            actif         = cfg.Bind("General", "Actif", false,
                "Vrai : les objets de la liste noire qui arrivent dans l'inventaire sont jetés au sol automatiquement.");
            delai = cfg.Bind("General", "DelaiSecondes", 0f, new ConfigDescription(
                "Temps qu'un objet de la liste noire reste dans l'inventaire avant d'être jeté (0 = immédiat). Se règle dans le menu.",
                new AcceptableValueRange<float>(0f, Style.DelaiMax)));
            notifications = cfg.Bind("Affichage", "Notifications", true,
                "Petites notifications à droite de l'écran pour chaque objet jeté.");
            pastille      = cfg.Bind("Affichage", "Pastille", true,
                "Pastille « EXIL » en haut à gauche de l'écran quand le mode est activé.");
            sons          = cfg.Bind("Affichage", "Sons", true, "Sons du menu (sons d'interface du jeu).");
            echelle       = cfg.Bind("Affichage", "Echelle", 1f, new ConfigDescription(
                "Taille du menu (1 = normale).", new AcceptableValueRange<float>(0.6f, 1.6f)));
            langue        = cfg.Bind("Affichage", "Langue", "auto",
                "Langue du menu : « auto » = celle du jeu. Sinon : fr, en, de, es, pt, it, pl, ru, uk, tr, hu, ca, ja, ko, zhs, zht, th, vi.");
            protegerBarre = cfg.Bind("Securite", "ProtegerBarreAction", false,
                "Vrai : les 8 premières cases de l'inventaire (barre d'action) ne sont jamais vidées. Les objets PORTÉS ne sont jamais jetés, quel que soit ce réglage.");
            // Runs after every bind, so a rejected key is replaced by its default and written back
            // to the file during the same load.
            ToucheMenu = Valider(toucheMenu, "F3");
            ToucheActiver = Valider(toucheActiver, "F4");
            // Equal shortcuts move the activation key to F4, or to F5 when the menu key is already
            // F4: menu F4 and activation F4 gives activation F5, which is then saved to the
            // config.
            if (ToucheMenu.MemeQue(ToucheActiver))
            {
                Plugin.Log_.LogWarning($"Les deux touches sont identiques ({ToucheMenu}) : la touche d'activation revient à F4.");
                ToucheActiver = Raccourci.Analyser(ToucheMenu.Touche == "F4" ? "F5" : "F4");
                toucheActiver.Value = ToucheActiver.ToString();
            }
        }

        /// <summary>Évite qu'une touche inconnue (config écrite à la main) muette le raccourci !</summary>
        private static Raccourci Valider(ConfigEntry<string> e, string defaut)
        {
            var r = Raccourci.Analyser(e.Value);
            // Mouse buttons skip the known-key check; any other key must be non-empty, allowed and
            // recognised, otherwise the default replaces it both in memory and in the file.
            if (r.Vide || NomsTouches.Interdite(r.Touche) || (!r.Souris && !Entrees.ToucheConnue(r.Touche)))
            {
                Plugin.Log_.LogWarning($"Touche « {e.Value} » refusée (inconnue ou réservée) : {defaut} utilisée.");
                r = Raccourci.Analyser(defaut);
                e.Value = defaut;
            }
            return r;
        }

        /// <summary>
        /// Updates both the cached shortcut and its config string; setting only one would leave
        /// them out of step.
        /// </summary>
        public static void ChangerToucheMenu(Raccourci r) { ToucheMenu = r; toucheMenu.Value = r.ToString(); }
        public static void ChangerToucheActiver(Raccourci r) { ToucheActiver = r; toucheActiver.Value = r.ToString(); }

        public static bool Actif { get => actif.Value; set => actif.Value = value; }
        public static bool Notifications { get => notifications.Value; set => notifications.Value = value; }
        public static bool Pastille { get => pastille.Value; set => pastille.Value = value; }
        public static bool Sons { get => sons.Value; set => sons.Value = value; }
        public static bool ProtegerBarre { get => protegerBarre.Value; set => protegerBarre.Value = value; }
        /// <summary>
        /// Clamped on read as well, so a file value of 2 is returned as 1.6.
        /// </summary>
        public static float Echelle => Math.Clamp(echelle.Value, 0.6f, 1.6f);
        /// <summary>
        /// Clamped on both get and set to 0..Style.DelaiMax, so setting -3 stores 0.
        /// </summary>
        public static float Delai { get => Math.Clamp(delai.Value, 0f, Style.DelaiMax); set => delai.Value = Math.Clamp(value, 0f, Style.DelaiMax); }
        /// <summary>Code de langue forcé par la config, ou null pour suivre le jeu.</summary>
        public static string LangueForcee
        {
            get
            {
                // Spaces are trimmed and "auto" matches in any case, so " AUTO " and an empty
                // value both give null, while " en " gives "en".
                string v = langue.Value?.Trim() ?? "";
                return v.Length == 0 || v.Equals("auto", StringComparison.OrdinalIgnoreCase) ? null : v;
            }
        }
    }
}
