using System;
using ProjectM;
using Unity.Collections;
using Unity.Entities;

namespace Exil.Jeu;

/// <summary>Le monde client du jeu et le personnage local, relus au début de chaque image.</summary>
internal static class Monde
{
    private static World monde;
    private static EntityQuery requete;

    /// <summary>Avance quand le monde client change : il apparaît, disparaît ou est remplacé.
    /// Jamais -1, pour que la première image de Noyau fasse sa remise à zéro.</summary>
    public static int Generation { get; private set; }

    /// <summary>Un monde client existe et il a un personnage local.</summary>
    public static bool EnJeu { get; private set; }

    /// <summary>Le personnage local (Entity.Null hors du jeu).</summary>
    public static Entity Personnage { get; private set; }

    public static EntityManager Em => monde.EntityManager;

    /// <summary>Le système géré du monde client, ou null.</summary>
    public static T Systeme<T>() where T : ComponentSystemBase => monde?.GetExistingSystemManaged<T>();

    /// <summary>Trouve le monde client (celui dont le nom commence par « Client ») et son personnage local.</summary>
    public static void Rafraichir()
    {
        World trouve = null;
        foreach (var w in World.All)
            if (w.IsCreated && w.Name.StartsWith("Client", StringComparison.Ordinal)) { trouve = w; break; }
        if (trouve != monde)
        {
            monde = trouve;
            Generation++;
            if (trouve != null) requete = trouve.EntityManager.CreateEntityQuery(ComponentType.ReadOnly<LocalCharacter>());
        }
        var perso = Entity.Null;
        if (monde != null)
        {
            var tous = requete.ToEntityArray(Allocator.Temp);
            if (tous.Length > 0) perso = tous[0];
            tous.Dispose();
        }
        Personnage = perso;
        EnJeu = perso != Entity.Null;
    }
}
