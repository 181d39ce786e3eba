// Stand-in only: the few members that drive the host here, in place of the game and its player.
// Tests and the example host (exemple/) use the same ones. Each part lives beside what it drives:
// the clock, input and frame loop with the Unity stand-in, the world and its server with the
// game's stand-in.
namespace Banc
{
    public static partial class Hote
    {
        /// <summary>Met en place ce que le jeu a chargé avant les plug-ins (polices, entrées,
        /// sons, système d'événements). Sans effet au second appel.</summary>
        public static void Demarrer()
        {
            if (demarre) return;
            demarre = true;
            DemarrerUnity();
            DemarrerJeu();
        }

        private static bool demarre;

        /// <summary>Une image du jeu : l'horloge avance, les entrées de l'image s'appliquent,
        /// chaque MonoBehaviour vivant reçoit Update, puis le serveur traite les demandes
        /// envoyées pendant l'image.</summary>
        public static void Image(float dt = 1f / 60f)
        {
            AvancerHorloge(dt);
            AppliquerEntrees();
            MettreAJour();
            TraiterServeur();
        }

        static partial void DemarrerUnity();
        static partial void DemarrerJeu();
        static partial void AvancerHorloge(float dt);
        static partial void AppliquerEntrees();
        static partial void MettreAJour();
        static partial void TraiterServeur();
    }
}
