// Stand-in for the game's Stunlock libraries: Stunlock.Core (PrefabGUID), Stunlock.Localization
// (localized texts and the game's language) and Stunlock.Fmod (the game's sound events and its
// StudioManager). Only the members the plug-in calls, plus what the host's driver fills.
using System;
using System.Collections.Generic;

namespace Stunlock.Core
{
    /// <summary>L'identifiant d'un prefab du jeu.</summary>
    public readonly struct PrefabGUID : IEquatable<PrefabGUID>
    {
        public PrefabGUID(int guidHash) { GuidHash = guidHash; }

        public int GuidHash { get; }

        public bool Equals(PrefabGUID autre) => GuidHash == autre.GuidHash;
        public override bool Equals(object autre) => autre is PrefabGUID p && Equals(p);
        public override int GetHashCode() => GuidHash;
        public static bool operator ==(PrefabGUID a, PrefabGUID b) => a.GuidHash == b.GuidHash;
        public static bool operator !=(PrefabGUID a, PrefabGUID b) => a.GuidHash != b.GuidHash;
        public override string ToString() => "PrefabGUID(" + GuidHash + ")";
    }
}

namespace Stunlock.Localization
{
    /// <summary>Les langues du jeu, sous les noms qu'il leur donne.</summary>
    public enum Language
    {
        English, French, German, Spanish, Brazilian, Italian, Polish, Russian, Ukrainian,
        Turkish, Hungarian, Catalan, Japanese, Koreana, SChinese, TChinese, Thai, Vietnamese,
    }

    /// <summary>La clé d'un texte traduit.</summary>
    public readonly struct LocalizationKey
    {
        public LocalizationKey(string key) { Key = key; }

        public string Key { get; }
        public override string ToString() => Key;
    }

    public static class Localization
    {
        /// <summary>Les textes connus, par clé (un seul texte par clé, quelle que soit la langue).</summary>
        internal static readonly Dictionary<string, string> textes = new Dictionary<string, string>();

        /// <summary>La langue choisie dans les options du jeu.</summary>
        public static Language CurrentLanguage { get; set; } = Language.English;

        /// <summary>Le texte de la clé ; une clé inconnue rend une chaîne vide.</summary>
        public static string Get(LocalizationKey key, bool isRichText = true) =>
            key.Key != null && textes.TryGetValue(key.Key, out var t) ? t : "";
    }
}

namespace Stunlock.Fmod
{
    /// <summary>Un événement sonore du jeu, désigné par son GUID FMOD.</summary>
    public sealed class FmodEvent
    {
        private readonly FMOD.GUID guid;

        public FmodEvent(FMOD.GUID guid) { this.guid = guid; }

        public FMOD.GUID ToFmodGUID() => guid;
    }

    /// <summary>Le gestionnaire du jeu qui crée les instances d'événements.</summary>
    public sealed class StudioManager
    {
        /// <summary>L'instance du jeu, posée au démarrage (null avant).</summary>
        public static StudioManager Instance { get; internal set; }

        public bool TryCreateInstance(FMOD.GUID guid, out FMOD.Studio.EventInstance instance) =>
            FMODUnity.RuntimeManager.StudioSystem.CreerInstance(guid, out instance) == FMOD.RESULT.OK;
    }
}
