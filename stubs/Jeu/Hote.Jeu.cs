// Stand-in only: the game's side of the host driver (Banc.Hote). At start it sets up what the game
// loads before the plug-ins (its UI sound table, its StudioManager, FMOD's systems and the UI VCA);
// then it plays the server, which handles the drop requests the client sent during the frame; and it
// offers the few members that drive the game (item prefabs, entering or leaving a world, giving an
// item, the language) and those that show what happened (inventory, ground, sounds).
using System;
using System.Collections.Generic;
using ProjectM;
using ProjectM.Network;
using Stunlock.Core;
using Stunlock.Fmod;
using Stunlock.Localization;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;

namespace Banc
{
    public static partial class Hote
    {
        /// <summary>Le chemin du VCA du volume de l'interface.</summary>
        public const string CheminVcaInterface = "vca:/UI";

        private sealed class Fiche
        {
            public string Interne, Nom;
            public ItemCategory Categorie;
            public ItemType Type;
            public int PileMax;
            public Sprite Icone;
        }

        /// <summary>Les prefabs d'objets du jeu, par GUID, dans l'ordre d'ajout.</summary>
        private static readonly Dictionary<int, Fiche> objets = new Dictionary<int, Fiche>();
        private static readonly List<(int Guid, int Quantite, int Case)> auSol = new List<(int, int, int)>();
        private static readonly List<string> sonsJoues = new List<string>();
        private static World monde;
        private static Entity personnage, inventaire;
        private static FMOD.Studio.VCA vcaInterface;

        static partial void DemarrerJeu()
        {
            new World("Default World");

            var coeur = new FMOD.System { handle = new IntPtr(1) };
            var studio = new FMOD.Studio.System { handle = new IntPtr(1) };
            FMOD.System.valide = coeur.handle;
            FMOD.Studio.System.valide = studio.handle;
            FMOD.Studio.System.coeur = coeur;
            FMODUnity.RuntimeManager.CoreSystem = coeur;
            FMODUnity.RuntimeManager.StudioSystem = studio;
            vcaInterface.handle = new IntPtr(1);
            FMOD.Studio.VCA.volumes[vcaInterface.handle] = 1f;
            FMOD.Studio.System.vcas[CheminVcaInterface] = vcaInterface.handle;

            // Un événement pour chaque son d'interface, sauf Pressme : sa recherche rend un GUID nul.
            var table = new UISoundMapping { name = "UISoundMapping" };
            foreach (UISoundType t in Enum.GetValues(typeof(UISoundType)))
            {
                if (t == UISoundType.None || t == UISoundType.Pressme) continue;
                var g = new FMOD.GUID { Data1 = 0x5E00 + (int)t, Data2 = 0x11, Data3 = 0x22, Data4 = 0x33 };
                table.evenements[t] = g;
                FMOD.Studio.System.evenements[g] = "event:/UI/" + t;
            }
            StudioManager.Instance = new StudioManager();
        }

        static partial void TraiterServeur()
        {
            if (monde == null) return;
            var em = monde.EntityManager;
            var demandes = em.CreateEntityQuery(ComponentType.ReadOnly<DropInventoryItemEvent>(), ComponentType.ReadOnly<SendNetworkEventTag>())
                             .ToEntityArray(Allocator.Temp);
            for (int d = 0; d < demandes.Length; d++)
            {
                var e = demandes[d];
                var i = em.GetComponentData<DropInventoryItemEvent>(e).SlotIndex;
                if (em.HasComponent<FromCharacter>(e)
                    && InventoryUtilities.TryGetInventoryEntity(em, em.GetComponentData<FromCharacter>(e).Character, out var inv))
                {
                    var cases = em.GetBuffer<InventoryBuffer>(inv);
                    if (i >= 0 && i < cases.Length && cases[i].Amount > 0)
                    {
                        var c = cases[i];
                        cases[i] = default;
                        auSol.Add((c.ItemType.GuidHash, c.Amount, i));
                        Console.WriteLine($"[serveur] {c.Amount} × {NomDe(c.ItemType.GuidHash)} jeté(s) au sol (case {i})");
                    }
                }
                em.DestroyEntity(e);
            }
            demandes.Dispose();
        }

        private static string NomDe(int guid) =>
            objets.TryGetValue(guid, out var f) ? (string.IsNullOrEmpty(f.Nom) ? f.Interne : f.Nom) : "#" + guid;

        /// <summary>Note un son joué (appelé par le stand-in de FMOD) et l'imprime.</summary>
        internal static void NoterSon(string texte)
        {
            sonsJoues.Add(texte);
            Console.WriteLine("[son] " + texte);
        }

        /// <summary>Pose le prefab d'un objet dans le monde : ses données, son icône, la clé de son nom.</summary>
        private static void Poser(int guid, Fiche f)
        {
            var em = monde.EntityManager;
            var pg = new PrefabGUID(guid);
            var e = em.CreateEntity();
            em.AddComponentData(e, new ItemData { ItemCategory = f.Categorie, ItemType = f.Type, MaxAmount = f.PileMax });
            var ps = monde.GetOrCreateSystemManaged<PrefabCollectionSystem>();
            ps.SpawnableNameToPrefabGuidDictionary[f.Interne] = pg;
            ps._PrefabGuidToEntityMap[pg] = e;
            monde.GetOrCreateSystemManaged<GameDataSystem>().ManagedDataRegistry.donnees[pg] =
                new ManagedItemData { Icon = f.Icone, Name = new LocalizationKey(f.Interne + "_Name") };
        }

        // =====================================================================================
        // Stand-in only: the members that drive the game and show what happened.
        // =====================================================================================

        /// <summary>Ajoute un prefab d'objet au jeu (icône d'une couleur unie, nom traduit ; un nom
        /// vide laisse l'objet sans traduction). Posé aussi dans le monde en cours.</summary>
        public static void AjouterObjet(string interne, int guid, string nom, ItemCategory categorie, ItemType type, int pileMax)
        {
            var texture = new Texture2D(4, 4) { name = "Icon_" + interne };
            var couleur = new Color32((byte)guid, (byte)(guid >> 8), (byte)(guid >> 16), 255);
            var pixels = new Color32[16];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = couleur;
            texture.SetPixels32(pixels);
            texture.Apply();
            var icone = Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            icone.name = texture.name;

            var f = new Fiche { Interne = interne, Nom = nom, Categorie = categorie, Type = type, PileMax = pileMax, Icone = icone };
            objets[guid] = f;
            if (!string.IsNullOrEmpty(nom)) Localization.textes[interne + "_Name"] = nom;
            if (monde != null) Poser(guid, f);
        }

        /// <summary>Entre dans un nouveau monde client « Client_0 » (le précédent est quitté) : les
        /// prefabs d'objets, et le personnage local avec un inventaire vide de 36 cases. Le sol est vidé.</summary>
        public static void EntrerMonde()
        {
            QuitterMonde();
            monde = new World("Client_0");
            monde.GetOrCreateSystemManaged<PrefabCollectionSystem>();
            monde.GetOrCreateSystemManaged<GameDataSystem>();
            foreach (var p in objets) Poser(p.Key, p.Value);

            var em = monde.EntityManager;
            var utilisateur = em.CreateEntity();
            personnage = em.CreateEntity();
            em.AddComponentData(personnage, new LocalCharacter());
            em.AddComponentData(personnage, new PlayerCharacter { Name = "Joueur", UserEntity = utilisateur });
            inventaire = em.CreateEntity();
            var cases = em.AddBuffer<InventoryBuffer>(inventaire);
            for (int i = 0; i < 36; i++) cases.Add(default);
            em.AddBuffer<InventoryInstanceElement>(personnage).Add(new InventoryInstanceElement { ExternalInventoryEntity = inventaire });
            auSol.Clear();
        }

        /// <summary>Quitte le monde client (il disparaît).</summary>
        public static void QuitterMonde()
        {
            monde?.Dispose();
            monde = null;
            personnage = inventaire = Entity.Null;
        }

        /// <summary>Donne des objets au personnage : les piles déjà commencées se remplissent
        /// d'abord, puis les cases vides, chacune jusqu'à la pile maximale. Rend ce qui n'a pas tenu
        /// (tout, hors d'un monde ou pour un objet inconnu du jeu).</summary>
        public static int Donner(int guid, int quantite)
        {
            if (monde == null || !objets.TryGetValue(guid, out var f)) return quantite;
            var pile = f.PileMax;
            var cases = monde.EntityManager.GetBuffer<InventoryBuffer>(inventaire);
            for (int passe = 0; passe < 2; passe++)
                for (int i = 0; i < cases.Length && quantite > 0; i++)
                {
                    var c = cases[i];
                    if (passe == 0 ? c.ItemType.GuidHash != guid || c.Amount <= 0 : c.Amount > 0) continue;
                    var n = Math.Min(quantite, pile - c.Amount);
                    if (n <= 0) continue;
                    cases[i] = new InventoryBuffer { ItemType = new PrefabGUID(guid), Amount = c.Amount + n };
                    quantite -= n;
                }
            return quantite;
        }

        /// <summary>Les 36 cases de l'inventaire (GUID 0 : vide) ; rien hors d'un monde.</summary>
        public static IReadOnlyList<(int Guid, int Quantite)> Inventaire()
        {
            var r = new List<(int, int)>();
            if (monde == null) return r;
            var cases = monde.EntityManager.GetBuffer<InventoryBuffer>(inventaire);
            for (int i = 0; i < cases.Length; i++) r.Add((cases[i].Amount > 0 ? cases[i].ItemType.GuidHash : 0, cases[i].Amount));
            return r;
        }

        /// <summary>Ce que le serveur a jeté au sol dans ce monde, dans l'ordre.</summary>
        public static IReadOnlyList<(int Guid, int Quantite, int Case)> AuSol => auSol;

        /// <summary>La langue choisie dans les options du jeu.</summary>
        public static Language Langue
        {
            get => Localization.CurrentLanguage;
            set => Localization.CurrentLanguage = value;
        }

        /// <summary>Le volume de l'interface dans les options du jeu (le VCA de l'interface).</summary>
        public static float VolumeInterface
        {
            get { vcaInterface.getVolume(out var v); return v; }
            set => vcaInterface.setVolume(value);
        }

        /// <summary>Les sons joués depuis le début : « jeu &lt;chemin&gt; » ou « fabriqué &lt;n&gt; volume &lt;v&gt; ».</summary>
        public static IReadOnlyList<string> SonsJoues => sonsJoues;
    }
}
