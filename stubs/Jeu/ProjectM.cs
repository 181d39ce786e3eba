// Stand-in for the game's ProjectM assembly: item prefabs and their data (PrefabCollectionSystem,
// ItemData, GameDataSystem and its managed registry, ManagedItemData), the local character and its
// inventory, the drop request a client sends (ProjectM.Network), and the UI sound table
// (UISoundMapping). Only the members the plug-in calls; the host's driver (Hote.Jeu.cs) fills them.
using System;
using System.Collections.Generic;
using Stunlock.Core;
using Stunlock.Fmod;
using Stunlock.Localization;
using Unity.Entities;

namespace ProjectM
{
    [Flags]
    public enum ItemCategory : long
    {
        NONE = 0, Weapon = 1, Armor = 2, Gem = 4, BloodBound = 8, Flower = 16, Lumber = 32, Stone = 64,
        BloodEssence = 128, SoulBound = 256, TeleportBound = 512, Silver = 1024, LoseDurabilityOnDeath = 2048,
        Knowledge = 4096, Blood = 8192, Relic = 16384,
    }

    public enum ItemType { Stackable, Consumable, Equippable, ItemBuilding, Memory, Tech, OrbOfKnowledge, VBloodEssence }

    /// <summary>Les données d'un prefab d'objet.</summary>
    public struct ItemData : IComponentData
    {
        public ItemCategory ItemCategory;
        public ItemType ItemType;
        /// <summary>La pile maximale.</summary>
        public int MaxAmount;
    }

    /// <summary>Les données gérées d'un objet : son icône et la clé de son nom.</summary>
    public class ManagedItemData
    {
        public UnityEngine.Sprite Icon;
        public LocalizationKey Name;
    }

    /// <summary>Les données gérées des prefabs, par GUID.</summary>
    public class ManagedDataRegistry
    {
        internal readonly Dictionary<PrefabGUID, object> donnees = new Dictionary<PrefabGUID, object>();

        public T GetOrDefaultWithoutLogging<T>(PrefabGUID guid, T defaultValue) where T : class =>
            donnees.TryGetValue(guid, out var d) && d is T t ? t : defaultValue;
    }

    public class PrefabCollectionSystem : SystemBase
    {
        /// <summary>Nom interne (« Item_… ») → GUID.</summary>
        public Dictionary<string, PrefabGUID> SpawnableNameToPrefabGuidDictionary = new Dictionary<string, PrefabGUID>();
        /// <summary>GUID → entité prefab.</summary>
        public Dictionary<PrefabGUID, Entity> _PrefabGuidToEntityMap = new Dictionary<PrefabGUID, Entity>();
    }

    public class GameDataSystem : SystemBase
    {
        public ManagedDataRegistry ManagedDataRegistry = new ManagedDataRegistry();
    }

    /// <summary>Marque le personnage que le joueur local contrôle.</summary>
    public struct LocalCharacter : IComponentData { }

    /// <summary>Un personnage joueur et l'entité de son utilisateur.</summary>
    public struct PlayerCharacter : IComponentData
    {
        public string Name;
        public Entity UserEntity;
    }

    /// <summary>Une case d'inventaire : l'objet (GUID 0 si vide) et la quantité.</summary>
    public struct InventoryBuffer : IBufferElementData
    {
        public PrefabGUID ItemType;
        public int Amount;
    }

    /// <summary>Les inventaires qu'un personnage porte (le premier est le principal).</summary>
    public struct InventoryInstanceElement : IBufferElementData
    {
        public Entity ExternalInventoryEntity;
    }

    public static class InventoryUtilities
    {
        /// <summary>L'entité de l'inventaire principal du personnage.</summary>
        public static bool TryGetInventoryEntity(EntityManager entityManager, Entity characterEntity, out Entity inventoryEntity)
        {
            inventoryEntity = Entity.Null;
            if (!entityManager.HasComponent<InventoryInstanceElement>(characterEntity)) return false;
            var b = entityManager.GetBuffer<InventoryInstanceElement>(characterEntity);
            if (b.Length == 0) return false;
            inventoryEntity = b[0].ExternalInventoryEntity;
            return entityManager.Exists(inventoryEntity);
        }
    }

    /// <summary>Les sons de l'interface du jeu (extrait).</summary>
    public enum UISoundType
    {
        None, Generic_Hover, Generic_Interact, Pressme, Pre_Create, Create,
        Scriptable_SelectionBanner_Show, Scriptable_SelectionBanner_Hide,
        Scriptable_Map_Zoom_In, Scriptable_Map_Zoom_Out, Scriptable_Map_Marker_Add,
    }

    /// <summary>La table du jeu : son d'interface → événement FMOD. Un son sans événement rend un
    /// événement au GUID nul.</summary>
    public class UISoundMapping : UnityEngine.ScriptableObject
    {
        internal readonly Dictionary<UISoundType, FMOD.GUID> evenements = new Dictionary<UISoundType, FMOD.GUID>();

        public FmodEvent GetFmodEvent(UISoundType type) =>
            new FmodEvent(evenements.TryGetValue(type, out var g) ? g : default);
    }
}

namespace ProjectM.Network
{
    /// <summary>Qui envoie un événement réseau : le personnage et son utilisateur.</summary>
    public struct FromCharacter : IComponentData
    {
        public Entity Character;
        public Entity User;
    }

    /// <summary>Marque une entité événement que le client doit envoyer au serveur.</summary>
    public struct SendNetworkEventTag : IComponentData { }

    /// <summary>Demande au serveur de jeter au sol la pile d'une case de l'inventaire.</summary>
    public struct DropInventoryItemEvent : IComponentData
    {
        public int SlotIndex;
    }
}
