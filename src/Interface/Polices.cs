using System;
using BepInEx.Logging;
using Exil.Coeur;
using Il2CppInterop.Runtime.Injection;

namespace Exil.Interface
{
    /// <summary>
    /// Les polices du rendu : repérées parmi celles que le jeu a déjà chargées.
    /// </summary>
    /// <remarks>
    /// Les polices sont cherchées par nom parmi tous les <c>TMP_FontAsset</c>
    /// présents en mémoire, selon la langue du jeu : une écriture propre à
    /// l'alphabet pour le japonais, le coréen, le chinois et le thaï, l'écriture
    /// latine sinon. À défaut, <c>LiberationSans SDF</c> puis la police TMP
    /// par défaut servent de repli.
    /// </remarks>
    internal static class Polices
    {
        public static TMPro.TMP_FontAsset Titre { get; private set; }
        public static TMPro.TMP_FontAsset Texte { get; private set; }
        public static TMPro.TMP_FontAsset Gras { get; private set; }

        /// <summary>Vrai quand les polices attendues pour la langue choisie sont
        /// toutes en main.</summary>
        public static bool Completes { get; private set; }

        /// <summary>Vrai quand des polices sont bien attribuées.</summary>
        public static bool Vivantes =>
            Titre != null && Texte != null && Gras != null;

        /// <summary>Vrai une fois une tentative de chargement aboutie : le rendu
        /// peut alors signaler une police manquante s'il en subsiste une.</summary>
        public static bool ChargeesUneFois => codeCharge.Length > 0;

        /// <summary>
        /// Only Titre and Gras have their own font; every other role, including any added later,
        /// falls back to Texte.
        /// </summary>
        public static TMPro.TMP_FontAsset De(Role r)
        {
            return r switch
            {
                Role.Titre => Titre,
                Role.Gras => Gras,
                _ => Texte,
            };
        }

        /// <summary>
        /// Attribue les polices de l'interface selon la langue du jeu.
        /// </summary>
        /// <remarks>
        /// Source par langue : <c>NotoSans{XX}-Regular/Bold SDF</c> ; écriture
        /// latine : <c>NotoSans-Regular/Bold SDF</c>. Le titre prend la police
        /// à empattements du jeu pour les langues latines, le gras sinon.
        /// Renvoie vrai quand les polices attribuées ont changé.
        /// </remarks>
        public static bool Charger(bool force = false)
        {
            // Rien à refaire tant que la langue n'a pas changé et que les
            // polices sont complètes et encore vivantes.
            if (!force && codeCharge == Langue.Code && Completes && Vivantes)
            {
                // False means nothing changed, so callers skip the refresh.
                return false;
            }
            try
            {
                // Police par nom de l'objet ; la première police à empattements
                // trouvée est gardée en secours.
                System.Collections.Generic.Dictionary<string, TMPro.TMP_FontAsset> toutes =
                    new System.Collections.Generic.Dictionary<string, TMPro.TMP_FontAsset>(StringComparer.Ordinal);
                TMPro.TMP_FontAsset premiereOrdinaire = null;
                // The scan covers every font asset currently in memory, so fonts the game loads
                // later appear only on a later call.
                foreach (TMPro.TMP_FontAsset fa in UnityEngine.Resources.FindObjectsOfTypeAll<TMPro.TMP_FontAsset>())
                {
                    if (fa == null)
                    {
                        continue;
                    }
                    string nom = fa.name ?? "";
                    // When two assets share a name, the first one found is kept. A null name is
                    // stored under the empty key.
                    if (!toutes.ContainsKey(nom))
                    {
                        toutes[nom] = fa;
                    }
                    // A prefix match also catches variants whose names only start like the game's
                    // serif font. Only the first one found is kept, as a fallback.
                    if (premiereOrdinaire == null && nom.StartsWith("BORUTTA GROUP - Nocturne Serif Regular", StringComparison.Ordinal))
                    {
                        premiereOrdinaire = fa;
                    }
                }
                // Any language code not listed here gets no suffix and takes the Latin path.
                string? suffixe = Langue.Code switch
                {
                    "ja" => "JP",
                    "ko" => "KR",
                    "zhs" => "SC",
                    "zht" => "TC",
                    "th" => "Thai",
                    _ => null,
                };
                string s = suffixe ?? "";
                TMPro.TMP_FontAsset defaut = null;
                // Reading the TMP default font can throw before its settings exist. In that case
                // defaut stays null and is only the last link of the chain.
                try
                {
                    defaut = TMPro.TMP_Settings.defaultFontAsset;
                }
                catch
                {
                    /* paramètres pas encore initialisés : le repli Unity suffit */
                }
                TMPro.TMP_FontAsset latinRegular = Nommee("NotoSans-Regular SDF", toutes);
                TMPro.TMP_FontAsset latinBold = Nommee("NotoSans-Bold SDF", toutes);
                TMPro.TMP_FontAsset alphabetRegular = s.Length > 0
                    ? Nommee("NotoSans" + s + "-Regular SDF", toutes)
                    : null;
                // With a script suffix, the Latin regular still stands in when the script font is
                // missing, so text renders while Completes stays false.
                TMPro.TMP_FontAsset regular = s.Length == 0
                    ? latinRegular
                    : (alphabetRegular ?? latinRegular);
                TMPro.TMP_FontAsset bold = s.Length == 0
                    ? (latinBold ?? regular)
                    : (Nommee("NotoSans" + s + "-Bold SDF", toutes) ?? regular);
                // Le titre : la police à empattements du jeu, sinon la première
                // trouvée dont le nom commence comme elle ; à défaut, le gras.
                TMPro.TMP_FontAsset nocturne = Nommee("BORUTTA GROUP - Nocturne Serif Regular SDF", toutes) ?? premiereOrdinaire;
                // Snapshot taken before reassigning, so a change can be detected even when the
                // language is the same.
                var avant = (Titre, Texte, Gras);
                // Chain: Noto regular, then LiberationSans, then the TMP default. All three can be
                // null, which leaves Vivantes false.
                Texte = regular ?? Nommee("LiberationSans SDF", toutes) ?? defaut;
                Gras = bold ?? Texte;
                Titre = Langue.Latine ? (nocturne ?? Gras) : Gras;
                // Completes only holds when the language's own fonts are present. Otherwise the
                // early return above is skipped and the next call tries again.
                Completes = regular != null
                    && (s.Length == 0 || alphabetRegular != null)
                    && (!Langue.Latine || nocturne != null);
                bool changees = codeCharge != Langue.Code
                    || avant.Item1 != Titre
                    || avant.Item2 != Texte
                    || avant.Item3 != Gras;
                // Set even when fonts are incomplete, which makes ChargeesUneFois true after the
                // first attempt that gets this far.
                codeCharge = Langue.Code;
                if (changees)
                {
                    Plugin.Log_.LogInfo(
                        $"Polices ({Langue.Code}) : titre « {Titre?.name ?? "aucune"} », texte « {Texte?.name ?? "aucune"} », " +
                        $"gras « {Gras?.name ?? "aucune"} »" +
                        (Completes ? "." : " (polices du jeu pas encore chargées : nouvel essai plus tard)."));
                    // Called only when the language or one of the three fonts changed.
                    F.RafraichirPolices();
                }
                return changees;
            }
            catch (Exception ex)
            {
                // If this throws before codeCharge is updated, the next call retries. Properties
                // already assigned keep their new values.
                Plugin.Log_.LogWarning("Polices du jeu introuvables : " + ex.Message);
                return false;
            }
        }

        private static string codeCharge = "";

        private static TMPro.TMP_FontAsset Nommee(string nom, System.Collections.Generic.Dictionary<string, TMPro.TMP_FontAsset> toutes)
        {
            return toutes.TryGetValue(nom, out TMPro.TMP_FontAsset fa) ? fa : null;
        }
    }
}
