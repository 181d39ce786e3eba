// Stand-in for UnityEngine.Object and Resources: every object is registered while it lives, so
// Resources.FindObjectsOfTypeAll finds it; a destroyed object compares equal to null, as in Unity.
// Destroy takes effect at once here (Unity waits for the end of the frame).
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object : Il2CppObjectBase
    {
        private static readonly List<Object> vivants = new List<Object>();
        private bool detruit;

        public Object() : this(NouveauPointeur()) { }

        public Object(IntPtr pointeur) : base(pointeur)
        {
            lock (vivants) vivants.Add(this);
        }

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object o)
        {
            if (o is null || o.detruit) return;
            o.detruit = true;
            lock (vivants) vivants.Remove(o);
            o.QuandDetruit();
        }

        /// <summary>Ce que la destruction entraîne (les composants d'un GameObject, OnDestroy…).</summary>
        protected virtual void QuandDetruit() { }

        /// <summary>Il n'y a qu'une scène ici : rien à garder d'un chargement à l'autre.</summary>
        public static void DontDestroyOnLoad(Object o) { }

        /// <summary>Les objets vivants du type demandé, dans l'ordre de création.</summary>
        internal static T[] Vivants<T>() where T : Object
        {
            lock (vivants) return vivants.OfType<T>().ToArray();
        }

        private static bool Vivant(Object o) => !(o is null) && !o.detruit;

        public static bool operator ==(Object a, Object b)
        {
            var va = Vivant(a);
            var vb = Vivant(b);
            if (!va || !vb) return va == vb;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Vivant(o);

        public override bool Equals(object autre) => autre is Object o ? this == o : autre == null && !Vivant(this);
        public override int GetHashCode() => Pointer.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject() { }
        public ScriptableObject(IntPtr pointeur) : base(pointeur) { }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Vivants<T>();
    }
}
