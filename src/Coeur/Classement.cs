using System.Text;
using System.Text.RegularExpressions;

namespace Exil.Coeur;

/// <summary>
/// Le tri des prefabs « Item_ » du jeu : ce qui n'est pas un vrai objet, le nom lisible,
/// la catégorie et ce qui peut être jeté.
/// </summary>
public static class Classement
{
    // Les drapeaux d'ItemCategory dont on se sert.
    private const long Arme = 1, Armure = 2, Joyau = 4, Fleur = 16, Bois = 32, Pierre = 64,
        EssenceSang = 128, LieAme = 256, Argent = 1024, Savoir = 4096, Sang = 8192, Relique = 16384;

    // Les valeurs d'ItemType dont on se sert.
    private const int Empilable = 0, Consommable = 1, Equipable = 2;

    /// <summary>
    /// Les mots d'un nom interne qui trahissent un faux objet : essai, débogage, développement,
    /// réservé aux PNJ, inutilisé. Comparés mot à mot (voir <see cref="Mots"/>), sans casse,
    /// pour que « Devourer » ou « Contest » ne soient pas pris.
    /// </summary>
    private static readonly HashSet<string> motsExclus = new(StringComparer.OrdinalIgnoreCase)
    {
        "test", "debug", "dev", "cheat", "admin", "npc", "ai", "dummy", "unused", "deprecated",
        "placeholder", "template", "obsolete", "old", "temp", "tmp",
    };

    /// <summary>
    /// Les paires connues « guid en double → guid gardé ». On n'en connaît aucune : une paire
    /// avérée s'ajoute ici.
    /// </summary>
    private static readonly Dictionary<int, int> doublons = new();

    private static readonly Regex balises = new("<[^>]*>", RegexOptions.Compiled);
    private static readonly Regex espaces = new(@"\s+", RegexOptions.Compiled);

    /// <summary>Vrai pour un nom interne qui n'est pas un vrai objet.</summary>
    public static bool Exclure(string interne) => Mots(interne).Any(motsExclus.Contains);

    /// <summary>Le guid dont celui-ci est le doublon, sinon 0.</summary>
    public static int DoublonDe(int guid) => doublons.TryGetValue(guid, out var g) ? g : 0;

    /// <summary>Le nom traduit sans balises de texte riche ni espaces en trop.</summary>
    public static string Nettoyer(string nom) =>
        espaces.Replace(balises.Replace(nom ?? "", ""), " ").Trim();

    /// <summary>
    /// Un nom lisible tiré du nom interne, faute de traduction : sans « Item_ » ni le premier
    /// segment (le genre : Ingredient, Weapon…) quand il en reste d'autres, et chaque mot
    /// séparé. « Item_Ingredient_PlantFiber » donne « Plant Fiber ».
    /// </summary>
    public static string NomDeSecours(string interne)
    {
        var s = interne ?? "";
        if (s.StartsWith("Item_", StringComparison.Ordinal)) s = s[5..];
        var segments = s.Split('_', StringSplitOptions.RemoveEmptyEntries);
        var nom = string.Join(" ", Mots(string.Join("_", segments.Skip(segments.Length > 1 ? 1 : 0))));
        return nom.Length > 0 ? nom : interne ?? "";
    }

    /// <summary>
    /// Les mots d'un nom : coupés aux « _ », aux espaces et aux changements de casse
    /// (« NPCSword » donne « NPC », « Sword » ; « T01 » reste entier).
    /// </summary>
    private static List<string> Mots(string nom)
    {
        var mots = new List<string>();
        var mot = new StringBuilder();
        var s = nom ?? "";
        for (var i = 0; i < s.Length; i++)
        {
            var c = s[i];
            if (c == '_' || char.IsWhiteSpace(c)) { Couper(); continue; }
            // Une majuscule commence un mot après une minuscule ou un chiffre, ou après une
            // majuscule quand une minuscule la suit (fin d'un sigle).
            if (char.IsUpper(c) && mot.Length > 0 && (char.IsLower(s[i - 1]) || char.IsDigit(s[i - 1])
                || i + 1 < s.Length && char.IsLower(s[i + 1])))
                Couper();
            mot.Append(c);
        }
        Couper();
        return mots;

        void Couper()
        {
            if (mot.Length > 0) mots.Add(mot.ToString());
            mot.Clear();
        }
    }

    /// <summary>
    /// Un objet lié à l'âme ou une relique ne peut pas être jeté : <paramref name="raison"/>
    /// reçoit alors la clé de langue qui le dit, sinon "".
    /// </summary>
    public static bool Jetable(long categorie, out string raison)
    {
        raison = (categorie & LieAme) != 0 ? "raison_liee"
            : (categorie & Relique) != 0 ? "raison_relique"
            : "";
        return raison.Length == 0;
    }

    /// <summary>
    /// La catégorie d'après l'ItemType et les drapeaux d'ItemCategory : arme, armure ou
    /// équipable → Equipement ; joyau → Joyaux ; fleur → Recoltes ; consommable →
    /// Consommables ; bois, pierre, argent, sang ou essence de sang → Ressources. Un simple
    /// empilable sans ces drapeaux est une matière d'artisanat dans ce jeu : Ressources aussi.
    /// Le reste (constructions, souvenirs, savoirs…) va dans Divers.
    /// </summary>
    public static Categorie Categoriser(int itemType, long categorie)
    {
        if ((categorie & (Arme | Armure)) != 0 || itemType == Equipable) return Categorie.Equipement;
        if ((categorie & Joyau) != 0) return Categorie.Joyaux;
        if ((categorie & Fleur) != 0) return Categorie.Recoltes;
        if (itemType == Consommable) return Categorie.Consommables;
        if ((categorie & (Bois | Pierre | Argent | EssenceSang | Sang)) != 0)
            return Categorie.Ressources;
        // Une pile sans drapeau est un ingrédient ; reliques, objets liés et savoirs vont en Divers.
        if (itemType == Empilable && (categorie & (LieAme | Savoir | Relique)) == 0)
            return Categorie.Ressources;
        return Categorie.Divers;
    }

    /// <summary>Trie par catégorie, puis par nom normalisé (ordinal), puis par guid.</summary>
    public static void Ranger(List<Objet> objets) => objets.Sort((a, b) =>
    {
        var c = a.Categorie.CompareTo(b.Categorie);
        if (c == 0) c = string.CompareOrdinal(a.NomNorm, b.NomNorm);
        return c != 0 ? c : a.Guid.CompareTo(b.Guid);
    });
}
