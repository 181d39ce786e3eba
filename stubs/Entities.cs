// Stand-in for Unity Entities (Unity.Entities, Unity.Collections): worlds, entities, components and
// buffers in a plain in-memory store, managed systems, and entity queries. Only the members the
// plug-in and the game's stand-in call. Everything runs on the frame thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    /// <summary>Un tableau « natif », ici un tableau géré.</summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] valeurs;

        /// <summary>
        /// The managed array is kept as it is, not copied, and the allocator is ignored. Writes
        /// through either one show in the other, whereas Unity copies the data into native memory.
        /// Dispose clears only this copy of the struct.
        /// </summary>
        public NativeArray(T[] valeurs, Allocator allocator) { this.valeurs = valeurs; }

        public int Length => valeurs.Length;
        public T this[int i] { get => valeurs[i]; set => valeurs[i] = value; }
        public void Dispose() => valeurs = null;
    }
}

namespace Unity.Entities
{
    using Unity.Collections;

    public interface IComponentData { }
    public interface IBufferElementData { }

    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;

        public static Entity Null => default;

        public bool Equals(Entity autre) => Index == autre.Index && Version == autre.Version;
        public override bool Equals(object autre) => autre is Entity e && Equals(e);
        public override int GetHashCode() => Index * 397 ^ Version;
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
        public override string ToString() => $"Entity({Index}:{Version})";
    }

    public struct ComponentType
    {
        internal Type Type;

        public static ComponentType ReadOnly<T>() => new ComponentType { Type = typeof(T) };
    }

    /// <summary>Les éléments d'un tampon attaché à une entité (la liste même du magasin).</summary>
    public struct DynamicBuffer<T> where T : struct
    {
        private readonly List<T> elements;

        internal DynamicBuffer(List<T> elements) { this.elements = elements; }

        public int Length => elements.Count;
        public T this[int i] { get => elements[i]; set => elements[i] = value; }
        public int Add(T element) { elements.Add(element); return elements.Count - 1; }
    }

    /// <summary>Les entités qui portent tous les types demandés, relues à chaque appel.</summary>
    public struct EntityQuery
    {
        private readonly EntityManager em;
        private readonly Type[] types;

        internal EntityQuery(EntityManager em, Type[] types) { this.em = em; this.types = types; }

        public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(em.Avec(types), allocator);
    }

    /// <summary>Le magasin d'un monde : chaque entité vivante et ses composants, par type. Un
    /// tampon y est rangé comme une List&lt;T&gt;.</summary>
    public struct EntityManager
    {
        private sealed class Magasin
        {
            public int Dernier;
            public readonly Dictionary<Entity, Dictionary<Type, object>> Entites = new Dictionary<Entity, Dictionary<Type, object>>();
        }

        private readonly Magasin m;

        private EntityManager(Magasin m) { this.m = m; }

        internal static EntityManager Nouveau() => new EntityManager(new Magasin());
        internal void Vider() => m.Entites.Clear();

        private Dictionary<Type, object> ComposantsDe(Entity e) =>
            m.Entites.TryGetValue(e, out var c) ? c : throw new ArgumentException($"{e} n'existe pas.");

        public Entity CreateEntity(params ComponentType[] types)
        {
            // Indices only grow and Version is always 1, so a destroyed entity's index is never
            // reused; Unity recycles indices and raises Version on reuse.
            var e = new Entity { Index = ++m.Dernier, Version = 1 };
            var c = new Dictionary<Type, object>();
            foreach (var t in types) c[t.Type] = Activator.CreateInstance(t.Type);
            m.Entites[e] = c;
            return e;
        }

        public void DestroyEntity(Entity e) => m.Entites.Remove(e);
        public bool Exists(Entity e) => m.Entites.ContainsKey(e);
        public bool HasComponent<T>(Entity e) => m.Entites.TryGetValue(e, out var c) && c.ContainsKey(typeof(T));

        public T GetComponentData<T>(Entity e) where T : struct =>
            ComposantsDe(e).TryGetValue(typeof(T), out var v) ? (T)v : throw new ArgumentException($"{e} n'a pas de {typeof(T).Name}.");

        public bool AddComponentData<T>(Entity e, T valeur) where T : struct
        {
            var c = ComposantsDe(e);
            var neuf = !c.ContainsKey(typeof(T));
            c[typeof(T)] = valeur;
            return neuf;
        }

        public DynamicBuffer<T> AddBuffer<T>(Entity e) where T : struct
        {
            var l = new List<T>();
            ComposantsDe(e)[typeof(T)] = l;
            return new DynamicBuffer<T>(l);
        }

        /// <summary>
        /// isReadOnly is ignored; the buffer returned can always be written.
        /// </summary>
        public DynamicBuffer<T> GetBuffer<T>(Entity e, bool isReadOnly = false) where T : struct =>
            ComposantsDe(e).TryGetValue(typeof(T), out var v) && v is List<T> l ? new DynamicBuffer<T>(l) : throw new ArgumentException($"{e} n'a pas de tampon {typeof(T).Name}.");

        public EntityQuery CreateEntityQuery(params ComponentType[] types) => new EntityQuery(this, types.Select(t => t.Type).ToArray());

        internal Entity[] Avec(Type[] types) =>
            m.Entites.Where(p => types.All(p.Value.ContainsKey)).Select(p => p.Key).OrderBy(e => e.Index).ToArray();
    }

    /// <summary>Un système géré, rattaché à un monde.</summary>
    public abstract class ComponentSystemBase
    {
        public World World { get; internal set; }
        public EntityManager EntityManager => World.EntityManager;
    }

    public abstract class SystemBase : ComponentSystemBase { }

    public class World : IDisposable
    {
        private static readonly List<World> tous = new List<World>();
        private readonly List<ComponentSystemBase> systemes = new List<ComponentSystemBase>();

        public World(string name)
        {
            Name = name;
            EntityManager = EntityManager.Nouveau();
            IsCreated = true;
            tous.Add(this);
        }

        /// <summary>Les mondes vivants, dans l'ordre de création.</summary>
        public static IReadOnlyList<World> All => tous;

        public string Name { get; }
        public bool IsCreated { get; private set; }
        public EntityManager EntityManager { get; }

        public T GetExistingSystemManaged<T>() where T : ComponentSystemBase => systemes.OfType<T>().FirstOrDefault();

        public T GetOrCreateSystemManaged<T>() where T : ComponentSystemBase, new()
        {
            var s = GetExistingSystemManaged<T>();
            if (s != null) return s;
            s = new T { World = this };
            systemes.Add(s);
            return s;
        }

        public void Dispose()
        {
            if (!IsCreated) return;
            IsCreated = false;
            tous.Remove(this);
            systemes.Clear();
            EntityManager.Vider();
        }

        public override string ToString() => Name;
    }
}
