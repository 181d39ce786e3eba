// Stand-in for Unity's Input System (UnityEngine.InputSystem): the keyboard and the mouse with their
// controls, text input events, and the game's input actions (assets, maps, actions, bindings).
// The driver (Hote.Unity.cs) changes the controls' state; disabling actions never touches it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>Les touches, nommées par leur place sur un clavier américain.</summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, AltGr = RightAlt, LeftCtrl, RightCtrl,
        LeftMeta, RightMeta, LeftWindows = LeftMeta, RightWindows = RightMeta, LeftApple = LeftMeta, RightApple = RightMeta,
        LeftCommand = LeftMeta, RightCommand = RightMeta,
        ContextMenu, Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete,
        CapsLock, NumLock, PrintScreen, ScrollLock, Pause,
        NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        OEM1, OEM2, OEM3, OEM4, OEM5, IMESelected,
    }

    public class InputDevice { }

    public class Keyboard : InputDevice
    {
        private readonly Dictionary<Key, KeyControl> touches = new Dictionary<Key, KeyControl>();

        public Keyboard()
        {
            foreach (Key k in Enum.GetValues(typeof(Key)))
                if (k != Key.None && !touches.ContainsKey(k)) touches[k] = new KeyControl(k, Legende(k));
        }

        /// <summary>Le clavier branché (null sans clavier).</summary>
        public static Keyboard current { get; internal set; }

        public KeyControl this[Key key] =>
            touches.TryGetValue(key, out var c) ? c : throw new ArgumentOutOfRangeException(nameof(key));

        /// <summary>Chaque caractère tapé, selon la disposition du clavier.</summary>
        public event Action<char> onTextInput;

        internal void Taper(char c) => onTextInput?.Invoke(c);

        /// <summary>Le nom imprimé sur la touche, disposition américaine.</summary>
        private static string Legende(Key k)
        {
            const string symboles = " \n\t`';,./\\[]-=";
            if (k >= Key.Space && k <= Key.Equals) return k == Key.Space ? "Space" : k == Key.Enter ? "Enter" : k == Key.Tab ? "Tab" : symboles[(int)k - 1].ToString();
            if (k >= Key.A && k <= Key.Z) return k.ToString();
            if (k >= Key.Digit1 && k <= Key.Digit0) return k == Key.Digit0 ? "0" : (k - Key.Digit1 + 1).ToString();
            return k.ToString();
        }
    }

    public class Mouse : InputDevice
    {
        /// <summary>La souris branchée (null sans souris).</summary>
        public static Mouse current { get; internal set; }

        public ButtonControl leftButton { get; } = new ButtonControl("leftButton", "Left Button");
        public ButtonControl rightButton { get; } = new ButtonControl("rightButton", "Right Button");
        public ButtonControl middleButton { get; } = new ButtonControl("middleButton", "Middle Button");
        public ButtonControl backButton { get; } = new ButtonControl("backButton", "Back");
        public ButtonControl forwardButton { get; } = new ButtonControl("forwardButton", "Forward");
        /// <summary>Pixels de l'écran, origine en bas à gauche.</summary>
        public Vector2Control position { get; } = new Vector2Control("position");
        /// <summary>Défilement de l'image : 120 unités par cran, + vers le haut.</summary>
        public Vector2Control scroll { get; } = new Vector2Control("scroll");
    }

    public struct InputBinding
    {
        public InputBinding(string path) : this() { this.path = path; }

        public string path { get; set; }
        /// <summary>
        /// With no override binding in this stub, this is always the plain path; in the Input
        /// System an overridePath takes precedence when set.
        /// </summary>
        public string effectivePath => path;
    }

    public sealed class InputAction
    {
        private readonly List<InputBinding> liaisons = new List<InputBinding>();

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null) liaisons.Add(new InputBinding(binding));
        }

        public string name { get; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(liaisons.ToArray());
    }

    public sealed class InputActionMap
    {
        private readonly List<InputAction> liste = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name; }

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public ReadOnlyArray<InputAction> actions => new ReadOnlyArray<InputAction>(liste.ToArray());
        public bool enabled { get; private set; }

        public InputAction AddAction(string name, string binding = null)
        {
            var a = new InputAction(name, binding);
            liste.Add(a);
            return a;
        }

        public void Enable() => enabled = true;
        public void Disable() => enabled = false;
    }

    public class InputActionAsset : ScriptableObject
    {
        private readonly List<InputActionMap> cartes = new List<InputActionMap>();

        public InputActionAsset() { }
        public InputActionAsset(IntPtr pointeur) : base(pointeur) { }

        public ReadOnlyArray<InputActionMap> actionMaps => new ReadOnlyArray<InputActionMap>(cartes.ToArray());
        public bool enabled => cartes.Exists(c => c.enabled);

        public InputActionMap AddActionMap(string name)
        {
            var m = new InputActionMap(name) { asset = this };
            cartes.Add(m);
            return m;
        }

        public void Enable() { foreach (var c in cartes) c.Enable(); }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public abstract class InputControl
    {
        protected InputControl(string name, string displayName) { this.name = name; this.displayName = displayName; }

        public string name { get; }
        public string displayName { get; }
    }

    /// <summary>Un bouton : tenu, enfoncé ou relâché à cette image.</summary>
    public class ButtonControl : InputControl
    {
        private int imageAppui = -1;

        public ButtonControl(string name, string displayName) : base(name, displayName) { }

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame => imageAppui == Time.frameCount;

        /// <summary>Change l'état à l'image courante (stand-in only).</summary>
        internal void Poser(bool enfonce)
        {
            if (enfonce == isPressed) return;
            isPressed = enfonce;
            if (enfonce) imageAppui = Time.frameCount;
        }
    }

    public sealed class KeyControl : ButtonControl
    {
        public KeyControl(Key key, string displayName) : base(NomControle(key), displayName) { }

        /// <summary>Le nom du contrôle dans un chemin « &lt;Keyboard&gt;/… » : « 1 », « tab », « leftCtrl ».</summary>
        private static string NomControle(Key k)
        {
            if (k >= Key.Digit1 && k <= Key.Digit0) return k == Key.Digit0 ? "0" : (k - Key.Digit1 + 1).ToString();
            var nom = k == Key.RightAlt ? "RightAlt" : k == Key.LeftMeta ? "LeftMeta" : k == Key.RightMeta ? "RightMeta" : k.ToString();
            return nom.StartsWith("OEM") ? nom : char.ToLowerInvariant(nom[0]) + nom.Substring(1);
        }
    }

    public sealed class Vector2Control : InputControl
    {
        public Vector2Control(string name) : base(name, name) { }

        internal Vector2 valeur;

        public Vector2 ReadValue() => valeur;
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    /// <summary>Vue en lecture seule sur un tableau.</summary>
    public readonly struct ReadOnlyArray<T> : IReadOnlyList<T>
    {
        private readonly T[] tableau;

        public ReadOnlyArray(T[] array) { tableau = array ?? Array.Empty<T>(); }

        public int Count => tableau?.Length ?? 0;
        /// <summary>
        /// An index out of range throws the array's IndexOutOfRangeException here; the Input
        /// System's ReadOnlyArray checks the index against its length and throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public T this[int index] => tableau[index];

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(tableau ?? Array.Empty<T>())).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
