namespace Exil.Coeur;

/// <summary>Les familles d'objets du menu, dans l'ordre d'affichage.</summary>
public enum Categorie { Ressources, Recoltes, Consommables, Equipement, Joyaux, Divers }

/// <summary>
/// Les onglets du menu : tout, les six catégories dans l'ordre de <see cref="Categorie"/>,
/// puis la liste noire. Les valeurs vont de 0 à n − 1 : le menu compte dessus.
/// </summary>
public enum Onglet { Tout, Ressources, Recoltes, Consommables, Equipement, Joyaux, Divers, ListeNoire }

/// <summary>Un objet du jeu tel que le menu le montre.</summary>
public sealed class Objet
{
    public int Guid { get; set; }
    public string Nom { get; set; } = "";
    /// <summary>Le nom passé par <see cref="Recherche.Normaliser"/>.</summary>
    public string NomNorm { get; set; } = "";
    /// <summary>Le nom du prefab, « Item_… ».</summary>
    public string Interne { get; set; } = "";
    public string InterneNorm { get; set; } = "";
    public Categorie Categorie { get; set; }
    public bool Jetable { get; set; } = true;
    /// <summary>Une clé de <see cref="Langue"/>, vide quand l'objet est jetable.</summary>
    public string RaisonNonJetable { get; set; } = "";
    public int PileMax { get; set; } = 1;
}
