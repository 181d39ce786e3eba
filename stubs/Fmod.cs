// Stand-in for FMOD (the core API FMOD, FMOD Studio FMOD.Studio, and the FMOD Unity runtime manager
// FMODUnity): handles are numbers; sounds are made from PCM samples in memory, events are known by
// GUID, VCAs by path. A sound played is recorded (Banc.Hote.SonsJoues) and printed as a "[son] …"
// line. Nothing is heard.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FMOD
{
    public enum RESULT { OK, ERR_FORMAT, ERR_INVALID_HANDLE, ERR_INVALID_PARAM, ERR_EVENT_NOTFOUND, ERR_NOTREADY }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0, LOOP_OFF = 0x1, LOOP_NORMAL = 0x2, _2D = 0x8, _3D = 0x10,
        CREATESTREAM = 0x80, CREATESAMPLE = 0x100, OPENMEMORY = 0x800, OPENRAW = 0x1000,
    }

    public enum SOUND_FORMAT { NONE, PCM8, PCM16, PCM24, PCM32, PCMFLOAT, BITSTREAM }

    public struct CREATESOUNDEXINFO
    {
        public int cbsize;
        public uint length;
        public int numchannels;
        public int defaultfrequency;
        public SOUND_FORMAT format;
    }

    public struct GUID
    {
        public int Data1, Data2, Data3, Data4;

        public override string ToString() => $"{Data1:x8}-{Data2:x8}-{Data3:x8}-{Data4:x8}";
    }

    public struct Sound
    {
        public IntPtr handle;
        public bool hasHandle() => handle != IntPtr.Zero;
    }

    public struct Channel
    {
        public IntPtr handle;
    }

    public struct ChannelGroup
    {
        internal static readonly Dictionary<IntPtr, float> volumes = new Dictionary<IntPtr, float>();

        public IntPtr handle;
        public bool hasHandle() => handle != IntPtr.Zero;

        public RESULT setVolume(float volume)
        {
            if (!volumes.ContainsKey(handle)) return RESULT.ERR_INVALID_HANDLE;
            volumes[handle] = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume) =>
            volumes.TryGetValue(handle, out volume) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
    }

    /// <summary>Le système cœur. Un seul est valide : celui que crée <c>Banc.Hote.Demarrer</c>.</summary>
    public struct System
    {
        internal static IntPtr valide;
        private static int sons, groupes, canaux;

        public IntPtr handle;
        public bool hasHandle() => handle != IntPtr.Zero;
        public bool isValid() => handle != IntPtr.Zero && handle == valide;

        /// <summary>Un son depuis des échantillons bruts en mémoire. Les sons sont numérotés dans
        /// l'ordre de création, à partir de 0.</summary>
        public RESULT createSound(byte[] data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if ((mode & (MODE.OPENMEMORY | MODE.OPENRAW)) != (MODE.OPENMEMORY | MODE.OPENRAW) || data == null || data.Length == 0
                || exinfo.length != data.Length || exinfo.numchannels < 1 || exinfo.defaultfrequency <= 0)
                return RESULT.ERR_INVALID_PARAM;
            // Only PCM16 raw data is accepted here; FMOD also opens the other PCM formats given
            // with OPENRAW.
            if (exinfo.format != SOUND_FORMAT.PCM16) return RESULT.ERR_FORMAT;
            sound.handle = new IntPtr(++sons);
            return RESULT.OK;
        }

        public RESULT createChannelGroup(string name, out ChannelGroup channelgroup)
        {
            channelgroup = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            channelgroup.handle = new IntPtr(++groupes);
            ChannelGroup.volumes[channelgroup.handle] = 1f;
            return RESULT.OK;
        }

        public RESULT playSound(Sound sound, ChannelGroup channelgroup, bool paused, ref Channel channel)
        {
            // The paused flag is ignored, so the sound is recorded as played at once; in FMOD a
            // channel started paused makes no sound until it is unpaused.
            if (!isValid() || !sound.hasHandle()) return RESULT.ERR_INVALID_HANDLE;
            var volume = 1f;
            if (channelgroup.hasHandle() && channelgroup.getVolume(out volume) != RESULT.OK) return RESULT.ERR_INVALID_HANDLE;
            channel.handle = new IntPtr(++canaux);
            Banc.Hote.NoterSon("fabriqué " + ((long)sound.handle - 1) + " volume " + volume.ToString("0.###", CultureInfo.InvariantCulture));
            return RESULT.OK;
        }
    }
}

namespace FMOD.Studio
{
    public struct VCA
    {
        internal static readonly Dictionary<IntPtr, float> volumes = new Dictionary<IntPtr, float>();

        public IntPtr handle;
        public bool isValid() => volumes.ContainsKey(handle);

        public RESULT getVolume(out float volume) =>
            volumes.TryGetValue(handle, out volume) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            volumes[handle] = volume;
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        /// <summary>Le chemin de l'événement de chaque instance vivante.</summary>
        internal static readonly Dictionary<IntPtr, string> chemins = new Dictionary<IntPtr, string>();

        public IntPtr handle;

        public RESULT start()
        {
            if (!chemins.TryGetValue(handle, out var chemin)) return RESULT.ERR_INVALID_HANDLE;
            Banc.Hote.NoterSon("jeu " + chemin);
            return RESULT.OK;
        }

        /// <summary>
        /// Release drops the handle at once, so start fails on it afterwards; in FMOD the instance
        /// stays valid until it stops and is only then destroyed.
        /// </summary>
        public RESULT release() => chemins.Remove(handle) ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
    }

    /// <summary>Le système Studio : ses événements (GUID → chemin) et ses VCA (chemin → poignée).</summary>
    public struct System
    {
        internal static IntPtr valide;
        internal static FMOD.System coeur;
        internal static readonly Dictionary<GUID, string> evenements = new Dictionary<GUID, string>();
        internal static readonly Dictionary<string, IntPtr> vcas = new Dictionary<string, IntPtr>();
        private static int instances;

        public IntPtr handle;
        public bool isValid() => handle != IntPtr.Zero && handle == valide;

        public RESULT getCoreSystem(out FMOD.System coreSystem)
        {
            coreSystem = isValid() ? coeur : default;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getVCA(string path, out VCA vca)
        {
            vca = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (!vcas.TryGetValue(path, out vca.handle)) return RESULT.ERR_EVENT_NOTFOUND;
            return RESULT.OK;
        }

        /// <summary>Une instance de l'événement (le chemin de recherche du StudioManager du jeu).</summary>
        internal RESULT CreerInstance(GUID id, out EventInstance instance)
        {
            instance = default;
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            if (!evenements.TryGetValue(id, out var chemin)) return RESULT.ERR_EVENT_NOTFOUND;
            instance.handle = new IntPtr(++instances);
            EventInstance.chemins[instance.handle] = chemin;
            return RESULT.OK;
        }
    }
}

namespace FMODUnity
{
    public static class RuntimeManager
    {
        public static FMOD.Studio.System StudioSystem { get; internal set; }
        public static FMOD.System CoreSystem { get; internal set; }
    }
}
