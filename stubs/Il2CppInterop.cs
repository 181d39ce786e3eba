// Stand-in for Il2CppInterop (the bridge between BepInEx's managed code and the game's IL2CPP
// objects): only the members the plug-in calls. An object's "pointer" is a number handed out at
// creation; a gc handle is a number too.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long dernier;

        public Il2CppObjectBase(IntPtr pointeur) { Pointer = pointeur; }

        /// <summary>Un pointeur neuf, unique dans le processus.</summary>
        public static IntPtr NouveauPointeur() => new IntPtr(Interlocked.Increment(ref dernier));

        public IntPtr Pointer { get; }

        /// <summary>Never true here: nothing collects the stand-in's objects behind the mod's back.</summary>
        public bool WasCollected => false;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    /// <summary>A managed array seen through IL2CPP's array type.</summary>
    public class Il2CppStructArray<T> : IEnumerable<T> where T : unmanaged
    {
        private readonly T[] valeurs;

        public Il2CppStructArray(T[] valeurs) { this.valeurs = valeurs; }

        public int Length => valeurs.Length;
        public T this[int i] { get => valeurs[i]; set => valeurs[i] = value; }

        public static implicit operator Il2CppStructArray<T>(T[] a) => a == null ? null : new Il2CppStructArray<T>(a);
        public static implicit operator T[](Il2CppStructArray<T> a) => a?.valeurs;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)valeurs).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => valeurs.GetEnumerator();
    }
}

namespace Il2CppInterop.Runtime
{
    public static class IL2CPP
    {
        private static long dernier;

        public static IntPtr il2cpp_gchandle_new(IntPtr objet, bool epingle)
        {
            return new IntPtr(Interlocked.Increment(ref dernier));
        }

        public static void il2cpp_gchandle_free(IntPtr poignee) { }
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    /// <summary>Registers a managed class as an IL2CPP type; here a record of the names asked for.</summary>
    public static class ClassInjector
    {
        private static readonly HashSet<Type> inscrits = new HashSet<Type>();

        public static bool IsTypeRegisteredInIl2Cpp<T>() { lock (inscrits) return inscrits.Contains(typeof(T)); }
        public static void RegisterTypeInIl2Cpp<T>() { lock (inscrits) inscrits.Add(typeof(T)); }
    }
}
