/*
 * Covers LimiteurSons, which throttles menu sounds over time and mutes them after repeated errors,
 * and SonsFabriques, which generates the sample array for each SonMenu.
 */
using Exil.Coeur;
using Xunit;

namespace Exil.Tests.Coeur;

public class SonsTests
{
    [Fact]
    public void LimiteParSonParSecondeEtApresCinqErreurs()
    {
        var l = new LimiteurSons();
        Assert.True(l.Autoriser(SonMenu.Clic, 10.0));
        // 0.03 s after a click the same sound is refused while a different one passes, and at 0.06
        // s the click passes again.
        Assert.False(l.Autoriser(SonMenu.Clic, 10.03));
        Assert.True(l.Autoriser(SonMenu.Survol, 10.03));
        Assert.True(l.Autoriser(SonMenu.Clic, 10.06));

        // Quinze sons par seconde glissante, pas un de plus.
        var autorises = Enumerable.Range(0, 100).Count(i => l.Autoriser((SonMenu)(i % 11), 20 + i * 0.01));
        Assert.Equal(15, autorises);
        // At 21.005 the attempt made at 20.0 has left the one-second window, so a new sound
        // passes.
        Assert.True(l.Autoriser(SonMenu.Clic, 21.005));

        for (var i = 0; i < 4; i++) l.Erreur();
        Assert.False(l.Coupe);
        l.Erreur();
        Assert.True(l.Coupe);
        // After five errors every sound is refused, even much later.
        Assert.False(l.Autoriser(SonMenu.Erreur, 100));
    }

    [Fact]
    public void ChaqueSonEstCourtDouxEtDistinct()
    {
        var sons = Enum.GetValues<SonMenu>().Select(SonsFabriques.Echantillons).ToList();
        foreach (var s in sons)
        {
            // Lengths must lie between 3 % and 18 % of the sample rate, that is 30 to 180 ms.
            Assert.InRange(s.Length, SonsFabriques.Frequence * 3 / 100, SonsFabriques.Frequence * 18 / 100);
            // Ni claquement au début ni à la fin.
            Assert.InRange(Math.Abs((int)s[0]), 0, 200);
            Assert.InRange(Math.Abs((int)s[^1]), 0, 200);
            Assert.Contains(s, e => Math.Abs((int)e) > 1000);
        }
        Assert.Equal(sons.Count, sons.Select(s => string.Join(",", s)).Distinct().Count());
        // Indexing by the enum value assumes the values run from 0 in the order GetValues returns
        // them.
        Assert.True(sons[(int)SonMenu.Survol].Max(e => Math.Abs((int)e)) < sons[(int)SonMenu.Clic].Max(e => Math.Abs((int)e)) / 2);
    }
}
