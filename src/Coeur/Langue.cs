using System.Globalization;

namespace Exil.Coeur;

/// <summary>
/// Table des libellés de l'interface d'Exil, en dix-huit langues.
///
/// Le fichier TSV porte une ligne par clé et une colonne par langue, avec les
/// codes des langues en tête.
///
/// Une case vide retombe sur l'anglais, puis sur le français, puis sur la clé
/// elle-même. Une clé absente de la table rend la clé.
/// </summary>
public static class Langue
{
    /// <summary>
    /// Les dix-huit colonnes, dans l'ordre des valeurs de la table.
    /// </summary>
    public static readonly string[] Codes =
    {
        "fr", "en", "de", "es", "pt", "it", "pl", "ru", "uk",
        "tr", "hu", "ca", "ja", "ko", "zhs", "zht", "th", "vi",
    };

    /// <summary>
    /// Always an entry of Codes, matching colonne, which starts at 1, the "en" column.
    /// </summary>
    public static string Code { get; private set; } = "en";

    /// <summary>
    /// S'incrémente quand la table est chargée ou que la langue change, pour
    /// que l'écran se reconstruise.
    /// </summary>
    public static int Version { get; private set; }

    /// <summary>
    /// Each array has Codes.Length cells in Codes order, whatever the file's column order. A cell
    /// the file lacks stays null, and T falls back past it.
    /// </summary>
    private static readonly Dictionary<string, string[]> table = new(StringComparer.Ordinal);

    // La colonne de la langue affichée ; l'anglais par défaut.
    private static int colonne = 1;

    /// <summary>Les clés connues, pour le journal ou un diagnostic.</summary>
    public static int Cles => table.Count;

    // --- chargement ----------------------------------------------------------

    /// <summary>
    /// Remplace la table par celle du fichier TSV. Sans erreur : une case
    /// vide retombe sur l'anglais.
    /// </summary>
    public static void Charger(string tsv)
    {
        table.Clear();
        // CRLF becomes LF so that no carriage return sticks to the last cell of a row.
        var lignes = tsv.Replace("\r\n", "\n").Split('\n');
        if (lignes.Length == 0) return;

        // Les colonnes sont dans l'ordre qu'écrit le fichier : on l'honore, au
        // cas où il ne suivrait pas Codes.
        var entete = lignes[0].Split('\t');
        var colonnes = new int[entete.Length];
        // -1 marks a header cell outside Codes, the key column included, and that column's cells
        // are skipped. If a code repeats, the later column wins.
        for (var i = 0; i < entete.Length; i++) colonnes[i] = Array.IndexOf(Codes, entete[i].Trim());

        for (var l = 1; l < lignes.Length; l++)
        {
            var ligne = lignes[l];
            if (ligne.Length == 0 || ligne.StartsWith("#", StringComparison.Ordinal)) continue;

            var cases = ligne.Split('\t');
            var cle = cases[0].Trim();
            if (cle.Length == 0) continue;

            var valeurs = new string[Codes.Length];
            for (var i = 1; i < cases.Length && i < colonnes.Length; i++)
            {
                if (colonnes[i] < 0) continue;
                // A literal backslash-n becomes a line break. Only the key is trimmed, never the
                // cells.
                valeurs[colonnes[i]] = cases[i].Replace("\\n", "\n");
            }
            // A repeated key replaces the earlier row.
            table[cle] = valeurs;
        }
        Version++;
    }

    /// <summary>
    /// Le code qu'utilise le fichier, depuis le nom que donne le jeu.
    /// Un nom qui est déjà un des codes est rendu tel quel.
    /// </summary>
    public static string CodeDepuisJeu(string nom)
    {
        // Case is ignored, so "pt-BR" maps to "pt". Null or blank gives English.
        var n = (nom ?? "").Trim().ToLowerInvariant();
        if (n.Length == 0) return "en";
        if (Array.IndexOf(Codes, n) >= 0) return n;

        // Any other name keeps its first two letters when they form a code, so "de-at" gives "de".
        // Otherwise it gives English.
        return n switch
        {
            "french" or "français" or "fr-fr"                                                            => "fr",
            "en-us" or "en-gb" or "english"                                                              => "en",
            "german" or "de-de" or "deutsch"                                                             => "de",
            "es-419" or "latam" or "es-es" or "es-mx" or "spanish"                                       => "es",
            "pt-br" or "pt-pt" or "brazilian" or "portuguese"                                            => "pt",
            "it-it" or "italian"                                                                         => "it",
            "polish" or "pl-pl"                                                                          => "pl",
            "ru-ru" or "russian"                                                                         => "ru",
            "uk-ua" or "ukrainian"                                                                       => "uk",
            "tr-tr" or "turkish"                                                                         => "tr",
            "hu-hu" or "hungarian"                                                                       => "hu",
            "ca-es" or "catalan"                                                                         => "ca",
            "japanese" or "ja-jp"                                                                        => "ja",
            "korean" or "ko-kr" or "koreana"                                                             => "ko",
            "schinese" or "zh-cn" or "chinese" or "zh-hans" or "simplifiedchinese"                       => "zhs",
            "tchinese" or "zh-tw" or "zh-hant" or "traditionalchinese"                                   => "zht",
            "th-th" or "thai"                                                                            => "th",
            "vi-vn" or "vietnamese"                                                                      => "vi",
            _ => n.Length >= 2 && Array.IndexOf(Codes, n[..2]) >= 0 ? n[..2] : "en",
        };
    }

    /// <summary>
    /// Change l'affichage. Un code inconnu retombe sur l'anglais. Rend
    /// <c>true</c> si la langue a changé.
    /// </summary>
    public static bool Choisir(string code)
    {
        // The lookup is case-sensitive: "FR" is unknown and selects English.
        var c = Array.IndexOf(Codes, code);
        if (c < 0) { c = 1; code = "en"; }

        // An unchanged choice leaves Version alone, so nothing rebuilds.
        if (c == colonne && Code == code) return false;
        colonne = c;
        Code = code;
        Version++;
        return true;
    }

    // --- lecture -------------------------------------------------------------

    /// <summary>
    /// Le libellé ; la colonne de la langue, puis l'anglais, puis le français,
    /// puis la clé.
    /// </summary>
    public static string T(string cle)
    {
        if (!table.TryGetValue(cle, out var v)) return cle;
        var s = v[colonne];
        if (string.IsNullOrEmpty(s)) s = v[1];
        if (string.IsNullOrEmpty(s)) s = v[0];
        return string.IsNullOrEmpty(s) ? cle : s;
    }

    /// <summary>
    /// Avec mise en forme <c>{0}</c>, <c>{1}</c>. Un format invalide rend le
    /// libellé tel quel.
    /// </summary>
    public static string T(string cle, params object[] args)
    {
        var s = T(cle);
        try
        {
            // Too few arguments or stray braces throw FormatException, and the unformatted text is
            // shown instead.
            return string.Format(CultureInfo.InvariantCulture, s, args);
        }
        catch (FormatException)
        {
            return s;
        }
    }

    /// <summary>Forme du pluriel : les formes séparées par <c>|</c>, <c>{0}</c> remplacé par le nombre.</summary>
    public static string P(string cle, long n)
    {
        var formes = T(cle).Split('|');
        var i = Forme(n);
        return formes[Math.Min(i, formes.Length - 1)].Replace("{0}", Nombre(n));
    }

    /// <summary>
    /// Laquelle des formes prendre pour <c>n</c>. Faute d'assez de formes, on
    /// prend la dernière.
    /// </summary>
    private static int Forme(long n)
    {
        var a = Math.Abs(n);
        switch (Code)
        {
            case "fr" or "pt":
                return a > 1 ? 1 : 0;

            // Slave : 1, 2-4, les autres.
            case "ru" or "uk":
                {
                    // For example, 21 gives form 0, 22 gives form 1, and 12 and 25 give form 2.
                    // The numbers 11 to 14 always take the last form.
                    var u = a % 10;
                    var d = a % 100;
                    return u == 1 && d != 11 ? 0
                        : u is >= 2 and <= 4 && d is < 12 or > 14 ? 1
                        : 2;
                }

            case "pl":
                {
                    var u = a % 10;
                    var d = a % 100;
                    // Only exactly 1 takes form 0. So 21 gives form 2 and 22 gives form 1.
                    return a == 1 ? 0
                        : u is >= 2 and <= 4 && d is < 12 or > 14 ? 1
                        : 2;
                }

            // Une seule forme.
            case "ja" or "ko" or "th" or "tr" or "vi" or "hu" or "zhs" or "zht":
                return 0;

            // anglais, allemand, espagnol, italien, catalan.
            default:
                return a == 1 ? 0 : 1;
        }
    }

    /// <summary>
    /// Les milliers à la langue de l'affichage : <c>12 840</c>, <c>12.840</c> ou
    /// <c>12,840</c>.
    /// </summary>
    public static string Nombre(long n)
    {
        var groupe = Code switch
        {
            "fr" or "pl" or "ru" or "uk" or "hu" => " ",
            "pt" or "de" or "es" or "it" or "tr" or "ca" or "vi" => ".",
            _ => ",",
        };
        var s = Math.Abs(n).ToString(CultureInfo.InvariantCulture);
        if (s.Length <= 3) return (n < 0 ? "-" : "") + s;

        var sb = new System.Text.StringBuilder();
        // The first group holds the remainder: 1234567 gives "1", "234", "567". When the length
        // divides by 3, the empty builder avoids a leading separator, so 123456 gives "123,456" in
        // English.
        var debut = s.Length % 3;
        if (debut > 0) sb.Append(s, 0, debut);
        for (var i = debut; i < s.Length; i += 3)
        {
            if (sb.Length > 0) sb.Append(groupe);
            sb.Append(s, i, 3);
        }
        return (n < 0 ? "-" : "") + sb;
    }

    /// <summary>
    /// Un nombre décimal à la langue : la virgule là où elle est d'usage.
    /// </summary>
    public static string Decimal(double v, int chiffres)
    {
        // Math.Round sends halves to even and throws when chiffres is outside 0 to 15. For
        // example, 3.14159 with 2 gives "3.14", or "3,14" in French.
        var s = Math.Round(v, chiffres).ToString("F" + chiffres, CultureInfo.InvariantCulture);
        return Code is "fr" or "de" or "es" or "pt" or "pl" or "it" or "ru" or "uk"
               or "tr" or "hu" or "ca" or "vi"
            ? s.Replace('.', ',')
            : s;
    }

    /// <summary>
    /// Vrai si la langue affichée s'écrit en alphabet latin.
    /// </summary>
    public static bool Latine => Code is not ("ru" or "uk" or "ja" or "ko" or "th" or "zhs" or "zht");
}
