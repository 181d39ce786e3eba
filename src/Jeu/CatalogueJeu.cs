using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using BepInEx;
using BepInEx.Logging;
using Exil.Coeur;
using ProjectM;
using Stunlock.Core;
using Unity.Entities;
using UnityEngine;

namespace Exil.Jeu;

/// <summary>La vraie liste d'objets du jeu, lue dans le jeu lui-même.
///
/// Chaque nom interne « Item_ » connu du jeu est relu (données, icône,
/// traduction, catégorie) par petites tranches à chaque frame. Un objet que
/// ObjetsVerifies ne confirme pas reste caché jusqu'à ce qu'il apparaisse dans
/// l'inventaire du personnage ; les objets ainsi vus sont gardés dans
/// objets_vus.json.</summary>
internal static class CatalogueJeu
{
    public static readonly List<Objet> Objets = new();
    private static readonly Dictionary<int, Objet> parGuid = new();

    /// <summary>Objets lus mais encore cachés : ils ne sont montrés qu'une fois
    /// apparus dans l'inventaire.</summary>
    private static readonly Dictionary<int, Objet> caches = new();
    private static readonly Dictionary<int, Sprite> icones = new();
    private static readonly Dictionary<int, bool> jetableDirect = new();

    /// <summary>Objets déjà vus dans l'inventaire du personnage : ce qui est dans
    /// un inventaire est forcément un objet qui existe.</summary>
    private static readonly HashSet<int> vus = new();

    private static readonly List<Case> casesDecouverte = new();

    /// <summary>Le verdict d'un objet absent de ObjetsVerifies.</summary>
    private const int Inconnu = 0;

    public static bool Pret { get; private set; }
    public static bool EnCours => aFaire != null && !Pret;
    public static int Version { get; private set; }
    public static int Caches => caches.Count;
    /// <summary>
    /// For example, curseur 300 of 1200 entries gives 0.25; it reads 0 before preparation or on an
    /// empty list.
    /// </summary>
    public static float Progression => aFaire != null && aFaire.Count != 0 ? (float)curseur / aFaire.Count : 0f;

    private static string CheminVus => System.IO.Path.Combine(Paths.ConfigPath, "Exil", "objets_vus.json");

    public static void ChargerVus()
    {
        try
        {
            // Fichier absent = première installation : rien vu encore.
            if (!System.IO.File.Exists(CheminVus)) return;
            var gs = JsonSerializer.Deserialize<List<int>>(System.IO.File.ReadAllText(CheminVus));
            if (gs != null) foreach (var g in gs) vus.Add(g);
        }
        catch (Exception e) { Plugin.Log_.LogWarning($"objets_vus.json illisible : {e.Message}"); }
    }

    private static void SauverVus()
    {
        try
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(CheminVus)!);
            // The set is sorted so the file content does not depend on hash order.
            System.IO.File.WriteAllText(CheminVus, JsonSerializer.Serialize(vus.OrderBy(x => x).ToList()));
        }
        catch (Exception e) { Plugin.Log_.LogWarning($"objets_vus.json non enregistré : {e.Message}"); }
    }

    /// <summary>Efface tout : on repart de zéro au prochain passage en jeu.</summary>
    public static void Reinitialiser()
    {
        Objets.Clear(); parGuid.Clear(); caches.Clear();
        icones.Clear(); jetableDirect.Clear();
        Pret = false; aFaire = null; curseur = 0;
        // The vus set and prochaineDecouverte survive a reset, so seen objects stay shown after a
        // rebuild.
        essais = 0; prochainEssai = 0; nonVerifies = exclus = sansIcone = sansNom = sansDonnees = 0;
        Version++;
    }

    private static List<(string Interne, int Guid)>? aFaire;
    private static int curseur;
    private static readonly System.Diagnostics.Stopwatch chrono = new();
    private static int sansDonnees, sansNom, sansIcone, exclus, nonVerifies;
    private static double prochainEssai, prochaineDecouverte;
    private static int essais;

    // Recherchés une fois par frame, pas par objet.
    private static PrefabCollectionSystem? prefabsEnCours;
    private static ManagedDataRegistry? registreEnCours;

    public static void Avancer(double t)
    {
        if (!Monde.EnJeu) return;

        if (Pret)
        {
            // Once the list is ready, the inventory is polled every 1.5 s.
            if (t >= prochaineDecouverte) { prochaineDecouverte = t + 1.5; DecouvrirInventaire(); }
            return;
        }
        if (aFaire == null)
        {
            if (t < prochainEssai) return;
            // The next attempt is scheduled before Preparer runs, so a failed preparation is
            // retried every 3 s rather than every frame.
            prochainEssai = t + 3;
            if (!Preparer()) return;
        }
        // Le travail est découpé en ~3 ms par frame, pour que le jeu reste
        // fluide pendant le chargement.
        chrono.Restart();
        // The cached systems are cleared each frame, so a lookup from an earlier frame is never
        // reused. Each one is fetched lazily by the first item that needs it.
        prefabsEnCours = null; registreEnCours = null;
        // The timer was just restarted, so at least one item is always processed per frame. The
        // rest continue from curseur on the next frame.
        while (curseur < aFaire.Count && chrono.Elapsed.TotalMilliseconds < 3)
        {
            var (interne, guid) = aFaire[curseur++];
            try { Traiter(interne, guid); }
            catch (Exception e)
            {
                // Un objet illisible est sauté, mais pas en silence.
                sansDonnees++;
                // sansDonnees also counts prefab and data misses, so once more than 3 misses of
                // any kind have occurred, these warnings stop.
                if (sansDonnees <= 3) Plugin.Log_.LogWarning($"Catalogue : {interne} illisible ({e.GetType().Name} : {e.Message}).");
            }
        }
        if (curseur < aFaire.Count) return;
        // Only shown objects count here, not hidden ones. A pass that ends with under 50 is thrown
        // away and rebuilt 5 s later, at most 10 times; after that the short list is kept.
        if (Objets.Count < 50 && essais < 10)
        {
            // Assez d'essais pour avaler le démarrage du jeu, assez peu pour
            // qu'un échec reste visible.
            essais++;
            Plugin.Log_.LogInfo($"Catalogue incomplet ({Objets.Count} objets) : nouvel essai dans 5 s.");
            // Reinitialiser zeroes essais, so the count is carried across the reset; without this
            // the limit of 10 retries would never be reached.
            var e2 = essais; Reinitialiser(); essais = e2;
            prochainEssai = t + 5;
            return;
        }
        Classement.Ranger(Objets);
        // This renames every object that was read, hidden ones included.
        foreach (var o in parGuid.Values) Noyau.Liste.Renommer(o.Guid, o.Nom);
        Pret = true; Version++;
        Plugin.Log_.LogInfo($"Catalogue prêt : {Objets.Count} objets montrés, {caches.Count} cachés (jamais produits ni demandés par le jeu, montrés dès qu'ils apparaissent dans l'inventaire) ; écartés : {exclus} faux objets, {sansDonnees} sans données, {sansIcone} sans icône ; {sansNom} sans traduction.");
    }

    private static bool Preparer()
    {
        var ps = Monde.Systeme<PrefabCollectionSystem>();
        if (ps == null) return false;
        var dict = ps.SpawnableNameToPrefabGuidDictionary;
        if (dict == null || dict.Count == 0) return false;
        var liste = new List<(string, int)>();
        foreach (var k in dict.Keys)
        {
            if (string.IsNullOrEmpty(k) || !k.StartsWith("Item_", StringComparison.Ordinal)) continue;
            if (Classement.Exclure(k)) { exclus++; continue; }
            liste.Add((k, dict[k].GuidHash));
        }
        if (liste.Count == 0) return false;
        aFaire = liste; curseur = 0;
        return true;
    }

    private static void Traiter(string interne, int guid)
    {
        // The first entry read for a guid wins, and later names mapping to it are skipped without
        // counting.
        if (guid == 0 || parGuid.ContainsKey(guid)) return;
        // Deux identifiants pour un même objet : il n'entre qu'une fois.
        if (Classement.DoublonDe(guid) != 0) { exclus++; return; }

        // Le verdict ObjetsVerifies est lu avant toute lecture de prefab : un
        // objet déjà classé faux sort sans coût superflu.
        var verdict = ObjetsVerifies.Verdicts.TryGetValue(guid, out var v) ? v : Inconnu;
        if (verdict == ObjetsVerifies.Exclu) { exclus++; return; }

        var em = Monde.Em;
        var ps = prefabsEnCours ?? (prefabsEnCours = Monde.Systeme<PrefabCollectionSystem>());
        if (ps == null) return;
        var pg = new PrefabGUID(guid);
        if (!ps._PrefabGuidToEntityMap.TryGetValue(pg, out var entite) || !em.Exists(entite) || !em.HasComponent<ItemData>(entite))
        {
            sansDonnees++;
            return;
        }
        var d = em.GetComponentData<ItemData>(entite);
        var reg = registreEnCours ?? (registreEnCours = Monde.Systeme<GameDataSystem>()?.ManagedDataRegistry);
        var md = reg?.GetOrDefaultWithoutLogging<ManagedItemData>(pg, null);
        if (md == null) { sansDonnees++; return; }

        var sprite = md.Icon;
        if (sprite == null) { sansIcone++; return; }

        // Noms non traduits : jamais un identifiant brut ne doit s'afficher.
        var nom = "";
        try { nom = Stunlock.Localization.Localization.Get(md.Name, false) ?? ""; }
        catch { }
        nom = Classement.Nettoyer(nom);
        // A name that is empty, starts with "[", or equals the internal name counts as
        // untranslated.
        if (nom.Length == 0 || nom.StartsWith("[", StringComparison.Ordinal) || nom == interne)
        {
            sansNom++;
            nom = Classement.NomDeSecours(interne);
        }

        var cat = (long)d.ItemCategory;
        bool jetable = Classement.Jetable(cat, out var raison);

        var nouveau = new Objet
        {
            Guid = guid, Nom = nom, NomNorm = Recherche.Normaliser(nom),
            Interne = interne, InterneNorm = Recherche.Normaliser(interne),
            Categorie = Classement.Categoriser((int)d.ItemType, cat),
            Jetable = jetable, RaisonNonJetable = raison,
            PileMax = Math.Max(1, d.MaxAmount),
        };
        // Hidden objects are also indexed here, so Trouver, Icone, Nom and EstJetable answer for
        // them before they are shown.
        parGuid[guid] = nouveau;
        icones[guid] = sprite;

        // An object is shown at once if ObjetsVerifies has a verdict other than unknown, if it was
        // seen before, or if Noyau.Liste already holds it.
        if (verdict == Inconnu && !vus.Contains(guid) && !Noyau.Liste.Contient(guid))
        {
            // Caché tant qu'il n'est pas apparu dans l'inventaire du personnage.
            caches[guid] = nouveau;
            nonVerifies++;
            return;
        }
        Objets.Add(nouveau);
    }

    /// <summary>Un objet connu est apparu dans l'inventaire : on le montre désormais.</summary>
    public static void Decouvrir(int guid)
    {
        if (guid == 0) return;
        // Any nonzero guid is recorded, even one that was not hidden. The file is rewritten only
        // when the guid is new.
        var neuf = vus.Add(guid);
        if (caches.Remove(guid, out var o))
        {
            Objets.Add(o);
            Classement.Ranger(Objets);
            Version++;
            Plugin.Log_.LogInfo($"Objet découvert dans l'inventaire : {o.Nom} ({o.Interne}), désormais dans le menu.");
        }
        if (neuf) SauverVus();
    }

    /// <summary>Relit l'inventaire du jeu pour y trouver des objets encore cachés.</summary>
    public static void DecouvrirInventaire()
    {
        if (!Pret || caches.Count == 0) return;
        try
        {
            if (!Inventaire.Lire(casesDecouverte, false, _ => false)) return;
            foreach (var c in casesDecouverte)
                if (caches.ContainsKey(c.Guid)) Decouvrir(c.Guid);
        }
        catch { /* l'inventaire n'est pas toujours lisible */ }
    }

    public static Objet? Trouver(int guid) => parGuid.TryGetValue(guid, out var o) ? o : null;
    public static Sprite? Icone(int guid) => icones.TryGetValue(guid, out var s) ? s : null;

    /// <summary>GUID -> NOM, ou le brut. Sert à nommer une cible dans une phrase.</summary>
    public static string Nom(int guid)
    {
        if (parGuid.TryGetValue(guid, out var o)) return o.Nom;
        // This falls back to a linear scan of Noyau.Liste, then to "#" followed by the guid.
        foreach (var e in Noyau.Liste.Ordonnees()) if (e.Guid == guid) return e.Nom.Length > 0 ? e.Nom : e.Interne;
        return "#" + guid;
    }

    /// <summary>Ce GUID peut-il être jeté ? Utilisé par les actions d'inventaire.</summary>
    public static bool EstJetable(int guid)
    {
        if (parGuid.TryGetValue(guid, out var o)) return o.Jetable;
        if (jetableDirect.TryGetValue(guid, out var d)) return d;
        // When the prefab can't be read, the guid defaults to discardable. Only successful reads
        // are cached, so a failed guid is checked again on the next call.
        bool jetable = true;
        try
        {
            var ps = Monde.Systeme<PrefabCollectionSystem>();
            if (ps != null && ps._PrefabGuidToEntityMap.TryGetValue(new PrefabGUID(guid), out var en)
                && Monde.Em.HasComponent<ItemData>(en))
            {
                jetable = Classement.Jetable((long)Monde.Em.GetComponentData<ItemData>(en).ItemCategory, out _);
                jetableDirect[guid] = jetable;
            }
        }
        catch { }
        return jetable;
    }
}
