namespace Exil.Coeur;

/// <summary>
/// La géométrie de la grille d'objets, en unités du canevas, y vers le bas. Une ligne de
/// hauteur h commence à marge + ligne × h dans le contenu.
/// </summary>
public static class Grille
{
    /// <summary>Autant de cellules que la largeur en contient, au moins une : 810 / 88 donne 9.</summary>
    public static int Colonnes(float largeur, float cellule) =>
        Math.Max(1, (int)Math.Floor(largeur / cellule));

    /// <summary>Lignes nécessaires : 25 objets sur 9 colonnes font 3 lignes.</summary>
    public static int Lignes(int nombre, int colonnes) =>
        nombre <= 0 || colonnes <= 0 ? 0 : (nombre + colonnes - 1) / colonnes;

    /// <summary>
    /// La première ligne au moins en partie visible et le nombre de lignes à dessiner depuis
    /// elle, sans dépasser <paramref name="nbLignes"/>.
    /// </summary>
    public static (int Premiere, int Nombre) LignesVisibles(float position, float vue,
        float hauteurLigne, float marge, int nbLignes)
    {
        var premiere = Math.Clamp((int)Math.Floor((position - marge) / hauteurLigne), 0, Math.Max(0, nbLignes));
        var fin = Math.Min(nbLignes, (int)Math.Ceiling((position + vue - marge) / hauteurLigne));
        return (premiere, Math.Max(0, fin - premiere));
    }

    /// <summary>
    /// L'objet sous (x, y), pris dans la vue (y avant défilement), ou -1. Chaque cellule a une
    /// zone sensible de <paramref name="largeurTouche"/> × <paramref name="hauteurTouche"/>
    /// centrée : entre deux cases, ou au-delà de <paramref name="total"/>, rien.
    /// </summary>
    public static int Toucher(float x, float y, float position, float celluleL, float hauteurLigne,
        float marge, int colonnes, int total, float largeurTouche, float hauteurTouche)
    {
        var yc = y + position - marge;
        if (x < 0f || yc < 0f || celluleL <= 0f || hauteurLigne <= 0f) return -1;
        var colonne = (int)(x / celluleL);
        var ligne = (int)(yc / hauteurLigne);
        if (colonne >= colonnes) return -1;
        if (Math.Abs(x - (colonne + 0.5f) * celluleL) > largeurTouche / 2f) return -1;
        if (Math.Abs(yc - (ligne + 0.5f) * hauteurLigne) > hauteurTouche / 2f) return -1;
        var i = ligne * colonnes + colonne;
        return i < total ? i : -1;
    }
}

/// <summary>
/// Le défilement d'une vue verticale : la cible suit les gestes, la position la rejoint en
/// douceur. Tout est en unités du canevas, 0 en haut.
/// </summary>
public sealed class Defilement
{
    /// <summary>La hauteur visible.</summary>
    public float Vue { get; set; }
    /// <summary>La hauteur de tout le contenu.</summary>
    public float Contenu { get; set; }
    /// <summary>Le décalage affiché.</summary>
    public float Position { get; private set; }
    /// <summary>Le décalage voulu, toujours dans [0, Max].</summary>
    public float Cible { get; private set; }

    private float Max => Math.Max(0f, Contenu - Vue);

    /// <summary>Vrai quand le contenu dépasse la vue.</summary>
    public bool Utile => Contenu > Vue;

    /// <summary>Sens +1 remonte vers le haut (0), −1 descend, de <paramref name="pas"/>.</summary>
    public void Molette(float sens, float pas) => Aller(Cible - sens * pas, false);

    /// <summary>Vise <paramref name="cible"/>, bornée ; immédiat : la position y est aussitôt.</summary>
    public void Aller(float cible, bool immediat)
    {
        Cible = Math.Clamp(cible, 0f, Max);
        if (immediat) Position = Cible;
    }

    /// <summary>
    /// Le décalage et la hauteur de la poignée sur une piste de hauteur
    /// <paramref name="piste"/> : la part visible du contenu, au moins <paramref name="minimum"/>.
    /// </summary>
    public (float Decalage, float Hauteur) Poignee(float piste, float minimum)
    {
        if (!Utile) return (0f, piste);
        var hauteur = Math.Clamp(piste * Vue / Contenu, Math.Min(minimum, piste), piste);
        return ((piste - hauteur) * Math.Clamp(Position / Max, 0f, 1f), hauteur);
    }

    /// <summary>La position qui place la poignée à <paramref name="decalage"/> sur la piste.</summary>
    public float DepuisPoignee(float decalage, float piste, float hauteurPoignee)
    {
        var course = piste - hauteurPoignee;
        return course <= 0f ? 0f : Math.Clamp(decalage / course, 0f, 1f) * Max;
    }

    /// <summary>
    /// Rapproche la position de la cible (exponentiel, ~23 % par image à 60 i/s) et l'y pose
    /// à moins d'une demi-unité. La cible est rebornée si la vue ou le contenu ont changé.
    /// </summary>
    public void Avancer(float dt)
    {
        Cible = Math.Clamp(Cible, 0f, Max);
        Position += (Cible - Position) * (1f - MathF.Exp(-16f * Math.Max(0f, dt)));
        if (Math.Abs(Cible - Position) < 0.5f) Position = Cible;
    }
}

/// <summary>Les courbes des animations de l'interface.</summary>
public static class Anim
{
    /// <summary>
    /// Rapproche <paramref name="v"/> de <paramref name="cible"/> (exponentiel, selon
    /// <paramref name="vitesse"/> par seconde) ; tout près, rend la cible exacte.
    /// </summary>
    public static float Approcher(float v, float cible, float vitesse, float dt)
    {
        v += (cible - v) * (1f - MathF.Exp(-vitesse * Math.Max(0f, dt)));
        return Math.Abs(cible - v) < 0.002f ? cible : v;
    }

    /// <summary>Une pulsation douce de 0 à 1 et retour, sur <paramref name="periode"/> secondes.</summary>
    public static float Pouls(double t, double periode) =>
        periode <= 0 ? 0f : (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * t / periode));

    /// <summary>1 − (1 − x)³ : démarre vite, se pose en douceur.</summary>
    public static float SortieCubique(float x)
    {
        var u = 1f - Math.Clamp(x, 0f, 1f);
        return 1f - u * u * u;
    }

    /// <summary>Sortie avec rebond : dépasse 1 d'environ 10 % vers x = 0,6, puis s'y pose.</summary>
    public static float SortieDos(float x)
    {
        const float C1 = 1.70158f, C3 = C1 + 1f;
        var u = Math.Clamp(x, 0f, 1f) - 1f;
        return 1f + C3 * u * u * u + C1 * u * u;
    }
}
