using System.Globalization;
using System.Text;

namespace Exil.Coeur;

/// <summary>La forme des textes que compare la recherche.</summary>
public static class Recherche
{
    /// <summary>En minuscules, sans accents, sans espaces autour : « Épée » donne « epee ».</summary>
    public static string Normaliser(string texte)
    {
        var sb = new StringBuilder();
        foreach (var c in (texte ?? "").Normalize(NormalizationForm.FormD))
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                sb.Append(char.ToLowerInvariant(c));
        return sb.ToString().Normalize(NormalizationForm.FormC).Trim();
    }
}

/// <summary>Ce que montre la grille : l'onglet, puis la recherche.</summary>
public static class Filtre
{
    /// <summary>
    /// Remplit <paramref name="resultats"/> dans l'ordre de <paramref name="objets"/>. Tout
    /// montre tout, ListeNoire ce que <paramref name="estListe"/> retient, les autres onglets
    /// leur catégorie. Chaque mot de la recherche doit se trouver dans le nom ou le nom interne.
    /// </summary>
    public static void Appliquer(IReadOnlyList<Objet> objets, string recherche, Onglet onglet,
        Func<int, bool> estListe, List<Objet> resultats)
    {
        resultats.Clear();
        var mots = Recherche.Normaliser(recherche).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        foreach (var o in objets)
        {
            // Les catégories suivent Tout dans Onglet, dans le même ordre.
            var garde = onglet switch
            {
                Onglet.Tout => true,
                Onglet.ListeNoire => estListe(o.Guid),
                _ => (int)o.Categorie == (int)onglet - 1,
            };
            if (garde && mots.All(m => o.NomNorm.Contains(m, StringComparison.Ordinal)
                                       || o.InterneNorm.Contains(m, StringComparison.Ordinal)))
                resultats.Add(o);
        }
    }
}
