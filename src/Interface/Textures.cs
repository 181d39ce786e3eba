using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Exil.Coeur;
using UnityEngine;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using Empreintes = Exil.Coeur.Empreintes;

namespace Exil.Interface;

/// <summary>
/// Textures du jeu reprises en mémoire.
///
/// Chaque morceau attendu est décrit par une fiche : le nom de la texture
/// du jeu, sa taille, le rectangle à découper, les bords de découpe et
/// l'empreinte du dessin. On cherche les textures chargées par le jeu, on
/// en copie le rectangle, puis on applique la transformation (sens et
/// couleurs) choisie par vote sur les empreintes. Quand la texture du jeu
/// a changé de taille, la fiche est mise à l'échelle. Un morceau introuvable
/// reçoit un dessin de secours et sera recherché de nouveau plus tard.
/// </summary>
internal static partial class Textures
{
    /// <summary>
    /// This stays null until the first batch votes, then keeps that value for the session.
    /// </summary>
    private static Empreintes.Transformation? transformation;
    private static bool charge;
    private static int essais;
    private static double prochainEssai;

    /// <summary>Nombre de morceaux du jeu encore en dessin de secours.</summary>
    public static int Echecs => manquantes.Count;

    /// <summary>La fiche de l'image d'un alias (null si elle n'existe pas).</summary>
    private static Fiche? FicheDe(string alias)
    {
        // The table is filled on first use. With a duplicate alias, the later entry of Fiches
        // wins.
        if (fiches.Count == 0)
            foreach (var f in Fiches)
                fiches[f.Alias] = f;
        return fiches.TryGetValue(alias, out var fiche) ? fiche : null;
    }

    /// <summary>
    /// Le morceau reconnu de l'image du jeu d'un alias Exil (par exemple
    /// "fenetre"). On les relit toutes au premier appel.
    /// </summary>
    public static Sprite Jeu(string alias)
    {
        // A stored null, from a fallback that could not be built, counts as present and is
        // returned as is. Unknown aliases reach ToutCharger, which returns at once after the first
        // load.
        if (sprites.TryGetValue(alias, out var sprite)) return sprite;
        ToutCharger();
        return sprites.TryGetValue(alias, out sprite) ? sprite : null;
    }

    private static void ToutCharger()
    {
        if (charge) return;
        // This is set before the search, so a failure or a second call never repeats the full
        // load. essais = 1 counts this load as the first of the twelve attempts, and the first
        // retry may come 3 seconds later.
        charge = true;
        essais = 1;
        prochainEssai = Time.realtimeSinceStartupAsDouble + 3;
        // The first load also searches by name alone.
        try { Installer(Chercher(Fiches.Select(f => f.Alias).ToList(), true)); }
        catch (Exception e)
        {
            Plugin.Log_.LogWarning("Textures du jeu : recherche impossible (" + e.GetType().Name + " : " + e.Message + ").");
        }

        // Every fiche still without a sprite, whether it was not found, not copied or failed while
        // building, gets its fallback and joins the missing set.
        foreach (var f in Fiches)
            if (!sprites.ContainsKey(f.Alias))
                InstallerSecours(f);

        var nb = Fiches.Length - manquantes.Count;
        Plugin.Log_.LogInfo(
            $"Textures du jeu : {nb}/{Fiches.Length} relues en mémoire" +
            (manquantes.Count == 0 ? "." :
             $", {manquantes.Count} en dessin de secours ({string.Join(", ", manquantes.OrderBy(x => x))}) : nouvel essai à l'ouverture du menu."));
    }

    /// <summary>
    /// Refait l'essai pour les dessins qui manquaient : au plus une fois
    /// toutes les cinq secondes (sauf si <paramref name="maintenant"/>), et
    /// douze essais en tout. La recherche par nom n'a lieu qu'aux trois
    /// premiers essais.
    /// </summary>
    public static void Reessayer(bool maintenant = false)
    {
        // Nothing happens before the first load, once every piece is found, or after attempt 12.
        // maintenant skips only the five-second wait, not that cap.
        if (!charge || manquantes.Count == 0 || essais >= 12) return;
        var t = Time.realtimeSinceStartupAsDouble;
        if (!maintenant && t < prochainEssai) return;
        // The next slot is booked before searching, so an attempt that throws still waits five
        // seconds.
        prochainEssai = t + 5;
        essais++;
        try
        {
            // This holds the count before the attempt, to report how many pieces came back.
            var avant = manquantes.Count;
            // essais was already incremented, so the name-only pass runs on attempts 2 and 3, the
            // first load being attempt 1.
            Installer(Chercher(manquantes.ToList(), essais <= 3));
            if (manquantes.Count < avant)
                Plugin.Log_.LogInfo(
                    $"Textures du jeu : {avant - manquantes.Count} retrouvée(s) en mémoire, {manquantes.Count} encore en dessin de secours.");
        }
        catch (Exception e) { Plugin.Log_.LogWarning("Textures du jeu : nouvel essai impossible (" + e.Message + ")."); }
    }

    /// <summary>
    /// Le rectangle (rempli à la main, en pixels, sens du jeu : origine en
    /// bas à gauche) recalé sur la taille du dessin retrouvé.
    /// </summary>
    private static Fiche AEchelle(Fiche f, int tl, int th)
    {
        // The same size returns the fiche unchanged. Example: 286x241 found as 572x482 gives sx =
        // sy = 2, so X goes from 6 to 12, RectL from 280 to 560 and BordG from 110 to 220.
        if (tl == f.TexL && th == f.TexH) return f;
        var sx = (double)tl / f.TexL;
        var sy = (double)th / f.TexH;
        var lignes = f.Lignes;
        if (lignes.Length > 0)
            lignes = string.Join(",", lignes.Split(',')
                .Select(m => m.Split('-'))
                .Where(ab => ab.Length == 2)
                .Select(ab => $"{Arrondi(int.Parse(ab[0]) * sy)}-{Arrondi(int.Parse(ab[1]) * sy)}"));
        // Rectangle and output sizes stay at least 1 pixel when scaled down, while position and
        // borders may round to 0.
        var rl = Math.Max(1, Arrondi(f.RectL * sx));
        var rh = Math.Max(1, Arrondi(f.RectH * sy));
        // The with expression builds a new record, so the entry in Fiches keeps its original
        // values.
        return f with
        {
            TexL = tl,
            TexH = th,
            X = Arrondi(f.X * sx),
            Y = Arrondi(f.Y * sy),
            RectL = rl,
            RectH = rh,
            Lignes = lignes,
            L = Math.Max(1, Arrondi(f.L * sx)),
            H = Math.Max(1, Arrondi(f.H * sy)),
            BordG = Arrondi(f.BordG * sx),
            BordB = Arrondi(f.BordB * sy),
            BordD = Arrondi(f.BordD * sx),
            BordH = Arrondi(f.BordH * sy),
        };
    }

    /// <summary>
    /// Les textures chargées par le jeu qu'on reconnaît, avec la fiche qui
    /// leur correspond : d'abord par nom et taille attendue.
    /// </summary>
    /// <param name="alias">Les fiches (alias Exil) dont on cherche le dessin.</param>
    /// <param name="parNom">
    /// Repli pour les dessins dont la taille a changé à une mise à jour du
    /// jeu : on cherche alors la texture par son seul nom et on met la fiche
    /// à l'échelle.
    /// </param>
    private static List<(Fiche Fiche, Texture2D Source)> Chercher(List<string> alias, bool parNom)
    {
        var voulues = new List<Fiche>();
        foreach (var a in alias)
            if (FicheDe(a) is { } fiche)
                voulues.Add(fiche);
        var trouvees = new List<(Fiche, Texture2D)>();
        // Aliases without a fiche are skipped, and with none left the loaded textures are not
        // scanned at all.
        if (voulues.Count == 0) return trouvees;
        var parIndex = new Dictionary<string, List<Fiche>>(StringComparer.Ordinal);
        foreach (var f in voulues)              // une texture du jeu peut servir à plusieurs fiches
        {
            if (!parIndex.TryGetValue(f.NomJeu, out var l)) parIndex[f.NomJeu] = l = new();
            l.Add(f);
        }
        // Each wanted size is packed into one long, width in the high 32 bits and height in the
        // low 32, so 286x241 gives (286 << 32) | 241. The uint cast keeps the height from
        // sign-extending over the width bits.
        var tailles = new HashSet<long>(voulues.Select(f => ((long)f.TexL << 32) | (uint)f.TexH));
        var aliasTrouves = new HashSet<string>();   // un seul dessin par morceau
        var vues = Resources.FindObjectsOfTypeAll<Texture2D>();
        var nb = vues.Length;
        // The scan stops as soon as every wanted fiche has a texture. aliasTrouves holds the
        // aliases matched so far, across both passes.
        for (var i = 0; i < nb && aliasTrouves.Count < voulues.Count; i++)
        {
            var t = vues[i];
            if (t == null || !tailles.Contains(((long)t.width << 32) | (uint)t.height)) continue;
            if (t.name is { } cherche && parIndex.TryGetValue(cherche, out var nomFiches))
                foreach (var f in nomFiches)
                    if (f.TexL == t.width && f.TexH == t.height && aliasTrouves.Add(f.Alias))
                        trouvees.Add((f, t));
        }

        // Second passage, facultatif : par nom, quelle que soit la taille ;
        // la fiche est alors mise à l'échelle de la texture trouvée.
        if (parNom && aliasTrouves.Count < voulues.Count)
            for (var i = 0; i < nb && aliasTrouves.Count < voulues.Count; i++)
            {
                var t = vues[i];
                // There is no size filter here. A fiche still unmatched at this point had no
                // texture of that name at its expected size, so the texture found has another size
                // and AEchelle rescales the fiche.
                if (t == null || t.name is not { } cherche || !parIndex.TryGetValue(cherche, out var nomFiches))
                    continue;
                foreach (var f in nomFiches)
                    if (aliasTrouves.Add(f.Alias))
                    {
                        trouvees.Add((AEchelle(f, t.width, t.height), t));
                        Plugin.Log_.LogInfo(
                            $"Texture « {f.NomJeu} » du jeu à une autre taille ({t.width}x{t.height} au lieu de {f.TexL}x{f.TexH}) : mise à l'échelle.");
                    }
            }

        return trouvees;
    }

    /// <summary>
    /// Copie les pixels du rectangle d'une fiche : la texture du jeu passe
    /// par une RenderTexture temporaire, le rectangle est relu dans une
    /// petite texture lisible, puis recopié ligne par ligne, de haut en bas.
    /// </summary>
    private static Pixels Copier(Texture2D src, Fiche f)
    {
        // Clamping keeps the read rectangle inside the source, with x in [0, width-1] and l in [1,
        // width-x]. A source 0 pixels wide makes the clamp bounds cross and Math.Clamp throw,
        // which Installer logs.
        var x = Math.Clamp(f.X, 0, Math.Max(0, src.width - 1));
        var y = Math.Clamp(f.Y, 0, Math.Max(0, src.height - 1));
        var l = Math.Clamp(f.RectL, 1, src.width - x);
        var h = Math.Clamp(f.RectH, 1, src.height - y);
        var temp = RenderTexture.GetTemporary(src.width, src.height, 0,
            RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
        var avant = RenderTexture.active;
        Texture2D mini = null;
        try
        {
            // Blit renders the texture on the GPU, so the copy works even when the game texture
            // cannot be read on the CPU. ReadPixels then reads from RenderTexture.active, which
            // must be temp at that point.
            Graphics.Blit(src, temp);
            RenderTexture.active = temp;
            mini = new Texture2D(l, h, TextureFormat.RGBA32, false, false);
            // The rectangle is in source pixels with Unity's origin at the bottom left, so Y
            // counts up from the bottom row.
            mini.ReadPixels(new Rect(x, y, l, h), 0, 0, false);
            mini.Apply(false, false);
            Il2CppStructArray<Color32> px = mini.GetPixels32();
            // Une copie plus courte que le rectangle est refusée.
            if (px == null || px.Length < l * h)
                throw new InvalidOperationException("copie incomplète");
            var p = new Pixels(l, h);
            for (int j = 0; j < h; j++)
            {
                // GetPixels32 returns rows from bottom to top, and Pixels is filled top to bottom.
                // With h = 3, source row 0 lands in output row 2. Each output row is l * 4 bytes.
                var d = (h - 1 - j) * (l * 4);
                var s = j * l;
                for (int i = 0; i < l; i++)
                {
                    var c = px[s + i];
                    var k = d + i * 4;
                    p.Rgba[k] = c.r;
                    p.Rgba[k + 1] = c.g;
                    p.Rgba[k + 2] = c.b;
                    p.Rgba[k + 3] = c.a;
                }
            }
            return p;
        }
        finally
        {
            // This runs whatever happened. The previous render target comes back before temp is
            // released, and the readable copy is destroyed.
            RenderTexture.active = avant;
            RenderTexture.ReleaseTemporary(temp);
            if (mini != null) UnityEngine.Object.Destroy(mini);
        }
    }

    private static void Installer(List<(Fiche Fiche, Texture2D Source)> trouvees)
    {
        // Les pixels copiés d'abord, la transformation votée ensuite (une
        // seule fois), puis appliquée à tous les morceaux.
        var sources = new List<(Fiche Fiche, Pixels Pix)>();
        foreach (var (f, src) in trouvees)
        {
            try { sources.Add((f, Copier(src, f))); }
            catch (Exception e)
            {
                // signalees holds each alias for the whole session, so a piece failing on every
                // retry warns only once.
                if (signalees.Add(f.Alias))
                    Plugin.Log_.LogWarning($"Texture « {f.NomJeu} » du jeu non copiée : {e.GetType().Name} : {e.Message}");
            }
        }
        if (sources.Count == 0) return;

        // The vote runs once, on the first batch that copied at least one piece, and later retries
        // reuse that choice. Only fiches whose fingerprint converts from hex take part.
        if (transformation == null)
        {
            var par = new List<(Pixels Src, byte[] Empreinte)>();
            foreach (var (f, p) in sources)
            {
                var emp = Empreintes.DepuisHex(f.Empreinte);
                if (emp != null && f.TexL > 0)
                    par.Add((p, emp));
            }
            var vote = Empreintes.Voter(par);
            transformation = vote.Choix;
            Plugin.Log_.LogInfo(
                $"Copie des textures du jeu : {vote.Choix} (sens : {vote.PourRetourner} voix pour retourner, {vote.ContreRetourner} contre ; couleur : {string.Join(" / ", vote.ParCouleur)}).");
        }
        var t = transformation.Value;
        var decalees = new List<string>();

        foreach (var (f, src) in sources)
        {
            try
            {
                var pix = Empreintes.Appliquer(src, t);
                // Écart à l'empreinte : au-delà, la texture retrouvée ne ressemble
                // plus à celle des fiches : l'image est affichée quand même, mais
                // signalée.
                var voulu = Empreintes.DepuisHex(f.Empreinte);
                if (voulu != null)
                {
                    var obtenu = Empreintes.Distance(Empreintes.Calculer(pix), voulu);
                    // Above a distance of 12 the piece is still installed and is only listed in
                    // the summary message.
                    if (obtenu > 12) decalees.Add($"{f.Alias} ({obtenu:0})");
                }
                var sprite = Creer(Empreintes.GarderLignes(pix, f.Lignes), f.Alias,
                    new Vector4(f.BordG, f.BordB, f.BordD, f.BordH));
                // The table and the missing set are updated before old images are repointed, so a
                // failure while repointing still leaves the piece counted as found.
                var vieux = sprites.TryGetValue(f.Alias, out var ancien) ? ancien : null;
                sprites[f.Alias] = sprite;
                manquantes.Remove(f.Alias);
                // Les images qui montraient déjà l'ancien dessin prennent le nouveau.
                if (vieux != null)
                    F.RemplacerSprite(vieux, sprite);
            }
            catch (Exception e)
            {
                if (signalees.Add(f.Alias))
                    Plugin.Log_.LogWarning($"Texture « {f.NomJeu} » : sprite impossible ({e.Message}).");
            }
        }

        if (decalees.Count > 0)
            Plugin.Log_.LogInfo(
                "Textures du jeu différentes de celles attendues (mise à jour du jeu ?) : " +
                string.Join(", ", decalees) + ".");
    }

    /// <summary>
    /// Le dessin de remplacement d'un morceau du jeu absent, tracé à la main
    /// aux dimensions de la fiche, avec ses bords de découpe.
    /// </summary>
    private static (Pixels Pixels, Vector4 Bords) Secours(Fiche f)
    {
        static Dessins.Rgba C(byte r, byte g, byte b, byte a) => new(r, g, b, a);

        var bords = new Vector4(f.BordG, f.BordB, f.BordD, f.BordH);
        var clair = C(122, 114, 102, 255);
        var clairSurvol = C(222, 198, 142, 255);
        var noir = C(10, 9, 13, 205);
        var panneau = C(8, 8, 10, 235);
        var caseFond = C(24, 22, 28, 240);
        var encrier = C(16, 14, 20, 246);
        var bouton = C(34, 31, 38, 245);
        var rougeFond = C(112, 24, 28, 245);
        var rougeExtreme = C(200, 40, 46, 235);
        var vide = C(0, 0, 0, 0);
        Pixels piece = f.Alias switch
        {
            "fenetre" => Dessins.Cadre(f.L, f.H, 10, 2, encrier, C(92, 82, 72, 255)),
            "ornement" => Dessins.Trait(f.L, f.H, C(160, 148, 130, 210), 0.3),
            "separateur_rouge" => Dessins.Trait(f.L, f.H, rougeExtreme, 0.35),
            "panneau" => Dessins.Cadre(f.L, f.H, 8, 1.5, noir, C(72, 66, 62, 225)),
            "bulle" => Dessins.Cadre(f.L, f.H, 4, 1, C(12, 11, 15, 245), C(82, 76, 70, 255)),
            "champ" => Dessins.Cadre(f.L, f.H, 6, 1.5, panneau, C(86, 80, 72, 255)),
            "case_fond" => Dessins.Cadre(f.L, f.H, 3, 1, caseFond, C(60, 56, 54, 255)),
            "case_cadre" => Dessins.Cadre(f.L, f.H, 12, 5, vide, C(122, 112, 98, 230)),
            "case_cadre_survol" => Dessins.Cadre(f.L, f.H, 12, 6, vide, clairSurvol),
            "lueur_ronde" => Dessins.HaloCouleur(128, C(232, 42, 46, 255)),
            "bouton" => Dessins.Cadre(f.L, f.H, 6, 1.5, bouton, C(98, 90, 82, 255)),
            "bouton_rouge" => Dessins.Cadre(f.L, f.H, 6, 1.5, rougeFond, C(204, 72, 66, 255)),
            "ligne_survol" => Dessins.Cadre(f.L, f.H, 4, 0, C(255, 255, 255, 42), C(255, 255, 255, 42)),
            "barre_defil" => Dessins.Cadre(f.L, f.H, Math.Min(f.L, f.H) / 2.0 - 1, 1, C(10, 10, 12, 205), C(62, 58, 56, 225)),
            "poignee" => Dessins.Cadre(f.L, f.H, Math.Min(f.L, f.H) / 2.0 - 1, 1, clair, C(172, 162, 142, 255)),
            "croix" => Dessins.Croix(f.L, f.L / 9.0),
            "cadenas" => Dessins.Cadenas(f.L),
            "jeter" => Dessins.Fleche(f.L, f.H),
            "coche" => Dessins.Coche(f.L, true),
            "case_vide" => Dessins.Coche(f.L, false),
            "curseur_piste" => Dessins.Cadre(f.L, f.H, 6, 1, C(10, 10, 12, 225), C(72, 66, 62, 235)),
            "curseur_rempli" => Dessins.Cadre(f.L, f.H, 5, 0, C(255, 255, 255, 255), C(255, 255, 255, 255)),
            "curseur_poignee" => Dessins.Cadre(f.L, f.H, f.L / 2.0 - 1, 2, C(62, 58, 56, 255), C(192, 182, 162, 255)),
            "curseur_poignee_survol" => Dessins.Cadre(f.L, f.H, f.L / 2.0 - 1, 2, C(92, 82, 62, 255), C(242, 206, 122, 255)),
            _ => null,
        };
        // Aliases with no drawing above, such as entete, lueur and the cat_ pieces, get an empty
        // picture with no borders.
        if (piece == null) return (Dessins.Vide(), Vector4.zero);
        // Un dessin d'une autre taille que la fiche n'a pas de bords de découpe.
        if (piece.L != f.L || piece.H != f.H)
            bords = Vector4.zero;
        return (piece, bords);
    }

    /// <summary>
    /// Pose le dessin de secours d'un morceau du jeu absent et le compte
    /// parmi les morceaux à rechercher.
    /// </summary>
    private static void InstallerSecours(Fiche f)
    {
        Sprite sprite = null;
        try
        {
            var (piece, bords) = Secours(f);
            sprite = Creer(piece, "secours_" + f.Alias, bords);
        }
        catch (Exception e)
        {
            Plugin.Log_.LogWarning($"Dessin de secours « {f.Alias} » impossible : {e.Message}");
        }
        // A null sprite is stored too, so Jeu returns null for this alias while manquantes keeps
        // it on the retry list.
        sprites[f.Alias] = sprite;
        manquantes.Add(f.Alias);
    }

    /// <summary>
    /// Un dessin fait à la main (Coeur/Dessins.cs), créé au premier appel
    /// puis gardé. Une erreur ne fait qu'absenter l'image.
    /// </summary>
    private static Sprite dessine(string nom, Func<Pixels> faire, Vector4 bords = default)
    {
        // Failures are cached as null as well, so a drawing that fails once is not tried again.
        // The "~" prefix keeps these keys apart from fiche aliases in the shared table.
        if (sprites.TryGetValue(nom, out var sprite)) return sprite;
        Sprite value = null;
        try
        {
            value = Creer(faire(), nom, bords);
        }
        catch (Exception e)
        {
            Plugin.Log_.LogWarning($"Dessin « {nom} » impossible : {e.Message}");
        }
        sprites[nom] = value;
        return value;
    }

    public static Sprite Blanc => dessine("~blanc", () => Dessins.Blanc(4), new Vector4(1, 1, 1, 1));
    public static Sprite Rond => dessine("~rond", () => Dessins.Rond(64));
    public static Sprite Anneau => dessine("~anneau", () => Dessins.Anneau(64, 5));
    public static Sprite Loupe => dessine("~loupe", () => Dessins.Loupe(32));
    public static Sprite Halo => dessine("~halo", () => Dessins.Halo(128));
    public static Sprite Vignette => dessine("~vignette", () => Dessins.Vignette(256));
    public static Sprite DegradeBas => dessine("~degrade", () => Dessins.DegradeVertical(4, 64, 0, 1));
    public static Sprite OmbreDouce => dessine("~ombre", () => Dessins.OmbreDouce(40), new Vector4(40, 40, 40, 40));

    /// <summary>
    /// One table holds both fiche aliases and "~" drawings. A null value means the drawing could
    /// not be built.
    /// </summary>
    private static readonly Dictionary<string, Sprite> sprites = new();
    private static readonly Dictionary<string, Fiche> fiches = new();
    /// <summary>
    /// These are the aliases currently showing a fallback, and Echecs is their count.
    /// </summary>
    private static readonly HashSet<string> manquantes = new();
    private static readonly HashSet<string> signalees = new();

    /// <summary>
    /// In fenetre, the texture is 286x241 and the rectangle at (6, 0) is 280x241. Its kept rows
    /// "0-4,30-192,228-240", counted inclusive, give 5 + 163 + 13 = 181, the H of the fiche.
    /// Everywhere else Lignes is empty, and L and H equal RectL and RectH.
    /// </summary>
    internal static readonly Fiche[] Fiches = new Fiche[]
    {
        new("fenetre", "Window_Background", 286, 241, 6, 0, 280, 241, "0-4,30-192,228-240", 280, 181, 110, 65, 116, 31, "09090bd3080809ea08080aea0a0a0cc40c0c0fe60b0a0dff0b0a0dff0c0c0fd6101013e60c0b0eff0c0b0eff101013d6060607bb050506d0050506d0050506ae"),
        new("entete", "Window_Background_Header", 643, 80, 0, 0, 643, 80, "", 643, 80, 0, 0, 0, 0, "2d34395d48515780475056802d34395d050506d6070405ff070405ff050506d309090bd6090a0bff090a0bff09090bd30a0b0d89111215a3121316a30a0b0d87"),
        new("ornement", "Window_TitleSideOrnament", 227, 17, 0, 0, 227, 17, "", 227, 17, 0, 0, 0, 0, "292c303234383c812c303355292e317c00000000292c2e0826292b401d2123220000000000000000181a1b152023263900000000000000000c0d0e031e222417"),
        new("separateur_rouge", "Window_Divider_Horizontal_V_Red", 224, 14, 0, 0, 224, 14, "", 224, 14, 0, 0, 0, 0, "380c11145f0e14485f0e1347390b10143f0b111f6d0e13686c0e1368400b102000000000850f1411860e1314000000000000000074151a047714190600000000"),
        new("panneau", "Window_Box_Background", 128, 128, 0, 0, 128, 128, "", 128, 128, 32, 32, 32, 32, "15171be2111115ef111115ef16171be20f0f12f4101115ff101115ff0f0f12f40f0f12f4101115ff101115ff0f0f12f4111114e2111115ef111114ef111114e2"),
        new("bulle", "Tooltip_BG", 50, 50, 0, 0, 50, 50, "", 50, 50, 4, 4, 4, 4, "223542dd132533ed132533ed203341dd132533ed021322ff021322ff112331ee132533ed021322ff021322ff112331ee203341dd112331ee112331ee1f323fdd"),
        new("champ", "FrameBackground5", 226, 37, 0, 0, 226, 37, "", 226, 37, 12, 16, 9, 15, "2c3c43b92b3b42c62b3b42c62c3c44be11181bf10e1417ff0e1417ff12191cfb0f1518f10d1315ff0d1315ff10171afb1e2b31be1d2a2fcc1d2a2fcc1f2c32c5"),
        new("case_fond", "InventorySlot", 48, 48, 0, 0, 48, 48, "", 48, 48, 3, 3, 3, 3, "101013770f0e10740f0e10741414167d0d0e10740d0c0d700d0c0d70121214790d0e10740d0c0d700d0c0d70121214791415177e1413147a1413147b18191a83"),
        new("case_cadre", "ItemFrame_Normal", 132, 132, 0, 0, 132, 132, "", 132, 132, 0, 0, 0, 0, "3e434b7b4f545a4e4f545a4e3f444c792c323b4e00000000000000002d333d4b2c323b4e00000000000000002d333d4b2d333c792d333d4b2d333d4b2d343d77"),
        new("case_cadre_survol", "ItemFrame_Hover", 132, 132, 0, 0, 132, 132, "", 132, 132, 0, 0, 0, 0, "a9aaa483b3b3ac52b3b3ac52a8aaa4829195945200000000000000009094945191959452000000000000000090949451989c98829094945190949451979b9981"),
        new("lueur", "FrameGlowWhite_Sliced", 88, 88, 0, 0, 88, 88, "", 88, 88, 16, 16, 16, 16, "ffffff5effffffa2ffffffa2ffffff5effffffa2ffffffffffffffffffffffa2ffffffa2ffffffffffffffffffffffa2ffffff5effffffa2ffffffa2ffffff5e"),
        new("lueur_ronde", "VbloodEntry_Button_Highlight_Red", 188, 188, 8, 9, 171, 171, "", 171, 171, 0, 0, 0, 0, "d90b0e01d90b0e0dd90b0e0ed90b0e01d90b0e0dd90b0e6fd90b0e72d90b0e0ed90b0e0ed90b0e72d90b0e75d90b0e0ed90b0e01d90b0e0ed90b0e0ed90b0e01"),
        new("bouton", "ButtonNew02_Normal", 78, 46, 0, 0, 78, 46, "", 78, 46, 9, 11, 11, 9, "3e5665d63d5463e53e5564e53c505ccf233443f01c2a37ff1c2a37ff202d39f2192631f0141e27ff141e27ff19232bf2182028d2182027ea182027ea161c22de"),
        new("bouton_rouge", "ButtonNew02_Hover", 78, 46, 0, 0, 78, 46, "", 78, 46, 9, 11, 11, 9, "717585d6757480e5737380e5676976cf5d3d51f0493345ff493345ff503645f27a1e29f0651922ff651922ff681e26f2861519d2801518ea801518ea6d1518de"),
        new("ligne_survol", "ListButton_Hover", 80, 40, 0, 2, 80, 38, "", 80, 38, 24, 0, 24, 0, "48697f0b42667f2142667f2148697f0a1a4e700a0f4c76300f4c76301a4d700a0c4b7708074b7b2f074a7b2f0c4b77080a4a7901034a7c0a024a7c0a0a4b7901"),
        new("barre_defil", "ScrollBar_Bar", 48, 70, 0, 0, 48, 70, "", 48, 70, 0, 26, 0, 26, "1314160f151617a31516179b1214150c141516da0d0d0dff0d0d0dff141516d6141515e10d0d0dff0d0d0dff141515dd15161715141516a8141516a014161711"),
        new("poignee", "ScrollBar_Handle", 46, 115, 0, 0, 46, 115, "", 46, 115, 0, 26, 0, 26, "151e265b1b2732c41b2731c8151e266018222cff1f2d39ff1f2d39ff19232dff151c26ff1b2532ff1b2532ff151d27ff10161f61151d28c6151c28ca11161f65"),
        new("croix", "Icon_Cross", 64, 64, 0, 0, 64, 64, "", 64, 64, 0, 0, 0, 0, "ffffff82ffffff32ffffff32ffffff82ffffff31ffffffdbffffffdbffffff31ffffff32ffffffdbffffffdbffffff32ffffff81ffffff31ffffff31ffffff81"),
        new("cadenas", "Icon_Locked", 28, 28, 0, 0, 28, 28, "", 28, 28, 0, 0, 0, 0, "00000000ffffff4effffff4e00000000ffffff1bffffff7fffffff7fffffff1affffff49ffffffffffffffffffffff49ffffff1bffffff6dffffff6dffffff1b"),
        new("jeter", "Icon_DropItems", 22, 25, 0, 0, 22, 25, "", 22, 25, 0, 0, 0, 0, "00000000ffffffc5929292a000000000f6f6f61fffffffdeb2b2b2d83636361000000002cacaca8b3b3b3bb900000014afafaf6e8d8d8d8e8b8b8b9168686861"),
        new("coche", "CheckBox_Cecked_Normal", 30, 30, 0, 0, 30, 30, "", 30, 30, 0, 0, 0, 0, "2d29244523201c5923201c598c17165516131191490707c8580808ce651b195f16131191650909d2430606c5211d1a53201c196f14110f8c14120f8c27231f3e"),
        new("case_vide", "CheckBox_Empty_Normal", 30, 30, 0, 0, 30, 30, "", 30, 30, 0, 0, 0, 0, "2d29244523201c5923201c59332e282616131191000000af000000af211d1a5316131191000000af000000af211d1a53201c196f14120f8c14120f8c27231f3e"),
        new("cat_ressources", "Stunlock_Icon_Bag_Background_Mineral", 128, 128, 10, 19, 108, 84, "", 108, 84, 0, 0, 0, 0, "0000000021212158303030c61010101c212021813d3d3dff2e2e2eff2929299d242424b62c2c2cff292829fb1f1f1f6c020202062a2a2a912222229100000001"),
        new("cat_recoltes", "Stunlock_Icon_Bag_Background_Herbs", 128, 128, 26, 12, 72, 97, "", 72, 97, 0, 0, 0, 0, "1b1b1b612c2c2ca61d1d1d36000000001f201f53383738dc313031e71415144b000000001919193b2e2e2ee0262726b100000000000000000000000013121350"),
        new("cat_consommables", "Stunlock_Icon_Bag_Background_Consumable", 128, 128, 26, 22, 84, 84, "", 84, 84, 0, 0, 0, 0, "2727276e00000001131213460d0e0d49262626a11e1d1e7e262726fb232323a8323232c1383838ff262526ff2d2c2d6f292a29442d2d2d77232323921f221f0b"),
        new("cat_equipement", "Stunlock_Icon_Bag_Background_Armor", 128, 128, 29, 8, 70, 112, "", 70, 112, 0, 0, 0, 0, "242424632c2c2cd12f2f2fe12121218f1a1a1a412a2a2afe232323ed222222401a1a1a3a161716ff272627ff090809161b1b1b4411111199242324de16151638"),
        new("cat_joyaux", "Stunlock_Icon_Bag_Background_Gems", 128, 128, 6, 33, 111, 72, "", 111, 72, 0, 0, 0, 0, "2020208b373737af0202020300000000282828d84c4d4cff252425bd1313131c222222c0242424ff4a494aff2e2e2eca1919195e1717177a2d2d2dbb17171778"),
        new("cat_divers", "Stunlock_Icon_Bag_Background_Coins", 128, 128, 17, 32, 92, 66, "", 92, 66, 0, 0, 0, 0, "000000000000000c393939c73133319b282928632f2f2fa4363636ff3e3e3ede323332dd434343ff343434ff3f3f3fd42d2d2d943a3b3ab73031309c37373776"),
        new("curseur_piste", "ScrollBar_Bar_Horizontal", 70, 48, 0, 0, 70, 48, "", 70, 48, 26, 5, 26, 5, "1314160f141516da141515e115161715151617a30d0d0dff0d0d0dff141516a81516179b0d0d0dff0d0d0dff141516a01214150c141516d6141515dd14161711"),
        new("curseur_rempli", "Slider_BG", 32, 16, 0, 0, 32, 16, "", 32, 16, 12, 0, 12, 0, "9c9c9c3ddbdbdbdfdbdbdbdf9c9c9c3dddddddb7ffffffffffffffffddddddb7d3d3d39fffffffffffffffffd3d3d39f7a7c7a24d2d2d29bd2d2d29b7a7c7a24"),
        new("curseur_poignee", "Slider_Handle_Normal", 29, 29, 0, 0, 29, 29, "", 29, 29, 0, 0, 0, 0, "0000000023323e6f2637448f0000000123323f703c566bfe3e5970ff25364381263745903f5a71ff415e76ff2a3c4b9e00000001263643802a3c4b9d03030405"),
        new("curseur_poignee_survol", "Slider_Handle_Hover", 29, 29, 0, 0, 29, 29, "", 29, 29, 0, 0, 0, 0, "c6bc8b00cfd1c47ac5c9bf9676705302d0d1c47a99b8ccff93b5cdffc6cac088cfd4ca9c90b4cdff8cb3d0ffc7cec8a6a59c7402cfd4cb8dc7cec8a5aaa38507"),
    };

    /// <summary>
    /// Math.Round rounds halves to even by default: 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    internal static int Arrondi(double v) => (int)Math.Round(v);

    /// <summary>
    /// Un morceau attendu : nom de la texture du jeu et sa taille, rectangle
    /// à découper, lignes à garder, taille du dessin, bords de découpe et
    /// empreinte (hexadécimale).
    /// </summary>
    internal readonly record struct Fiche(
        string Alias,
        string NomJeu,
        int TexL,
        int TexH,
        int X,
        int Y,
        int RectL,
        int RectH,
        string Lignes,
        int L,
        int H,
        int BordG,
        int BordB,
        int BordD,
        int BordH,
        string Empreinte);
}
