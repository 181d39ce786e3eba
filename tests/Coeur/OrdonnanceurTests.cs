/*
 * Exercises Ordonnanceur, which decides when an inventory case may be sent and then tracks that
 * send until a later observation confirms it. Each test first calls Observer with a time and the
 * visible cases, then calls Choisir or Envoye, and reads counters such as EnVol, Confirmes,
 * Renvois and Boucles. Times are plain seconds passed in by the test, so the results do not depend
 * on any clock.
 */
using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

public class OrdonnanceurTests
{
    private const int G = 77;
    private static readonly Func<int, bool> Oui = _ => true;

    /// <summary>
    /// Passes an always-true predicate for both filters so that only timing decides, and returns
    /// the first constructor value of each chosen case.
    /// </summary>
    private static List<int> Choisir(Ordonnanceur o, double t, params Case[] cases)
    {
        var sortie = new List<int>();
        o.Choisir(t, cases, Oui, Oui, sortie);
        return sortie;
    }

    [Fact]
    public void AttendLeDelaiPuisEnvoie()
    {
        var o = new Ordonnanceur();
        var c = new Case(3, G, 5, false);
        o.Observer(1.0, new[] { c });
        // The case is seen at 1.0, is still waiting at 1.2 and is chosen at 1.25, so the default
        // delay lies between 0.2 and 0.25 s.
        Assert.Empty(Choisir(o, 1.2, c));
        Assert.Equal(new[] { 3 }, Choisir(o, 1.25, c));
        // Une case protégée ou hors liste n'est jamais choisie.
        Assert.Empty(Choisir(o, 9, c with { Protegee = true }));
        var sortie = new List<int>();
        o.Choisir(9, new[] { c }, _ => false, Oui, sortie);
        Assert.Empty(sortie);
    }

    [Fact]
    public void LeReculDoubleJusquAuPlafond()
    {
        // A zero delay isolates the backoff: every wait below comes only from resending the same
        // unconfirmed case.
        var o = new Ordonnanceur { Delai = 0 };
        var c = new Case(0, G, 5, false);
        var t = 1.0;
        o.Observer(t, new[] { c });
        o.Envoye(t, c);
        // Waits double from 0.25 to 2 and then stay capped at 3. Each pass checks that the case is
        // not chosen one hundredth of a second early and is chosen exactly on time.
        foreach (var attente in new[] { 0.25, 0.5, 1, 2, 3, 3 })
        {
            Assert.Empty(Choisir(o, t + attente - 0.01, c));
            Assert.Equal(new[] { 0 }, Choisir(o, t + attente, c));
            t += attente;
            o.Envoye(t, c);
        }
        // One resend per loop pass, counted after the first send.
        Assert.Equal(6, o.Renvois);
    }

    [Fact]
    public void ConfirmeParLaBaisse_LeChangementDObjet_EtLaDisparition()
    {
        var o = new Ordonnanceur();
        var a = new Case(0, G, 5, false);
        var b = new Case(1, 88, 2, false);
        var c = new Case(2, 99, 1, false);
        o.Observer(0, new[] { a, b, c });
        o.Envoye(1, a); o.Envoye(1, b); o.Envoye(1, c);
        Assert.Equal(3, o.EnVol);

        // Une hausse ne confirme rien.
        o.Observer(1.1, new[] { a with { Quantite = 6 }, b, c });
        Assert.Empty(o.Confirmes);

        // Three confirmations arrive at once: a drops from 5 to 4, b keeps its quantity but
        // changes object, and c is missing. Confirmes reports the Guid and quantity recorded at
        // send time, so b appears as (88, 2) and not under its new Guid.
        o.Observer(1.2, new[] { a with { Quantite = 4 }, b with { Guid = 5 } });
        Assert.Equal(new[] { (G, 5), (99, 1), (88, 2) }.OrderBy(x => x.Item1), o.Confirmes.OrderBy(x => x.Guid));
        Assert.Equal(3, o.TotalConfirmes);
        Assert.Equal(0, o.EnVol);
    }

    [Fact]
    public void QuaranteConfirmationsEnHuitSecondesMettentEnPause()
    {
        var o = new Ordonnanceur();
        var c = new Case(0, G, 1, false);
        var boucles = new List<int>();
        double t = 0;
        // Forty confirmations 0.15 s apart span 5.85 s, inside the 8 s window, so G is reported as
        // a loop exactly once.
        for (var i = 0; i < 40; i++, t += 0.15)
        {
            o.Observer(t, new[] { c });
            o.Envoye(t, c);
            o.Observer(t + 0.05, Array.Empty<Case>());
            boucles.AddRange(o.Boucles);
        }
        Assert.Equal(new[] { G }, boucles);
        // The pause starts right away and is over 21 s later.
        Assert.True(o.EnPause(G, t));
        o.Observer(t, new[] { c });
        Assert.Empty(Choisir(o, t + 1, c));
        Assert.False(o.EnPause(G, t + 21));

        // Les mêmes confirmations étalées sur plus de 8 s ne font pas de boucle.
        var lent = new Ordonnanceur();
        // Spaced 0.25 s apart, the forty confirmations span 9.75 s, so no loop is ever reported.
        for (var i = 0; i < 40; i++)
        {
            lent.Observer(i * 0.25, new[] { c });
            lent.Envoye(i * 0.25, c);
            lent.Observer(i * 0.25 + 0.05, Array.Empty<Case>());
            Assert.Empty(lent.Boucles);
        }
    }
}
