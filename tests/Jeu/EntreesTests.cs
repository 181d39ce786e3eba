/*
 * Drives the menu through the simulated host the way a player would: key presses, held keys,
 * pasted text, clicks, drags and wheel scrolling, then reads the rendered screen text or the
 * settings. Clic and Touche take window positions and key names. Direct Hote calls use screen
 * coordinates shifted by (320, 129), as the matching targets show, and need an explicit
 * Partie.Jouer for frames to run. Tests that rebind keys put the original bindings back before
 * finishing.
 */
using Banc;
using Exil.Coeur;
using Exil.Interface;
using Exil.Jeu;
using UnityEngine.InputSystem;
using Xunit;

namespace Exil.Tests.Jeu;

/// <summary>Les touches, la souris et la saisie, comme un joueur s'en sert.</summary>
public sealed partial class PartieTests
{
    /// <summary>
    /// The search field placeholder, shown whenever the query is empty.
    /// </summary>
    private const string Indice = "Rechercher un objet…";

    [Fact]
    public void F3OuvreEtFermeLeMenuEnJeuSeulement() => partie.Faire(() =>
    {
        Neuf();
        Hote.QuitterMonde();
        // Outside a world, F3 only shows a notice and the menu stays closed.
        Touche("F3", 0.4);
        Assert.False(Menu.Ouvert);
        Assert.Contains("Le menu s'ouvre une fois en jeu.", Partie.Ecran());
        Hote.EntrerMonde();
        // One second in the world passes before the key is tried again.
        Partie.Jouer(1);
        Touche("F3", 0.4);
        Assert.True(Menu.Ouvert);
        Touche("F3", 0.4);
        Assert.False(Menu.Ouvert);
    });

    [Fact]
    public void UneToucheDeTexteSeTaitPendantLaSaisieDuJeu() => partie.Faire(() =>
    {
        Neuf();
        Reglages.ChangerToucheActiver(Raccourci.Analyser("K"));
        // While the game's own text input is active, K is not taken as the toggle key.
        Hote.SaisieJeu(true);
        Touche("K");
        Assert.False(Reglages.Actif);
        Hote.SaisieJeu(false);
        Touche("K");
        Assert.True(Reglages.Actif);
        // Restores F4 for the tests that follow.
        Reglages.ChangerToucheActiver(Raccourci.Analyser("F4"));
    });

    [Fact]
    public void LaRechercheSeTapeSEffaceSeColleEtLesOngletsTournent() => partie.Faire(() =>
    {
        Neuf();
        Ouvrir();
        Hote.Taper("pierre");
        Partie.Jouer(0.1);
        // One press deletes one character, leaving "pierr" and a single matching object.
        Touche("Backspace");
        Assert.Contains("pierr", Partie.Ecran());
        Assert.Contains("1 objet", Partie.Ecran());
        // Held for 0.7 s, Backspace repeats until the query is empty and the placeholder returns.
        Hote.Tenir("Backspace");
        Partie.Jouer(0.7);
        Hote.Lacher("Backspace");
        Partie.Jouer(0.1);
        Assert.Contains(Indice, Partie.Ecran());
        Hote.Taper("rose sang");
        Partie.Jouer(0.1);
        // Ctrl+Backspace removes the last word, leaving "rose ". The line break in the pasted text
        // is dropped, which gives "rose lotus".
        Touche("Ctrl+Backspace");
        UnityEngine.GUIUtility.systemCopyBuffer = "lo\ntus";
        Touche("Ctrl+V");
        Assert.Contains("Aucun objet ne correspond à « rose lotus ».", Partie.Ecran());
        // The first Escape only clears the query; the menu stays open.
        Touche("Escape");
        Assert.True(Menu.Ouvert);
        Assert.Contains(Indice, Partie.Ecran());
        // Shift+Tab moves back to the blacklist tab, which is empty here, and Tab moves forward
        // again.
        Touche("Shift+Tab");
        Assert.Contains("La liste noire est vide", Partie.Ecran());
        Touche("Tab");
        Assert.DoesNotContain("La liste noire est vide", Partie.Ecran());
        Touche("Shift+Tab");
        Clic(60, 171);                              // l'onglet « Tout »
        Assert.DoesNotContain("La liste noire est vide", Partie.Ecran());
        // With the query already empty, Escape closes the menu.
        Touche("Escape", 0.3);
        Assert.False(Menu.Ouvert);
    });

    [Fact]
    public void LesClicsAtteignentCasesCroixOptionsInterrupteurEtFermeture() => partie.Faire(() =>
    {
        Neuf();
        Ouvrir();
        var premier = CatalogueJeu.Objets[0].Guid;
        // Adds the first catalogue object to the list.
        ClicCase(0);
        Assert.True(Noyau.Liste.Contient(premier));
        Clic(1190, 204);                            // la croix de la première ligne de la liste
        Assert.False(Noyau.Liste.Contient(premier));
        Hote.Taper("pendentif");
        Partie.Jouer(0.1);
        ClicCase(0);                                // lié à l'âme : refusé
        // The refused click leaves the list empty and shows an IMPOSSIBLE notice.
        Assert.Equal(0, Noyau.Liste.Count);
        Assert.Contains("IMPOSSIBLE", Partie.Ecran());
        Clic(867, 119);                             // la croix de la recherche
        Assert.Contains(Indice, Partie.Ecran());
        Clic(1000, 539);                            // la première option : protéger la barre
        Assert.True(Reglages.ProtegerBarre);
        Clic(355, 751);                             // l'interrupteur
        Assert.True(Reglages.Actif);
        ClicCase(0);
        ClicCase(1);
        Clic(1076, 656);                            // « Tout retirer » : armé
        Assert.Equal(2, Noyau.Liste.Count);
        Clic(1076, 656);                            // puis confirmé
        Assert.Equal(0, Noyau.Liste.Count);
        Clic(1230, 50);                             // la croix de la fenêtre
        Assert.False(Menu.Ouvert);
        // Lets time pass before the menu is reopened.
        Partie.Jouer(0.3);
        Ouvrir();
        // A click outside the window also closes the menu.
        Hote.Clic(40, 40);                          // hors de la fenêtre
        Partie.Jouer(0.1);
        Assert.False(Menu.Ouvert);
    });

    [Fact]
    public void LaGrilleLaListeEtLeDelaiDefilentEtGlissent() => partie.Faire(() =>
    {
        Neuf();
        Ouvrir();
        var premier = CatalogueJeu.Objets[0].Nom;
        bool Vu(string nom) => Hote.TextesAffiches().Contains(nom);
        Hote.Souris(320 + 400, 129 + 119);          // sur le champ de recherche
        // The wheel over the search field scrolls the grid down, past the first object.
        Hote.Molette(-3);
        Partie.Jouer(1);
        Assert.False(Vu(premier));
        Touche("PageUp", 1);
        Assert.True(Vu(premier));
        Touche("PageDown", 1);
        Assert.False(Vu(premier));
        // Two arrow presses are needed to bring the first row back into view.
        Touche("UpArrow", 0.5);
        Touche("UpArrow", 1);
        Assert.True(Vu(premier));
        Touche("PageUp", 1);
        // Pressing, moving to y 480 and releasing scrolls the grid to its end.
        Hote.Appui(320 + 873, 129 + 300);           // la poignée de la barre, tirée jusqu'en bas
        Partie.Jouer(0.1);
        Hote.Souris(320 + 873, 129 + 480);
        Partie.Jouer(0.1);
        Hote.Relache();
        Partie.Jouer(1);
        Assert.False(Vu(premier));
        Touche("PageUp", 1);
        // A click on the track below the handle scrolls away from the top.
        Clic(873, 650);                             // la piste, sous la poignée
        Partie.Jouer(1);
        Assert.False(Vu(premier));

        // La liste : dix entrées, la plus ancienne en bas, hors de vue ; la grille ne montre rien.
        foreach (var o in CatalogueJeu.Objets.Take(10)) Noyau.Basculer(o, 0);
        // A query that matches nothing empties the grid, so the first name can only appear in the
        // list.
        Hote.Taper("zzz");
        Partie.Jouer(0.2);
        Assert.False(Vu(premier));
        Hote.Souris(320 + 1000, 129 + 300);
        // The wheel over the list scrolls down to its oldest entry.
        Hote.Molette(-5);
        Partie.Jouer(1);
        Assert.True(Vu(premier));

        Clic(1097, 746);                            // le délai : 2,5 s au milieu
        // A click on the middle of the slider gives 2.5 s.
        Assert.Equal(2.5f, Reglages.Delai, 3);
        Hote.Appui(320 + 1097, 129 + 746);
        Partie.Jouer(0.1);
        // Dragging 300 pixels past the click holds the value at 5.
        Hote.Souris(320 + 1400, 129 + 746);
        Partie.Jouer(0.1);
        Hote.Relache();
        Partie.Jouer(0.1);
        Assert.Equal(5f, Reglages.Delai, 3);
        Hote.Souris(320 + 1100, 129 + 746);
        // One wheel notch down removes 0.1 s, taking 5 to 4.9.
        Hote.Molette(-1);
        Partie.Jouer(0.1);
        Assert.Equal(4.9f, Reglages.Delai, 3);
    });

    [Fact]
    public void LaCaptureGardeLaToucheSuivanteEtRefuseLesInterdites() => partie.Faire(() =>
    {
        Neuf();
        Ouvrir();
        const string Attente = "Appuyez sur une touche…";
        // The click starts capture, which waits for the next key.
        Clic(675, 752);                             // la touche du menu
        Assert.Contains(Attente, Partie.Ecran());
        // Escape cancels capture without closing the menu.
        Touche("Escape");
        Assert.DoesNotContain(Attente, Partie.Ecran());
        Assert.True(Menu.Ouvert);
        Clic(675, 752);
        // Backspace is reserved and F4 is already bound to the toggle, so both are refused and
        // capture keeps waiting.
        Touche("Backspace");
        Assert.Contains("Touche réservée", Partie.Ecran());
        Touche("F4");
        Assert.Contains("Déjà prise par « Activer / désactiver ».", Partie.Ecran());
        // A key with a modifier is accepted as the new menu key.
        Touche("Ctrl+F6");
        Assert.Equal("Ctrl+F6", Reglages.ToucheMenu.ToString());
        Clic(675, 752);
        Clic(400, 119);                             // un clic annule
        Assert.DoesNotContain(Attente, Partie.Ecran());
        Clic(675, 752);
        // Tab is accepted, with a warning that the game also uses it.
        Touche("Tab");
        Assert.Equal("Tab", Reglages.ToucheMenu.ToString());
        Assert.Contains("Aussi liée dans le jeu", Partie.Ecran());
        Clic(675, 752);
        // Restores F3.
        Touche("F3");
        Assert.Equal("F3", Reglages.ToucheMenu.ToString());
    });

    [Fact]
    public void LeJeuEstBloqueMenuOuvertEtLibereAuRelacheDuClicQuiFerme() => partie.Faire(() =>
    {
        Neuf();
        // The game's input asset, enabled before the menu opens.
        var jeu = UnityEngine.Resources.FindObjectsOfTypeAll<InputActionAsset>()[0];
        Assert.True(jeu.enabled);
        Ouvrir();
        Assert.False(jeu.enabled);
        // The window closes on the press, but game input stays disabled until the button is
        // released, so the release never reaches the game.
        Hote.Appui(320 + 1230, 129 + 50);           // la croix de la fenêtre, bouton tenu
        Partie.Jouer(0.1);
        Assert.False(Menu.Ouvert);
        Assert.False(jeu.enabled);
        Hote.Relache();
        Partie.Jouer(0.1);
        Assert.True(jeu.enabled);
    });
}
