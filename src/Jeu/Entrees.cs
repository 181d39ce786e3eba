using System;
using System.Collections.Generic;
using System.Text;
using Exil.Coeur;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace Exil.Jeu;

/// <summary>Les entrées du joueur, lues sur le système d'entrées d'Unity.
///
/// Les touches portent leur nom de <c>Key</c> (Digit1, NumpadEnter, LeftCtrl…), les boutons de
/// souris Mouse0..Mouse5. Couper les actions du jeu (<see cref="BloquerJeu"/>) laisse intact
/// l'état du clavier et de la souris : le mod lit toujours ses propres touches.</summary>
internal static class Entrees
{
    public static bool Ctrl { get; private set; }
    public static bool Alt { get; private set; }
    public static bool Maj { get; private set; }
    /// <summary>Bouton gauche / droit enfoncé à cette image.</summary>
    public static bool ClicG { get; private set; }
    public static bool ClicD { get; private set; }
    public static bool ClicGTenu { get; private set; }
    /// <summary>Crans de molette de l'image, + vers le haut.</summary>
    public static float Molette { get; private set; }
    /// <summary>Pointeur en pixels de l'écran, origine en bas à gauche comme dans Unity.</summary>
    public static Vector2 Souris { get; private set; }
    /// <summary>Une souris existe et le pointeur est dans l'écran.</summary>
    public static bool SourisValide { get; private set; }

    /// <summary>Noms reconnus, casse libre, alias compris (AltGr, LeftWindows…).</summary>
    private static readonly Dictionary<string, Key> touches = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>Chaque touche une fois, sous son nom premier : ce que <see cref="Capturer"/> parcourt.</summary>
    private static readonly List<(Key Touche, string Nom)> ordre = new();
    private static readonly string[] alias = { "AltGr", "LeftWindows", "RightWindows", "LeftApple", "RightApple", "LeftCommand", "RightCommand" };
    private static readonly string[] boutons = { "Mouse0", "Mouse1", "Mouse3", "Mouse4", "Mouse5" };

    static Entrees()
    {
        foreach (var nom in Enum.GetNames(typeof(Key)))
        {
            if (nom == "None") continue;
            var k = (Key)Enum.Parse(typeof(Key), nom);
            touches[nom] = k;
            if (nom != "IMESelected" && Array.IndexOf(alias, nom) < 0) ordre.Add((k, nom));
        }
    }

    /// <summary>Relit, une fois par image et avant tout le reste, l'état des modificateurs et de la souris.</summary>
    public static void Debut(double t)
    {
        Ctrl = Tenue(Key.LeftCtrl) || Tenue(Key.RightCtrl);
        Alt = Tenue(Key.LeftAlt) || Tenue(Key.RightAlt);
        Maj = Tenue(Key.LeftShift) || Tenue(Key.RightShift);
        var s = Mouse.current;
        ClicG = s != null && s.leftButton.wasPressedThisFrame;
        ClicD = s != null && s.rightButton.wasPressedThisFrame;
        ClicGTenu = s != null && s.leftButton.isPressed;
        // Une molette compte 120 unités par cran.
        Molette = s == null ? 0f : s.scroll.ReadValue().y / 120f;
        Souris = s == null ? Vector2.zero : s.position.ReadValue();
        SourisValide = s != null && Souris.x >= 0f && Souris.y >= 0f && Souris.x < Screen.width && Souris.y < Screen.height;
    }

    private static bool Tenue(Key k) => Keyboard.current != null && Keyboard.current[k].isPressed;

    private static KeyControl Touche(string nom) =>
        Keyboard.current != null && nom != null && touches.TryGetValue(nom, out var k) ? Keyboard.current[k] : null;

    private static ButtonControl Bouton(string nom)
    {
        var s = Mouse.current;
        if (s == null) return null;
        return nom switch
        {
            "Mouse0" => s.leftButton,
            "Mouse1" => s.rightButton,
            "Mouse2" or "Mouse3" => s.middleButton,
            "Mouse4" => s.backButton,
            "Mouse5" => s.forwardButton,
            _ => null,
        };
    }

    /// <summary>La touche (ou le bouton) du raccourci vient d'être enfoncée, avec exactement ses modificateurs.</summary>
    public static bool Appuye(Raccourci r)
    {
        if (r.Vide) return false;
        ButtonControl b = r.Souris ? Bouton(r.Touche) : Touche(r.Touche);
        return b != null && b.wasPressedThisFrame && Ctrl == r.Ctrl && Maj == r.Maj && Alt == r.Alt;
    }

    public static bool ToucheAppuyee(string nom) => Touche(nom)?.wasPressedThisFrame == true;

    public static bool ToucheTenue(string nom) => Touche(nom)?.isPressed == true;

    /// <summary>Un nom de <c>Key</c>, ou Mouse0..Mouse5.</summary>
    public static bool ToucheConnue(string nom) =>
        nom != null && (touches.ContainsKey(nom) || nom is "Mouse0" or "Mouse1" or "Mouse2" or "Mouse3" or "Mouse4" or "Mouse5");

    /// <summary>Le nom que la disposition du clavier donne à la touche, ou null.</summary>
    public static string NomLocal(string touche) => Touche(touche)?.displayName;

    /// <summary>La touche ou le bouton enfoncé à cette image, modificateurs seuls exceptés ; null sinon.</summary>
    public static string Capturer()
    {
        if (Keyboard.current != null)
            foreach (var (k, nom) in ordre)
                if (!NomsTouches.EstModificateur(nom) && Keyboard.current[k].wasPressedThisFrame) return nom;
        foreach (var nom in boutons)
            if (Bouton(nom)?.wasPressedThisFrame == true) return nom;
        return null;
    }

    // --- le texte tapé ---------------------------------------------------

    private static readonly StringBuilder tape = new();
    private static Keyboard abonne;
    private static readonly Action<char> recevoir = c => { if (!char.IsControl(c)) tape.Append(c); };

    /// <summary>Le texte tapé depuis la dernière lecture, puis oublié.</summary>
    public static string LireTexte()
    {
        var s = tape.ToString();
        tape.Clear();
        return s;
    }

    /// <summary>S'abonne (une seule fois) aux caractères du clavier, ou s'en désabonne.</summary>
    public static void AbonnerTexte(bool oui)
    {
        if (oui && abonne == null && Keyboard.current != null)
        {
            abonne = Keyboard.current;
            abonne.onTextInput += recevoir;
        }
        else if (!oui && abonne != null)
        {
            abonne.onTextInput -= recevoir;
            abonne = null;
            tape.Clear();
        }
    }

    // --- le jeu ----------------------------------------------------------

    /// <summary>Le nom d'une action du jeu liée à la même touche, ou null.</summary>
    public static string ConflitJeu(Raccourci r)
    {
        // Chemin du contrôle, comme dans les liaisons du jeu : « <Keyboard>/tab », « <Mouse>/backButton ».
        string chemin = r.Vide ? null
            : r.Souris ? (Bouton(r.Touche) is { } b ? "<Mouse>/" + b.name : null)
            : (Touche(r.Touche) is { } k ? "<Keyboard>/" + k.name : null);
        if (chemin == null) return null;
        foreach (var asset in Resources.FindObjectsOfTypeAll<InputActionAsset>())
            foreach (var carte in asset.actionMaps)
                foreach (var action in carte.actions)
                    foreach (var liaison in action.bindings)
                        if (string.Equals(liaison.effectivePath, chemin, StringComparison.OrdinalIgnoreCase))
                            return action.name;
        return null;
    }

    /// <summary>Cartes d'actions du jeu que le menu a coupées.</summary>
    private static readonly List<InputActionMap> coupees = new();

    /// <summary>Menu ouvert : coupe les actions du jeu ; sinon rallume celles qu'il avait coupées.</summary>
    public static void BloquerJeu(bool oui)
    {
        if (oui)
        {
            foreach (var asset in Resources.FindObjectsOfTypeAll<InputActionAsset>())
                foreach (var carte in asset.actionMaps)
                    if (carte.enabled) { carte.Disable(); coupees.Add(carte); }
            return;
        }
        foreach (var carte in coupees)
            if (carte.asset != null) carte.Enable();
        coupees.Clear();
    }

    /// <summary>Vrai quand un champ de saisie du jeu (la discussion…) a le clavier.</summary>
    public static bool SaisieTexteDuJeu()
    {
        var es = EventSystem.current;
        if (es == null) return false;
        var choisi = es.currentSelectedGameObject;
        if (choisi == null) return false;
        var champ = choisi.GetComponent<TMP_InputField>();
        return champ != null && champ.isFocused;
    }

    /// <summary>Retire la sélection du système d'événements (un champ du jeu perd le clavier).</summary>
    public static void Deselectionner()
    {
        var es = EventSystem.current;
        if (es != null) es.SetSelectedGameObject(null);
    }
}
