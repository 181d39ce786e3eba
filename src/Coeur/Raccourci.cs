using System;
using System.Text;

namespace Exil.Coeur
{
    /// <summary>Une combinaison de touches d'un outil.
    ///
    /// La touche est nommée comme son <c>KeyCode</c> d'Unity (<c>A</c>, <c>F5</c>,
    /// <c>Insert</c>, <c>Mouse4</c>…), pas comme une touche physique : c'est ce
    /// qui s'écrit dans le fichier sans jamais varier d'une machine à l'autre.</summary>
    public readonly record struct Raccourci(string Touche, bool Ctrl, bool Maj, bool Alt)
    {
        public static readonly Raccourci Aucun = new("", false, false, false);

        public bool Vide => string.IsNullOrEmpty(Touche);

        /// <summary>Vrai pour une touche de souris.</summary>
        public bool Souris => Touche.StartsWith("Mouse", StringComparison.Ordinal);

        public bool AvecModificateur => Ctrl || Maj || Alt;

        /// <summary>Relit un raccourci écrit à la main. Tolère les variantes courantes
        /// (<c>ctrl+f5</c>, <c>Control+F5</c>…) et n'exige pas d'ordre entre les
        /// modificateurs et la touche.</summary>
        public static Raccourci Analyser(string texte)
        {
            if (string.IsNullOrWhiteSpace(texte)) return Aucun;

            bool c = false, m = false, a = false;
            string touche = "";
            foreach (var morceau in texte.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string bas = morceau.ToLowerInvariant();
                if (bas is "ctrl" or "control" or "ctl") c = true;
                else if (bas is "shift" or "maj") m = true;
                else if (bas == "alt") a = true;
                else touche = Canoniser(morceau);
            }
            return touche.Length == 0 ? Aucun : new Raccourci(touche, c, m, a);
        }

        private static string Canoniser(string t)
        {
            string s = t.Trim(), bas = s.ToLowerInvariant();
            if (bas is "mouse2" or "middle" or "middlemouse" or "mouse3") return "Mouse3";
            if (bas is "mouse4" or "back" or "xbutton1") return "Mouse4";
            if (bas is "mouse5" or "forward" or "xbutton2") return "Mouse5";
            return s;
        }

        /// <summary>Forme écrite, celle que prend le fichier — stable d'une machine à l'autre.</summary>
        public override string ToString()
        {
            if (Vide) return "";
            var sb = new StringBuilder();
            if (Ctrl) sb.Append("Ctrl+");
            if (Maj) sb.Append("Shift+");
            if (Alt) sb.Append("Alt+");
            sb.Append(Touche);
            return sb.ToString();
        }

        /// <summary>Forme affichée, dans la langue du joueur.</summary>
        public string Afficher(Func<string, string> nomLocal = null)
        {
            if (Vide) return "—";
            var morceaux = new System.Collections.Generic.List<string>();
            if (Ctrl) morceaux.Add(Langue.T("k_ctrl"));
            if (Maj) morceaux.Add(Langue.T("k_maj"));
            if (Alt) morceaux.Add(Langue.T("k_alt"));
            morceaux.Add(NomsTouches.Afficher(Touche, nomLocal));
            return string.Join(" + ", morceaux);
        }

        /// <summary>Deux raccourcis identiques — pour repérer un conflit.</summary>
        public bool MemeQue(Raccourci autre) =>
            !Vide && string.Equals(Touche, autre.Touche, StringComparison.OrdinalIgnoreCase)
                && Ctrl == autre.Ctrl && Maj == autre.Maj && Alt == autre.Alt;
    }

    /// <summary>Les noms des touches telles qu'Unity les reconnaît, et la manière
    /// de les présenter dans la langue du joueur.</summary>
    public static class NomsTouches
    {
        // Les touches qui ont un nom à traduire.
        private static readonly System.Collections.Generic.Dictionary<string, string> cles
            = new(StringComparer.OrdinalIgnoreCase)
        {
            ["Space"] = "k_espace",
            ["Enter"] = "k_entree",
            ["Tab"] = "k_tab",
            ["Escape"] = "k_echap",
            ["Backspace"] = "k_retour",
            ["Delete"] = "k_suppr",
            ["Insert"] = "k_inser",
            ["Home"] = "k_debut",
            ["End"] = "k_fin",
            ["PageUp"] = "k_pageprec",
            ["PageDown"] = "k_pagesuiv",
            ["LeftArrow"] = "k_gauche",
            ["RightArrow"] = "k_droite",
            ["UpArrow"] = "k_haut",
            ["DownArrow"] = "k_bas",
            ["CapsLock"] = "k_verrmaj",
            ["NumLock"] = "k_verrnum",
            ["ScrollLock"] = "k_defil",
            ["PrintScreen"] = "k_impr",
            ["Pause"] = "k_pause",
            ["ContextMenu"] = "k_menu",
            ["NumpadEnter"] = "k_pave_entree",
            ["Mouse3"] = "k_molette",
            // Les modificateurs, pour quand ils servent de touche et non d'état.
            ["LeftShift"] = "k_majg",
            ["RightShift"] = "k_majd",
            ["LeftCtrl"] = "k_ctrlg",
            ["RightCtrl"] = "k_ctrld",
            ["LeftAlt"] = "k_alt",
            ["RightAlt"] = "k_altgr",
        };

        /// <summary>Symboles des opérations du pavé numérique.</summary>
        private static readonly System.Collections.Generic.Dictionary<string, string> symbolesPave
            = new(StringComparer.OrdinalIgnoreCase)
        {
            ["NumpadDivide"] = "/",
            ["NumpadMultiply"] = "*",
            ["NumpadPlus"] = "+",
            ["NumpadMinus"] = "-",
            ["NumpadPeriod"] = ".",
            ["NumpadEquals"] = "=",
        };

        /// <summary>Le nom affiché d'une touche. Une touche qui produit un caractère se lit
        /// comme on la tape, via <paramref name="nomLocal"/> quand il est donné.</summary>
        public static string Afficher(string touche, Func<string, string> nomLocal = null)
        {
            if (string.IsNullOrEmpty(touche)) return "—";

            // Chiffres du pavé : NumpadX → « Pavé X »
            if (touche.StartsWith("Numpad", StringComparison.OrdinalIgnoreCase) && touche.Length == 7 && char.IsDigit(touche[6]))
                return Langue.T("k_pave", touche[6].ToString());

            // Autres touches du pavé : leur symbole
            if (symbolesPave.TryGetValue(touche, out var sym))
                return Langue.T("k_pave", sym);

            // Mouse4/Mouse5 : « Souris 4/5 »
            if (touche is "Mouse4" or "Mouse5")
                return Langue.T("k_souris", touche[5..]);

            // Touches nommées (modificateurs, touches spéciales)
            if (cles.TryGetValue(touche, out var cle)) return Langue.T(cle);

            // Touches de fonction telles quelles : "F1"-"F24"
            if (touche.Length >= 2 && (touche[0] == 'F' || touche[0] == 'f'))
            {
                bool queChiffres = true;
                for (int i = 1; i < touche.Length; i++) if (!char.IsDigit(touche[i])) { queChiffres = false; break; }
                if (queChiffres) return "F" + touche[1..];
            }

            string legende = nomLocal?.Invoke(touche);
            if (!string.IsNullOrWhiteSpace(legende))
                return legende.Length == 1 ? legende.ToUpperInvariant() : legende;

            // Digit0-9 : le chiffre seul
            if (touche.StartsWith("Digit", StringComparison.OrdinalIgnoreCase) && touche.Length == 6)
                return touche[5..];

            return touche;
        }

        /// <summary>Vrai quand la touche, tapée seule, produit un caractère.</summary>
        public static bool ProduitTexte(string touche)
        {
            if (string.IsNullOrEmpty(touche) || touche.StartsWith("Mouse", StringComparison.Ordinal)) return false;
            if (touche.Length == 1) return true;                          // « = ^ ¨ S » : le nom *est* le caractère
            if (touche.StartsWith("Digit", StringComparison.Ordinal)) return true;   // « 5 »
            if (touche.StartsWith("Numpad", StringComparison.Ordinal))
                return touche != "NumpadEnter";                                      // pavé : +, -, *, /, ., 0–9…
            return touche is
                "Space" or "Quote" or "Comma" or "Slash" or "Minus" or "Backquote" or "Semicolon"
                or "Backslash" or "Period" or "Equals" or "LeftBracket" or "RightBracket"
                or "OEM1" or "OEM2" or "OEM3" or "OEM4" or "OEM5";        // les touches de ponctuation OEM
        }

        /// <summary>Les touches refusées comme raccourci : clics gauche et droit, Échap, Entrée,
        /// Retour, Impr. écran et les modificateurs nus.</summary>
        public static bool Interdite(string touche) => !string.IsNullOrEmpty(touche) && touche switch
        {
            "None" or "Escape" or "Mouse0" or "Mouse1"
            or "LeftShift" or "RightCtrl" or "RightMeta" or "LeftApple" or "Backspace" or "RightShift"
            or "RightApple" or "LeftCtrl" or "RightAlt" or "LeftMeta" or "LeftAlt" or "AltGr" or "Enter"
            or "LeftWindows" or "LeftCommand" or "PrintScreen" or "IMESelected" or "RightWindows" or "RightCommand" => true,
            _ => false
        };

        /// <summary>Vrai pour un modificateur nu — <c>LeftShift</c>, <c>LeftAlt</c>…</summary>
        public static bool EstModificateur(string touche) => touche switch
        {
            "LeftShift" or "RightCtrl" or "RightMeta" or "RightShift" or "LeftCtrl"
            or "RightAlt" or "LeftMeta" or "LeftAlt" or "AltGr" or "LeftWindows" or "RightWindows" => true,
            _ => false
        };
    }
}
