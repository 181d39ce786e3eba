using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using Exil.Coeur;
using Exil.Interface;
using Exil.Jeu;
using UnityEngine;

namespace Exil
{
    /// <summary>Logique Exil (côté client, par Moteur MonoBehaviour).</summary>
    internal static class Noyau
    {
        public static ListeNoire Liste = new ListeNoire();          // démarrage dans Plugin.Load
        public static string CheminListe => Path.Combine(Paths.ConfigPath, "Exil", "liste_noire.json");

        public static readonly Ordonnanceur Ordo = new Ordonnanceur();
        /// <summary>
        /// Jets reads the inventory at most once per 0.033 s of real time, so at 144 fps only about
        /// one frame in five does the work.
        /// </summary>
        private const double PasLecture = 0.033;                    // ≈ 30 Hz, pas un Update
        public static long TotalJetes;

        /// <summary>Objets jetés depuis la connexion, clé = GUID de l'objet. Reset au redémarrage.</summary>
        public static readonly Dictionary<int, long> JetesSession = new Dictionary<int, long>();
        /// <summary>Date du dernier changement de liste non sauvegardé : évite d'écrire une version
        /// intermédiaire d'une rafale (quatre « tout » de suite).</summary>
        private static double changementListe = -1;
        /// <summary>Tampons RÉUTILISÉS à chaque passage : une image ne doit pas allouer.</summary>
        private static readonly List<Case> cases = new List<Case>();
        private static readonly List<int> aJeter = new List<int>();
        /// <summary>
        /// Starts at -1 so the first frame runs the world-change reset, unless Monde.Generation
        /// itself reads -1.
        /// </summary>
        private static int generationVue = -1;

        // ---------------------------------------------------------------
        // Chaque partie du passage d'image est isolée : une faute est comptée, loggée (une seule fois
        // par sorte) et on passe à la suite. Une partie qui tombe 120 fois de suite (≈ 4 s d'image)
        // est coupée pour la session.
        // ---------------------------------------------------------------
        private sealed class Partie
        {
            public int EchecsDeSuite, EchecsTotal;
            public bool Coupee;
            public readonly HashSet<string> Vus = new HashSet<string>(); // logger chaque sorte UNE fois
        }
        private static readonly Dictionary<string, Partie> parties = new Dictionary<string, Partie>();

        /// <summary>Empreinte du dernier état SAUVEGARDÉ de la liste : on n'écrit le fichier que quand il change.</summary>
        private static int versionEnregistree;
        private static double prochaineLecture;
        private static bool arrete;                                 // arrêt fait : plus rien ne touche le jeu

        /// <summary>Exécute une partie en la protégeant : le reste continue. Se coupe seule au bout de 120
        /// images d'affilée en échec ; le menu ferme ses panneaux pour ne pas rester bloqué.</summary>
        private static void Essayer(string nom, Action action)
        {
            if (!parties.TryGetValue(nom, out var p)) { p = new Partie(); parties[nom] = p; }
            if (p.Coupee) return;                                   // déjà coupée : plus jamais de log
            // A success clears only the consecutive count; EchecsTotal keeps growing for the whole
            // session.
            try { action(); p.EchecsDeSuite = 0; }
            catch (Exception ex)
            {
                p.EchecsDeSuite++; p.EchecsTotal++;
                string cle = ex.GetType().Name + ex.Message;
                // The key is type plus message, so a repeated fault is logged once. Each part logs
                // at most 20 distinct kinds; after that, failures are only counted.
                if (p.Vus.Count < 20 && p.Vus.Add(cle))
                    Plugin.Log_.LogWarning($"[{nom}] {ex.GetType().Name} : {ex.Message}\n{ex.StackTrace}");
                // 120 frames in a row is about 2 s at 60 fps, or 4 s at 30 fps.
                if (p.EchecsDeSuite >= 120)
                {
                    p.Coupee = true;
                    Plugin.Log_.LogError($"[{nom}] coupé pour la session après {p.EchecsDeSuite} échecs de suite.");
                    if (nom == "menu")                              // un panneau resté ouvert bloquerait tout
                    { try { Menu.FermerTout(); } catch { } try { Entrees.BloquerJeu(false); } catch { } }
                }
            }
        }

        /// <summary>Charge la liste sur disque (à part de la config car elle peut grossir).</summary>
        public static void ChargerListe()
        {
            Liste = ListeNoire.Charger(CheminListe, out string erreur);
            if (erreur != null)
                Plugin.Log_.LogWarning($"Liste noire illisible ({erreur}) : gardée à côté, nouvelle liste vide.");
            // Marking the loaded version as saved keeps the load itself from triggering a write.
            versionEnregistree = Liste.Version;
            CatalogueJeu.ChargerVus();                 // les objets repérés une fois restent « vus » même hors liste
        }

        /// <summary>Un passage d'image (appelé par le Moteur), isolé partie par partie : une erreur n'éteint
        /// ni le jet ni le menu. L'ORDRE compte : observer -> choisir -> jeter, pour ne JAMAIS jeter
        /// un objet qui vient juste d'arriver.</summary>
        public static void Image()
        {
            if (arrete) return;
            TenueUnity.NoterFilPrincipal();
            // A stall is capped at 0.1 s, so a 2 s hitch moves menu and HUD animations forward by
            // only 0.1 s.
            float dt = Math.Clamp(Time.unscaledDeltaTime, 0f, 0.1f);
            double t = Time.realtimeSinceStartupAsDouble;
            // Monde runs first so the generation check and every later part see this frame's
            // world.
            Essayer("monde", Monde.Rafraichir);
            if (Monde.Generation != generationVue)      // changement de monde/serveur : on repart PROPRE
            {
                // This is recorded before the cleanup, so a failing cleanup runs once rather than
                // every frame.
                generationVue = Monde.Generation;
                Ordo.Reinitialiser();
                Essayer("changement_monde", () => { Menu.FermerTout(); Entrees.BloquerJeu(false); CatalogueJeu.Reinitialiser(); });
            }
            Essayer("langue", () => LangueJeu.Image(t));
            // Input state is started before touches and menu, because both read it.
            Essayer("entrees", () => Entrees.Debut(t));
            Essayer("touches", () => Touches(t));
            Essayer("catalogue", () => CatalogueJeu.Avancer(t));
            Essayer("jets", () => Jets(t));
            Essayer("menu", () => Menu.Image(t, dt));
            Essayer("hud", () => Hud.Image(t, dt));
            // Saving runs last so a change the menu made this frame is already stamped.
            Essayer("sauvegarde", () => Sauvegarder(t, false));
        }

        private static void Touches(double t)
        {
            // The key being captured must not also fire a shortcut.
            if (Menu.CaptureEnCours) return;                        // on choisit une touche : rien d'autre
            bool saisieJeu = Entrees.SaisieTexteDuJeu();
            // A key that types text counts only with Ctrl or Alt held, or when neither the game's
            // text input nor the menu is open. Other keys always count.
            bool Libre(Raccourci r) => !NomsTouches.ProduitTexte(r.Touche) || r.Ctrl || r.Alt || (!saisieJeu && !Menu.Ouvert);

            var raccourciMenu = Reglages.ToucheMenu;
            var raccourciActiver = Reglages.ToucheActiver;

            // ----- Ouvrir / fermer le menu -----
            if (Entrees.Appuye(raccourciMenu) && Libre(raccourciMenu))
            {
                if (Monde.EnJeu) Menu.Basculer();
                else Hud.Annoncer("EXIL", Langue.T("hors_partie"), Hud.Ton.Neutre);
            }

            // ----- Active / désactive la purge -----
            if (Entrees.Appuye(raccourciActiver) && Libre(raccourciActiver))
                BasculerActif();
        }

        /// <summary>Bascule le jet (touche ou bouton du menu). Toujours possible hors du jeu : l'effet
        /// attend l'entrée en partie (voir Monde). Délibérément SANS condition « enjeu » : on peut activer
        /// avant de charger.</summary>
        public static void BasculerActif()
        {
            Reglages.Actif = !Reglages.Actif;
            Ordo.Reinitialiser();                                   // pas de timers venus de l'arrêt
            // Zero makes the next Jets call read at once instead of waiting up to 0.033 s.
            prochaineLecture = 0;                                   // relecture immédiate à l'activation
            if (Reglages.Actif)
            {
                int n = Liste.Count;
                Hud.Annoncer(Langue.T("exil_active"),
                    n == 0 ? Langue.T("annonce_vide") : Langue.T("annonce_active", Langue.Nombre(n)),
                    Hud.Ton.Rouge);
                SonsJeu.Jouer(SonMenu.Activer);
            }
            else
            {
                Hud.Annoncer(Langue.T("exil_desactive"), Langue.T("annonce_inactive"), Hud.Ton.Neutre);
                SonsJeu.Jouer(SonMenu.Desactiver);
            }
            Plugin.Log_.LogInfo($"Mode Exil {(Reglages.Actif ? "activé" : "désactivé")}.");
        }

        private static void Jets(double t)
        {
            // When inactive, outside the game or with an empty list, the inventory is not read at
            // all.
            if (!Reglages.Actif || !Monde.EnJeu || Liste.Count == 0) return;
            if (t < prochaineLecture) return;
            // The next read is scheduled from now rather than from the last deadline, so a slow
            // frame never triggers catch-up reads.
            prochaineLecture = t + PasLecture;
            // The delay is copied on each read so a value changed in the menu applies at once.
            Ordo.Delai = Reglages.Delai;

            // After a failed read nothing is observed or chosen; the next attempt comes 0.033 s
            // later.
            if (!Inventaire.Lire(cases, Reglages.ProtegerBarre, guid => Liste.Contient(guid))) return; // on le redira
            Ordo.Observer(t, cases);
            foreach (var (guid, quantite) in Ordo.Confirmes)        // jet CONFIRMÉ par le serveur
            {
                JetesSession.TryGetValue(guid, out long avant);
                JetesSession[guid] = avant + quantite;              // SEULE source de compte
                TotalJetes += quantite;
                Hud.NoterJet(guid, quantite);
            }
            foreach (int guid in Ordo.Boucles)
            {
                string nomBoucle = CatalogueJeu.Nom(guid);
                // The announcement shows the wait rounded down to whole seconds; the log keeps the
                // exact value.
                Hud.Annoncer(Langue.T("boucle_titre"), Langue.T("boucle_texte", nomBoucle, (int)Ordo.BoucleAttente), Hud.Ton.Orange);
                Plugin.Log_.LogInfo($"Boucle de ramassage : {nomBoucle} ({guid}) en pause {Ordo.BoucleAttente} s.");
            }
            Ordo.Choisir(t, cases, guid => Liste.Contient(guid),
                guid => CatalogueJeu.EstJetable(guid),
                aJeter);
            // Each chosen index is matched to its case once. Envoye is recorded only when Jeter
            // reports that the send went out.
            foreach (int index in aJeter)
                foreach (var c in cases)
                    if (c.Index == index) { if (Inventaire.Jeter(index)) Ordo.Envoye(t, c); break; }
        }

        public static void ListeChangee(double t) => changementListe = t;

        /// <summary>Objet est dans la liste noire : on l'en retire, sinon il y entre.</summary>
        public static void Basculer(Objet o, double t)
        {
            // When Liste.Basculer returns false, the scheduler forgets the guid so no pending
            // timer drops it afterwards.
            if (!Liste.Basculer(o.Guid, o.Nom, o.Interne)) Ordo.Oublier(o.Guid);
            ListeChangee(t);
        }

        /// <summary>Écrit la liste dès qu'elle a changé et que le dernier changement a plus de 0,8 s
        /// (une rafale de « tout » n'écrit qu'une fois). force = tout de suite.</summary>
        private static void Sauvegarder(double t, bool force)
        {
            if (Liste.Version == versionEnregistree) return;
            // This waits 0.8 s after the last change: edits at t = 10.0, 10.3 and 10.5 give one
            // write, on the first frame with t ≥ 11.3. With no stamp (-1), only a forced save
            // writes.
            if (!force && (changementListe < 0 || t - changementListe < 0.8)) return;
            try { Liste.Enregistrer(CheminListe); versionEnregistree = Liste.Version; }
            catch (Exception ex) { changementListe = t; Plugin.Log_.LogWarning($"Liste noire non enregistrée : {ex.Message}"); }
        }

        /// <summary>Arrêt (déchargement DLL) : plus rien ne touche le jeu, le jet est désactivé.</summary>
        public static void Arreter()
        {
            if (arrete) return;
            // This is set first so Image stops even if a cleanup below throws. Unload, OnDestroy
            // and OnApplicationQuit can all reach this.
            arrete = true;
            // force skips the 0.8 s wait, so the t passed here is unused.
            try { Sauvegarder(0, true); } catch { }
            try { Entrees.BloquerJeu(false); } catch { }
            try { Entrees.AbonnerTexte(false); } catch { }
        }
    }
}
