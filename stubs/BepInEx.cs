// Stand-in for BepInEx 6 (IL2CPP): the plug-in attribute, BasePlugin, the log sources and the
// configuration file. The .cfg file is really read and written, so values typed by hand are read
// back; the log prints to the console as BepInEx does and is kept for tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>
    /// ConfigPath has a public setter here, so the default can be replaced before a plug-in is
    /// built; in BepInEx its setter is private and BepInEx sets the path itself.
    /// </summary>
    public static class Paths
    {
        /// <summary>Dossier des fichiers de configuration ; réglable par le banc.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>Lit l'attribut du plug-in : le journal porte son nom, la configuration
        /// est « &lt;ConfigPath&gt;/&lt;guid&gt;.cfg ».</summary>
        protected BasePlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>()
                       ?? throw new InvalidOperationException("BepInPlugin attribute missing on " + GetType().Name);
            Log = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }

        public ManualLogSource Log { get; }
        public ConfigFile Config { get; }

        public abstract void Load();
        public virtual bool Unload() => false;

        private static GameObject gestionnaire;

        /// <summary>Ajoute le composant à l'objet caché de BepInEx, gardé d'une scène à l'autre ;
        /// le type est d'abord inscrit auprès d'IL2CPP.</summary>
        public T AddComponent<T>() where T : MonoBehaviour
        {
            if (!ClassInjector.IsTypeRegisteredInIl2Cpp<T>()) ClassInjector.RegisterTypeInIl2Cpp<T>();
            if (gestionnaire == null)
            {
                gestionnaire = new GameObject("BepInEx_Manager") { hideFlags = HideFlags.HideAndDontSave };
                UnityEngine.Object.DontDestroyOnLoad(gestionnaire);
            }
            return gestionnaire.AddComponent<T>();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        /// <summary>Toutes les lignes écrites, toutes sources confondues (stand-in only).</summary>
        public static readonly List<string> Journal = new List<string>();

        public void LogInfo(object data) => Ecrire("Info", data);
        public void LogWarning(object data) => Ecrire("Warning", data);
        public void LogError(object data) => Ecrire("Error", data);

        private void Ecrire(string niveau, object data)
        {
            var ligne = $"[{niveau,-7}:{SourceName,7}] {data}";
            lock (Journal) Journal.Add(ligne);
            Console.WriteLine(ligne);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            if (maxValue.CompareTo(minValue) < 0) throw new ArgumentException("maxValue has to be bigger than minValue");
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0) return MinValue;
            if (MaxValue.CompareTo(value) < 0) return MaxValue;
            return value;
        }

        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {ConfigFile.Ecrire(MinValue)} to {ConfigFile.Ecrire(MaxValue)}";
    }

    public class ConfigDescription
    {
        /// <summary>
        /// The tags argument is dropped in this stub, while the BepInEx class keeps it in a Tags
        /// property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description ?? "";
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? new ConfigDescription("");
        }

        public ConfigFile ConfigFile { get; }
        /// <summary>
        /// Section and Key are internal here; BepInEx exposes the pair as a public Definition
        /// property instead.
        /// </summary>
        internal string Section { get; }
        internal string Key { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; set; }

        /// <summary>La valeur telle qu'écrite dans le fichier.</summary>
        public string GetSerializedValue() => ConfigFile.Ecrire(BoxedValue);

        /// <summary>Relit une valeur du fichier ; illisible, elle laisse la valeur par défaut.</summary>
        public void SetSerializedValue(string value)
        {
            // An unreadable value falls back to DefaultValue here; BepInEx instead logs a warning
            // and keeps the entry's current value.
            BoxedValue = ConfigFile.Lire(value, SettingType) ?? DefaultValue;
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T valeur;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, typeof(T), defaultValue, description)
        {
            valeur = Borner(defaultValue);
        }

        /// <summary>Chaque changement est borné puis écrit dans le fichier.</summary>
        public T Value
        {
            get => valeur;
            set
            {
                value = Borner(value);
                if (Equals(valeur, value)) return;
                valeur = value;
                // A change only clamps, stores and possibly saves; no SettingChanged event is
                // raised here, unlike BepInEx, which raises one on the entry and on the file.
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        private T Borner(T v) => Description.AcceptableValues == null ? v : (T)Description.AcceptableValues.Clamp(v);
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entrees = new List<ConfigEntryBase>();
        /// <summary>Valeurs lues dans le fichier pour des clés pas encore liées : (section, clé) → texte.</summary>
        private readonly Dictionary<(string, string), string> orphelines = new Dictionary<(string, string), string>();
        private readonly BepInPlugin proprietaire;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath);
            proprietaire = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Reload();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        /// <summary>Lie un réglage : la valeur du fichier s'il en a une lisible, sinon la valeur par défaut.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var deja = entrees.FirstOrDefault(e => e.Section == section && e.Key == key);
            if (deja != null) return (ConfigEntry<T>)deja;
            var entree = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            entrees.Add(entree);
            if (orphelines.Remove((section, key), out var texte))
            {
                bool avant = SaveOnConfigSet;
                SaveOnConfigSet = false;
                entree.SetSerializedValue(texte);
                SaveOnConfigSet = avant;
            }
            if (SaveOnConfigSet) Save();
            return entree;
        }

        /// <summary>Relit le fichier : « [Section] », « Clé = valeur », « # commentaire ».</summary>
        public void Reload()
        {
            string section = "";
            foreach (var brute in File.ReadAllLines(ConfigFilePath))
            {
                var ligne = brute.Trim();
                if (ligne.Length == 0 || ligne.StartsWith("#")) continue;
                if (ligne.StartsWith("[") && ligne.EndsWith("]")) { section = ligne.Substring(1, ligne.Length - 2).Trim(); continue; }
                int egal = ligne.IndexOf('=');
                if (egal < 0) continue;
                string cle = ligne.Substring(0, egal).Trim(), texte = ligne.Substring(egal + 1).Trim();
                var e = entrees.FirstOrDefault(x => x.Section == section && x.Key == cle);
                if (e != null) e.SetSerializedValue(texte);
                else orphelines[(section, cle)] = texte;
            }
        }

        /// <summary>Écrit tout le fichier, section par section.</summary>
        public void Save()
        {
            var sb = new StringBuilder();
            if (proprietaire != null)
                sb.Append($"## Settings file was created by plugin {proprietaire.Name} v{proprietaire.Version}\n## Plugin GUID: {proprietaire.GUID}\n\n");
            var lignes = entrees.Select(e => (e.Section, e.Key, Entree: e, Texte: (string)null))
                .Concat(orphelines.Select(o => (Section: o.Key.Item1, Key: o.Key.Item2, Entree: (ConfigEntryBase)null, Texte: o.Value)));
            foreach (var groupe in lignes.GroupBy(l => l.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.Append('[').Append(groupe.Key).Append("]\n\n");
                foreach (var (_, cle, e, texte) in groupe)
                {
                    if (e != null)
                    {
                        if (e.Description.Description.Length > 0)
                            sb.Append("## ").Append(e.Description.Description.Replace("\n", "\n## ")).Append('\n');
                        sb.Append("# Setting type: ").Append(e.SettingType.Name).Append('\n');
                        sb.Append("# Default value: ").Append(Ecrire(e.DefaultValue)).Append('\n');
                        if (e.Description.AcceptableValues != null) sb.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    }
                    sb.Append(cle).Append(" = ").Append(e != null ? e.GetSerializedValue() : texte).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }

        /// <summary>Forme écrite d'une valeur : nombres en culture invariante, booléens en minuscules.</summary>
        internal static string Ecrire(object v) => v switch
        {
            null => "",
            bool b => b ? "true" : "false",
            string s => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t"),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => v.ToString(),
        };

        /// <summary>Relit une valeur écrite ; null quand elle est illisible.</summary>
        internal static object Lire(string texte, Type type)
        {
            texte = texte?.Trim() ?? "";
            var inv = CultureInfo.InvariantCulture;
            if (type == typeof(string))
                return texte.Replace("\\\\", "\u0001").Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\t", "\t").Replace("\u0001", "\\");
            if (type == typeof(bool)) return bool.TryParse(texte, out var b) ? b : null;
            if (type == typeof(float)) return float.TryParse(texte, NumberStyles.Float, inv, out var f) ? f : null;
            if (type == typeof(double)) return double.TryParse(texte, NumberStyles.Float, inv, out var d) ? d : null;
            if (type == typeof(int)) return int.TryParse(texte, NumberStyles.Integer, inv, out var i) ? i : null;
            if (type.IsEnum) return Enum.TryParse(type, texte, true, out var e) ? e : null;
            // Only string, bool, float, double, int and enums are read back, and any other setting
            // type throws when its text is parsed; BepInEx's converter also handles the other
            // numeric types.
            throw new NotSupportedException("Type de réglage non pris en charge : " + type.Name);
        }
    }
}
