using System;
using System.Collections.Generic;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace Exil.Interface
{
    /// <summary>
    /// Le registre des objets Unity créés par le mod pour son propre usage.
    /// </summary>
    /// <remarks>
    /// Pour chaque objet qu'il crée, le mod tient un <c>GCHandle</c> il2cpp
    /// afin que le ramasse-miettes du jeu ne le récupère pas. Les objets ne
    /// peuvent être gardés que depuis le fil principal d'Unity ;
    /// <see cref="Liberer"/> détruit l'objet et relâche sa poignée.
    /// </remarks>
    internal static class TenueUnity
    {
        private sealed class Tenu
        {
            public Il2CppObjectBase Objet;
            public IntPtr Poignee;
            public string Nom = "";
        }

        private static readonly List<Tenu> tenus = new List<Tenu>();

        /// <summary>
        /// Zero means no thread has been recorded yet.
        /// </summary>
        private static int filPrincipal;

        /// <summary>Nombre d'objets actuellement maintenus par le registre.</summary>
        public static int Gardes => tenus.Count;

        /// <summary>Retient le fil courant comme fil principal, au premier appel.</summary>
        public static void NoterFilPrincipal()
        {
            // The first caller wins. Later calls from any thread leave the value unchanged.
            if (filPrincipal == 0)
            {
                filPrincipal = Environment.CurrentManagedThreadId;
            }
        }

        /// <summary>Vrai quand l'appel vient du fil principal retenu.</summary>
        public static bool SurFilPrincipal =>
            filPrincipal != 0 && Environment.CurrentManagedThreadId == filPrincipal;

        /// <summary>
        /// Garde l'objet vivant jusqu'à sa libération explicite.
        /// </summary>
        public static T Garder<T>(T o, string nom) where T : Il2CppObjectBase
        {
            if (o == null)
            {
                throw new ArgumentNullException(nameof(o), "objet « " + nom + " » nul");
            }
            // Until NoterFilPrincipal has run, this check fails and every call throws.
            if (!SurFilPrincipal)
            {
                throw new InvalidOperationException("objet « " + nom + " » créé hors du fil principal d'Unity");
            }
            // HideAndDontSave also stops Unity from unloading these assets as unused.
            if (o is Texture || o is Sprite)
            {
                ((UnityEngine.Object)(object)o).hideFlags = HideFlags.HideAndDontSave;
            }
            // A non-pinned handle still keeps the object alive until it is freed in Liberer.
            IntPtr poignee = IL2CPP.il2cpp_gchandle_new(o.Pointer, false);
            // Keeping the same object twice adds a second entry with its own handle.
            tenus.Add(new Tenu { Objet = o, Poignee = poignee, Nom = nom });
            return o;
        }

        /// <summary>Vrai quand l'objet Unity est encore utilisable.</summary>
        public static bool Vivant(Il2CppObjectBase o)
        {
            if (o == null)
            {
                return false;
            }
            try
            {
                if (o.WasCollected)
                {
                    return false;
                }
                // Unity's overloaded == reports destroyed objects as null. Non-Unity objects only
                // need to be uncollected.
                return !(o is UnityEngine.Object u) || u != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Détruit un objet créé par le mod et relâche sa poignée.
        /// </summary>
        /// <remarks>
        /// Toutes les entrées du registre qui désignent l'objet sont retirées ;
        /// l'objet Unity est détruit s'il vit encore.
        /// </remarks>
        public static void Liberer(Il2CppObjectBase o)
        {
            if (o == null)
            {
                return;
            }
            // Walking backwards lets RemoveAt run mid-loop, so every entry for the object is
            // removed.
            for (int i = tenus.Count - 1; i >= 0; i--)
            {
                Tenu t = tenus[i];
                if (t.Objet == o)
                {
                    if (o is UnityEngine.Object u)
                    {
                        try
                        {
                            if (!o.WasCollected && u != null)
                            {
                                // Destroy takes effect at the end of the frame, not immediately.
                                UnityEngine.Object.Destroy(u);
                            }
                        }
                        catch
                        {
                        }
                    }
                    try
                    {
                        // Failures are swallowed, so the entry is removed from the list even if
                        // destroying or freeing throws.
                        if (t.Poignee != IntPtr.Zero)
                        {
                            IL2CPP.il2cpp_gchandle_free(t.Poignee);
                        }
                    }
                    catch
                    {
                    }
                    tenus.RemoveAt(i);
                }
            }
        }
    }
}
