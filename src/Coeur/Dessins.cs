using System;

namespace Exil.Coeur
{
    /// <summary>Dessins procéduraux de l'interface. La plupart sont blancs et ne portent que
    /// l'alpha, pour que la teinte reste libre ; les cadres portent leurs vraies couleurs.</summary>
    public static class Dessins
    {
        private static byte Octet(double v) => (byte)Math.Clamp((int)Math.Round(v * 255), 0, 255);

        /// <summary>Pixel blanc ; l'alpha ne descend jamais sous la couverture déjà posée.</summary>
        private static void Poser(Pixels p, int x, int y, double alpha)
        {
            int o = (y * p.L + x) * 4;
            p.Rgba[o] = 255;
            p.Rgba[o + 1] = 255;
            p.Rgba[o + 2] = 255;
            p.Rgba[o + 3] = Octet(Math.Max(p.Rgba[o + 3] / 255.0, Math.Clamp(alpha, 0, 1)));
        }

        public static Pixels Rond(int taille)
        {
            var px = new Pixels(taille, taille);
            double c = (taille - 1) / 2.0, r = taille / 2.0 - 0.5;
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double d = Math.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                    Poser(px, x, y, r + 0.5 - d);
                }
            return px;
        }

        public static Pixels Anneau(int taille, double epaisseur)
        {
            var px = new Pixels(taille, taille);
            double c = (taille - 1) / 2.0, ext = taille / 2.0 - 0.5 - epaisseur / 2.0;
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double d = Math.Abs(Math.Sqrt((x - c) * (x - c) + (y - c) * (y - c)) - ext);
                    Poser(px, x, y, epaisseur / 2.0 + 0.5 - d);
                }
            return px;
        }

        public static Pixels Loupe(int taille)
        {
            var px = new Pixels(taille, taille);
            double u = taille / 32.0, R = 8.5 * u, epB = 2.6 * u, hm = 3.4 * u;
            double cx = 13 * u, cy = 13 * u;                       // tige vers le bas-droite
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double d = Math.Abs(Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy)) - R);
                    double bord = epB / 2.0 + 0.5 - d;
                    double s = x - 19.5 * u, t = y - 19.5 * u;
                    double p = Math.Clamp((s + t) / 2.0 / R, 0, 1);
                    double ex = s - p * R, ey = t - p * R;
                    double dm = Math.Sqrt(ex * ex + ey * ey);
                    double manche = hm / 2.0 + 0.5 - dm;
                    Poser(px, x, y, Math.Max(bord, manche));
                }
            return px;
        }

        /// <summary>Dégradé vertical.</summary>
        public static Pixels DegradeVertical(int l, int h, double haut, double bas)
        {
            var px = new Pixels(l, h);
            for (int y = 0; y < h; y++)
            {
                double a = haut + (bas - haut) * (h <= 1 ? 0 : y / (double)(h - 1));
                for (int x = 0; x < l; x++) Poser(px, x, y, a);
            }
            return px;
        }

        /// <summary>Vignette sombre aux bords : seul l'alpha varie, la couleur reste blanche
        /// pour garder la teinte libre.</summary>
        public static Pixels Vignette(int taille)
        {
            var px = new Pixels(taille, taille);
            double c = (taille - 1) / 2.0;
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double nx = (x - c) / c, ny = (y - c) / c;
                    double t = Math.Clamp((Math.Sqrt(nx * nx * 0.8 + ny * ny * 1.1) - 0.55) / 0.75, 0, 1);
                    Poser(px, x, y, t * t * (3 - 2 * t));
                }
            return px;
        }

        public static Pixels Halo(int taille)
        {
            var px = new Pixels(taille, taille);
            double c = (taille - 1) / 2.0;
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double nx = (x - c) / c, ny = (y - c) / c, d2 = nx * nx + ny * ny;
                    Poser(px, x, y, Math.Exp(-d2 * 3.2) * Math.Clamp(1.2 - Math.Sqrt(d2), 0, 1));
                }
            return px;
        }

        /// <summary>Ombre douce carrée : pleine au centre, fondue sur `fondu` pixels vers les bords.</summary>
        public static Pixels OmbreDouce(int fondu)
        {
            int t = fondu * 2 + 4;                    // marge d'un fondu de chaque côté, plus un centre plein
            var px = new Pixels(t, t);
            for (int y = 0; y < t; y++)
                for (int x = 0; x < t; x++)
                {
                    double d = Math.Clamp(Math.Min(Math.Min(x + .5, t - x - .5), Math.Min(y + .5, t - y - .5)) / fondu, 0, 1);
                    double a = d * d * (3 - 2 * d);   // même fondu lisse que les autres dessins
                    Poser(px, x, y, a * a);            // quadratisé : ombre douce, bord sans ligne de séparation
                }
            return px;
        }

        public static Pixels Blanc(int taille = 4)
        {
            var px = new Pixels(taille, taille);
            for (int i = 0; i < px.Rgba.Length; i++) px.Rgba[i] = 255;
            return px;
        }

        /// <summary>Écrit un pixel aux vraies couleurs ; <paramref name="a"/> est une fraction.</summary>
        private static void Peindre(Pixels p, int x, int y, double r, double g, double b, double a)
        {
            int o = (y * p.L + x) * 4;
            p.Rgba[o] = (byte)Math.Clamp((int)Math.Round(r), 0, 255);
            p.Rgba[o + 1] = (byte)Math.Clamp((int)Math.Round(g), 0, 255);
            p.Rgba[o + 2] = (byte)Math.Clamp((int)Math.Round(b), 0, 255);
            p.Rgba[o + 3] = Octet(a);
        }

        /// <summary>Dessin vide 4×4.</summary>
        public static Pixels Vide() => new Pixels(4, 4);

        public static Pixels Cadre(int l, int h, double rayon, double bord, Rgba fond, Rgba trait)
        {
            var px = new Pixels(l, h);
            double cx = l / 2.0, cy = h / 2.0;
            rayon = Math.Clamp(rayon, 0, Math.Min(cx, cy));
            // Distance signée à une boîte arrondie : négative dedans, nulle au contour, positive dehors.
            // Le trait occupe l'épaisseur `bord` le long du contour, le fond l'intérieur ; les deux se
            // mélangent sur un demi-pixel, pondérés par leur opacité.
            for (int y = 0; y < h; y++)
                for (int x = 0; x < l; x++)
                {
                    double qx = Math.Abs(x + 0.5 - cx) - (cx - rayon);
                    double qy = Math.Abs(y + 0.5 - cy) - (cy - rayon);
                    double d = Math.Sqrt(Math.Max(qx, 0) * Math.Max(qx, 0) + Math.Max(qy, 0) * Math.Max(qy, 0))
                             + Math.Min(Math.Max(qx, qy), 0) - rayon;
                    double a = Math.Clamp(0.5 - d, 0, 1);                              // couverture du cadre entier
                    double dedans = bord <= 0 ? 1 : Math.Clamp(0.5 - (d + bord), 0, 1); // part du fond, à l'intérieur du bord
                    double ta = trait.A * (1 - dedans), fa = fond.A * dedans;
                    double denom = ta + fa;
                    if (a > 0 && denom > 0)
                        Peindre(px, x, y, (trait.R * ta + fond.R * fa) / denom, (trait.G * ta + fond.G * fa) / denom,
                                (trait.B * ta + fond.B * fa) / denom, a * denom / 255);
                }
            return px;
        }

        /// <summary>Trait horizontal de couleur <paramref name="c"/>, fondu vers les deux extrémités.</summary>
        public static Pixels Trait(int l, int h, Rgba c, double fondu)
        {
            var px = new Pixels(l, h);
            double rayon = Math.Max(1, h / 4.0), milieu = h / 2.0;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < l; x++)
                {
                    double t = (x + 0.5) / l;                                  // centre du pixel le long de la ligne
                    double k = fondu <= 0 ? 1 : Math.Clamp(Math.Min(t, 1 - t) / fondu, 0, 1);     // 0 aux extrémités, 1 à fondu au centre
                    double ligne = Math.Clamp(rayon / 2 + .5 - Math.Abs(y + .5 - milieu), 0, 1);  // bande verticale 0–1 sur la ligne
                    if (ligne <= 0) continue;                                  // hors-ligne : rien déposé
                    Peindre(px, x, y, c.R, c.G, c.B, c.A / 255.0 * ligne * k * k * (3 - 2 * k));
                }
            return px;
        }

        private static double Segment(double px, double py, double ax, double ay, double bx, double by)
        {
            // Distance du point au segment [a, b].
            double dx = bx - ax, dy = by - ay;
            double t = Math.Clamp(((px - ax) * dx + (py - ay) * dy) / Math.Max(1e-9, dx * dx + dy * dy), 0, 1);
            double ex = px - (ax + t * dx), ey = py - (ay + t * dy);
            return Math.Sqrt(ex * ex + ey * ey);
        }

        public static Pixels Croix(int taille, double epaisseur)
        {
            var px = new Pixels(taille, taille);
            double p = taille * .20, q = taille - p;          // diagonales 20 %–80 %
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double d = Math.Min(Segment(x + .5, y + .5, p, p, q, q), Segment(x + .5, y + .5, q, p, p, q));
                    Poser(px, x, y, epaisseur / 2 + .5 - d);
                }
            return px;
        }

        public static Pixels Coche(int taille, bool cochee)
        {
            // Case carrée aux coins arrondis, toujours ; ✓ crème posé seulement si cochée.
            var px = Cadre(taille, taille, taille * .15, Math.Max(1.5, taille / 14.0),
                           new Rgba(16, 15, 19, 220), new Rgba(150, 140, 125, 255));
            if (!cochee) return px;
            // Coordonnées dans une grille de 30 px, mises à l'échelle : branche courte 8,15.5→13,21, longue jusqu'à 22.5,9.
            double u = taille / 30.0, W = 3.2 * u;
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double d = Math.Min(Segment(x + .5, y + .5, 8 * u, 15.5 * u, 13 * u, 21 * u), Segment(x + .5, y + .5, 13 * u, 21 * u, 22.5 * u, 9 * u));
                    double cov = Math.Clamp(W / 2 + .5 - d, 0, 1);
                    if (cov <= 0) continue;
                    // Mélange du crème sur la couleur de la case ; l'alpha garde le plus couvrant des deux.
                    int i = (y * taille + x) * 4;
                    double caseA = px.Rgba[i + 3] / 255.0;
                    Peindre(px, x, y, 236 * cov + px.Rgba[i] * (1 - cov), 224 * cov + px.Rgba[i + 1] * (1 - cov), 200 * cov + px.Rgba[i + 2] * (1 - cov), Math.Max(cov, caseA));
                }
            return px;
        }

        public static Pixels Fleche(int l, int h)
        {
            var px = new Pixels(l, h);
            double cx = l / 2.0, e = Math.Max(1.6, l / 9.0);   // épaisseur proportionnelle
            double y1 = h * .08, y2 = h * .72, y3 = h * .9;    // hampe de y1→y2, pointe en y2, base en y3
            for (int y = 0; y < h; y++)
                for (int x = 0; x < l; x++)
                {
                    double d = Segment(x + .5, y + .5, cx, y1, cx, y2);                          // hampe
                    d = Math.Min(d, Segment(x + .5, y + .5, cx - l * .3, y2 - l * .3, cx, y2));  // pointe — branche gauche
                    d = Math.Min(d, Segment(x + .5, y + .5, cx + l * .3, y2 - l * .3, cx, y2));  // pointe — branche droite
                    d = Math.Min(d, Segment(x + .5, y + .5, l * .12, y3, l * .88, y3));          // trait de base (largeur = 0.76l)
                    Poser(px, x, y, e / 2 + .5 - d);
                }
            return px;
        }

        public static Pixels Cadenas(int taille)
        {
            var px = new Pixels(taille, taille);
            double u = taille / 28.0, cx = taille / 2.0;
            double yed = 12 * u, R = 6 * u, epa = 2.6 * u;          // étrier : demi-cercle de centre y=yed, rayon R, en haut ; 2 jambes verticales
            for (int y = 0; y < taille; y++)
                for (int x = 0; x < taille; x++)
                {
                    double qx = x + .5, qy = y + .5;
                    // corps de la boîte
                    double dc = Math.Max(Math.Abs(qx - cx) - 9 * u, Math.Max(12.5 * u - qy, qy - 25 * u));
                    double cov = Math.Clamp(.5 - dc, 0, 1);
                    // étrier : demi-cercle au-dessus de yed, jambes verticales en dessous qui s'arrêtent vers 14u.
                    double o = qy <= yed ? Math.Abs(Math.Sqrt((qx - cx) * (qx - cx) + (qy - yed) * (qy - yed)) - R)
                             : Math.Min(Math.Abs(qx - (cx - R)), Math.Abs(qx - (cx + R))) + Math.Max(0, qy - 14 * u) * 10;
                    cov = Math.Max(cov, Math.Clamp(epa / 2 + .5 - o, 0, 1));
                    Poser(px, x, y, cov);
                }
            return px;
        }

        /// <summary>Halo teinté : <see cref="Halo"/> recoloré en <paramref name="c"/>, son alpha
        /// multiplié par celui de la couleur.</summary>
        public static Pixels HaloCouleur(int taille, Rgba c)
        {
            var h = Halo(taille);                          // alpha = force de peinture du halo
            for (int i = 0; i < h.Rgba.Length; i += 4)     // un pixel à la fois
            {
                h.Rgba[i] = c.R;                           // R = sa composante
                h.Rgba[i + 1] = c.G;                       // G = sa composante
                h.Rgba[i + 2] = c.B;                       // B = sa composante
                h.Rgba[i + 3] = (byte)(h.Rgba[i + 3] * c.A / 255);   // alpha : force × intensité (0–1)
            }
            return h;
        }

        public readonly record struct Rgba(byte R, byte G, byte B, byte A);
    }
}
