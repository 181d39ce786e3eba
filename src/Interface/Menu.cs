/*
 * Builds and drives one in-game overlay window, made of sprites and TextMeshPro texts, where the
 * player browses the item catalogue by tab and search, toggles items on the blacklist, and edits
 * two key bindings, four checkbox options and a delay slider. Ouvrir builds the UI lazily on first
 * use. After that, Image(t, dt) runs every frame: it animates the open state, rescales and
 * recentres the window, turns the mouse into window coordinates and hit-tests it into a Zone. It
 * then handles keyboard, key capture or mouse input, refilters the results and refreshes each
 * section from the shared static state. Grid tiles and list rows are fixed pools created once and
 * rebound to whichever items are in view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Exil.Coeur;
using Exil.Jeu;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Exil.Interface;

// Le menu du mod : une fenêtre unique au ton du jeu — pierre sombre, filets acier, touches
// rouges — toute en sprites. La liste noire y est un onglet à part entière.
//
// La disposition est en coordonnées « canevas » : un repère 1280 × 850 dont l'unité se
// cale pour qu'il tienne dans l'écran. On travaille avec des offsets ascendants (0 = bord haut).
internal static class Menu
{
   /// <summary>
   /// Hit-test result for the pointer. Trouver sets exactly one value per frame, and zoneIndex
   /// carries the tab, cell, row, option or key index where one applies. Dehors means the pointer
   /// is outside the window, and a click there closes the menu.
   /// </summary>
   private enum Zone { Rien, Fermer, Recherche, EffacerRecherche, Onglet, Case,
      PisteGrille, PoigneeGrille, Liste, RetirerListe, PisteListe, PoigneeListe,
      Option, ToutRetirer, Interrupteur, Touche, Delai, Fenetre, Dehors }

   /// <summary>
   /// Current zone and index, written by Trouver and read by every Maj* method to drive hover
   /// states.
   /// </summary>
   private static Zone zone;
   private static int zoneIndex;
   /// <summary>
   /// Zone seen on the previous frame, so the hover sound plays only when the target changes. The
   /// -1 start value lets the first real target count as a change.
   /// </summary>
   private static Zone zonePrecedente;
   private static int indexPrecedent = -1;
   /// <summary>
   /// Open progress from 0 to 1, moved linearly in Image and eased in Apparence. Input is handled
   /// only at 0.9 or above, and the tooltip appears only at 0.95 or above.
   /// </summary>
   private static float anim;

   /// <summary>
   /// Canvas scale factor now applied. One canvas unit equals echelle screen pixels.
   /// </summary>
   private static float echelle = 1f;
   /// <summary>
   /// Top-left corner of the window in canvas units, recomputed by Disposer every visible frame.
   /// </summary>
   private static float fenX, fenY;
   private static float largeurCanevas = 1920f, hauteurCanevas = 1080f;
   /// <summary>
   /// Mouse position in window coordinates, with y growing downward from the window's top edge.
   /// </summary>
   private static float sourisX, sourisY;

   /// <summary>
   /// Once construction has thrown, constructionRatee stays set and Ouvrir refuses every later
   /// attempt.
   /// </summary>
   private static bool construit, constructionRatee;
   /// <summary>
   /// Search text. Typing and pasting both stop adding characters at 40.
   /// </summary>
   private static string recherche = "";
   private static Onglet onglet = Onglet.Tout;

   private static int capture = -1;          // 0/1 : on attend une touche, -1 sinon
   /// <summary>
   /// Error message shown under the key being captured until captureMessageFin, which is a time on
   /// the same clock as t.
   /// </summary>
   private static string captureMessage = "";
   private static double captureMessageFin;
   /// <summary>
   /// Time of the last successful rebinding for each key. The -10 start keeps the 0.8-second gold
   /// flash from showing at startup.
   /// </summary>
   private static readonly double[] flashTouche = { -10, -10 };
   /// <summary>
   /// Name of a game binding that clashes with each mod key, or null. It is recomputed on every
   /// opening and after each rebinding.
   /// </summary>
   private static readonly string[] conflits = new string[2];
   /// <summary>
   /// Time of the first click on "clear all". A second click within 3 seconds empties the list. -10
   /// means the button is not armed.
   /// </summary>
   private static double confirmerVider = -10;
   /// <summary>
   /// Time at which a held Backspace deletes its next character.
   /// </summary>
   private static double retourArriereProchain;

   /// <summary>
   /// Time of the last toggle for each item GUID. It drives the tile bounce and glow in MajGrille.
   /// Entries are overwritten here but never removed.
   /// </summary>
   private static readonly Dictionary<int, double> impulsions = new();
   /// <summary>
   /// Drag state for the grid scrollbar, the list scrollbar and the delay slider. glisserDecalage
   /// holds the gap between the pointer and the top of the handle at grab time, so the handle does
   /// not jump under the pointer.
   /// </summary>
   private static bool glisserGrille, glisserListe, glisserDelai;
   private static float glisserDecalage;
   /// <summary>
   /// debloquerAuRelache keeps game input blocked after closing until the left button is released.
   /// clicAvale marks a click already used to cancel key capture, so GererSouris ignores it in the
   /// same frame.
   /// </summary>
   private static bool debloquerAuRelache, clicAvale;

   /// <summary>
   /// Per-tab widgets plus the tab's layout (X, L), which DisposerOnglets computes and Trouver uses
   /// for hit-testing.
   /// </summary>
   private sealed class OngletUi { public Onglet Onglet; public float X, L; public Image Fond, Souligne, Icone; public TextMeshProUGUI Texte; public float Survol; }
   /// <summary>
   /// Pooled grid tile. Guid is the item currently bound to it, and int.MinValue means none, which
   /// forces a full refresh on the next bind.
   /// </summary>
   private sealed class Tuile { public RectTransform Racine; public Image Lueur, Fond, Icone, Cadre, Cadenas, Pastille, PastilleBord, PastilleCroix;
      public TextMeshProUGUI Nom; public int Guid = int.MinValue; public bool CadreSurvol; public float Survol; }
   /// <summary>
   /// Pooled list row. Like Tuile, it reloads its icon only when its bound Guid changes.
   /// </summary>
   private sealed class LigneUi { public RectTransform Racine; public Image Survol, Fond, Icone, Retirer; public TextMeshProUGUI Nom, Sous;
      public int Guid = int.MinValue; public float AnimSurvol; }
   /// <summary>
   /// Widgets for one of the two key-binding buttons. Index 0 is the menu key and index 1 is the
   /// activate key, the same indices used by capture, conflits and flashTouche.
   /// </summary>
   private sealed class ToucheUi { public TextMeshProUGUI Libelle, Valeur, Aide; public Image Fond, Lueur; public float Survol; }

   /// <summary>
   /// Widget pools, filled once by Construire and never resized afterwards.
   /// </summary>
   private static readonly List<OngletUi> ongletsUi = new();
   private static readonly List<Tuile> tuiles = new();
   private static readonly List<LigneUi> lignes = new();
   private static readonly ToucheUi[] touchesUi = { new(), new() };
   /// <summary>
   /// Checkbox images and labels, indexed in the order bar protection, notifications, badge,
   /// sounds. The same order is used by GererSouris, AppliquerLangue and MajListe.
   /// </summary>
   private static readonly Image[] optionsCase = new Image[4];
   private static readonly TextMeshProUGUI[] optionsTexte = new TextMeshProUGUI[4];

   private static Canvas canevas;
   private static RectTransform racine, fenetre, vueGrille, vueListe, bulle;
   private static CanvasGroup groupe;
   private static Image voile, vignette, ombre;
   private static Image titreLueur, fermer, loupe, curseur, effacer;
   private static Image pisteGrille, poigneeGrille, pisteListe, poigneeListe, videListeIcone;
   private static Image viderFond, viderLueur, interLueur, interFond, interIcone;
   private static Image bulleFond, bulleTrait, delaiPiste, delaiRempli, delaiPoignee;
   private static TextMeshProUGUI titre, titreOmbre, sousTitre, txtRecherche, txtIndice, txtCompte, messageGrille;
   private static TextMeshProUGUI titreListe, titreListeOmbre, compteListe, videListe, viderTexte;
   private static TextMeshProUGUI interTitre, interSous, bulleNom, bulleCat, bulleAction, bulleInterne, bulleNote, delaiLibelle, delaiValeur;

   /// <summary>
   /// Grid column count, fixed at construction from the view width and Style.CelluleLMin.
   /// </summary>
   private static int colonnes = 1;
   private const int NbOptions = 4;
   /// <summary>
   /// Scroll state for the grid and the blacklist. Each has its own view height, content height,
   /// position and target.
   /// </summary>
   private static readonly Defilement defGrille = new(), defListe = new();

   /// <summary>Géométrie calculée à la construction (coordonnées de la fenêtre) pour les gestes.</summary>
   private static float vueGrilleX, vueGrilleY, vueGrilleL, vueGrilleH, celluleL;
   /// <summary>
   /// Scrollbar track rectangles in window coordinates, shared by drawing, hit-testing and
   /// dragging.
   /// </summary>
   private static float pisteGrilleX, pisteGrilleY, pisteGrilleH;
   private static float vueListeX, vueListeY, vueListeL, vueListeH;
   private static float pisteListeX, pisteListeY, pisteListeH;
   /// <summary>
   /// Tooltip cache: the item shown and whether it was on the list. The text is rebuilt only when
   /// either one changes.
   /// </summary>
   private static bool bulleListe;
   private static int bulleGuid = int.MinValue;

   /// <summary>
   /// Items shown in the grid. Filtre.Appliquer refills it only when Filtrer's key changes, and
   /// grid cell indices index into it.
   /// </summary>
   private static readonly List<Objet> resultats = new();
   /// <summary>
   /// Blacklist entries in display order. They are reloaded from Noyau.Liste.Ordonnees when
   /// versionListe no longer matches.
   /// </summary>
   private static List<ListeNoire.Entree> entrees = new();
   private static int versionListe = -1;
   /// <summary>
   /// Last filter key. Setting it to an empty string forces Filtrer to run again.
   /// </summary>
   private static string cleFiltre = "";
   /// <summary>
   /// Search text at the last filtering, used to reset the grid scroll only when the text itself
   /// changed.
   /// </summary>
   private static string derniereRecherche = "";

   public static bool Ouvert { get; private set; }
   /// <summary>
   /// True while a key rebinding waits for a keypress.
   /// </summary>
   public static bool CaptureEnCours => capture >= 0;

   public static void Basculer()
   {
      if (Ouvert) Fermer(); else Ouvrir();
   }

   /// <summary>
   /// Opens the menu. It builds the UI on first use and reapplies fonts on later openings. It then
   /// resets transient input state, blocks game input and starts listening for text input.
   /// </summary>
   public static void Ouvrir()
   {
      // An earlier failed build is final. The menu stays unavailable instead of rethrowing on
      // every attempt.
      if (Ouvert || constructionRatee) return;
      Textures.Reessayer(true);
      if (construit)
      {
         // Le jeu peut avoir été rechargé entre deux sessions : les polices ressuscitées
         // doivent reprendre les réglages d'affichage du Menu.
         if (Polices.Charger(false)) { F.RafraichirPolices(); AppliquerLangue(); }
      }
      else
      {
         // Any exception during construction is logged and shown to the player once, and construit
         // stays false.
         try
         {
            Polices.Charger(false);
            Construire();
            construit = true;
         }
         catch (Exception erreur)
         {
            constructionRatee = true;
            Plugin.Log_.LogError("Menu d'Exil impossible à construire : " + erreur);
            Hud.Annoncer("EXIL", Langue.T("menu_erreur"), Hud.Ton.Orange);
            return;
         }
      }
      Ouvert = true;
      // Clears any capture or drag left over from the last session so no stale gesture resumes.
      capture = -1;
      glisserDelai = glisserListe = glisserGrille = false;
      debloquerAuRelache = false;
      F.Montrer(canevas, true);
      Entrees.Deselectionner();
      Entrees.BloquerJeu(true);
      Entrees.AbonnerTexte(true);
      // The returned text is discarded, so characters typed before the menu opened do not end up
      // in the search field.
      Entrees.LireTexte();
      // Clashes with game bindings are checked again on each opening, because the game's bindings
      // may have changed.
      conflits[0] = Entrees.ConflitJeu(Reglages.ToucheMenu);
      conflits[1] = Entrees.ConflitJeu(Reglages.ToucheActiver);
      // Emptying both caches makes Filtrer and MajListe rebuild their contents on the next frame.
      cleFiltre = "";
      versionListe = -1;
      CatalogueJeu.DecouvrirInventaire();
      SonsJeu.Jouer(SonMenu.Ouvrir);
   }

   /// <summary>
   /// Starts the close animation. The canvas stays visible until Image brings anim down to 0, and
   /// only the tooltip is hidden at once.
   /// </summary>
   public static void Fermer()
   {
      if (!Ouvert) return;
      Ouvert = false;
      capture = -1;
      glisserDelai = glisserListe = glisserGrille = false;
      // Si le relâchement n'a pas encore été vu (souvent : le clic qui ferme le menu),
      // on le garde jusqu'à l'image Unity suivante — sinon l'action du jeu reste collée.
      debloquerAuRelache = Entrees.ClicGTenu;
      // When the button is already released, game input is unblocked right away. Otherwise Image
      // does it once the release is seen.
      if (!debloquerAuRelache) Entrees.BloquerJeu(false);
      Entrees.AbonnerTexte(false);
      F.Montrer(bulle, false);
      SonsJeu.Jouer(SonMenu.Fermer);
   }

   /// <summary>
   /// Closes at once with no fade and no sound: anim drops to 0, the canvas is hidden and game
   /// input is unblocked whatever the mouse state.
   /// </summary>
   public static void FermerTout()
   {
      Ouvert = false;
      capture = -1;
      anim = 0f;
      debloquerAuRelache = false;
      Entrees.BloquerJeu(false);
      Entrees.AbonnerTexte(false);
      F.Montrer(canevas, false);
   }

   // =================================================================== chaque image

   public static void Image(double t, float dt)
   {
      // Before the first successful build none of the widgets exist, so nothing runs.
      if (!construit) return;
      if (debloquerAuRelache)
      {
         // The deferred unblock ends when the button is released or when the menu has been
         // reopened in the meantime.
         if (!Entrees.ClicGTenu || Ouvert)
         {
            debloquerAuRelache = false;
            // Si on est revenu à l'intérieur du menu, le relâchement suivant doit bien
            // reprendre la main.
            if (!Ouvert) Entrees.BloquerJeu(false);
         }
      }
      // Sécurité : jamais d'entrée figée si le menu a survécu à un retour au lobby.
      if (Ouvert && !Monde.EnJeu) { FermerTout(); return; }
      // Opening takes 0.22 s and closing 0.14 s, both linear in anim. For example, at dt = 0.016
      // opening adds about 0.073 per frame and finishes in about 14 frames.
      var cible = Ouvert ? 1f : 0f;
      if (anim != cible)
      {
         const float Duree = 0.22f;
         var vitesse = Ouvert ? 1f / Duree : 1f / 0.14f;
         anim = Ouvert ? Math.Min(1f, anim + dt * vitesse) : Math.Max(0f, anim - dt * vitesse);
      }
      // Once fully closed, the canvas is hidden and the frame does no further work.
      if (!Ouvert && anim <= 0f) { F.Montrer(canevas, false); return; }

      // Layout and appearance run during the close fade as well, so the window stays centred while
      // it fades out.
      Disposer();
      Apparence(t);
      // No input is taken until the window is almost fully opened. During the fade, zone is forced
      // to Rien so no hover state lingers.
      if (Ouvert && anim >= 0.9f)
      {
         Localiser();
         // Cleared each frame before GererCapture can set it.
         clicAvale = false;
         if (capture >= 0) GererCapture(t);
         else GererClavier(t);
         GererSouris(t);
      }
      else zone = Zone.Rien;
      // Filtering and all refreshes run even when input is skipped, so content stays current
      // during the fades.
      Filtrer();
      MajEntete(t);
      MajRecherche(t);
      MajOnglets(t, dt);
      MajGrille(t, dt);
      MajListe(t, dt);
      MajPied(t, dt);
      MajBulle(t);
   }

   // =================================================================== construction du canevas

   private static void Disposer()
   {
      // Screen sizes are floored at 1 so the divisions below never use zero.
      var h = Math.Max(1, Screen.height);
      var l = Math.Max(1, Screen.width);
      // The scale starts from screen height over 1080 times the user's Reglages.Echelle. It is
      // then capped so that 960 canvas units fit vertically and 1340 fit horizontally, and floored
      // at 0.3. Example: at 1280 × 720 with Echelle 1.2, the candidates are 0.8, 0.75 and about
      // 0.955, so the result is 0.75.
      var echelleVoulue = (h / 1080f) * Reglages.Echelle;
      echelleVoulue = Math.Min(echelleVoulue, h / 960f);
      echelleVoulue = Math.Min(echelleVoulue, l / 1340f);
      echelleVoulue = Math.Max(0.3f, echelleVoulue);
      // scaleFactor is written only when the wanted value moves by more than 0.0005 or the canvas
      // drifted from the stored value, which avoids a canvas rebuild every frame.
      if (Math.Abs(echelleVoulue - echelle) > 0.0005f || canevas.scaleFactor != echelle)
      { echelle = echelleVoulue; canevas.scaleFactor = echelleVoulue; }

      // Canvas size in units. The window is centred in it and shifted 14 units down.
      largeurCanevas = l / echelle;
      hauteurCanevas = h / echelle;
      fenX = (largeurCanevas - Style.FenL) / 2f;
      fenY = (hauteurCanevas - Style.FenH) / 2f + 14f;
      // The offsets 640 and 425 are half of the 1280 × 850 window, so the window's centre point is
      // placed here.
      F.Position(fenetre, fenX + 640f, fenY + 425f);
   }

   private static void Apparence(double t)
   {
      // The eased progress sets the veil and vignette opacity and the window group's alpha
      // together.
      var a = Anim.SortieCubique(anim);
      F.Couleur(voile, new Color(0.01f, 0.01f, 0.03f, 0.62f * a));
      F.Couleur(vignette, new Color(0f, 0f, 0f, 0.78f * a));
      // Alpha is written only when it differs by more than 0.001.
      if (groupe != null && Math.Abs(groupe.alpha - a) > 0.001f) groupe.alpha = a;
      // Micro-rebond très doux à l'ouverture : la fenêtre « pose » sur l'écran.
      F.Echelle(fenetre, 0.965f + 0.035f * a);
   }

   /// <summary>
   /// Converts Unity's screen position, which counts pixels upward from the bottom, into top-down
   /// canvas units and then into window coordinates. Example: at 1920 × 1080 with scale 1, fenX =
   /// 320 and fenY = 129, so a mouse at (960, 540) becomes (640, 411).
   /// </summary>
   private static void Localiser()
   {
      // An invalid mouse is moved far outside the window, so Trouver reports Dehors.
      if (!Entrees.SourisValide) { sourisX = sourisY = -10000f; return; }
      var ecranX = Entrees.Souris.x / echelle;
      var ecranY = (Screen.height - Entrees.Souris.y) / echelle;
      sourisX = ecranX - fenX;
      sourisY = ecranY - fenY;
   }

   // =================================================================== entrées

   private static bool Dans(float x, float y, float l, float h) =>
      sourisX >= x && sourisX < x + l && sourisY >= y && sourisY < y + h;

   /// <summary>
   /// Keyboard handling while no key is being captured: typing, Escape, Backspace, paste, Tab and
   /// grid scrolling.
   /// </summary>
   private static void GererClavier(double t)
   {
      // La recherche se remplit avec ce que Unity a reçu, caractère par caractère :
      // c'est ce qui respecte la disposition du clavier (AZERTY compris).
      var texte = Entrees.LireTexte();
      // Typed characters are dropped while Ctrl is held without Alt, so a shortcut like Ctrl+V
      // does not insert a letter. Combinations reported as Ctrl+Alt, as AltGr often is, still
      // type.
      if (texte.Length > 0 && (!Entrees.Ctrl || Entrees.Alt))
         foreach (var c in texte)
            if (recherche.Length < 40) recherche += c;

      // The first Escape only clears a non-empty search. Escape on an empty search closes the
      // menu.
      if (Entrees.ToucheAppuyee("Escape"))
      {
         if (recherche.Length > 0) recherche = "";
         else { Fermer(); return; }
      }
      // Effacer : rafale à vitesse constante tant qu'on tient la touche.
      if (Entrees.ToucheAppuyee("Backspace"))
      {
         // The first press deletes immediately, a whole word when Ctrl is held. Holding then waits
         // 0.45 s before repeating one character every 0.035 s, about 28 per second.
         Effacer(Entrees.Ctrl);
         retourArriereProchain = t + 0.45;
      }
      else if (Entrees.ToucheTenue("Backspace") && t >= retourArriereProchain)
      {
         Effacer(false);
         retourArriereProchain = t + 0.035;
      }
      // Ctrl+V : on relit le presse-papier et on adopte ce qui est imprimable.
      if (Entrees.Ctrl && Entrees.ToucheAppuyee("V"))
      {
         try
         {
            // Control characters such as line breaks are skipped, and the paste stops at the same
            // 40-character cap as typing.
            var pressePapier = GUIUtility.systemCopyBuffer ?? "";
            foreach (var c in pressePapier)
            {
               if (char.IsControl(c)) continue;
               if (recherche.Length >= 40) break;
               recherche += c;
            }
         }
         catch { /* presse-papier indisponible : pas grave */ }
      }
      // Tab moves to the next tab and Shift+Tab to the previous one, wrapping around. With n tabs,
      // adding n − 1 modulo n steps back by one, so from tab 0 Shift+Tab reaches tab n − 1.
      if (Entrees.ToucheAppuyee("Tab"))
      {
         var n = Enum.GetValues(typeof(Onglet)).Length;
         ChoisirOnglet((Onglet)(((int)onglet + (Entrees.Maj ? n - 1 : 1)) % n));
      }
      // Paging scrolls by the view height minus one cell so one row stays visible. The arrow keys
      // scroll by exactly one cell. Negative amounts move down.
      if (Entrees.ToucheAppuyee("PageDown")) defGrille.Molette(-1f, defGrille.Vue - Style.CelluleH);
      if (Entrees.ToucheAppuyee("PageUp")) defGrille.Molette(+1f, defGrille.Vue - Style.CelluleH);
      if (Entrees.ToucheAppuyee("DownArrow")) defGrille.Molette(-1f, Style.CelluleH);
      if (Entrees.ToucheAppuyee("UpArrow")) defGrille.Molette(+1f, Style.CelluleH);
   }

   /// <summary>
   /// Deletes one character, or with mot the last word. Trailing spaces are trimmed first, and the
   /// space before the word is kept. Example: "iron ore  " becomes "iron ", and a single word
   /// becomes empty.
   /// </summary>
   private static void Effacer(bool mot)
   {
      if (recherche.Length == 0) return;
      if (!mot) { recherche = recherche[..^1]; return; }
      // Ctrl+Retour : efface un mot.
      var debut = recherche.TrimEnd();
      var coupe = debut.LastIndexOf(' ');
      recherche = coupe < 0 ? "" : debut[..(coupe + 1)];
   }

   /// <summary>
   /// Choosing the current tab does nothing. Otherwise the grid scroll goes back to the top and a
   /// sound plays.
   /// </summary>
   private static void ChoisirOnglet(Onglet o)
   {
      if (onglet == o) return;
      onglet = o;
      defGrille.Aller(0f, true);
      SonsJeu.Jouer(SonMenu.Onglet);
   }

   /// <summary>
   /// Handles a keypress while rebinding. A mouse click or Escape cancels. Reserved keys and a
   /// combination equal to the other binding are refused with a timed message. Anything else
   /// becomes the new binding together with the Ctrl, Shift and Alt state.
   /// </summary>
   private static void GererCapture(double t)
   {
      // Pending typed text is read and discarded so the captured keystroke does not also type into
      // the search.
      Entrees.LireTexte();
      // Un clic gauche ou droit annule la capture, et le clic est avalé.
      if (Entrees.ClicG || Entrees.ClicD)
      {
         capture = -1;
         clicAvale = true;
         return;
      }
      var nom = Entrees.Capturer();
      // No key was pressed this frame, so capture keeps waiting.
      if (nom == null) return;
      if (nom == "Escape") { capture = -1; return; }
      if (NomsTouches.Interdite(nom))
      {
         captureMessage = Langue.T("touche_reservee");
         captureMessageFin = t + 2.0;
         SonsJeu.Jouer(SonMenu.Erreur);
         return;
      }
      var candidate = new Raccourci(nom, Entrees.Ctrl, Entrees.Maj, Entrees.Alt);
      // Rebinding the menu key (index 0) is compared against the activate key, and the other way
      // round, so the two bindings cannot become identical.
      var autre = capture == 0 ? Reglages.ToucheActiver : Reglages.ToucheMenu;
      if (candidate.MemeQue(autre))
      {
         captureMessage = Langue.T("touche_prise", Langue.T(capture == 0 ? "touche_activer" : "touche_menu"));
         captureMessageFin = t + 2.2;
         SonsJeu.Jouer(SonMenu.Erreur);
         return;
      }
      if (capture == 0) Reglages.ChangerToucheMenu(candidate);
      else Reglages.ChangerToucheActiver(candidate);
      // Only the edited binding gets its clash and gold flash updated.
      conflits[capture] = Entrees.ConflitJeu(candidate);
      flashTouche[capture] = t;
      Plugin.Log_.LogInfo($"Touche « {(capture == 0 ? "ouvrir le menu" : "activer / désactiver")} » : {candidate}" +
                          (conflits[capture] != null ? " (aussi liée dans le jeu : " + conflits[capture] + ")" : ""));
      capture = -1;
      captureMessage = "";
      SonsJeu.Jouer(SonMenu.Touche);
   }

   /// <summary>
   /// Pointer handling: hit-test, hover sound, wheel, ongoing drags and finally a fresh left click
   /// routed by zone.
   /// </summary>
   private static void GererSouris(double t)
   {
      Trouver();
      // The hover sound plays only when the pointer reaches a new clickable target and no drag is
      // under way.
      if (zone != zonePrecedente || zoneIndex != indexPrecedent)
      {
         // Un son de survol par nouvelle cible interactive.
         if (zone is Zone.Fermer or Zone.EffacerRecherche or Zone.Onglet or Zone.Case
             or Zone.RetirerListe or Zone.Option or Zone.ToutRetirer or Zone.Interrupteur or Zone.Touche
             && !glisserGrille && !glisserListe && !glisserDelai)
            SonsJeu.Jouer(SonMenu.Survol);
         zonePrecedente = zone; indexPrecedent = zoneIndex;
      }

      if (Entrees.Molette != 0f)
      {
         // The wheel over the delay slider changes it by 0.1. Over the blacklist column it scrolls
         // the list by 72 units. Anywhere else it scrolls the grid by 0.9 of a cell.
         if (zone == Zone.Delai) ChangerDelai(Reglages.Delai + (Entrees.Molette > 0 ? 0.1f : -0.1f));
         else if (Dans(Style.DX, vueListeY, Style.DL, vueListeH)) defListe.Molette(Entrees.Molette, 72f);
         else defGrille.Molette(Entrees.Molette, Style.CelluleH * 0.9f);
      }
      if (glisserGrille)
      {
         if (Entrees.ClicGTenu)
         {
            // While the button is held, the pointer's offset down the track, minus the grab
            // offset, is turned back into a scroll position for the current handle height.
            var (_, h) = defGrille.Poignee(pisteGrilleH, 44f);
            defGrille.Aller(defGrille.DepuisPoignee(sourisY - pisteGrilleY - glisserDecalage, pisteGrilleH, h), true);
         }
         else glisserGrille = false;
      }
      if (glisserListe)
      {
         if (Entrees.ClicGTenu)
         {
            var (_, h) = defListe.Poignee(pisteListeH, 44f);
            defListe.Aller(defListe.DepuisPoignee(sourisY - pisteListeY - glisserDecalage, pisteListeH, h), true);
         }
         else glisserListe = false;
      }
      // Releasing the slider ends the drag with a click sound. While held, each frame sets the
      // delay from the pointer's x.
      if (glisserDelai)
      {
         if (Entrees.ClicGTenu) ChangerDelai(DelaiDepuisSouris());
         else { glisserDelai = false; SonsJeu.Jouer(SonMenu.Clic); }
      }

      // Only a new left click acts, and not one already used to cancel key capture.
      if (!Entrees.ClicG || clicAvale) return;
      switch (zone)
      {
         case Zone.Fermer: Fermer(); break;
         case Zone.EffacerRecherche: recherche = ""; SonsJeu.Jouer(SonMenu.Clic); break;
         case Zone.Onglet: ChoisirOnglet((Onglet)zoneIndex); break;
         case Zone.Case: CliquerCase(zoneIndex, t); break;
         case Zone.PoigneeGrille: glisserGrille = true;
            // Stores where on the handle it was grabbed so dragging keeps that point under the
            // pointer.
            glisserDecalage = sourisY - pisteGrilleY - defGrille.Poignee(pisteGrilleH, 44f).Decalage; break;
         case Zone.PisteGrille:
            // A click on the grid track above the handle pages up and below it pages down, by the
            // view height minus one cell.
            defGrille.Molette(sourisY - pisteGrilleY < defGrille.Poignee(pisteGrilleH, 44f).Decalage ? 1 : -1, defGrille.Vue - Style.CelluleH); break;
         case Zone.PoigneeListe: glisserListe = true;
            glisserDecalage = sourisY - pisteListeY - defListe.Poignee(pisteListeH, 44f).Decalage; break;
         case Zone.PisteListe:
            defListe.Molette(sourisY - pisteListeY < defListe.Poignee(pisteListeH, 44f).Decalage ? 1 : -1, defListe.Vue - Style.LigneH); break;
         case Zone.RetirerListe:
            // The hovered row index comes from the last hit-test, so it is bounds-checked against
            // the current entries before removal.
            if (zoneIndex >= 0 && zoneIndex < entrees.Count)
            {
               var e = entrees[zoneIndex];
               // The entry is removed from the list and from the scheduler, then the change is
               // reported with the current time.
               Noyau.Liste.Retirer(e.Guid);
               Noyau.Ordo.Oublier(e.Guid);
               Noyau.ListeChangee(t);
               SonsJeu.Jouer(SonMenu.Retirer);
            }
            break;
         case Zone.ToutRetirer:
            // A click does nothing on an empty list. Otherwise the first click arms the button and
            // a second one within 3 seconds clears the list and resets the scheduler.
            if (Noyau.Liste.Count == 0) break;
            if (t - confirmerVider < 3.0)
            {
               Noyau.Liste.Vider();
               Noyau.Ordo.Reinitialiser();
               Noyau.ListeChangee(t);
               confirmerVider = -10;
               SonsJeu.Jouer(SonMenu.Retirer);
            }
            else { confirmerVider = t; SonsJeu.Jouer(SonMenu.Clic); }
            break;
         case Zone.Interrupteur: Noyau.BasculerActif(); break;
         case Zone.Touche:
            // Starts rebinding the clicked key. Pending text is flushed so the capture starts
            // clean.
            capture = zoneIndex;
            captureMessage = "";
            Entrees.LireTexte();
            SonsJeu.Jouer(SonMenu.Clic);
            break;
         case Zone.Option:
            // Option indices follow the checkbox order: bar protection, notifications, badge,
            // sounds.
            if (zoneIndex == 0) Reglages.ProtegerBarre = !Reglages.ProtegerBarre;
            else if (zoneIndex == 1) Reglages.Notifications = !Reglages.Notifications;
            else if (zoneIndex == 2) Reglages.Pastille = !Reglages.Pastille;
            else Reglages.Sons = !Reglages.Sons;
            SonsJeu.Jouer(SonMenu.Clic);
            break;
         case Zone.Delai:
            // A click on the slider jumps the value to the pointer and starts a drag.
            glisserDelai = true;
            ChangerDelai(DelaiDepuisSouris());
            break;
         case Zone.Dehors: Fermer(); break;
         // Clicks on the search field, a list row or bare window do nothing. The search field
         // already receives text without focus.
         case Zone.Recherche or Zone.Liste or Zone.Fenetre:
            // Recherche : le champ suit déjà la saisie.
            break;
      }
   }

   /// <summary>
   /// Maps the pointer's x across the slider track to 0..DelaiMax, clamped at both ends. A pointer
   /// halfway along the track gives DelaiMax / 2.
   /// </summary>
   private static float DelaiDepuisSouris()
   {
      return Math.Clamp((sourisX - Style.CurseurX) / Style.CurseurL, 0f, 1f) * Style.DelaiMax;
   }

   /// <summary>
   /// Rounds to tenths and clamps to [0, DelaiMax]. Example: 1.234 × 10 = 12.34, which rounds to
   /// 12, giving 1.2.
   /// </summary>
   private static void ChangerDelai(float v)
   {
      v = Math.Clamp((float)Math.Round(v * 10f) / 10f, 0f, Style.DelaiMax);
      if (v < 0.05f) v = 0f;
      // An unchanged value returns silently, so a drag ticks only when the value actually steps by
      // 0.1.
      if (Math.Abs(v - Reglages.Delai) < 0.001f) return;
      Reglages.Delai = v;
      SonsJeu.Jouer(SonMenu.Survol);
   }

   /// <summary>
   /// Toggles the clicked grid item on the blacklist. An index outside the current results is
   /// ignored.
   /// </summary>
   private static void CliquerCase(int index, double t)
   {
      if (index < 0 || index >= resultats.Count) return;
      var o = resultats[index];
      // An item that cannot be thrown and is not yet listed is refused with a pulse and a message.
      // One already on the list can still be removed.
      if (!o.Jetable && !Noyau.Liste.Contient(o.Guid))
      {
         // L'objet ne peut pas être jeté : le dire, le montrer, plutôt que d'ajouter un fantôme.
         impulsions[o.Guid] = t;
         SonsJeu.Jouer(SonMenu.Erreur);
         Hud.Annoncer(Langue.T("impossible"), Langue.T("impossible_texte", o.Nom, Langue.T(o.RaisonNonJetable)), Hud.Ton.Orange);
         return;
      }
      Noyau.Basculer(o, t);
      impulsions[o.Guid] = t;
      // The sound follows the membership after the toggle: add if the item is now listed, remove
      // otherwise.
      SonsJeu.Jouer(Noyau.Liste.Contient(o.Guid) ? SonMenu.Ajouter : SonMenu.Retirer);
   }

   // =================================================================== mise en page (offsets ascendants)

   private static void Trouver()
   {
      // Tests run in priority order and the first match wins, so overlapping boxes must keep this
      // order. Anything above the header or beyond the window counts as Dehors.
      zone = Zone.Rien; zoneIndex = -1;
      if (sourisY < Style.EnteteY || sourisY > Style.FenH ||
          sourisX < 0f || sourisX > Style.FenL)
      { zone = Zone.Dehors; return; }

      // 40 × 40 box around the close cross.
      if (Dans(1210f, 30f, 40f, 40f)) { zone = Zone.Fermer; return; }
      // The clear button sits inside the search field and exists only when there is text, so it is
      // tested before the field.
      if (recherche.Length > 0 && Dans(850f, 102f, 34f, 34f))
      { zone = Zone.EffacerRecherche; return; }
      if (Dans(Style.GX, Style.RechercheY, Style.GL, Style.RechercheH)) { zone = Zone.Recherche; return; }
      for (var i = 0; i < ongletsUi.Count; i++)
      {
         var o = ongletsUi[i];
         if (!Dans(o.X, Style.OngletsY, o.L, Style.OngletsH)) continue;
         zone = Zone.Onglet; zoneIndex = (int)o.Onglet; return;
      }
      if (Dans(vueGrilleX, vueGrilleY, vueGrilleL, vueGrilleH))
      {
         // The grid hit-test accounts for the scroll position. While the catalogue is not ready it
         // gets a count of 0, so no cell can be hit. A miss between cells counts as bare window.
         var i = Grille.Toucher(sourisX - vueGrilleX, sourisY - vueGrilleY, defGrille.Position, celluleL, Style.CelluleH, 0f, colonnes, CatalogueJeu.Pret ? resultats.Count : 0, 76f, 104f);
         if (i >= 0) { zone = Zone.Case; zoneIndex = i; }
         else zone = Zone.Fenetre;
         return;
      }
      // The grid scrollbar is clickable only when scrolling applies. Its hit box extends 6 units
      // left of the track and is 26 units wide to make it easier to grab.
      if (defGrille.Utile && Dans(pisteGrilleX - 6f, pisteGrilleY, 26f, pisteGrilleH))
      {
         var (decalage, haut) = defGrille.Poignee(pisteGrilleH, 44f);
         // Within the track, the handle's span is PoigneeGrille and the rest is PisteGrille.
         zone = sourisY - pisteGrilleY >= decalage && sourisY - pisteGrilleY < decalage + haut ? Zone.PoigneeGrille : Zone.PisteGrille;
         return;
      }
      if (defListe.Utile && Dans(pisteListeX - 6f, pisteListeY, 18f, pisteListeH))
      {
         var (decalage, haut) = defListe.Poignee(pisteListeH, 44f);
         zone = sourisY - pisteListeY >= decalage && sourisY - pisteListeY < decalage + haut ? Zone.PoigneeListe : Zone.PisteListe;
         return;
      }
      if (Dans(vueListeX, vueListeY, vueListeL, vueListeH))
      {
         // `defListe.Position` est le décalage de visualisation vers la ligne 0. La zone,
         // elle, doit être calculée en repère absolu, comme pour `defGrille.Position`.
         var i = (int)Math.Floor((sourisY - vueListeY + defListe.Position) / Style.LigneH);
         // For example, a pointer 10 units below the view's top while scrolled 2.5 rows down gives
         // floor(2.5 + 10 / LigneH). An index past the last entry counts as bare window.
         if (i >= 0 && i < entrees.Count)
         {
            zoneIndex = i;
            // The rightmost 44 units of a row are its remove button.
            zone = sourisX >= vueListeX + vueListeL - 44f ? Zone.RetirerListe : Zone.Liste;
            return;
         }
         zone = Zone.Fenetre; return;
      }
      // Footer controls use fixed rectangles matching where ConstruireListe and ConstruirePied
      // draw them.
      for (var k = 0; k < NbOptions; k++)
         if (Dans(928f, OptionY(k), 296f, 22f))
         { zone = Zone.Option; zoneIndex = k; return; }
      if (Dans(978f, 638f, 196f, 36f)) { zone = Zone.ToutRetirer; return; }
      if (Dans(Style.InterX, 722f, Style.InterL, Style.InterH)) { zone = Zone.Interrupteur; return; }
      if (Dans(Style.Touche1X, 732f, Style.ToucheL, Style.ToucheH)) { zone = Zone.Touche; zoneIndex = 0; return; }
      if (Dans(Style.Touche2X, 732f, Style.ToucheL, Style.ToucheH)) { zone = Zone.Touche; zoneIndex = 1; return; }
      if (Dans(952f, 728f, 290f, 36f)) { zone = Zone.Delai; return; }
      zone = Zone.Fenetre;
   }

   /// <summary>
   /// Options stack downward from y = 528, one row every Style.OptionH.
   /// </summary>
   private static float OptionY(int k) => 528f + k * Style.OptionH;

   /// <summary>
   /// Game sprite lookup by alias.
   /// </summary>
   private static Sprite S(string alias) => Textures.Jeu(alias);

   // =================================================================== construction

   private static void Construire()
   {
      // Builds the whole widget tree once. Children are added in this order under the canvas root
      // and the window node.
      canevas = F.Canevas("Menu", 32000, true);
      racine = canevas.gameObject.GetComponent<RectTransform>();

      // Full-screen veil behind the window. Its alpha is driven by Apparence.
      var el = F.Noeud(racine, "voile"); F.Remplir(el);
      voile = F.Habiller(el, Textures.Blanc, new Color(0f, 0f, 0f, 0f));
      voile.raycastTarget = true; // bloque les clics d'action du jeu derrière le menu

      el = F.Noeud(racine, "vignette"); F.Remplir(el);
      vignette = F.Habiller(el, Textures.Vignette, new Color(0f, 0f, 0f, 0f));

      fenetre = F.Noeud(racine, "fenetre");
      // Initial centre for a 1920 × 1080 canvas. Disposer moves it every visible frame.
      F.PlacerCentre(fenetre, 960f, 540f, Style.FenL, Style.FenH);
      groupe = fenetre.gameObject.AddComponent<CanvasGroup>();
      // The window group takes no raycasts, so every click is resolved by Trouver's own
      // hit-testing and not by Unity's event system.
      groupe.interactable = false; groupe.blocksRaycasts = false; groupe.alpha = 0f;

      ConstruireCadre();
      ConstruireRecherche();
      ConstruireOnglets();
      ConstruireGrille();
      ConstruireListe();
      ConstruirePied();
      ConstruireBulle();
      // Needs every text widget to exist. It also lays out the tabs from the measured label
      // widths.
      AppliquerLangue();
      F.Montrer(canevas, false);
      // Reports pool sizes and texture failures once, after a successful build.
      Plugin.Log_.LogInfo($"Menu construit : {tuiles.Count} cases de grille ({colonnes} colonnes), {lignes.Count} lignes de liste, {TenueUnity.Gardes} objets Unity, {Textures.Echecs} texture(s) manquante(s).");
   }

   private static void ConstruireCadre()
   {
      // Soft shadow extending 40 units past each side of the window.
      ombre = F.Img(fenetre, "ombre", Textures.OmbreDouce, -40f, -30f, Style.FenL + 80f, Style.FenH + 80f, new Color(0f, 0f, 0f, 0.6f), true);
      F.Img(fenetre, "fond", S("fenetre"), 0f, 0f, Style.FenL, Style.FenH, Color.white, true);
      F.Img(fenetre, "entete", S("entete"), 280f, Style.EnteteY, Style.EnteteL, Style.EnteteH, Color.white);

      titreLueur = F.ImgCentre(fenetre, "titre_lueur", Textures.Halo, 640f, 20f,
         320f, 84f, Style.A(Style.Rouge, 0.25f));
      (titre, titreOmbre) = F.TxtOmbre(fenetre, "titre", "EXIL", Role.Titre, 40f, Style.Texte,
         TextAlignmentOptions.Center, 0f, -6f, Style.FenL, 52f, 0.85f);
      titre.characterSpacing = 32f;
      titreOmbre.characterSpacing = 32f;
      sousTitre = F.Txt(fenetre, "sous_titre", "", Role.Texte, 13f, Style.Texte2, TextAlignmentOptions.Center,
         0f, 59f, Style.FenL, 22f);
      sousTitre.characterSpacing = 28f;
      fermer = F.ImgCentre(fenetre, "fermer", S("croix"), 1230f,
         50f, 22f, 22f, Style.Acier);
   }

   /// <summary>
   /// Search field. The hint and the typed text share one rectangle, and only one of them is shown
   /// at a time.
   /// </summary>
   private static void ConstruireRecherche()
   {
      var x = Style.GX; var y = Style.RechercheY;
      F.Img(fenetre, "champ", S("champ"), x, y, Style.GL, Style.RechercheH, Color.white, true);
      loupe = F.Img(fenetre, "loupe", Textures.Loupe, x + 14f, y + 13f, 20f, 20f, Style.Acier);
      txtIndice = F.Txt(fenetre, "indice", "", Role.Texte, 17f, Style.Texte3, TextAlignmentOptions.Left,
         x + 44f, y + 6f, 566f, 34f);
      txtIndice.fontStyle = FontStyles.Italic;
      txtRecherche = F.Txt(fenetre, "recherche", "", Role.Texte, 17f, Style.Texte, TextAlignmentOptions.Left,
         x + 44f, y + 6f, 566f, 34f);
      // Thin text caret. MajRecherche moves it to the end of the text and makes it blink.
      curseur = F.Img(fenetre, "curseur", Textures.Blanc, x + 44f, y + 12f, 2f, 22f, Style.Texte);
      txtCompte = F.Txt(fenetre, "compte", "", Role.Texte, 13f, Style.Texte3, TextAlignmentOptions.Right,
         x + Style.GL - 252f, y + 6f, 200f, 34f);
      effacer = F.ImgCentre(fenetre, "effacer", S("croix"), x + Style.GL - 23f, y + 23f,
         13f, 13f, Style.Acier);
   }

   /// <summary>
   /// Maps each tab to its icon alias. Any tab not listed, such as Tout, gets no icon.
   /// </summary>
   private static string IconeOnglet(Onglet o)
   {
      switch (o)
      {
         case Onglet.ListeNoire: return "jeter";
         case Onglet.Ressources: return "cat_ressources";
         case Onglet.Recoltes: return "cat_recoltes";
         case Onglet.Consommables: return "cat_consommables";
         case Onglet.Equipement: return "cat_equipement";
         case Onglet.Joyaux: return "cat_joyaux";
         case Onglet.Divers: return "cat_divers";
         default: return null;
      }
   }

   /// <summary>Onglets : chaque catégorie est repérée par un glyphe.</summary>
   private static void ConstruireOnglets()
   {
      // One OngletUi per Onglet value in declaration order, which is also the Tab key cycle order.
      // Positions are placeholders until DisposerOnglets runs.
      foreach (var o in (Onglet[])Enum.GetValues(typeof(Onglet)))
      {
         var eOnglet = new OngletUi { Onglet = o };
         eOnglet.Fond = F.Img(fenetre, "onglet_fond_" + o, S("ligne_survol"), 0f, Style.OngletsY, 10f, Style.OngletsH, Style.Transparent, true);
         eOnglet.Souligne = F.Img(fenetre, "onglet_trait_" + o, S("separateur_rouge"), 0f, 183f, 10f, 12f, Color.white);
         var icone = IconeOnglet(o);
         if (icone != null)
         {
            eOnglet.Icone = F.ImgCentre(fenetre, "onglet_icone_" + o, S(icone), 0f,
               171f, 18f, 18f, Style.Texte2);
            eOnglet.Icone.preserveAspect = true;
         }
         eOnglet.Texte = F.Txt(fenetre, "onglet_" + o, "", Role.Texte, 13f, Style.Texte2,
            TextAlignmentOptions.Left, 0f, Style.OngletsY, 200f, Style.OngletsH);
         ongletsUi.Add(eOnglet);
      }
   }

   /// <summary>
   /// Fits all tabs into 842 units starting at x = 44. It first tries margin 10, icon 18 and gap 6.
   /// If that overflows it tries 7, 16 and 4. If still too wide, icons are dropped and the margin
   /// becomes 5, and when even that overflows the font drops from 13 to 12.
   /// </summary>
   private static void DisposerOnglets()
   {
      var largeurs = new List<float>();
      foreach (var o in ongletsUi)
      {
         // The blacklist tab is measured with a three-digit sample count so its width does not
         // change as the list grows.
         var nom = o.Onglet == Onglet.ListeNoire ? Langue.T("onglet_liste_n", "000") : Textes.NomOnglet(o.Onglet);
         largeurs.Add(F.Largeur(o.Texte, nom) + 2f);
      }
      const float Dispo = 842f;
      const float Espace = 4f;
      var nbAvecIcone = ongletsUi.Count(o => o.Icone != null);
      float Total(float marge, float icone, float entre)
      {
         // Total width: label widths, two margins per tab, icon plus gap for each tab that has an
         // icon, and a 4-unit gap between neighbours.
         return largeurs.Sum() + ongletsUi.Count * 2f * marge + nbAvecIcone * (icone + entre) + (ongletsUi.Count - 1) * Espace;
      }
      var marge = 10f; var icone = 18f; var entre = 6f;
      if (Total(marge, icone, entre) > Dispo) { marge = 7f; icone = 16f; entre = 4f; }
      var avecIcones = Total(marge, icone, entre) <= Dispo;
      var taille = 13f;
      if (!avecIcones) marge = 5f;
      if (!avecIcones && Total(5f, 0f, 0f) > Dispo) taille = 12f;

      var x = 44f;
      for (var i = 0; i < ongletsUi.Count; i++)
      {
         var o = ongletsUi[i];
         var iconeReelle = avecIcones && o.Icone != null;
         // Label widths were measured at size 13, so they are scaled by taille / 13 when the font
         // shrinks.
         var largeur = largeurs[i] * (taille / 13f) + 2f * marge + (iconeReelle ? icone + entre : 0f);
         o.X = x; o.L = largeur;
         F.Placer(o.Fond.rectTransform, x, Style.OngletsY, largeur, Style.OngletsH);
         // The underline reaches 6 units past the tab on each side.
         F.Placer(o.Souligne.rectTransform, x - 6f, 183f, largeur + 12f, 12f);
         var debut = x + marge;
         if (o.Icone != null)
         {
            // An icon is hidden, and its space given back to the label, when the layout had to
            // drop icons.
            F.Montrer(o.Icone, iconeReelle);
            F.PlacerCentre(o.Icone.rectTransform, debut + icone / 2f, 171f, icone, icone);
            if (iconeReelle) debut += icone + entre;
         }
         if (o.Texte.fontSize != taille) o.Texte.fontSize = taille;
         F.Placer(o.Texte.rectTransform, debut, Style.OngletsY, largeurs[i] * (taille / 13f) + 4f, Style.OngletsH);
         x += largeur + Espace;
      }
   }

   /// <summary>
   /// Grid area: a masked 810 × 476 view at (50, 206) with soft vertical edges, a recycled tile
   /// pool and a scrollbar.
   /// </summary>
   private static void ConstruireGrille()
   {
      F.Img(fenetre, "grille_fond", S("panneau"), Style.GX, Style.GrilleY, Style.GL, Style.GrilleH,
         Style.A(Color.white, 0.55f), true);

      vueGrilleX = 50f; vueGrilleY = 206f;
      vueGrilleL = 810f; vueGrilleH = 476f;
      vueGrille = F.Noeud(fenetre, "grille_vue");
      F.Placer(vueGrille, vueGrilleX, vueGrilleY, vueGrilleL, vueGrilleH);
      var masque = vueGrille.gameObject.AddComponent<RectMask2D>();
      masque.softness = new Vector2Int(0, 18);

      colonnes = Grille.Colonnes(vueGrilleL, Style.CelluleLMin);
      // Columns share the view width evenly, so cells can be wider than the minimum.
      celluleL = vueGrilleL / colonnes;
      // The pool holds one more row than fits in the view, because a scrolled view can show part
      // of a row at the top and at the bottom at once. Tile k sits in pool row k / colonnes.
      for (var i = 0; i < (int)Math.Ceiling(vueGrilleH / Style.CelluleH) + 1; i++)
         for (var c = 0; c < colonnes; c++)
            tuiles.Add(CreerTuile(i * colonnes + c));
      // View height for the grid scroll. Filtrer sets the content height.
      defGrille.Vue = vueGrilleH;

      pisteGrilleX = 866f;
      pisteGrilleY = 210f; pisteGrilleH = 468f;
      pisteGrille = F.Img(fenetre, "grille_piste", S("barre_defil"), pisteGrilleX, pisteGrilleY, Style.BarreL, pisteGrilleH, Style.A(Color.white, 0.9f), true);
      poigneeGrille = F.Img(fenetre, "grille_poignee", S("poignee"), pisteGrilleX, pisteGrilleY, Style.BarreL, 120f, Color.white, true);

      messageGrille = F.Txt(fenetre, "grille_message", "", Role.Texte, 16f, Style.Texte2,
         TextAlignmentOptions.Center, 80f, 394f, 770f, 100f);
      messageGrille.enableWordWrapping = true;
   }

   /// <summary>
   /// Creates one hidden tile. All children are placed in the tile's local frame, and MajGrille
   /// positions the tile and binds an item to it.
   /// </summary>
   private static Tuile CreerTuile(int i)
   {
      var r = F.Noeud(vueGrille, "case" + i);
      F.PlacerCentre(r, 0f, 0f, Style.CaseTaille, Style.CaseTaille);
      var t = new Tuile { Racine = r };
      t.Lueur = F.ImgCentre(r, "lueur", S("lueur_ronde"), 32f, 32f, 118f, 118f, Style.Transparent);
      t.Fond = F.Img(r, "fond", S("case_fond"), 0f, 0f, Style.CaseTaille, Style.CaseTaille, Style.A(Color.white, 0.95f), true);
      t.Icone = F.ImgCentre(r, "icone", null, 32f, 32f, Style.IconeTaille, Style.IconeTaille, Color.white);
      t.Icone.preserveAspect = true;
      t.Cadre = F.ImgCentre(r, "cadre", S("case_cadre"), 32f, 32f, 68f, 68f, Color.white);
      t.Cadenas = F.Img(r, "cadenas", S("cadenas"), 46f, 46f, 15f, 15f, Style.Orange);
      t.Pastille = F.ImgCentre(r, "pastille", Textures.Rond, 58f, 6f, 19f, 19f, Style.RougeSombre);
      t.PastilleBord = F.ImgCentre(r, "pastille_bord", Textures.Anneau, 58f, 6f, 19f, 19f, Style.A(Style.RougeNom, 0.9f));
      t.PastilleCroix = F.ImgCentre(r, "pastille_croix", S("croix"), 58f, 6f, 9f, 9f, Style.C(255, 240, 235, 1f));
      // The name label spans the whole cell width, so it starts -marge + 3 from the tile's left
      // edge, marge being half of the cell's extra width.
      var marge = (celluleL - Style.CaseTaille) / 2f;
      t.Nom = F.Txt(r, "nom", "", Role.Texte, 11f, Style.TexteCase, TextAlignmentOptions.Top,
         -marge + 3f, 70f, celluleL - 6f, 30f);
      t.Nom.enableWordWrapping = true;
      t.Nom.maxVisibleLines = 2;
      F.Montrer(t.Pastille, false); F.Montrer(t.PastilleBord, false); F.Montrer(t.PastilleCroix, false);
      F.Montrer(t.Cadenas, false); F.Montrer(r, false);
      return t;
   }

   /// <summary>
   /// Blacklist panel: title with mirrored ornaments, count line, masked row list with its
   /// scrollbar, empty-state text, the four option checkboxes and the clear-all button.
   /// </summary>
   private static void ConstruireListe()
   {
      const float X = Style.DX;
      const float Y = Style.DY;
      F.Img(fenetre, "liste_fond", S("panneau"), X, Y, Style.DL, Style.DH, Color.white, true);
      (titreListe, titreListeOmbre) = F.TxtOmbre(fenetre, "liste_titre", "", Role.Titre, 24f, Style.Texte,
         TextAlignmentOptions.Center, X + 70f, Y + 12f, 188f, 36f, 0.85f);
      titreListe.characterSpacing = 12f;
      titreListeOmbre.characterSpacing = 12f;
      // A negative x scale mirrors the ornament so the two sides face the title.
      F.ImgCentre(fenetre, "liste_orn_g", S("ornement"), X + 16f + 35f, Y + 31f, 70f, 6f, Style.A(Color.white, 0.9f)).rectTransform.localScale = new Vector3(-1f, 1f, 1f);
      F.ImgCentre(fenetre, "liste_orn_d", S("ornement"), X + Style.DL - 16f - 35f, Y + 31f, 70f, 6f, Style.A(Color.white, 0.9f));
      compteListe = F.Txt(fenetre, "liste_compte", "", Role.Texte, 12f, Style.Texte2, TextAlignmentOptions.Center,
         X + 8f, Y + 46f, 312f, 18f);
      F.Img(fenetre, "liste_sep", S("separateur_rouge"), X + 20f, Y + 64f, 288f, 12f, Color.white);

      // La liste noire suit indépendamment sa propre vitesse de défilement.
      vueListeX = X + 12f; vueListeY = Y + Style.ListeY;
      vueListeL = 290f; vueListeH = 340f;
      vueListe = F.Noeud(fenetre, "liste_vue");
      F.Placer(vueListe, vueListeX, vueListeY, vueListeL, vueListeH);
      vueListe.gameObject.AddComponent<RectMask2D>().softness = new Vector2Int(0, 12);
      {
         // As with the grid, one extra pooled row covers partial rows at both edges while
         // scrolling.
         var n = (int)Math.Ceiling(vueListeH / Style.LigneH) + 1;
         for (var i = 0; i < n; i++) lignes.Add(CreerLigne(i));
      }
      defListe.Vue = vueListeH;

      pisteListeX = X + Style.DL - 22f;
      // The track is inset 4 units at the top and bottom of the list view.
      pisteListeY = vueListeY + 4f; pisteListeH = vueListeH - 8f;
      pisteListe = F.Img(fenetre, "liste_piste", S("barre_defil"), pisteListeX, pisteListeY, 10f, pisteListeH, Style.A(Color.white, 0.9f), true);
      poigneeListe = F.Img(fenetre, "liste_poignee", S("poignee"), pisteListeX, pisteListeY, 10f, 80f, Color.white, true);

      videListeIcone = F.ImgCentre(fenetre, "liste_vide_icone", S("jeter"),
         X + 164f, vueListeY + 70f, 30f, 34f, Style.A(Style.Texte3, 0.6f));
      videListe = F.Txt(fenetre, "liste_vide", "", Role.Texte, 13f, Style.Texte3, TextAlignmentOptions.Top,
         X + 20f, vueListeY + 98f, 288f, 70f);
      videListe.enableWordWrapping = true;
      videListe.fontStyle = FontStyles.Italic;

      // Options : cases à cocher.
      for (var k = 0; k < NbOptions; k++)
      {
         var y = OptionY(k);
         optionsCase[k] = F.Img(fenetre, "option_case" + k, S("case_vide"), X + 18f, y + 1f, 20f, 20f, Color.white);
         optionsTexte[k] = F.Txt(fenetre, "option_texte" + k, "", Role.Texte, 12f, Style.Texte2,
            TextAlignmentOptions.Left, X + 46f, y, 268f, 22f);
      }
      // Bouton « Tout retirer ».
      {
         // The clear-all button sits 50 units above the panel's bottom edge. Its glow overhangs it
         // by 14 on each side.
         var x = X + 66f; var y = Y + Style.DH - 50f;
         viderLueur = F.Img(fenetre, "vider_lueur", S("lueur"), x - 14f, y - 14f, 196f + 28f, 36f + 28f, Style.Transparent, true);
         viderFond = F.Img(fenetre, "vider_fond", S("bouton"), x, y, 196f, 36f, Color.white, true);
         viderTexte = F.Txt(fenetre, "vider_texte", "", Role.Texte, 14f, Style.TexteCase, TextAlignmentOptions.Center,
            x, y, 196f, 36f);
      }
   }

   /// <summary>
   /// Creates one hidden list row. The name and subtitle leave 34 units on the right free for the
   /// remove cross.
   /// </summary>
   private static LigneUi CreerLigne(int i)
   {
      var r = F.Noeud(vueListe, "ligne" + i);
      F.Placer(r, 0f, 0f, vueListeL, Style.LigneH);
      var l = new LigneUi { Racine = r };
      l.Survol = F.Img(r, "survol", S("ligne_survol"), 0f, 2f, vueListeL, 44f, Style.Transparent, true);
      l.Fond = F.Img(r, "fond", S("case_fond"), 8f, 6f, 36f, 36f, Color.white, true);
      l.Icone = F.ImgCentre(r, "icone", null, 26f, 24f, 30f, 30f, Color.white);
      l.Icone.preserveAspect = true;
      l.Nom = F.Txt(r, "nom", "", Role.Texte, 14f, Style.Texte, TextAlignmentOptions.Left, 54f, 5f, vueListeL - 54f - 34f, 20f);
      l.Sous = F.Txt(r, "sous", "", Role.Texte, 11f, Style.Texte3, TextAlignmentOptions.Left, 54f, 25f, vueListeL - 54f - 34f, 16f);
      l.Retirer = F.ImgCentre(r, "retirer", S("croix"), vueListeL - 18f, 24f, 13f, 13f, Style.Transparent);
      F.Montrer(r, false);
      return l;
   }

   /// <summary>
   /// Footer: the on/off switch with glow, the two key-binding buttons with label and help text,
   /// and the delay slider.
   /// </summary>
   private static void ConstruirePied()
   {
      const float Y = Style.PiedY;
      const float X = Style.InterX;
      var y = Y + 10f;
      interLueur = F.Img(fenetre, "inter_lueur", S("lueur"), X - 22f, y - 22f, Style.InterL + 44f, Style.InterH + 44f, Style.Transparent, true);
      interFond = F.Img(fenetre, "inter_fond", S("bouton"), X, y, Style.InterL, Style.InterH, Color.white, true);
      interIcone = F.ImgCentre(fenetre, "inter_icone", S("jeter"), X + 30f, y + Style.InterH / 2f, 20f, 23f, Style.Acier);
      interTitre = F.Txt(fenetre, "inter_titre", "", Role.Gras, 16f, Style.Texte, TextAlignmentOptions.Left,
         X + 54f, y + 8f, 266f, 22f);
      interTitre.characterSpacing = 6f;
      interSous = F.Txt(fenetre, "inter_sous", "", Role.Texte, 11f, Style.Texte2, TextAlignmentOptions.Left,
         X + 54f, y + 30f, 266f, 18f);

      for (var k = 0; k < 2; k++)
      {
         // Key 0 is the menu key and key 1 the activate key, the same indices Trouver uses.
         var x = k == 0 ? Style.Touche1X : Style.Touche2X;
         var t = touchesUi[k];
         t.Libelle = F.Txt(fenetre, "touche_libelle" + k, "", Role.Texte, 12f, Style.Texte2, TextAlignmentOptions.Center,
            x - 30f, Y, 210f, 18f);
         t.Lueur = F.Img(fenetre, "touche_lueur" + k, S("lueur"), x - 16f, Y + 20f - 16f,
            Style.ToucheL + 32f, Style.ToucheH + 32f, Style.Transparent, true);
         t.Fond = F.Img(fenetre, "touche_fond" + k, S("bouton"), x, Y + 20f, Style.ToucheL, Style.ToucheH, Color.white, true);
         t.Valeur = F.Txt(fenetre, "touche_valeur" + k, "", Role.Gras, 17f, Style.Texte, TextAlignmentOptions.Center,
            x + 4f, Y + 20f, 142f, Style.ToucheH);
         t.Aide = F.Txt(fenetre, "touche_aide" + k, "", Role.Texte, 11f, Style.Texte3, TextAlignmentOptions.Top,
            x - 40f, Y + 64f, 230f, 32f);
         t.Aide.enableWordWrapping = true;
      }

      delaiLibelle = F.Txt(fenetre, "delai_libelle", "", Role.Texte, 12f, Style.Texte2, TextAlignmentOptions.Left,
         Style.CurseurX, Y, Style.CurseurL - 70f, 18f);
      delaiValeur = F.Txt(fenetre, "delai_valeur", "", Role.Gras, 13f, Style.Texte, TextAlignmentOptions.Right,
         Style.CurseurX + Style.CurseurL - 110f, Y, 110f, 18f);
      delaiPiste = F.Img(fenetre, "delai_piste", S("curseur_piste"), Style.CurseurX - 4f,
         Y + 26f, Style.CurseurL + 8f, 16f, Color.white, true);
      delaiRempli = F.Img(fenetre, "delai_rempli", S("curseur_rempli"), Style.CurseurX, Y + 29f, 10f, 10f, Style.C(210, 40, 44, 1f), true);
      delaiPoignee = F.ImgCentre(fenetre, "delai_poignee", S("curseur_poignee"), Style.CurseurX, Y + 34f,
         24f, 24f, Color.white);
   }

   /// <summary>
   /// Tooltip under the canvas root, not the window, so MajBulle positions it in canvas units by
   /// adding fenX and fenY. Its default size is 292 × 106.
   /// </summary>
   private static void ConstruireBulle()
   {
      bulle = F.Noeud(racine, "bulle");
      F.Placer(bulle, 0f, 0f, 292f, 106f);
      bulleFond = F.Habiller(bulle, S("bulle"), Style.A(Color.white, 0.97f), true);
      const float X = 14f;
      bulleNom = F.Txt(bulle, "nom", "", Role.Gras, 15f, Style.C(240, 234, 224, 1f), TextAlignmentOptions.TopLeft, X, 10f, 264f, 22f);
      bulleCat = F.Txt(bulle, "categorie", "", Role.Texte, 12f, Style.Texte2, TextAlignmentOptions.TopLeft, X, 33f, 264f, 18f);
      bulleTrait = F.Img(bulle, "trait", Textures.Blanc, 12f, 55f, 268f, 1f, Style.C(70, 90, 110, 1f));
      bulleAction = F.Txt(bulle, "action", "", Role.Texte, 12f, Style.C(198, 192, 204, 1f), TextAlignmentOptions.TopLeft, X, 61f, 264f, 18f);
      bulleNote = F.Txt(bulle, "note", "", Role.Texte, 11f, Style.Or, TextAlignmentOptions.TopLeft, X, 80f, 264f, 16f);
      bulleInterne = F.Txt(bulle, "interne", "", Role.Texte, 10f, Style.Texte3, TextAlignmentOptions.TopLeft, X, 82f, 264f, 16f);
      F.Montrer(bulle, false);
   }

   /// <summary>
   /// Applies the current language to the static texts and lays out the tabs again. It can run
   /// before construction and then returns early. Clearing the caches forces grid, list and tooltip
   /// texts to be rebuilt in the new language.
   /// </summary>
   public static void AppliquerLangue()
   {
      if (!construit && fenetre == null) return;
      F.Texte(sousTitre, Langue.T("sous_titre"));
      F.Texte(txtIndice, Langue.T("recherche"));
      F.Texte(titreListe, Langue.T("liste_titre"));
      F.Texte(titreListeOmbre, Langue.T("liste_titre"));
      F.Texte(videListe, Langue.T("liste_vide"));
      string[] options = { "option_barre", "option_notifs", "option_pastille", "option_sons" };
      for (var k = 0; k < NbOptions; k++) F.Texte(optionsTexte[k], Langue.T(options[k]));
      F.Texte(touchesUi[0].Libelle, Langue.T("touche_menu"));
      F.Texte(touchesUi[1].Libelle, Langue.T("touche_activer"));
      F.Texte(delaiLibelle, Langue.T("delai"));
      foreach (var o in ongletsUi) F.Texte(o.Texte, Textes.NomOnglet(o.Onglet));
      DisposerOnglets();
      bulleGuid = int.MinValue;
      cleFiltre = "";
      versionListe = -1;
   }

   private static void Filtrer()
   {
      var cle = recherche + "\u0001" + (int)onglet + "\u0001" + CatalogueJeu.Version + "\u0001" +
                (onglet == Onglet.ListeNoire ? Noyau.Liste.Version : -1) + "\u0001" + Langue.Version;
      if (cle == cleFiltre) return;
      cleFiltre = cle;
      Filtre.Appliquer(CatalogueJeu.Objets, recherche, onglet, Noyau.Liste.Contient, resultats);
      // Content height is the number of result rows times the cell height, plus 8 units of
      // padding.
      defGrille.Contenu = Grille.Lignes(resultats.Count, colonnes) * Style.CelluleH + 8f;
      defGrille.Vue = vueGrilleH;
      // A change of search text jumps to the top. Other changes keep the current target, which the
      // new content height may clamp.
      if (recherche != derniereRecherche) { derniereRecherche = recherche; defGrille.Aller(0f, true); }
      else defGrille.Aller(defGrille.Cible, false);
      // Unbinding every tile makes MajGrille reload icons and names for the new results.
      foreach (var t in tuiles) t.Guid = int.MinValue;
   }

   // =================================================================== affichage

   private static void MajEntete(double t)
   {
      // The title glow pulses red while the mod is active and dims to a faint grey pulse
      // otherwise.
      var actif = Reglages.Actif;
      var p = Anim.Pouls(t, 4.0);
      F.Couleur(titreLueur, actif ? Style.A(Style.Rouge, 0.26f + 0.12f * p) : Style.A(Style.C(120, 130, 150, 1f), 0.10f + 0.04f * p));
      var survole = zone == Zone.Fermer;
      F.Couleur(fermer, survole ? Style.RougeVif : Style.Acier);
      F.Echelle(fermer.rectTransform, survole ? 1.12f : 1f);
   }

   /// <summary>
   /// Updates the search text, hint, caret, result count and clear button.
   /// </summary>
   private static void MajRecherche(double t)
   {
      F.Texte(txtRecherche, recherche);
      F.Montrer(txtIndice, recherche.Length == 0);
      // Curseur de saisie après le texte.
      var largeur = recherche.Length == 0 ? 0f : F.Largeur(txtRecherche, recherche);
      // The caret follows the text width, capped at the 566-unit text box. 84 is the box's left
      // edge in window coordinates.
      var x = 84f + Math.Min(largeur, 566f) + 1f;
      F.Position(curseur.rectTransform, x, 108f);
      // The caret shows for 60% of each cycle lasting 1 / 1.6 = 0.625 s, and is hidden while a key
      // is being captured.
      var clignote = Ouvert && capture < 0 && (t * 1.6 % 1.0) < 0.6;
      F.Montrer(curseur, clignote);

      // While the catalogue is still loading, the count shows the reading progress as a
      // percentage.
      var texteCompte = !CatalogueJeu.Pret
         ? Langue.T("lecture_court", (int)(CatalogueJeu.Progression * 100f))
         : Langue.P("n_objets", resultats.Count);
      F.Texte(txtCompte, texteCompte);
      F.Montrer(effacer, recherche.Length > 0);
      F.Couleur(effacer, zone == Zone.EffacerRecherche ? Style.RougeVif : Style.Acier);
      F.Couleur(loupe, recherche.Length > 0 ? Style.Texte : Style.Acier);
   }

   /// <summary>
   /// Per tab, the hover level eases toward the hover state. It sets background opacity, text
   /// colour and underline. The blacklist tab keeps a red icon and shows the list count in its
   /// label.
   /// </summary>
   private static void MajOnglets(double t, float dt)
   {
      foreach (var o in ongletsUi)
      {
         var actif = o.Onglet == onglet;
         var survole = zone == Zone.Onglet && zoneIndex == (int)o.Onglet;
         o.Survol = Anim.Approcher(o.Survol, survole ? 1f : 0f, 16f, dt);
         F.Couleur(o.Fond, Style.A(Color.white, actif ? 0.85f : 0.40f * o.Survol));
         F.Montrer(o.Souligne, actif);
         var couleur = actif ? Style.Texte : Color.Lerp(Style.Texte2, Style.Texte, o.Survol * 0.7f);
         F.Couleur(o.Texte, couleur);
         if (o.Icone != null)
         {
            var couleurIcone = o.Onglet == Onglet.ListeNoire
               ? (actif || survole ? Style.RougeVif : Style.C(200, 70, 70, 1f))
               : couleur;
            F.Couleur(o.Icone, couleurIcone);
         }
         if (o.Onglet == Onglet.ListeNoire)
            F.Texte(o.Texte, Noyau.Liste.Count > 0
               ? Langue.T("onglet_liste_n", Noyau.Liste.Count)
               : Langue.T("onglet_liste"));
      }
   }

   /// <summary>
   /// Binds the visible slice of results to the tile pool and updates hover, toggle bounce,
   /// membership glow, badge and colours. It also places the grid scrollbar.
   /// </summary>
   private static void MajGrille(double t, float dt)
   {
      defGrille.Vue = vueGrilleH;
      defGrille.Avancer(dt);
      // Message priority: loading progress first. Then, for no results, a no-match text when
      // searching, an empty-list text on the blacklist tab, or an empty-category text.
      var message = "";
      if (!CatalogueJeu.Pret) message = Langue.T("lecture", (int)(CatalogueJeu.Progression * 100f));
      else if (resultats.Count == 0)
      {
         if (recherche.Length > 0) message = Langue.T("aucun_resultat", recherche);
         else if (onglet == Onglet.ListeNoire) message = Langue.T("onglet_liste_vide");
         else message = Langue.T("categorie_vide");
      }
      F.Texte(messageGrille, message);
      F.Montrer(messageGrille, message.Length > 0);

      var total = CatalogueJeu.Pret ? resultats.Count : 0;
      var nbLignes = Grille.Lignes(total, colonnes);
      // Grille.LignesVisibles returns the first result row in view and how many rows are visible
      // at the current scroll position.
      var (ligne, nbVisibles) = Grille.LignesVisibles(defGrille.Position, vueGrilleH, Style.CelluleH, 0f, nbLignes);
      for (var k = 0; k < tuiles.Count; k++)
      {
         var tuile = tuiles[k];
         // Pool tile k shows result row ligne + k / colonnes, column k % colonnes. Example: 6
         // columns and first visible row 3 put tile 8 on row 4, column 2, result 26.
         var ligneReelle = ligne + k / colonnes;
         var colonne = k % colonnes;
         var i = ligneReelle * colonnes + colonne;
         // Tiles past the visible rows or past the last result are hidden.
         if (k / colonnes >= nbVisibles || i >= total) { F.Montrer(tuile.Racine, false); continue; }
         F.Montrer(tuile.Racine, true);
         var o = resultats[i];
         var centreX = colonne * celluleL + celluleL / 2f;
         // Tile centre y: row top, plus 6 units of padding, plus half the 64-unit tile frame (32),
         // minus the scroll.
         var y = ligneReelle * Style.CelluleH + 6f + 32f - defGrille.Position;
         F.Position(tuile.Racine, centreX, y);
         // Icon, name and lock are reloaded only when the tile gets a different item.
         if (tuile.Guid != o.Guid)
         {
            tuile.Guid = o.Guid;
            var icone = CatalogueJeu.Icone(o.Guid);
            if (tuile.Icone != null) tuile.Icone.sprite = icone;
            F.Montrer(tuile.Icone, icone != null);
            F.Texte(tuile.Nom, o.Nom);
            F.Montrer(tuile.Cadenas, !o.Jetable);
         }
         var dedans = Noyau.Liste.Contient(o.Guid);
         var survole = zone == Zone.Case && zoneIndex == i;
         tuile.Survol = Anim.Approcher(tuile.Survol, survole ? 1f : 0f, 18f, dt);
         // Impulsion brève à chaque bascule, propre à ce GUID.
         var rebond = 1f;
         // With no recorded toggle, ecoule is 99, so neither the bounce nor the flash applies.
         var ecoule = impulsions.TryGetValue(o.Guid, out var debutImpulsion) ? t - debutImpulsion : 99.0;
         // During the 0.4 s after a toggle, the tile scale goes from 0.9 back to 1 along
         // Anim.SortieDos.
         if (ecoule < 0.4)
            rebond = 0.9f + 0.1f * Anim.SortieDos((float)(ecoule / 0.4));
         F.Echelle(tuile.Racine, (1f + 0.06f * tuile.Survol) * rebond);
         if (dedans)
         {
            // Listed items pulse with a phase taken from the low three bits of the GUID, so
            // neighbouring tiles are not in sync. In the 0.6 s after a toggle the glow stays at
            // least as bright as a fading flash and shrinks from 1.3 to 1.
            var phase = (o.Guid & 7) * 0.33f;
            var alpha = 0.55f + 0.32f * Anim.Pouls(t + phase, 2.6);
            if (ecoule < 0.6) alpha = Math.Max(alpha, 1f - (float)(ecoule / 0.6) * 0.3f);
            F.Couleur(tuile.Lueur, Style.A(Color.white, alpha));
            F.Echelle(tuile.Lueur.rectTransform, ecoule < 0.6 ? 1.3f - 0.3f * Anim.SortieCubique((float)(ecoule / 0.6)) : 1f);
         }
         else F.Couleur(tuile.Lueur, Style.Transparent);
         // The frame sprite is swapped only when the eased hover crosses 0.5, not every frame.
         var cadreSurvol = tuile.Survol > 0.5f;
         if (cadreSurvol != tuile.CadreSurvol && tuile.Cadre != null)
         {
            tuile.CadreSurvol = cadreSurvol;
            tuile.Cadre.sprite = S(cadreSurvol ? "case_cadre_survol" : "case_cadre");
         }
         F.Couleur(tuile.Cadre, cadreSurvol ? Color.white : dedans ? Style.C(255, 92, 88, 1f) : Color.white);
         // Items that cannot be thrown get a grey, half-transparent icon.
         F.Couleur(tuile.Icone, o.Jetable ? Color.white : Style.C(150, 150, 150, 0.55f));
         F.Couleur(tuile.Fond, dedans ? Style.C(255, 200, 196, 0.95f) : Style.A(Color.white, 0.95f));
         F.Montrer(tuile.Pastille, dedans); F.Montrer(tuile.PastilleBord, dedans); F.Montrer(tuile.PastilleCroix, dedans);
         var couleurNom = dedans ? Style.RougeNom : (o.Jetable ? Style.TexteCase : Style.Texte3);
         if (survole) couleurNom = dedans ? Style.C(255, 170, 160, 1f) : Style.Texte;
         F.Couleur(tuile.Nom, couleurNom);
      }

      // The scrollbar is shown only when there is content to scroll and at least one result.
      var utile = defGrille.Utile && total > 0;
      F.Montrer(pisteGrille, utile);
      F.Montrer(poigneeGrille, utile);
      if (utile)
      {
         var (decalage, hauteur) = defGrille.Poignee(pisteGrilleH, 44f);
         F.Position(poigneeGrille.rectTransform, pisteGrilleX, pisteGrilleY + decalage);
         F.Taille(poigneeGrille.rectTransform, Style.BarreL, hauteur);
         var glisse = zone == Zone.PoigneeGrille || glisserGrille;
         F.Couleur(poigneeGrille, glisse ? Style.C(200, 225, 255, 1f) : Color.white);
      }
   }

   /// <summary>
   /// Reloads the ordered entries when the list or catalogue version changes. It then places the
   /// visible rows and writes each row's status, followed by the checkboxes and the clear-all
   /// button.
   /// </summary>
   private static void MajListe(double t, float dt)
   {
      // Both versions are packed into one number, for example list version 5 and catalogue version
      // 1234 give 5234.
      var v = Noyau.Liste.Version * 1000 + CatalogueJeu.Version % 1000;
      // The row pool is unbound after a reload so icons are refetched.
      if (versionListe != v) { versionListe = v; entrees = Noyau.Liste.Ordonnees(); defListe.Contenu = entrees.Count * Style.LigneH + 4f; defListe.Aller(defListe.Cible, false); foreach (var l in lignes) l.Guid = int.MinValue; }
      defListe.Vue = vueListeH;
      defListe.Avancer(dt);

      var jetes = Noyau.TotalJetes;
      var compte = entrees.Count == 0 ? Langue.T("liste_aucun") : Langue.P("n_objets", entrees.Count);
      // The count line adds the total thrown so far when that total is positive.
      if (jetes > 0) compte += "  ·  " + Langue.P("n_jetes", jetes);
      F.Texte(compteListe, compte);

      // The first entry shown is floor(scroll / LigneH). Pool row k shows the entry k after it,
      // placed at entry index times LigneH minus the scroll.
      var premiere = Math.Max(0, (int)Math.Floor(defListe.Position / Style.LigneH));
      for (var k = 0; k < lignes.Count; k++)
      {
         var l = lignes[k];
         var i = premiere + k;
         if (i >= entrees.Count) { F.Montrer(l.Racine, false); continue; }
         F.Montrer(l.Racine, true);
         var e = entrees[i];
         F.Position(l.Racine, 0f, i * Style.LigneH - defListe.Position);
         if (l.Guid != e.Guid)
         {
            l.Guid = e.Guid;
            var icone = CatalogueJeu.Icone(e.Guid);
            if (l.Icone != null) l.Icone.sprite = icone;
            F.Montrer(l.Icone, icone != null);
         }
         var o = CatalogueJeu.Trouver(e.Guid);
         // Name fallback: catalogue name, then the stored name, then the stored internal name.
         F.Texte(l.Nom, o?.Nom ?? (e.Nom.Length > 0 ? e.Nom : e.Interne));
         string sous; Color couleurSous;
         // Subtitle priority: cannot be thrown (with reason), then times thrown this session, then
         // paused by the scheduler, then not thrown yet.
         if (o != null && !o.Jetable)
         {
            sous = Langue.T("non_jetable", Langue.T(o.RaisonNonJetable));
            couleurSous = Style.Orange;
         }
         else if (Noyau.JetesSession.TryGetValue(e.Guid, out var nbSession) && nbSession > 0)
         {
            sous = Langue.T("jete_fois", Langue.Nombre(nbSession));
            couleurSous = Style.C(205, 96, 90, 1f);
         }
         else if (Noyau.Ordo.EnPause(e.Guid, t))
         {
            sous = Langue.T("en_pause");
            couleurSous = Style.Orange;
         }
         else
         {
            sous = Langue.T("pas_encore");
            couleurSous = Style.Texte3;
         }
         F.Texte(l.Sous, sous);
         F.Couleur(l.Sous, couleurSous);
         // The whole row highlights when the row or its remove cross is hovered. The cross turns
         // bright red and grows only under the pointer.
         var survole = (zone == Zone.Liste || zone == Zone.RetirerListe) && zoneIndex == i;
         l.AnimSurvol = Anim.Approcher(l.AnimSurvol, survole ? 1f : 0f, 16f, dt);
         F.Couleur(l.Survol, Style.A(Color.white, l.AnimSurvol));
         F.Couleur(l.Retirer, zone == Zone.RetirerListe && zoneIndex == i ? Style.RougeVif : Style.A(Style.Acier, l.AnimSurvol));
         F.Echelle(l.Retirer.rectTransform, zone == Zone.RetirerListe && zoneIndex == i ? 1.2f : 1f);
      }
      var vide = entrees.Count == 0;
      F.Montrer(videListe, vide); F.Montrer(videListeIcone, vide);

      // La piste n'apparaît que lorsque le défilement s'applique.
      var utile = defListe.Utile;
      F.Montrer(pisteListe, utile);
      F.Montrer(poigneeListe, utile);
      if (utile)
      {
         var (decalage, hauteur) = defListe.Poignee(pisteListeH, 44f);
         F.Position(poigneeListe.rectTransform, pisteListeX, pisteListeY + decalage);
         F.Taille(poigneeListe.rectTransform, 10f, hauteur);
      }

      // Checkbox states in the same order as the option indices.
      var cases = new[] { Reglages.ProtegerBarre, Reglages.Notifications, Reglages.Pastille, Reglages.Sons };
      for (var k = 0; k < NbOptions; k++)
      {
         var img = optionsCase[k];
         var cible = S(cases[k] ? "coche" : "case_vide");
         if (img != null && img.sprite != cible) img.sprite = cible;
         var survole = zone == Zone.Option && zoneIndex == k;
         F.Couleur(optionsTexte[k], survole ? Style.Texte : Style.Texte2);
      }
      // The button reads "confirm" in red for 3 seconds after the first click, but only while the
      // list is not empty.
      var confirme = t - confirmerVider < 3.0 && Noyau.Liste.Count > 0;
      var prepare = zone == Zone.ToutRetirer && Noyau.Liste.Count > 0;
      var spriteVider = S(confirme ? "bouton_rouge" : "bouton");
      if (viderFond != null && viderFond.sprite != spriteVider) viderFond.sprite = spriteVider;
      // On an empty list the button is drawn faded and its text greyed.
      F.Couleur(viderFond, Noyau.Liste.Count == 0 ? Style.A(Color.white, 0.45f) : Color.white);
      F.Texte(viderTexte, confirme ? Langue.T("confirmer") : Langue.T("tout_retirer"));
      F.Couleur(viderTexte, Noyau.Liste.Count == 0 ? Style.Texte3 : (confirme ? Style.C(255, 236, 230, 1f) : Style.TexteCase));
      F.Couleur(viderLueur, confirme ? Style.A(Style.Rouge, 0.45f) : prepare ? Style.A(Style.AcierClair, 0.35f) : Style.Transparent);
   }

   /// <summary>
   /// Updates the on/off switch, the two key buttons (normal, capturing, conflict or just rebound)
   /// and the delay slider.
   /// </summary>
   private static void MajPied(double t, float dt)
   {
      var actif = Reglages.Actif;
      var survole = zone == Zone.Interrupteur;
      var spriteInter = S(actif ? "bouton_rouge" : "bouton");
      if (interFond != null && interFond.sprite != spriteInter) interFond.sprite = spriteInter;
      F.Texte(interTitre, Langue.T(actif ? "exil_active" : "exil_desactive"));
      F.Couleur(interTitre, actif ? Style.C(255, 244, 238, 1f) : Style.Texte);
      F.Texte(interSous, actif ? Langue.T(Noyau.Liste.Count == 0 ? "sous_actif_vide" : "sous_actif")
                               : Langue.T("sous_inactif", Reglages.ToucheActiver.Afficher(Entrees.NomLocal)));
      F.Couleur(interSous, actif ? Style.C(236, 200, 196, 1f) : Style.Texte2);
      F.Couleur(interIcone, actif ? Style.C(255, 236, 230, 1f) : Style.Acier);
      // When active, the switch glow pulses red, with an extra 0.15 alpha under the pointer. When
      // inactive it shows only a faint steel glow on hover.
      var pouls = Anim.Pouls(t, 2.2);
      var couleurLueur = actif ? Style.A(Style.C(230, 40, 40, 1f), 0.35f + 0.22f * pouls + (survole ? 0.15f : 0f))
                               : survole ? Style.A(Style.AcierClair, 0.32f) : Style.Transparent;
      F.Couleur(interLueur, couleurLueur);

      for (var k = 0; k < 2; k++)
      {
         var raccourci = k == 0 ? Reglages.ToucheMenu : Reglages.ToucheActiver;
         var t2 = touchesUi[k];
         var cap = capture == k;
         var survoleT = zone == Zone.Touche && zoneIndex == k;
         t2.Survol = Anim.Approcher(t2.Survol, survoleT ? 1f : 0f, 16f, dt);
         var spriteT = S(cap ? "bouton_rouge" : "bouton");
         if (t2.Fond != null && t2.Fond.sprite != spriteT) t2.Fond.sprite = spriteT;
         // While capturing, the button turns red with a smaller prompt. The help line shows a
         // refusal message until it expires, and the cancel hint after that.
         if (cap)
         {
            F.Texte(t2.Valeur, Langue.T("appuie_touche"));
            if (t2.Valeur != null && t2.Valeur.fontSize != 12f) t2.Valeur.fontSize = 12f;
            F.Couleur(t2.Valeur, Style.C(255, 236, 230, 1f));
            var avecMessage = captureMessage.Length > 0 && t < captureMessageFin;
            F.Texte(t2.Aide, avecMessage ? captureMessage : Langue.T("annuler_capture"));
            F.Couleur(t2.Aide, avecMessage ? Style.Orange : Style.Texte2);
            F.Couleur(t2.Lueur, Style.A(Style.C(230, 40, 40, 1f), 0.3f + 0.35f * Anim.Pouls(t, 1.1)));
         }
         else
         {
            F.Texte(t2.Valeur, raccourci.Afficher(Entrees.NomLocal));
            if (t2.Valeur != null && t2.Valeur.fontSize != 17f) t2.Valeur.fontSize = 17f;
            F.Couleur(t2.Valeur, Style.Texte);
            var conflit = conflits[k];
            // A clash with a game binding takes priority over the hover help and is shown in
            // orange.
            F.Texte(t2.Aide, conflit != null ? Langue.T("conflit_jeu", conflit)
                                             : (survoleT ? Langue.T("aide_touches").Replace("\n", " ") : ""));
            F.Couleur(t2.Aide, conflit != null ? Style.Orange : Style.Texte3);
            // For 0.8 s after a rebinding, a gold glow fades from 0.6 alpha to 0. After that the
            // glow follows hover.
            var flash = t - flashTouche[k];
            var lueurTouche = flash < 0.8 ? Style.A(Style.Or, 0.6f * (1f - (float)(flash / 0.8)))
                                          : Style.A(Style.AcierClair, 0.3f * t2.Survol);
            F.Couleur(t2.Lueur, lueurTouche);
         }
         F.Couleur(t2.Libelle, survoleT || cap ? Style.Texte : Style.Texte2);
      }

      // The handle sits at the delay's fraction of the track, clamped to the track's ends.
      var prop = Math.Clamp(Reglages.Delai / Style.DelaiMax, 0f, 1f);
      var poigneeX = Style.CurseurX + prop * Style.CurseurL;
      F.Texte(delaiValeur, Textes.Delai(Reglages.Delai));
      // A delay of 0 is shown in red.
      F.Couleur(delaiValeur, Reglages.Delai <= 0.001f ? Style.C(255, 120, 110, 1f) : Style.Texte);
      var surDelai = zone == Zone.Delai || glisserDelai;
      F.Couleur(delaiLibelle, surDelai ? Style.Texte : Style.Texte2);
      // The red fill runs from the track start to the handle. It is kept at least 0.1 wide and
      // hidden when shorter than 4 units.
      F.Taille(delaiRempli.rectTransform, Math.Max(0.1f, poigneeX - Style.CurseurX), 10f);
      F.Montrer(delaiRempli, poigneeX - Style.CurseurX > 4f);
      // 746 is the handle's centre line inside the footer.
      F.Position(delaiPoignee.rectTransform, poigneeX, 746f);
      var spritePoignee = S(surDelai ? "curseur_poignee_survol" : "curseur_poignee");
      if (delaiPoignee != null && delaiPoignee.sprite != spritePoignee) delaiPoignee.sprite = spritePoignee;
      F.Echelle(delaiPoignee.rectTransform, glisserDelai ? 1.15f : (surDelai ? 1.08f : 1f));
   }

   /// <summary>Bulle d'aide, ancrée près de la souris.</summary>
   private static void MajBulle(double t)
   {
      // The tooltip is shown only over a valid grid cell once the window is almost fully open.
      // Otherwise it is hidden and its cache cleared.
      if (zone != Zone.Case || zoneIndex < 0 || zoneIndex >= resultats.Count || anim < 0.95f)
      { F.Montrer(bulle, false); bulleGuid = int.MinValue; return; }
      var o = resultats[zoneIndex];
      var dedans = Noyau.Liste.Contient(o.Guid);
      // Texts are rebuilt only when the hovered item or its membership changes.
      if (bulleGuid != o.Guid || bulleListe != dedans)
      {
         bulleGuid = o.Guid; bulleListe = dedans;
         F.Texte(bulleNom, o.Nom);
         // The category line adds the stack size when an item stacks beyond one.
         F.Texte(bulleCat, Textes.NomCategorie(o.Categorie) +
                 (o.PileMax > 1 ? "  ·  " + Langue.T("pile_de", Langue.Nombre(o.PileMax)) : ""));
         // Action line: cannot be thrown (only for items not on the list), then already on the
         // list, then click to add.
         if (!o.Jetable && !dedans)
         {
            F.Texte(bulleAction, Langue.T("bulle_non_jetable", Langue.T(o.RaisonNonJetable)));
            F.Couleur(bulleAction, Style.Orange);
         }
         else if (dedans)
         {
            F.Texte(bulleAction, Langue.T("bulle_dans_liste"));
            F.Couleur(bulleAction, Style.RougeNom);
         }
         else
         {
            F.Texte(bulleAction, Langue.T("bulle_ajouter"));
            F.Couleur(bulleAction, Style.C(198, 192, 204, 1f));
         }
         // Equipment gets an extra note. The internal name moves down to y = 100 and the tooltip
         // grows from 106 to 124 units tall.
         var porte = o.Categorie == Categorie.Equipement;
         F.Texte(bulleNote, porte ? Langue.T("bulle_porte") : "");
         F.Montrer(bulleNote, porte);
         F.Texte(bulleInterne, o.Interne);
         F.Position(bulleInterne.rectTransform, 14f, porte ? 100 : 82);
         F.Taille(bulle, 292f, porte ? 124 : 106);
      }
      var hauteur = bulle != null ? bulle.sizeDelta.y : 106f;
      // Placed 20 units right of and 22 below the pointer, in canvas units. If that would pass
      // within 8 units of the canvas's right or bottom edge, it flips to the pointer's left or
      // above it.
      var bx = fenX + sourisX + 20f;
      var by = fenY + sourisY + 22f;
      if (bx + 292f > largeurCanevas - 8f) bx = fenX + sourisX - 292f - 14f;
      if (by + hauteur > hauteurCanevas - 8f) by = fenY + sourisY - hauteur - 12f;
      F.Position(bulle, bx, by);
      F.Montrer(bulle, true);
   }

}
