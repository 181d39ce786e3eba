using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using UnityEngine;

namespace Exil
{
    /// <summary>Version du mod + petit pont entre la couche Il2Cpp (BepInEx) et le reste du code.</summary>
    [BepInPlugin(Guid, Nom, Version)]
    public sealed class Plugin : BasePlugin
    {
        /// <summary>
        /// The values of the BepInPlugin attribute.
        /// </summary>
        public const string Guid = "teldevo.exil";
        public const string Nom = "Exil";
        public const string Version = "1.0.0";

        internal static ManualLogSource Log_;
        private Moteur moteur;

        public override void Load()
        {
            // Set first because settings and list loading log through Log_.
            Log_ = Log;

            // Le mod est CLIENT-ONLY : sur un serveur dédié on se contente d'un message et on n'installe rien.
            if (UnityEngine.Application.productName == "VRisingServer")
            {
                Log.LogWarning("Exil est un mod CLIENT : rien à faire sur un serveur.");
                // Returning here binds no config and adds no component on the dedicated server.
                return;
            }

            Reglages.Lier(Config);
            Jeu.LangueJeu.Charger();                        // avant tout Langue.T
            Noyau.ChargerListe();
            // Added last, so the first Update finds settings, language and list already loaded.
            moteur = AddComponent<Moteur>();

            Log.LogInfo($"{Nom} {Version} chargé. Menu : {Reglages.ToucheMenu}, activer / désactiver : {Reglages.ToucheActiver}, délai {Reglages.Delai} s. " +
                        $"Mode {(Reglages.Actif ? "ACTIVÉ" : "désactivé")}, {Noyau.Liste.Count} objet(s) dans la liste noire ({Noyau.CheminListe}), " +
                        $"{Jeu.ObjetsVerifies.Verdicts.Count} objets jugés par la base RE, {Coeur.Langue.Cles} textes traduits.");
        }

        public override bool Unload()
        {
            try { Noyau.Arreter(); } catch { }
            // Destroying the component calls OnDestroy, which calls Arreter again; the arrete
            // guard turns that second call into a no-op.
            if (moteur != null) Object.Destroy(moteur);
            return true;
        }
    }

    /// <summary>MonoBehaviour porteur des passages d'image, créé depuis BasePlugin.Load.</summary>
    public sealed class Moteur : MonoBehaviour
    {
        public Moteur(System.IntPtr pointeur) : base(pointeur) { }
        // Pas de FixedUpdate : le pas ≈ 30 Hz du jet est réglé sur le temps réel.
        public void Update() => Noyau.Image();
        /// <summary>Arrêt propre à la fermeture du jeu.</summary>
        public void OnApplicationQuit() { try { Noyau.Arreter(); } catch { } }
        public void OnDestroy() { try { Noyau.Arreter(); } catch { } }
    }
}
