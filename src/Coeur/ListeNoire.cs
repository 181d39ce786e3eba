using System.Text.Json;
using System.Text.Json.Serialization;

namespace Exil.Coeur;

/// <summary>
/// La liste noire par guid, persistée dans un fichier JSON que l'on peut lire
/// à la main.
///
/// Ajouter est idempotent, et garde le nom et le nom interne du premier
/// passage.
/// </summary>
public sealed class ListeNoire
{
    /// <summary>
    /// Property names are written as they stand and read case-sensitively. A hand-edited file must
    /// therefore keep Guid, Nom, Interne and Ordre spelled this way.
    /// </summary>
    public sealed class Entree
    {
        public int Guid { get; set; }
        public string Nom { get; set; } = "";
        public string Interne { get; set; } = "";

        /// <summary>
        /// Le rang d'ajout. Sert à ordonner l'affichage, les derniers ajouts en
        /// tête.
        /// </summary>
        public long Ordre { get; set; }
    }

    // Le contenu du fichier : la version du format et les entrées.
    private sealed class Fichier
    {
        [JsonPropertyName("format")] public int Format { get; set; } = 1;
        [JsonPropertyName("objets")] public List<Entree> Objets { get; set; } = new();
    }

    private readonly Dictionary<int, Entree> entrees = new();
    /// <summary>
    /// Only grows. Removals leave gaps, and each load renumbers from 1.
    /// </summary>
    private long prochainOrdre = 1;

    /// <summary>S'incrémente à chaque ajout, retrait ou vidage, pour que l'écran le voie.</summary>
    public int Version { get; private set; }

    public int Count => entrees.Count;

    public bool Contient(int guid) => entrees.ContainsKey(guid);

    /// <returns>false si le guid y était déjà.</returns>
    public bool Ajouter(int guid, string nom, string interne)
    {
        // Guid 0 is never stored. A repeat keeps the first Nom and Interne.
        if (guid == 0 || entrees.ContainsKey(guid)) return false;
        entrees[guid] = new Entree { Guid = guid, Nom = nom, Interne = interne, Ordre = prochainOrdre++ };
        Version++;
        return true;
    }

    public bool Retirer(int guid)
    {
        if (!entrees.Remove(guid)) return false;
        Version++;
        return true;
    }

    /// <summary>Renomme une entrée d'après ce que dit le jeu. Rien au vide.</summary>
    public void Renommer(int guid, string nom)
    {
        if (entrees.TryGetValue(guid, out var e) && !string.IsNullOrEmpty(nom))
            e.Nom = nom;
    }

    /// <summary>
    /// Le dernier ajouté en tête.
    /// </summary>
    public List<Entree> Ordonnees()
    {
        var l = entrees.Values.ToList();
        l.Sort((a, b) => b.Ordre.CompareTo(a.Ordre));
        return l;
    }

    /// <returns>true si le guid est maintenant dans la liste.</returns>
    public bool Basculer(int guid, string nom, string interne)
    {
        // Removes the guid if present, otherwise adds it.
        if (Retirer(guid)) return false;
        return Ajouter(guid, nom, interne);
    }

    public void Vider()
    {
        if (entrees.Count == 0) return;
        entrees.Clear();
        Version++;
    }

    // --- sérialisation -------------------------------------------------------

    public string VersJson()
    {
        // Le fichier garde l'ordre d'ajout.
        var f = new Fichier { Objets = entrees.Values.OrderBy(e => e.Ordre).ToList() };
        var opts = new JsonSerializerOptions
        {
            WriteIndented = true,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };
        return JsonSerializer.Serialize(f, opts);
    }

    /// <summary>
    /// Les entrées sans guid ou en double sont ignorées. Une erreur de lecture
    /// est rendue dans <paramref name="erreur"/>, avec ce qui a pu être lu.
    /// </summary>
    public static ListeNoire DepuisJson(string json, out string? erreur)
    {
        erreur = null;
        var l = new ListeNoire();
        if (string.IsNullOrWhiteSpace(json)) return l;
        // Comments and trailing commas are allowed for hand edits. Any JSON error is thrown by
        // Deserialize before an entry is added, so on error the list is empty. The stable sort
        // keeps file order among equal ranks, and the first of a repeated guid wins.
        try
        {
            var f = JsonSerializer.Deserialize<Fichier>(json, new JsonSerializerOptions
            {
                ReadCommentHandling = JsonCommentHandling.Skip,
                AllowTrailingCommas = true,
            });
            // Les entrées sont reprises dans l'ordre de leur rang, puis renumérotées.
            if (f?.Objets != null)
                foreach (var e in f.Objets.OrderBy(e => e.Ordre))
                    if (e is not null && e.Guid != 0 && !l.entrees.ContainsKey(e.Guid))
                        l.entrees[e.Guid] = new Entree
                        {
                            Guid = e.Guid, Nom = e.Nom ?? "", Interne = e.Interne ?? "",
                            Ordre = l.prochainOrdre++,
                        };
        }
        catch (Exception ex)
        {
            erreur = ex.GetType().Name + " : " + ex.Message;
        }
        return l;
    }

    public static ListeNoire Charger(string chemin, out string? erreur)
    {
        erreur = null;
        // A missing file is not an error; the list starts empty.
        if (!File.Exists(chemin)) return new ListeNoire();
        string json;
        try { json = File.ReadAllText(chemin); }
        catch (Exception ex) { erreur = "lecture : " + ex.Message; return new ListeNoire(); }

        var l = DepuisJson(json, out erreur);
        // The unreadable file is copied aside with a local timestamp, so the next Enregistrer does
        // not destroy its only copy.
        if (erreur != null)
        {
            // On met le fichier de côté plutôt qu'on le perde.
            try { File.Copy(chemin, chemin + ".illisible_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"), true); }
            catch { }
        }
        return l;
    }

    public void Enregistrer(string chemin)
    {
        var dossier = Path.GetDirectoryName(chemin);
        if (!string.IsNullOrEmpty(dossier)) Directory.CreateDirectory(dossier);
        var tmp = chemin + ".tmp";
        // Writing to .tmp first leaves the previous file whole if the write fails. The encoding is
        // UTF-8 without BOM.
        File.WriteAllText(tmp, VersJson(), new System.Text.UTF8Encoding(false));
        if (File.Exists(chemin))
        {
            // On garde une copie de la version précédente.
            try { File.Copy(chemin, chemin + ".bak", true); }
            catch { }
            // File.Move without an overwrite flag throws when the target exists.
            File.Delete(chemin);
        }
        File.Move(tmp, chemin);
    }
}
