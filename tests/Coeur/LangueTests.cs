/*
 * Tests Langue's tab-separated table: Charger reads it with columns found by the header, and
 * Choisir picks a language. T, P, Nombre and Decimal fetch and format text from it, and Textes and
 * Raccourci build their labels through it. Each test reloads the table first, since another test
 * may have replaced it.
 */
using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

/// <summary>Langue est un état global : tout ce qui s'en sert passe dans la collection « Langue ».</summary>
[Collection("Langue")]
public class LangueTests
{
    // Les colonnes dans un autre ordre que Langue.Codes, et une colonne inconnue.
    private const string Table =
        "cle\tru\txx\ten\tfr\tpl\n" +
        "# commentaire\n" +
        "bonjour\tПривет\t?\tHello\tBonjour\tCześć\n" +
        "seul_fr\t\t\t\tFrançais seul\t\n" +
        "n_objets\t{0} предмет|{0} предмета|{0} предметов\t\t{0} item|{0} items\t{0} objet|{0} objets\t{0} przedmiot|{0} przedmioty|{0} przedmiotów\n" +
        "ligne\t\t\tun\\ndeux\t\t\n" +
        "onglet_tout\t\t\tAll\tTout\t\n" +
        "onglet_liste\t\t\tBlacklist\tListe noire\t\n" +
        "cat_joyaux\t\t\tGems\tJoyaux\t\n" +
        "delai_immediat\t\t\tInstant\tImmédiat\t\n" +
        "delai_secondes\t\t\t{0} s\t{0} s\t\n";

    private static void Choisir(string code)
    {
        // Turning \n into \r\n checks that the loader accepts CRLF line ends.
        Langue.Charger(Table.Replace("\n", "\r\n"));
        Langue.Choisir(code);
    }

    [Fact]
    public void LesColonnesSuiventLEnTete()
    {
        Choisir("ru");
        Assert.Equal("Привет", Langue.T("bonjour"));
        Choisir("fr");
        Assert.Equal("Bonjour", Langue.T("bonjour"));
        Assert.Equal("un\ndeux", Langue.T("ligne"));
        // Nine keys: the header and the # comment line are not counted.
        Assert.Equal(9, Langue.Cles);
    }

    [Fact]
    public void RetombeSurLAnglaisPuisLeFrancaisPuisLaCle()
    {
        // de has no column here, so text falls back to English, then French, then the key itself.
        Choisir("de");
        Assert.Equal("Hello", Langue.T("bonjour"));
        Assert.Equal("Français seul", Langue.T("seul_fr"));
        Assert.Equal("absente", Langue.T("absente"));
        // Un code inconnu choisit l'anglais ; un format faux rend le libellé brut.
        Langue.Choisir("FR");
        Assert.Equal("en", Langue.Code);
        Assert.Equal("{0} s", Langue.T("delai_secondes"));
        Assert.Equal("{0} s", Langue.T("delai_secondes", Array.Empty<object>()));
        // Game language names and culture tags map to codes: Brazilian gives pt, and de-AT gives
        // its language part, de.
        Assert.Equal("pt", Langue.CodeDepuisJeu("Brazilian"));
        Assert.Equal("de", Langue.CodeDepuisJeu("de-AT"));
    }

    /// <summary>
    /// Forms are split on |. French puts 0 in the singular. Russian takes form one for 21 (ends in
    /// 1, not 11), form two for 3 and form three for 12 and 25. Polish keeps form one only for 1,
    /// so 21 takes form three but 22 takes form two.
    /// </summary>
    [Theory]
    [InlineData("en", 1, "1 item")]
    [InlineData("en", 0, "0 items")]
    [InlineData("fr", 0, "0 objet")]
    [InlineData("fr", 2, "2 objets")]
    [InlineData("ru", 21, "21 предмет")]
    [InlineData("ru", 3, "3 предмета")]
    [InlineData("ru", 12, "12 предметов")]
    [InlineData("ru", 25, "25 предметов")]
    [InlineData("pl", 1, "1 przedmiot")]
    [InlineData("pl", 22, "22 przedmioty")]
    [InlineData("pl", 21, "21 przedmiotów")]
    [InlineData("pl", 13, "13 przedmiotów")]
    public void FormesDuPluriel(string code, long n, string attendu)
    {
        Choisir(code);
        Assert.Equal(attendu, Langue.P("n_objets", n));
    }

    [Fact]
    public void MilliersEtDecimales()
    {
        // Thousands are grouped by three only above 999, and the group and decimal separators
        // follow the chosen language.
        Choisir("en");
        Assert.Equal("12,840", Langue.Nombre(12840));
        Assert.Equal("123,456", Langue.Nombre(123456));
        Assert.Equal("-1,234,567", Langue.Nombre(-1234567));
        Assert.Equal("3.14", Langue.Decimal(3.14159, 2));
        Choisir("fr");
        Assert.Equal("12 840", Langue.Nombre(12840));
        Assert.Equal("999", Langue.Nombre(999));
        Assert.Equal("3,14", Langue.Decimal(3.14159, 2));
        Choisir("de");
        Assert.Equal("12.840", Langue.Nombre(12840));
    }

    [Fact]
    public void TextesPassentParLaLangue()
    {
        Choisir("fr");
        Assert.Equal("Tout", Textes.NomOnglet(Onglet.Tout));
        Assert.Equal("Liste noire", Textes.NomOnglet(Onglet.ListeNoire));
        // onglet_divers has no entry, so the key itself is shown; Delai gives the immediate label
        // for 0, otherwise one decimal plus s, so 2 shows as 2.0 s.
        Assert.Equal("onglet_divers", Textes.NomOnglet(Onglet.Divers));
        Assert.Equal("Joyaux", Textes.NomCategorie(Categorie.Joyaux));
        Assert.Equal("Immédiat", Textes.Delai(0f));
        Assert.Equal("1,5 s", Textes.Delai(1.5f));
        Choisir("en");
        Assert.Equal("2.0 s", Textes.Delai(2f));
    }
}

[Collection("Langue")]
public class RaccourciTests
{
    /// <summary>
    /// Modifiers may come before or after the key, with spaces, in English or French spellings or
    /// aliases; middle maps to Mouse3 and xbutton2 to Mouse5, and ToString parses back to the same
    /// value.
    /// </summary>
    [Theory]
    [InlineData("Ctrl+F5", "F5", true, false, false)]
    [InlineData("control + shift + F5", "F5", true, true, false)]
    [InlineData("F5+alt", "F5", false, false, true)]
    [InlineData("Maj+Ctl+Insert", "Insert", true, true, false)]
    [InlineData("middle", "Mouse3", false, false, false)]
    [InlineData("shift+xbutton2", "Mouse5", false, true, false)]
    public void AnalyseLesVariantes(string texte, string touche, bool ctrl, bool maj, bool alt)
    {
        var r = Raccourci.Analyser(texte);
        Assert.Equal(new Raccourci(touche, ctrl, maj, alt), r);
        Assert.Equal(r, Raccourci.Analyser(r.ToString()));
    }

    [Fact]
    public void RefuseLeVideEtLesModificateursSeuls()
    {
        Assert.True(Raccourci.Analyser("  ").Vide);
        Assert.True(Raccourci.Analyser("ctrl+shift").Vide);
        Assert.Equal("Ctrl+Shift+Alt+F5", new Raccourci("F5", true, true, true).ToString());
        // Key names compare without regard to case, and an empty shortcut matches nothing, not
        // even itself.
        Assert.True(new Raccourci("f5", true, false, false).MemeQue(Raccourci.Analyser("Ctrl+F5")));
        Assert.False(Raccourci.Aucun.MemeQue(Raccourci.Aucun));
        Assert.True(NomsTouches.Interdite("Mouse0"));
        Assert.True(NomsTouches.EstModificateur("LeftAlt"));
    }

    [Fact]
    public void AfficheDansLaLangue()
    {
        // This table replaces the whole global one, so LangueTests reload theirs before each use.
        Langue.Charger("cle\tfr\ten\nk_ctrl\tCtrl\tCtrl\nk_maj\tMaj\tShift\nk_pave\tPavé {0}\tNum {0}\n" +
                       "k_souris\tSouris {0}\tMouse {0}\nk_echap\tÉchap\tEsc\n");
        Langue.Choisir("fr");
        // Labels come from the k_ keys joined by " + "; Numpad and Mouse keys fill the {0} of
        // k_pave and k_souris.
        Assert.Equal("Ctrl + Maj + F5", new Raccourci("F5", true, true, false).Afficher());
        Assert.Equal("Pavé 7", new Raccourci("Numpad7", false, false, false).Afficher());
        Assert.Equal("Pavé +", NomsTouches.Afficher("NumpadPlus"));
        Assert.Equal("Souris 4", NomsTouches.Afficher("Mouse4"));
        Assert.Equal("Échap", NomsTouches.Afficher("Escape"));
        // The optional function maps a key to the layout's character, shown in upper case; Digit5
        // shows just 5, and an empty shortcut shows a dash.
        Assert.Equal("A", NomsTouches.Afficher("Q", t => t == "Q" ? "a" : null));
        Assert.Equal("5", NomsTouches.Afficher("Digit5"));
        Assert.Equal("—", Raccourci.Aucun.Afficher());
    }
}
