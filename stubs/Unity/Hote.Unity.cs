// Stand-in only: the Unity half of the host driver (Banc.Hote). It sets up what the game has
// loaded before the plug-ins (fonts, event system, input devices and actions, the game's text
// field), moves the clock, applies the player's queued input one frame at a time, sends Update,
// and reads back the texts a player can see.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using Object = UnityEngine.Object;

namespace Banc
{
    public static partial class Hote
    {
        /// <summary>Les polices TextMeshPro que le jeu charge.</summary>
        private static readonly string[] polices =
        {
            "NotoSans-Regular SDF", "NotoSans-Bold SDF", "BORUTTA GROUP - Nocturne Serif Regular SDF", "LiberationSans SDF",
            "NotoSansJP-Regular SDF", "NotoSansJP-Bold SDF", "NotoSansKR-Regular SDF", "NotoSansKR-Bold SDF",
            "NotoSansSC-Regular SDF", "NotoSansSC-Bold SDF", "NotoSansTC-Regular SDF", "NotoSansTC-Bold SDF",
            "NotoSansThai-Regular SDF", "NotoSansThai-Bold SDF",
        };

        /// <summary>Les actions du jeu et leur touche, carte « Gameplay ».</summary>
        private static readonly (string Action, string Chemin)[] actionsJeu =
        {
            ("Inventaire", "<Keyboard>/tab"), ("Carte", "<Keyboard>/m"), ("Construction", "<Keyboard>/b"),
            ("Discussion", "<Keyboard>/enter"), ("Sauter", "<Keyboard>/space"), ("Interagir", "<Keyboard>/f"),
            ("Action1", "<Keyboard>/q"), ("Action2", "<Keyboard>/e"), ("Action3", "<Keyboard>/r"),
            ("Soin", "<Keyboard>/1"), ("MenuCompagnons", "<Keyboard>/f6"), ("Attaque", "<Mouse>/leftButton"),
            ("Visee", "<Mouse>/rightButton"), ("Marqueur", "<Mouse>/middleButton"),
        };

        private static TMP_InputField champJeu;

        /// <summary>Entrées en attente : un lot par image ; un bouton ou le pointeur déjà touché dans
        /// le dernier lot en ouvre un nouveau (deux appuis de la même touche prennent deux images).</summary>
        private static readonly List<(List<Action> Actions, HashSet<object> Controles)> lots = new List<(List<Action>, HashSet<object>)>();
        /// <summary>Boutons enfoncés pour une image, relâchés à la suivante.</summary>
        private static readonly List<ButtonControl> aRelacher = new List<ButtonControl>();

        static partial void DemarrerUnity()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Mouse.current.position.valeur = new Vector2(Screen.width / 2f, Screen.height / 2f);
            foreach (var nom in polices)
            {
                var police = new TMP_FontAsset { name = nom };
                if (nom == "LiberationSans SDF") TMP_Settings.defaultFontAsset = police;
            }

            var es = new GameObject("EventSystem");
            Object.DontDestroyOnLoad(es);
            EventSystem.current = es.AddComponent<EventSystem>();

            var entrees = new InputActionAsset { name = "InputActions" };
            var carte = entrees.AddActionMap("Gameplay");
            foreach (var (action, chemin) in actionsJeu) carte.AddAction(action, binding: chemin);
            entrees.AddActionMap("UI").AddAction("Fermer", binding: "<Keyboard>/escape");
            entrees.Enable();

            champJeu = new GameObject("ChatInputField").AddComponent<TMP_InputField>();
        }

        static partial void AvancerHorloge(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.realtimeSinceStartupAsDouble += dt;
        }

        static partial void AppliquerEntrees()
        {
            foreach (var b in aRelacher) b.Poser(false);
            aRelacher.Clear();
            if (Mouse.current != null) Mouse.current.scroll.valeur = Vector2.zero;
            if (lots.Count == 0) return;
            var lot = lots[0];
            lots.RemoveAt(0);
            foreach (var a in lot.Actions) a();
        }

        static partial void MettreAJour()
        {
            foreach (var m in Object.Vivants<MonoBehaviour>())
                if (m != null && m.enabled && m.gameObject != null && m.gameObject.activeInHierarchy) m.Envoyer("Update");
        }

        // ------------------------------------------------------------------
        // Le joueur (stand-in only) : ce qu'il fait prend effet à l'image suivante.
        // ------------------------------------------------------------------

        /// <summary>Appuie une image sur une combinaison : « F3 », « Ctrl+V », « Shift+Tab »,
        /// « Escape », « Mouse4 »… Modificateurs et touche sont relâchés à l'image suivante.</summary>
        public static void Appuyer(string combinaison) => Boutons(combinaison, true, true);

        /// <summary>Tient une touche (ou une combinaison) enfoncée d'une image à l'autre.</summary>
        public static void Tenir(string touche) => Boutons(touche, true, false);

        /// <summary>Relâche une touche tenue.</summary>
        public static void Lacher(string touche) => Boutons(touche, false, false);

        /// <summary>Place le pointeur, en pixels de l'écran depuis le coin HAUT gauche.</summary>
        public static void Souris(float x, float y) => Lot(Pointeur()).Add(Placer(x, y));

        /// <summary>Clic gauche : le pointeur se place, le bouton s'enfonce une image.</summary>
        public static void Clic(float x, float y) => Cliquer(Mouse.current.leftButton, x, y, true);

        public static void ClicDroit(float x, float y) => Cliquer(Mouse.current.rightButton, x, y, true);

        /// <summary>Le pointeur se place et le bouton gauche reste enfoncé (jusqu'à <see cref="Relache"/>).</summary>
        public static void Appui(float x, float y) => Cliquer(Mouse.current.leftButton, x, y, false);

        public static void Relache() => Lot(Mouse.current.leftButton).Add(() => Mouse.current.leftButton.Poser(false));

        /// <summary>Tourne la molette le temps d'une image ; + vers le haut, 120 unités par cran.</summary>
        public static void Molette(float crans) => Lot().Add(() => Mouse.current.scroll.valeur += new Vector2(0f, 120f * crans));

        /// <summary>Tape du texte : un événement de saisie par caractère, à l'image suivante.</summary>
        public static void Taper(string texte) => Lot().Add(() => { foreach (var c in texte) Keyboard.current.Taper(c); });

        /// <summary>Donne (vrai) ou retire (faux) le clavier au champ de saisie du jeu (la discussion).</summary>
        public static void SaisieJeu(bool oui)
        {
            if (oui) { champJeu.ActivateInputField(); return; }
            champJeu.DeactivateInputField();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == champJeu.gameObject)
                EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>Le jeu se ferme : chaque MonoBehaviour vivant reçoit OnApplicationQuit.</summary>
        public static void Quitter()
        {
            foreach (var m in Object.Vivants<MonoBehaviour>())
                if (m != null) m.Envoyer("OnApplicationQuit");
        }

        /// <summary>Les textes qu'un joueur voit maintenant, dans l'ordre de création : objet actif,
        /// sous un canevas montré, couleur et groupes de canevas non transparents.</summary>
        public static List<string> TextesAffiches()
        {
            var vus = new List<string>();
            foreach (var t in Object.Vivants<TextMeshProUGUI>())
            {
                if (t == null || string.IsNullOrEmpty(t.text) || !t.enabled || t.gameObject == null
                    || !t.gameObject.activeInHierarchy || t.color.a <= 0.01f) continue;
                bool canevas = false, visible = true;
                for (var tr = t.transform; tr != null && visible; tr = tr.parent)
                {
                    var g = tr.gameObject.GetComponent<CanvasGroup>();
                    if (g != null && g.enabled && g.alpha <= 0.01f) visible = false;
                    var c = tr.gameObject.GetComponent<Canvas>();
                    if (c != null) { canevas = true; visible &= c.enabled; }
                }
                if (canevas && visible) vus.Add(t.text);
            }
            return vus;
        }

        // ------------------------------------------------------------------

        /// <summary>Le lot où poser une entrée qui touche ces contrôles.</summary>
        private static List<Action> Lot(params object[] controles)
        {
            if (lots.Count == 0 || Array.Exists(controles, lots[lots.Count - 1].Controles.Contains))
                lots.Add((new List<Action>(), new HashSet<object>()));
            var lot = lots[lots.Count - 1];
            lot.Controles.UnionWith(controles);
            return lot.Actions;
        }

        private static object Pointeur() => Mouse.current.position;

        private static Action Placer(float x, float y) => () => Mouse.current.position.valeur = new Vector2(x, Screen.height - y);

        private static void Cliquer(ButtonControl b, float x, float y, bool uneImage)
        {
            var lot = Lot(Pointeur(), b);
            lot.Add(Placer(x, y));
            lot.Add(() => Enfoncer(b, uneImage));
        }

        /// <summary>Enfonce un bouton ; pour une image seulement, il sera relâché à la suivante
        /// (sauf s'il était déjà tenu).</summary>
        private static void Enfoncer(ButtonControl b, bool uneImage)
        {
            if (uneImage && !b.isPressed) aRelacher.Add(b);
            b.Poser(true);
        }

        /// <summary>Enfonce ou relâche chaque bouton d'une combinaison, dans le même lot.</summary>
        private static void Boutons(string combinaison, bool enfonce, bool uneImage)
        {
            var boutons = new List<ButtonControl>();
            foreach (var morceau in combinaison.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                boutons.Add(Bouton(morceau));
            var lot = Lot(boutons.ToArray());
            foreach (var b in boutons)
                lot.Add(() => { if (enfonce) Enfoncer(b, uneImage); else b.Poser(false); });
        }

        /// <summary>Le bouton d'un nom : Ctrl, Shift, Alt, Mouse0..Mouse5, ou un nom de <see cref="Key"/>.</summary>
        private static ButtonControl Bouton(string nom)
        {
            var m = Mouse.current;
            switch (nom.ToLowerInvariant())
            {
                case "ctrl": case "control": return Keyboard.current[Key.LeftCtrl];
                case "shift": case "maj": return Keyboard.current[Key.LeftShift];
                case "alt": return Keyboard.current[Key.LeftAlt];
                case "mouse0": return m.leftButton;
                case "mouse1": return m.rightButton;
                case "mouse2": case "mouse3": return m.middleButton;
                case "mouse4": return m.backButton;
                case "mouse5": return m.forwardButton;
            }
            if (nom.Length == 1 && char.IsDigit(nom[0])) nom = "Digit" + nom;
            if (!Enum.TryParse(nom, true, out Key k) || k == Key.None || int.TryParse(nom, out _))
                throw new ArgumentException("Touche inconnue : " + nom);
            return Keyboard.current[k];
        }
    }
}
