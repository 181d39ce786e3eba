namespace Exil.Coeur;

/// <summary>Les libellés des onglets, des catégories et du délai, dans la langue affichée.</summary>
public static class Textes
{
    public static string NomOnglet(Onglet o) => Langue.T(o switch
    {
        Onglet.Tout => "onglet_tout",
        Onglet.Ressources => "onglet_ressources",
        Onglet.Recoltes => "onglet_recoltes",
        Onglet.Consommables => "onglet_consommables",
        Onglet.Equipement => "onglet_equipement",
        Onglet.Joyaux => "onglet_joyaux",
        Onglet.Divers => "onglet_divers",
        _ => "onglet_liste",
    });

    public static string NomCategorie(Categorie c) => Langue.T(c switch
    {
        Categorie.Ressources => "cat_ressources",
        Categorie.Recoltes => "cat_recoltes",
        Categorie.Consommables => "cat_consommables",
        Categorie.Equipement => "cat_equipement",
        Categorie.Joyaux => "cat_joyaux",
        _ => "cat_divers",
    });

    /// <summary>« Immédiat », ou « 1,5 s » à la langue (un chiffre après la virgule).</summary>
    public static string Delai(float secondes) => secondes < 0.05f
        ? Langue.T("delai_immediat")
        : Langue.T("delai_secondes", Langue.Decimal(secondes, 1));
}
