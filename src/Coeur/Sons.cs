namespace Exil.Coeur;

/// <summary>Les sons du menu, dans l'ordre des équivalents du jeu (SonsJeu).</summary>
public enum SonMenu { Retirer, Ajouter, Clic, Survol, Touche, Ouvrir, Fermer, Activer, Desactiver, Onglet, Erreur }

/// <summary>
/// Garde-fou des sons : un même son au plus une fois par 0,05 s, au plus 15 sons par
/// seconde glissante, et plus aucun après 5 erreurs.
/// </summary>
public sealed class LimiteurSons
{
    private readonly Dictionary<SonMenu, double> derniers = new();
    private readonly Queue<double> recents = new();
    private int erreurs;

    /// <summary>Vrai après 5 erreurs : les sons sont coupés pour la session.</summary>
    public bool Coupe => erreurs >= 5;

    public void Erreur() => erreurs++;

    /// <summary>Vrai si <paramref name="s"/> peut jouer à l'instant <paramref name="t"/>, en secondes ; le compte alors.</summary>
    public bool Autoriser(SonMenu s, double t)
    {
        if (Coupe || derniers.TryGetValue(s, out var d) && t - d < 0.05) return false;
        while (recents.Count > 0 && t - recents.Peek() >= 1.0) recents.Dequeue();
        if (recents.Count >= 15) return false;
        derniers[s] = t;
        recents.Enqueue(t);
        return true;
    }
}

/// <summary>
/// Les sons fabriqués, quand ceux du jeu manquent : un ton court par son, PCM 16 bits mono,
/// avec attaque et extinction douces pour ne pas claquer.
/// </summary>
public static class SonsFabriques
{
    public const int Frequence = 44100;

    /// <summary>Les échantillons d'un son, de 30 à 180 ms.</summary>
    public static short[] Echantillons(SonMenu s) => s switch
    {
        SonMenu.Retirer => Ton(700, 420, 0.09, 0.35),
        SonMenu.Ajouter => Ton(520, 880, 0.09, 0.35),
        SonMenu.Clic => Ton(1300, 1100, 0.035, 0.3, true),
        SonMenu.Survol => Ton(2000, 2000, 0.03, 0.08),
        SonMenu.Touche => Ton(900, 900, 0.05, 0.3, true),
        SonMenu.Ouvrir => Ton(392, 587, 0.15, 0.3),
        SonMenu.Fermer => Ton(587, 392, 0.12, 0.3),
        SonMenu.Activer => Suite(Ton(523, 523, 0.07, 0.3), Ton(784, 784, 0.09, 0.3)),
        SonMenu.Desactiver => Suite(Ton(784, 784, 0.07, 0.3), Ton(523, 523, 0.09, 0.3)),
        SonMenu.Onglet => Ton(1050, 1250, 0.04, 0.25),
        _ => Suite(Ton(180, 180, 0.06, 0.4, true), new short[Frequence * 3 / 100], Ton(180, 180, 0.06, 0.4, true)),
    };

    /// <summary>
    /// Un ton glissant de <paramref name="debut"/> à <paramref name="fin"/> Hz : sinus, ou
    /// triangle plus mat ; 4 ms d'attaque, puis une extinction qui finit à zéro.
    /// </summary>
    private static short[] Ton(double debut, double fin, double duree, double volume, bool triangle = false)
    {
        var n = (int)(duree * Frequence);
        var r = new short[n];
        var attaque = 0.004 * Frequence;
        double phase = 0;
        for (var i = 0; i < n; i++)
        {
            var x = (double)i / n;
            phase += (debut + (fin - debut) * x) / Frequence;
            var f = phase % 1.0;
            var onde = triangle ? 1 - 4 * Math.Abs(f - 0.5) : Math.Sin(2 * Math.PI * f);
            var enveloppe = Math.Min(1, i / attaque) * (1 - x) * (1 - x);
            r[i] = (short)(onde * enveloppe * volume * short.MaxValue);
        }
        return r;
    }

    private static short[] Suite(params short[][] morceaux) => morceaux.SelectMany(m => m).ToArray();
}
