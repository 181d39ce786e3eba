namespace Exil.Coeur;

/// <summary>
/// Décide quels emplacements envoyer et suit chaque envoi jusqu'à sa
/// confirmation.
///
/// <para>Un emplacement est en vol depuis son envoi jusqu'à ce que sa quantité
/// passe sous la quantité envoyée, que son objet change ou qu'il disparaisse.
/// Tant qu'il est en vol, on ne le renvoie qu'après un recul, qui double à
/// chaque renvoi sans changement de quantité, jusqu'à un plafond.</para>
///
/// <para>Un objet confirmé trop souvent dans une fenêtre de temps est mis en
/// pause.</para>
/// </summary>
public sealed class Ordonnanceur
{
    /// <summary>
    /// Délai avant le premier envoi, en secondes, compté depuis que
    /// l'emplacement est vu avec son objet.
    /// </summary>
    public double Delai = 0.25;

    /// <summary>
    /// Garde avant un renvoi du même emplacement dont la quantité n'a pas bougé,
    /// en secondes. C'est la durée du recul initial ; chaque renvoi la double.
    /// </summary>
    public double Garde = 0.25;

    /// <summary>Plafond du recul, en secondes.</summary>
    public double ReculMax = 3.0;

    /// <summary>
    /// Nombre maximal d'emplacements choisis par appel.
    /// </summary>
    public int MaxParAppel = 6;

    /// <summary>
    /// Confirmations d'un même objet dans la fenêtre qui constituent une boucle.
    /// </summary>
    public int BoucleMax = 40;

    public double BoucleFenetre = 8.0;

    /// <summary>
    /// Mise en pause d'un objet en boucle, en secondes.
    /// </summary>
    public double BoucleAttente = 20.0;

    /// <summary>Les confirmations depuis le dernier passage : guid et quantité envoyée.</summary>
    public readonly List<(int Guid, int Quantite)> Confirmes = new();

    /// <summary>Les guids mis en pause depuis le dernier passage.</summary>
    public readonly List<int> Boucles = new();

    /// <summary>
    /// Keyed by slot index. All t values must come from one steady clock, in seconds.
    /// </summary>
    private readonly Dictionary<int, Suivi> suivis = new();
    /// <summary>
    /// Pause end time per guid, so the pause follows the object into any slot.
    /// </summary>
    private readonly Dictionary<int, double> objetAttente = new();
    private readonly Dictionary<int, List<double>> historique = new();

    // Réutilisés d'un appel à l'autre.
    private readonly HashSet<int> presents = new();
    private readonly List<int> aRetirer = new();

    private sealed class Suivi
    {
        public int Guid;
        public int Quantite;
        public double Vu;
        public bool EnVol;
        public double DernierEnvoi;
        public int QuantiteEnvoyee;
        public double Recul;
    }

    /// <summary>L'objet est-il en pause à l'instant <paramref name="t"/> ?</summary>
    public bool EnPause(int guid, double t) =>
        objetAttente.TryGetValue(guid, out var jusqu) && t < jusqu;

    /// <summary>Tout oublier : on repart de zéro.</summary>
    public void Reinitialiser()
    {
        suivis.Clear();
        objetAttente.Clear();
        historique.Clear();
        Confirmes.Clear();
        Boucles.Clear();
    }

    /// <summary>Lève la pause et oublie l'historique d'un objet.</summary>
    public void Oublier(int guid)
    {
        objetAttente.Remove(guid);
        historique.Remove(guid);
    }

    // --- confirmation et observation -----------------------------------------

    private void Confirmer(double t, Suivi s)
    {
        s.EnVol = false;
        TotalConfirmes++;
        Confirmes.Add((s.Guid, Math.Max(1, s.QuantiteEnvoyee)));

        // Trop de confirmations du même objet dans la fenêtre : on le met en pause.
        if (!historique.TryGetValue(s.Guid, out var h))
            historique[s.Guid] = h = new List<double>();
        h.Add(t);
        // Sliding window: with the defaults, 40 confirmations of one guid within 8 s pause it for
        // 20 s, and counting then restarts.
        h.RemoveAll(x => x < t - BoucleFenetre);
        if (h.Count >= BoucleMax)
        {
            objetAttente[s.Guid] = t + BoucleAttente;
            h.Clear();
            Boucles.Add(s.Guid);
        }
    }

    public void Observer(double t, IReadOnlyList<Case> cases)
    {
        // These lists hold only this pass's events.
        Confirmes.Clear();
        Boucles.Clear();
        presents.Clear();
        foreach (var (index, _, _, _) in cases) presents.Add(index);

        // Un emplacement disparu alors qu'il était en vol compte comme confirmé.
        aRetirer.Clear();
        // Removals wait in aRetirer because a dictionary cannot change while it is being
        // enumerated.
        foreach (var (i, s) in suivis)
        {
            if (presents.Contains(i)) continue;
            if (s.EnVol) Confirmer(t, s);
            aRetirer.Add(i);
        }
        foreach (var i in aRetirer) suivis.Remove(i);

        foreach (var (index, g, q, _) in cases)
        {
            if (!suivis.TryGetValue(index, out var s))
            {
                // A new slot starts its Delai now and is not in flight.
                suivis[index] = new Suivi { Guid = g, Quantite = q, Vu = t, Recul = Garde };
                continue;
            }

            if (s.Guid != g)
            {
                if (s.EnVol) Confirmer(t, s);
                s.Guid = g; s.Quantite = q; s.Vu = t; s.EnVol = false; s.Recul = Garde;
                continue;
            }

            // Only a drop below the sent quantity confirms. Resetting Vu makes the slot wait Delai
            // again.
            if (s.EnVol && q < s.QuantiteEnvoyee)
            {
                Confirmer(t, s);
                s.Quantite = q; s.Vu = t; s.Recul = Garde;
            }
            else if (q != s.Quantite)
            {
                // Any other change, such as a rise, resets the back-off but keeps the flight state
                // and Vu.
                s.Quantite = q; s.Recul = Garde;
            }
        }
    }

    // --- la décision et le compte d'envoi -------------------------------

    public void Choisir(
        double t,
        IReadOnlyList<Case> cases,
        Func<int, bool> estListe,
        Func<int, bool> estJetable,
        List<int> sortie)
    {
        // Nothing is marked here. The caller must call Envoye for each index it sends, or the slot
        // never counts as in flight.
        sortie.Clear();
        foreach (var (index, g, q, m) in cases)
        {
            // Slots are taken in the order of cases.
            if (sortie.Count >= MaxParAppel) return;
            if (g == 0 || q <= 0 || m) continue;
            if (!estListe(g) || !estJetable(g)) continue;
            if (EnPause(g, t)) continue;
            // Slots that Observer has not seen yet are skipped.
            if (!suivis.TryGetValue(index, out var s)) continue;
            if (Delai > 0 && t - s.Vu < Delai) continue;
            if (s.EnVol && t - s.DernierEnvoi < s.Recul) continue;
            sortie.Add(index);
        }
    }

    public long TotalEnvoyes { get; private set; }
    public long TotalConfirmes { get; private set; }
    public long Renvois { get; private set; }

    public int EnVol
    {
        get { var n = 0; foreach (var s in suivis.Values) if (s.EnVol) n++; return n; }
    }

    public void Envoye(double t, Case c)
    {
        if (!suivis.TryGetValue(c.Index, out var s)) suivis[c.Index] = s = new Suivi
        {
            Guid = c.Guid,
            Quantite = c.Quantite,
            Vu = t,
            Recul = Garde,
        };

        if (s.EnVol && s.QuantiteEnvoyee == c.Quantite && s.Guid == c.Guid)
        {
            Renvois++;
            // With the defaults, the back-off goes 0.25, 0.5, 1, 2, then 3 s. Math.Max keeps it at
            // least Garde.
            s.Recul = Math.Min(ReculMax, Math.Max(Garde, s.Recul * 2));
        }
        s.EnVol = true;
        s.DernierEnvoi = t;
        // A confirmation needs the quantity to fall below this value.
        s.QuantiteEnvoyee = c.Quantite;
        TotalEnvoyes++;
    }
}
