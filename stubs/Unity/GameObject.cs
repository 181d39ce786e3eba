// Stand-in for Unity's scene objects (UnityEngine.GameObject, Component, Transform, RectTransform,
// Behaviour, MonoBehaviour): a tree of GameObjects holding components. AddComponent builds a
// component through its (IntPtr) constructor when it has one, as IL2CPP does. Destroying a
// GameObject destroys its components and children; a MonoBehaviour then receives OnDestroy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private readonly List<Component> composants = new List<Component>();

        public GameObject() : this("New Game Object") { }

        public GameObject(string nom)
        {
            name = nom;
            Attacher(new Transform());
        }

        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public int layer { get; set; }

        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes in this stub: no OnEnable or OnDisable is sent to the components,
        /// unlike Unity, which sends them when the object's active state in the hierarchy changes.
        /// </summary>
        public void SetActive(bool valeur) => activeSelf = valeur;

        public T AddComponent<T>() where T : Component
        {
            var ctor = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr) }, null);
            var c = ctor != null ? (T)ctor.Invoke(new object[] { NouveauPointeur() })
                                 : (T)Activator.CreateInstance(typeof(T), true);
            if (c.VeutRectTransform && !(transform is RectTransform)) Attacher(new RectTransform());
            Attacher(c);
            return c;
        }

        public T GetComponent<T>() where T : Component => composants.OfType<T>().FirstOrDefault(c => c);

        /// <summary>Pose un composant ; une Transform neuve prend la place de l'ancienne, avec son
        /// parent, ses enfants et son échelle.</summary>
        private void Attacher(Component c)
        {
            c.gameObject = this;
            if (c is Transform t)
            {
                var ancienne = transform;
                transform = t;
                if (!(ancienne is null))
                {
                    t.localScale = ancienne.localScale;
                    if (!(ancienne.parent is null))
                        ancienne.parent.enfants[ancienne.parent.enfants.IndexOf(ancienne)] = t;    // même rang parmi les frères
                    t.parent = ancienne.parent;
                    ancienne.parent = null;
                    foreach (var e in ancienne.enfants.ToArray()) e.SetParent(t, false);
                    composants.Remove(ancienne);
                    Destroy(ancienne);
                }
            }
            composants.Add(c);
        }

        internal void Retirer(Component c) => composants.Remove(c);

        protected override void QuandDetruit()
        {
            foreach (var e in transform.enfants.ToArray()) Destroy(e.gameObject);
            transform.SetParent(null, false);
            foreach (var c in composants.ToArray()) Destroy(c);
            composants.Clear();
        }
    }

    public class Component : Object
    {
        public Component() { }
        public Component(IntPtr pointeur) : base(pointeur) { }

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject?.transform;

        public T GetComponent<T>() where T : Component => gameObject?.GetComponent<T>();

        /// <summary>Vrai pour les composants d'interface, qui veulent une RectTransform.</summary>
        internal virtual bool VeutRectTransform => false;

        protected override void QuandDetruit() => gameObject?.Retirer(this);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> enfants = new List<Transform>();

        public Transform() { }
        public Transform(IntPtr pointeur) : base(pointeur) { }

        public Transform parent { get; internal set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        /// <summary>
        /// The worldPositionStays argument is ignored in this stub, and only the parent and the
        /// child lists change; in Unity, true recomputes the local position, rotation and scale so
        /// the world pose is kept.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            parent?.enfants.Remove(this);
            parent = p;
            p?.enfants.Add(this);
        }
    }

    /// <summary>Transform d'interface : ancres, pivot, position ancrée, taille.</summary>
    public sealed class RectTransform : Transform
    {
        public RectTransform() { }
        public RectTransform(IntPtr pointeur) : base(pointeur) { }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        /// <summary>Coin bas gauche par rapport aux ancres.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - new Vector2(sizeDelta.x * pivot.x, sizeDelta.y * pivot.y);
            set
            {
                var d = value - offsetMin;
                sizeDelta = sizeDelta - d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * (1f - pivot.x), d.y * (1f - pivot.y));
            }
        }

        /// <summary>Coin haut droit par rapport aux ancres.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + new Vector2(sizeDelta.x * (1f - pivot.x), sizeDelta.y * (1f - pivot.y));
            set
            {
                var d = value - offsetMax;
                sizeDelta = sizeDelta + d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * pivot.x, d.y * pivot.y);
            }
        }
    }

    public class Behaviour : Component
    {
        public Behaviour() { }
        public Behaviour(IntPtr pointeur) : base(pointeur) { }

        /// <summary>
        /// Setting enabled only stores the value in this stub; Unity sends OnEnable or OnDisable to
        /// the behaviour when it changes.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    /// <summary>Les messages (Update, OnDestroy, OnApplicationQuit) sont trouvés par leur nom,
    /// comme le fait Unity.</summary>
    public class MonoBehaviour : Behaviour
    {
        public MonoBehaviour() { }
        public MonoBehaviour(IntPtr pointeur) : base(pointeur) { }

        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Appelle la méthode sans paramètre de ce nom, si le type en a une (stand-in only).</summary>
        public void Envoyer(string message)
        {
            var cle = (GetType(), message);
            if (!messages.TryGetValue(cle, out var m))
                messages[cle] = m = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine($"[Unity] {GetType().Name}.{message} : {e.InnerException}"); }
        }

        /// <summary>
        /// OnDestroy is sent to every MonoBehaviour destroyed here, unlike Unity, which sends it
        /// only to behaviours whose GameObject has been active at least once.
        /// </summary>
        protected override void QuandDetruit()
        {
            base.QuandDetruit();
            Envoyer("OnDestroy");
        }
    }
}
