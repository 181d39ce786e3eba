using System;
using System.Runtime.InteropServices;
using Exil.Coeur;
using Stunlock.Fmod;

namespace Exil.Jeu
{
    /// <summary>
    /// L'accès à FMOD : les systèmes du jeu, notre groupe de canaux, le VCA de l'interface, et nos
    /// sons fabriqués chargés comme sons FMOD.
    /// </summary>
    internal static partial class SonsJeu
    {
        /// <summary>Le VCA du volume de l'interface dans les options du jeu.</summary>
        private const string CheminVca = "vca:/UI";

        /// <summary>Les systèmes FMOD du jeu, son StudioManager, notre groupe et le VCA ; vrai si le
        /// système cœur est utilisable.</summary>
        private static bool PreparerFmod()
        {
            studio = FMODUnity.RuntimeManager.StudioSystem;
            coeur = FMODUnity.RuntimeManager.CoreSystem;
            if (!coeur.hasHandle()) studio.getCoreSystem(out coeur);
            manager = StudioManager.Instance;
            vcaOk = studio.getVCA(CheminVca, out vca) == FMOD.RESULT.OK && vca.isValid();
            return coeur.createChannelGroup("Exil", out groupe) == FMOD.RESULT.OK;
        }

        /// <summary>Un son FMOD par <see cref="SonMenu"/>, depuis ses échantillons PCM 16 bits mono ;
        /// vrai si au moins un est chargé.</summary>
        private static bool ChargerFabriques()
        {
            var n = 0;
            for (var i = 0; i < sons.Length; i++)
            {
                var echantillons = SonsFabriques.Echantillons((SonMenu)i);
                var octets = new byte[echantillons.Length * 2];
                Buffer.BlockCopy(echantillons, 0, octets, 0, octets.Length);
                var info = new FMOD.CREATESOUNDEXINFO
                {
                    cbsize = Marshal.SizeOf<FMOD.CREATESOUNDEXINFO>(),
                    length = (uint)octets.Length,
                    numchannels = 1,
                    defaultfrequency = SonsFabriques.Frequence,
                    format = FMOD.SOUND_FORMAT.PCM16,
                };
                var mode = FMOD.MODE.OPENMEMORY | FMOD.MODE.OPENRAW | FMOD.MODE.CREATESAMPLE | FMOD.MODE.LOOP_OFF | FMOD.MODE._2D;
                sonsOk[i] = coeur.createSound(octets, mode, ref info, out sons[i]) == FMOD.RESULT.OK;
                if (sonsOk[i]) n++;
            }
            return n > 0;
        }
    }
}
