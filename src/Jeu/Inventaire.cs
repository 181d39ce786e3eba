using System;
using System.Collections.Generic;
using Exil.Coeur;
using ProjectM;
using ProjectM.Network;

namespace Exil.Jeu;

/// <summary>L'inventaire du personnage local : le lire case par case, demander au serveur d'en jeter une.</summary>
internal static class Inventaire
{
    /// <summary>Les premières cases forment la barre d'action.</summary>
    public const int Barre = 8;

    /// <summary>Remplit <paramref name="cases"/> d'une case par emplacement (vide : GUID 0) ; faux
    /// si l'inventaire est illisible. <paramref name="estListe"/> n'est pas lu : toutes les cases sont
    /// rendues, l'ordonnanceur doit voir aussi celles qui changent d'objet.</summary>
    public static bool Lire(List<Case> cases, bool protegerBarre, Func<int, bool> estListe)
    {
        cases.Clear();
        if (!Monde.EnJeu) return false;
        var em = Monde.Em;
        if (!InventoryUtilities.TryGetInventoryEntity(em, Monde.Personnage, out var inv) || !em.HasComponent<InventoryBuffer>(inv)) return false;
        var b = em.GetBuffer<InventoryBuffer>(inv);
        for (int i = 0; i < b.Length; i++)
        {
            var c = b[i];
            var guid = c.Amount > 0 ? c.ItemType.GuidHash : 0;
            cases.Add(new Case(i, guid, guid == 0 ? 0 : c.Amount, protegerBarre && i < Barre));
        }
        return true;
    }

    /// <summary>Envoie au serveur la demande de jeter au sol la pile de la case <paramref name="index"/> ;
    /// vrai une fois envoyée.</summary>
    public static bool Jeter(int index)
    {
        if (!Monde.EnJeu) return false;
        var em = Monde.Em;
        var perso = Monde.Personnage;
        var e = em.CreateEntity();
        em.AddComponentData(e, new DropInventoryItemEvent { SlotIndex = index });
        em.AddComponentData(e, new FromCharacter { Character = perso, User = em.GetComponentData<PlayerCharacter>(perso).UserEntity });
        em.AddComponentData(e, new SendNetworkEventTag());
        return true;
    }
}
