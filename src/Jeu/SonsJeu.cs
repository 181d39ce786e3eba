using System;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using Exil.Coeur;
using Exil.Interface;
using ProjectM;
using Stunlock.Fmod;
using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace Exil.Jeu
{
    /// <summary>
    /// Les sons du menu dans V Rising, joués par l'une de deux voies : les sons du jeu, ou nos
    /// sons fabriqués.
    /// </summary>
    internal static partial class SonsJeu
    {
        // --- les deux voies ----------------------------------------------

        private static bool prepare;
        private static bool fmodOk;
        private static bool jeuOk;
        private static bool fabriquesOk;
        /// <summary>Vrai si le VCA du volume de l'interface a été trouvé.</summary>
        private static bool vcaOk;

        private static FMOD.System coeur;
        private static FMOD.Studio.System studio;
        private static StudioManager manager;
        private static FMOD.ChannelGroup groupe;
        /// <summary>Le VCA dont le volume règle celui de nos sons fabriqués.</summary>
        private static FMOD.Studio.VCA vca;

        /// <summary>Joue un son. <paramref name="s"/> est une <see cref="SonMenu"/>.</summary>
        public static void Jouer(SonMenu s)
        {
            try
            {
                // Sounds switched off, or cut after too many errors, return before anything is
                // prepared, so FMOD is never touched in that case.
                if (!Reglages.Sons || limiteur.Coupe)
                {
                    return;
                }

                // Pas de son quand la fenêtre du jeu n'a pas le focus.
                if (!Application.isFocused)
                {
                    return;
                }

                // Preparation happens once, on the first sound that passes the switches above.
                if (!prepare)
                {
                    Preparer();
                }

                // Real time since startup, so the rate check ignores pauses and time scale.
                if (!limiteur.Autoriser(s, Time.realtimeSinceStartupAsDouble))
                {
                    return;
                }

                var i = (int)s;

                // Une seule voie par son : la seconde ne sert que si la première n'a pas joué.
                var joue = false;

                // The game's own event is tried first. The generated sound plays only if it did
                // not.
                if (jeuOk && guidsOk[i])
                {
                    joue = JouerJeu(i);
                }

                if (!joue && fabriquesOk && sonsOk[i])
                {
                    joue = JouerFabrique(i);
                }
            }
            catch (Exception e)
            {
                // Every exception counts toward the limiter, so repeated failures end up cutting
                // sounds for the session.
                Erreur("jouer " + s, e.GetType().Name + " " + e.Message);
            }
        }

        /// <summary>Une erreur comptée : au terme, les sons s'arrêtent, et le mod continue.</summary>
        private static void Erreur(string ou, string texte)
        {
            limiteur.Erreur();
            Plugin.Log_.LogWarning("Sons : " + ou + " : " + texte + (limiteur.Coupe ? " (sons coupés pour la session)" : ""));
        }

        /// <summary>Préparation paresseuse, au premier son.</summary>
        private static void Preparer()
        {
            // Set before the attempts, so a failing step is never retried on later sounds.
            prepare = true;

            try
            {
                fmodOk = PreparerFmod();
            }
            catch (Exception e)
            {
                fmodOk = false;
                Plugin.Log_.LogWarning("Sons : FMOD indisponible (" + e.Message + ").");
            }

            // Both paths need FMOD. Without it both stay false and the path becomes silence.
            if (fmodOk)
            {
                // La première voie.
                try
                {
                    jeuOk = ChargerSonsDuJeu();
                }
                catch (Exception e)
                {
                    Plugin.Log_.LogWarning("Sons du jeu illisibles : " + e.Message);
                }

                // La seconde.
                try
                {
                    fabriquesOk = ChargerFabriques();
                }
                catch (Exception e)
                {
                    Plugin.Log_.LogWarning("Sons fabriqués illisibles : " + e.Message);
                }
            }

            // This names the preferred path only. A single sound can still fall back to its
            // generated version.
            Voie = jeuOk ? "sons du jeu" : fabriquesOk ? "sons fabriqués" : "silence";
            Plugin.Log_.LogInfo("Sons du menu : " + Voie + " (FMOD " + (fmodOk ? "prêt" : "absent") + ", volume interface " + (vcaOk ? "suivi" : "non trouvé") + ").");
        }

        // ==================================================================
        // 1. Les sons du jeu
        // ==================================================================

        /// <summary>Lit dans la table des sons du jeu le GUID de chaque équivalent ; vrai si au
        /// moins un a été trouvé.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ChargerSonsDuJeu()
        {
            var mappings = Resources.FindObjectsOfTypeAll<UISoundMapping>();
            if (mappings == null || mappings.Length == 0)
            {
                return false;
            }

            // Only the first mapping found is read.
            var mapping = mappings[0];
            var trouves = 0;

            // Entries are indexed by the enum's integer value, so the enum and this table must
            // stay in the same order. Entries past the table's end stay unmapped.
            for (var i = 0; i < equivalents.Length && i < N; i++)
            {
                FmodEvent e;
                try
                {
                    e = mapping.GetFmodEvent(equivalents[i]);
                }
                catch
                {
                    // A lookup that throws only leaves this sound to the generated path.
                    continue;
                }

                if (e == null)
                {
                    continue;
                }

                var g = e.ToFmodGUID();

                // Un GUID de zéros, c'est le renvoi d'un son absent : pas un son.
                if (g.Data1 == 0 && g.Data2 == 0 && g.Data3 == 0 && g.Data4 == 0)
                {
                    continue;
                }

                guids[i] = g;
                guidsOk[i] = true;
                trouves++;
            }

            return trouves > 0;
        }

        private static bool JouerJeu(int i)
        {
            if (manager == null)
            {
                return false;
            }

            if (!manager.TryCreateInstance(guids[i], out var inst) || inst.handle == IntPtr.Zero)
            {
                // A GUID that cannot be instantiated is dropped for the session without counting
                // an error. Later calls go straight to the generated sound.
                guidsOk[i] = false;
                return false;
            }

            var r = inst.start();
            // The instance is released right after start; it is not touched again after this call.
            inst.release();

            // A failed start counts as an error, and returning false lets the generated sound try.
            if (r != FMOD.RESULT.OK)
            {
                Erreur("start " + (SonMenu)i, r.ToString());
                return false;
            }

            return true;
        }

        // ==================================================================
        // 2. Nos sons, fabriqués
        // ==================================================================

        private static bool JouerFabrique(int i)
        {
            var gain = 1f;
            if (vcaOk)
            {
                try
                {
                    if (vca.getVolume(out var v) == FMOD.RESULT.OK)
                    {
                        // Example: a UI volume of 0.5 gives a group volume of 0.85 × 0.5 = 0.425.
                        gain = Math.Clamp(v, 0f, 1f);
                    }
                }
                catch
                {
                    // Un volume illisible, c'est un son à volume plein, pas un son absent.
                }
            }

            // The volume is set on the shared group before each play. It therefore also applies to
            // generated sounds still playing.
            groupe.setVolume(0.85f * gain);

            var ch = default(FMOD.Channel);
            var r = coeur.playSound(sons[i], groupe, false, ref ch);
            if (r != FMOD.RESULT.OK)
            {
                Erreur("playSound " + (SonMenu)i, r.ToString());
                return false;
            }

            return true;
        }

        private static readonly LimiteurSons limiteur = new LimiteurSons();

        private static readonly int N = Enum.GetValues(typeof(SonMenu)).Length;

        /// <summary>L'équivalent chez le jeu de chaque <see cref="SonMenu"/>, dans l'ordre de
        /// l'énumération.</summary>
        private static readonly UISoundType[] equivalents =
        {
            UISoundType.Pre_Create,
            UISoundType.Create,
            UISoundType.Generic_Interact,
            UISoundType.Generic_Hover,
            UISoundType.Pressme,
            UISoundType.Scriptable_SelectionBanner_Show,
            UISoundType.Scriptable_SelectionBanner_Hide,
            UISoundType.Scriptable_Map_Zoom_In,
            UISoundType.Scriptable_Map_Zoom_Out,
            UISoundType.Scriptable_Map_Marker_Add,
            UISoundType.Scriptable_Map_Zoom_In,
        };

        private static readonly FMOD.GUID[] guids = new FMOD.GUID[N];
        private static readonly bool[] guidsOk = new bool[N];
        private static readonly FMOD.Sound[] sons = new FMOD.Sound[N];
        private static readonly bool[] sonsOk = new bool[N];

        /// <summary>La voie retenue pour les sons du menu.</summary>
        public static string Voie { get; private set; } = "pas encore préparée";

    }
}
