/*
 * Draws a HUD that never takes clicks: a badge at the top left, a timed announcement banner at the
 * top centre, and a stack of recent-item cards at the top right. The nodes are built lazily by
 * Pret the first time they are needed. If that build fails, it is never retried. Annoncer records
 * a start time and NoterJet queues items; Image, called every frame with the current time, turns
 * that state into opacity and position. Image also drains the queue, either merging an item into a
 * recent card for the same guid or claiming a free card or the oldest one.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Exil.Interface;

/// <summary>Une pastille discrète en haut à gauche, un largage annoncé en haut au centre, les derniers
/// objets en haut à droite. On ne bloque jamais le jeu : cliquer passe à travers.</summary>
internal static class Hud
{
    /// <summary>
    /// Picks the banner title colour and glow tint in Annoncer; Neutre falls to the default arm of
    /// both switches.
    /// </summary>
    public enum Ton { Neutre, Rouge, Orange }

    /// <summary>
    /// One reusable card slot; Libre marks it unused, Debut orders the stack and chooses which card
    /// to recycle, Dernier drives the merge window and the expiry.
    /// </summary>
    private sealed class Carte
    {
        public RectTransform Racine = null!;
        public CanvasGroup Groupe = null!;
        public Image Icone = null!;
        public TMPro.TextMeshProUGUI Titre = null!;
        public TMPro.TextMeshProUGUI Nom = null!;
        public int Guid;
        public long Quantite;
        public double Debut;
        public double Dernier;
        public bool Libre = true;
    }

    private static Canvas canevas = null!;
    private static RectTransform racine = null!;
    private static RectTransform pastille = null!, annonce = null!;
    private static CanvasGroup groupePastille = null!, groupeAnnonce = null!;
    private static Image pastillePoint = null!, annonceLueur = null!;
    private static TMPro.TextMeshProUGUI annonceTitre = null!, annonceTitreOmbre = null!, annonceTexte = null!;

    /// <summary>Les objets affichés. Le nombre ne bouge pas : s'il en arrive plus, les plus anciens partent vite.</summary>
    private static readonly System.Collections.Generic.List<Carte> cartes = new();
    /// <summary>
    /// Canvas scale last applied, and the screen size in canvas units (pixels divided by the
    /// scale), used to place the banner and the cards.
    /// </summary>
    private static float echelle = 1f, largeur = 1920f, hauteur = 1080f;
    /// <summary>
    /// Once rate is set, Pret returns false without retrying, so a failed build leaves the HUD off
    /// for the rest of the run.
    /// </summary>
    private static bool construit, rate;
    /// <summary>
    /// Badge opacity, eased between 0 and 1 in Image.
    /// </summary>
    private static float aPastille;
    /// <summary>
    /// Starting far in the past makes the banner age exceed every duration, so the banner stays
    /// hidden and the early-exit test in Image can pass.
    /// </summary>
    private static double annonceDebut = -100;

    private const int NbCartes = 5;
    /// <summary>
    /// Seconds: how long a card lives after its last addition, and how long the whole banner cycle
    /// lasts.
    /// </summary>
    private const double DureeCarte = 3.6, DureeAnnonce = 2.4;

    private static Sprite S(string cle) => Textures.Jeu(cle);

    /// <summary>
    /// Guard called before any node is touched; cheap after the first success.
    /// </summary>
    private static bool Pret()
    {
        if (construit) return true;
        if (rate) return false;
        try
        {
            Polices.Charger(false);
            Construire();
            construit = true;
        }
        catch (System.Exception e)
        {
            rate = true;
            Plugin.Log_.LogError("Affichage d'Exil (notifications) impossible à construire : " + e);
        }
        return construit;
    }

    private static void Construire()
    {
        canevas = F.Canevas("Hud", 31_000);
        racine = canevas.gameObject.GetComponent<RectTransform>();

        // ---- la pastille : un rond rouge et "EXIL", discrets, en haut à gauche
        pastille = F.Noeud(racine, "pastille");
        F.Placer(pastille, 22, 20, 122, 34);
        groupePastille = pastille.gameObject.AddComponent<CanvasGroup>();
        groupePastille.alpha = 0;
        groupePastille.blocksRaycasts = false;
        F.Img(pastille, "fond", S("bulle"), 0, 0, 122, 34, Style.A(Color.white, 0.88f), true);
        pastillePoint = F.ImgCentre(pastille, "point", Textures.Rond, 18, 17, 11, 11, Style.C(230, 40, 46));
        F.ImgCentre(pastille, "point_lueur", Textures.Halo, 18, 17, 34, 34, Style.A(Style.Rouge, 0.5f));
        var (titre, ombre) = F.TxtOmbre(pastille, "texte", "EXIL", Role.Titre, 16, Style.Texte, TMPro.TextAlignmentOptions.Left, 34, 0, 84, 34);
        titre.characterSpacing = 18; ombre.characterSpacing = 18;

        // ---- le bandeau d'annonce, tout en haut au centre
        annonce = F.Noeud(racine, "annonce");
        F.Placer(annonce, 0, 150, 1920, 120);           // on recentre en code (largeur de l'écran variable)
        groupeAnnonce = annonce.gameObject.AddComponent<CanvasGroup>();
        groupeAnnonce.alpha = 0;
        groupeAnnonce.blocksRaycasts = false;
        annonceLueur = F.ImgCentre(annonce, "lueur", Textures.Halo, 960, 42, 640, 130, Style.A(Style.Rouge, 0.28f));
        (annonceTitre, annonceTitreOmbre) = F.TxtOmbre(annonce, "titre", "", Role.Titre, 34, Style.RougeVif, TMPro.TextAlignmentOptions.Top, 0, 18, 1920, 48);
        annonceTitre.characterSpacing = 14; annonceTitreOmbre.characterSpacing = 14;
        annonceTexte = F.Txt(annonce, "texte", "", Role.Texte, 15, Style.Texte, TMPro.TextAlignmentOptions.Top, 260, 66, 1400, 26);

        // ---- les derniers objets, en haut à droite
        for (int i = 0; i < NbCartes; i++)
        {
            var racineCarte = F.Noeud(racine, "carte" + i);
            F.Placer(racineCarte, 0, 0, 330, 50);
            var carte = new Carte { Racine = racineCarte };
            carte.Groupe = racineCarte.gameObject.AddComponent<CanvasGroup>();
            carte.Groupe.alpha = 0;
            carte.Groupe.blocksRaycasts = false;
            F.Img(racineCarte, "fond", S("bulle"), 0, 0, 330, 50, Style.A(Color.white, 0.92f), true);
            F.Img(racineCarte, "trait", Textures.Blanc, 0, 0, 3, 50, Style.Rouge);
            F.Img(racineCarte, "case", S("case_fond"), 9, 7, 36, 36, Color.white, true);
            // Created without a sprite; Image assigns the item icon when a card is claimed.
            carte.Icone = F.ImgCentre(racineCarte, "icone", null, 27, 25, 30, 30, Color.white);
            carte.Icone.preserveAspect = true;
            // Set from the language key at build time; AppliquerLangue re-sets it after a language
            // change.
            carte.Titre = F.Txt(racineCarte, "titre", Exil.Coeur.Langue.T("hud_jete"), Role.Texte, 11, Style.C(214, 96, 90), TMPro.TextAlignmentOptions.Left, 56, 6, 262, 16);
            carte.Nom = F.Txt(racineCarte, "nom", "", Role.Gras, 14, Style.Texte, TMPro.TextAlignmentOptions.Left, 56, 22, 262, 22);
            F.Montrer(racineCarte, false);
            cartes.Add(carte);
        }
    }

    /// <summary>Annonce un événement (un largage). Remplace la précédente.</summary>
    public static void Annoncer(string titre, string texte, Ton ton)
    {
        // Does nothing if the build failed.
        if (!Pret()) return;
        F.Texte(annonceTitre, titre);
        F.Texte(annonceTitreOmbre, titre);
        F.Texte(annonceTexte, texte);
        // En neutre, le titre est en couleur de texte et la lueur grise, discrète.
        Color couleur = ton switch { Ton.Rouge => Style.RougeVif, Ton.Orange => Style.Orange, _ => Style.Texte };
        F.Couleur(annonceTitre, couleur);
        F.Couleur(annonceLueur, ton switch
        {
            Ton.Rouge => Style.A(Style.Rouge, 0.30f),
            Ton.Orange => Style.A(Style.Orange, 0.18f),
            _ => Style.A(Style.C(120, 130, 150), 0.14f),
        });
        // Resetting the start time restarts the fade cycle, so a new announcement replaces one
        // already on screen.
        annonceDebut = Time.realtimeSinceStartupAsDouble;
    }

    /// <summary>Note <paramref name="quantite"/> objets d'origine <paramref name="guid"/> à afficher.</summary>
    public static void NoterJet(int guid, long quantite)
    {
        // Reglages.Notifications is checked at enqueue time; items noted while it is off are lost.
        if (!Reglages.Notifications) return;
        // S'ils tombent en rafale pendant une image, on plafonne la file.
        if (enAttente.Count < 32) enAttente.Enqueue((guid, (int)System.Math.Min(int.MaxValue, quantite)));
    }
    private static readonly System.Collections.Generic.Queue<(int Guid, int Qt)> enAttente = new();

    /// <summary>On a changé de langue : on retraduit les cartes affichées.</summary>
    public static void AppliquerLangue()
    {
        // Before the build the list is empty, so this does nothing.
        foreach (var carte in cartes) F.Texte(carte.Titre, Exil.Coeur.Langue.T("hud_jete"));
    }

    /// <summary>
    /// t is in seconds on the same clock as Annoncer's realtimeSinceStartupAsDouble; dt is the
    /// frame delta used to ease the badge.
    /// </summary>
    public static void Image(double t, float dt)
    {
        // Exits only when nothing is left to show: the badge is not wanted, the queue is empty,
        // the banner ended more than 0.5 s ago, the badge has faded out and no card is in use. The
        // canvas is hidden only if already built, so it is never built just to be hidden.
        if ((!Reglages.Actif || !Reglages.Pastille || !Exil.Jeu.Monde.EnJeu) && enAttente.Count == 0
            && t - annonceDebut >= DureeAnnonce + 0.5 && aPastille <= 0 && !cartes.Exists(c => !c.Libre))
        { if (construit) F.Montrer(canevas, false); return; }
        if (!Pret()) return;
        if (Exil.Jeu.Monde.EnJeu) Textures.Reessayer();

        F.Montrer(canevas, true);
        float h = System.Math.Max(1, Screen.height);
        float w = System.Math.Max(1, Screen.width);
        // The scale follows screen height relative to 1080, times the user setting, with a floor
        // of 0.30. For example, 720 px at setting 1 gives 0.667; 1080 px at setting 0.2 gives 0.2,
        // raised to 0.30.
        float k = System.Math.Max(0.30f, h / 1080f * Reglages.Echelle);
        // Rewrites the canvas scale only on a real change, or if the canvas value differs from the
        // cached one.
        if (System.Math.Abs(k - echelle) > 0.0005f || canevas.scaleFactor != echelle) { echelle = k; canevas.scaleFactor = k; }
        // Example: 1280 px wide at scale 0.667 gives a width of about 1920 canvas units.
        largeur = w / echelle; hauteur = h / echelle;

        // The badge is wanted only in play, with the menu closed and both settings on.
        bool pastilleLa = Reglages.Actif && Reglages.Pastille && Exil.Jeu.Monde.EnJeu && !Menu.Ouvert;
        aPastille = Exil.Coeur.Anim.Approcher(aPastille, pastilleLa ? 1 : 0, 10, dt);
        // Alpha is written only when it differs by more than 0.002, avoiding a write every frame.
        if (groupePastille != null && System.Math.Abs(groupePastille.alpha - aPastille) > 0.002f) groupePastille.alpha = aPastille;
        F.Montrer(pastille, aPastille > 0.01f);
        F.Couleur(pastillePoint, Style.A(Style.C(230, 40, 46), 0.65f + 0.35f * Exil.Coeur.Anim.Pouls(t, 1.8)));

        // L'annonce : 150 ms pour entrer, 1.75 s tenue, 0.5 s pour sortir.
        double age = t - annonceDebut;
        // Trace: age 0.075 s gives 0.5 (fade in); age 1.0 gives 1; age 2.15 gives (2.4 − 2.15) /
        // 0.5 = 0.5; past 2.4 gives 0. A negative age also gives 0.
        float a = age < 0 || age > DureeAnnonce ? 0 : age < 0.15 ? (float)(age / 0.15) : age > DureeAnnonce - 0.5 ? (float)((DureeAnnonce - age) / 0.5) : 1;
        if (groupeAnnonce != null && System.Math.Abs(groupeAnnonce.alpha - a) > 0.002f) groupeAnnonce.alpha = a;
        F.Montrer(annonce, a > 0.001f);
        if (annonce != null)
        {
            float ent = Exil.Coeur.Anim.SortieCubique(System.Math.Min(1, (float)(age / 0.25)));
            // x = (largeur − 1920) / 2 centres the 1920-wide node; for a width of 2560 it is 320.
            // The y value starts 4 units lower and settles over 0.25 s. It never goes below 90.
            F.Position(annonce, (largeur - 1920) / 2, System.Math.Max(90, hauteur * 0.16f) - 4 * (1 - ent));
        }

        // Les objets : le même objet revu sous 2 s s'ajoute à sa carte, sinon il en prend une.
        while (enAttente.Count > 0)
        {
            var (guid, qt) = enAttente.Dequeue();
            // Merges only into a card in use for the same guid whose last addition was under 2 s
            // ago.
            var deja = cartes.Find(c => !c.Libre && c.Guid == guid && t - c.Dernier < 2);
            if (deja == null)
            {
                // On prend une carte libre ; sinon on recycle la plus ancienne.
                var place = cartes.Find(c => c.Libre) ?? cartes.OrderBy(c => c.Debut).First();
                place.Libre = false;
                place.Guid = guid;
                // Reset to 0 because the shared addition below adds qt for both new and merged
                // cards.
                place.Quantite = 0;
                place.Debut = t;
                var icone = Exil.Jeu.CatalogueJeu.Icone(guid);
                if (place.Icone != null) place.Icone.sprite = icone;
                // The icon node is hidden when the catalogue returns no sprite.
                F.Montrer(place.Icone, icone != null);
                deja = place;
            }
            deja.Quantite += qt;
            deja.Dernier = t;
            F.Texte(deja.Nom, Exil.Jeu.CatalogueJeu.Nom(guid) + "  × " + Exil.Coeur.Langue.Nombre(deja.Quantite));
        }

        // Newest first, so index 0 is the card claimed most recently, and the others stack below
        // it by age.
        var visibles = cartes.Where(c => !c.Libre).OrderByDescending(c => c.Debut).ToList();
        for (int i = 0; i < visibles.Count; i++)
        {
            var carte = visibles[i];
            double vu = t - carte.Dernier;
            // && binds tighter than ||: a card is freed after 3.6 s without an addition, or after
            // only 0.5 s while the menu is open.
            if (vu > DureeCarte || Menu.Ouvert && vu > 0.5) { carte.Libre = true; F.Montrer(carte.Racine, false); continue; }
            double ageCarte = t - carte.Debut;
            float ent = Exil.Coeur.Anim.SortieCubique(System.Math.Min(1, (float)(ageCarte / 0.25)));
            // Fades over the last 0.6 s of life; at vu 3.3 s the factor is (3.6 − 3.3) / 0.6 =
            // 0.5.
            float fin = vu > DureeCarte - 0.6 ? (float)((DureeCarte - vu) / 0.6) : 1;
            if (carte.Groupe != null) carte.Groupe.alpha = System.Math.Clamp(ent * fin, 0, 1);
            // For a width of 1920 the settled x is 1920 − 330 − 26 = 1564; a new card starts 40
            // units further right.
            float x = largeur - 330 - 26 + 40 * (1 - ent);                 // glisse depuis la droite
            // Each older card sits 58 units lower in y, which is its 50-unit height plus an 8-unit
            // gap.
            float y = hauteur * 0.6f - i * 58;                              // en pile
            F.Position(carte.Racine, x, y);
            F.Montrer(carte.Racine, true);
        }
    }
}
