/*
 * Holds the window's layout measurements and its colour palette as static members: layout code
 * reads positions and sizes straight from the constants, and colours are built once through C and
 * A. Positions stack with increasing Y, so later rows sit at larger offsets.
 */
using UnityEngine;

namespace Exil.Interface
{
    /// <summary>
    /// Palette et gabarit de la fenêtre — prêts à l'emploi.
    /// </summary>
    /// <remarks>
    /// Les mesures sont des <c>const</c>, les couleurs des <c>readonly</c> :
    /// aucune allocation au rendu, aucune mutation entre deux images.
    /// </remarks>
    internal static class Style
    {
        // ----- Gabarit -----

        public const float FenL = 1280f;
        public const float FenH = 850f;

        public const float EnteteL = 720f;
        public const float EnteteH = 90f;
        public const float EnteteY = -30f;

        /// <summary>Ombre portée des fenêtres.</summary>
        public const float Ombre = 44f;

        public const float GX = 40f;
        public const float GL = 850f; // 40 + 850 = 890
        /// <summary>
        /// The left column stacks search, tabs and grid with 12-unit gaps: search runs from 96 to
        /// 142, tabs from 154 to 188, and the grid starts at 200.
        /// </summary>
        public const float RechercheY = 96f;
        public const float RechercheH = 46f;
        public const float OngletsY = 154f;
        public const float OngletsH = 34f;
        public const float GrilleY = 200f;
        public const float GrilleH = 488f;
        public const float GrilleMarge = 10f;
        public const float BarreL = 14f;
        public const float CelluleLMin = 88f;
        public const float CelluleH = 106f;
        public const float CaseTaille = 64f;
        public const float IconeTaille = 52f;

        public const float DX = 912f; // 22 de marge avec la grille
        public const float DL = 328f; // 912 + 328 = 1240
        public const float DY = 96f;
        /// <summary>
        /// DY + DH = 96 + 592 = 688, which equals GrilleY + GrilleH = 200 + 488, so the side panel
        /// runs from the search bar's top to the grid's bottom; PiedY 712 then sits 24 below both.
        /// </summary>
        public const float DH = 592f;
        public const float ListeY = 84f;
        public const float LigneH = 48f;
        public const float ListeBas = 168f;
        public const float OptionH = 24f;
        public const float PiedY = 712f;

        public const float InterX = 190f;
        public const float InterL = 330f;
        public const float InterH = 58f;

        public const float Touche1X = 600f;
        public const float Touche2X = 780f;
        public const float ToucheL = 150f;
        public const float ToucheH = 40f;

        public const float CurseurX = 966f;
        public const float CurseurL = 262f;

        public const float DelaiMax = 5f; // borne du réglage du délai

        // ----- Couleurs -----

        public static Color C(int r, int g, int b, float a = 1f)
        {
            // Converts 0–255 byte channels to Unity's 0–1 floats, with opaque alpha by default;
            // for example, C(200, 36, 47) gives roughly (0.784, 0.141, 0.184, 1).
            return new Color(r / 255f, g / 255f, b / 255f, a);
        }

        /// <summary>
        /// Keeps the RGB of c and replaces only the alpha; Color is a struct, so the palette fields
        /// are left unchanged.
        /// </summary>
        public static Color A(Color c, float a) => new Color(c.r, c.g, c.b, a);

        // textes
        public static readonly Color Texte = C(232, 226, 214);
        public static readonly Color Texte2 = C(152, 147, 160);
        public static readonly Color Texte3 = C(107, 103, 115);
        public static readonly Color TexteCase = C(210, 204, 194);
        // accents
        public static readonly Color Rouge = C(200, 36, 47);
        public static readonly Color RougeVif = C(255, 75, 75);
        public static readonly Color RougeNom = C(255, 138, 128);
        public static readonly Color RougeSombre = C(170, 20, 30);
        public static readonly Color Orange = C(224, 160, 64);
        public static readonly Color Or = C(232, 196, 120);
        public static readonly Color Acier = C(170, 176, 190);
        public static readonly Color AcierClair = C(150, 190, 230);

        public static readonly Color Blanc = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// White at zero alpha, so interpolating between Blanc and this colour changes only the
        /// alpha, never the hue.
        /// </summary>
        public static readonly Color Transparent = new Color(1f, 1f, 1f, 0f);
    }
}
