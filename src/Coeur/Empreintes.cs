namespace Exil.Coeur;

/// <summary>
/// Les empreintes des dessins du jeu : la moyenne simple de chaque canal RGBA sur une grille
/// de 4 × 4 cases, lignes depuis le haut, soit 64 octets (128 chiffres hexadécimaux).
///
/// <para>La copie d'une texture par une RenderTexture sRGB peut l'avoir retournée, avoir
/// échangé rouge et bleu ou changé le gamma : le vote sur les empreintes choisit la
/// transformation qui rend les dessins attendus.</para>
/// </summary>
public static class Empreintes
{
    /// <summary>Comment relire les couleurs copiées.</summary>
    public enum LectureCouleur { Directe, RougeBleuEchanges, VersSrgb, VersLineaire }

    /// <summary>Retourner les lignes ou non, et la lecture des couleurs.</summary>
    public readonly record struct Transformation(bool Retourner, LectureCouleur Couleur)
    {
        public override string ToString() => (Retourner ? "retournée" : "droite") + ", couleurs " + Couleur;
    }

    /// <summary>
    /// Le résultat du vote : le choix, les voix des sources pour et contre le retournement
    /// (une source à égalité ne vote pas) et le décompte par lecture des couleurs.
    /// </summary>
    public sealed record Vote(Transformation Choix, int PourRetourner, int ContreRetourner, string[] ParCouleur);

    private static readonly LectureCouleur[] lectures = Enum.GetValues<LectureCouleur>();

    // Les courbes sRGB sur 8 bits : linéaire → sRGB et l'inverse.
    private static readonly byte[] versSrgb = Courbe(c => c <= 0.0031308 ? 12.92 * c : 1.055 * Math.Pow(c, 1 / 2.4) - 0.055);
    private static readonly byte[] versLineaire = Courbe(c => c <= 0.04045 ? c / 12.92 : Math.Pow((c + 0.055) / 1.055, 2.4));

    private static byte[] Courbe(Func<double, double> f)
    {
        var t = new byte[256];
        for (var i = 0; i < 256; i++) t[i] = (byte)Math.Clamp(Math.Round(f(i / 255.0) * 255), 0, 255);
        return t;
    }

    /// <summary>Les 64 octets, ou null si ce ne sont pas 128 chiffres hexadécimaux.</summary>
    public static byte[]? DepuisHex(string hex) =>
        hex is { Length: 128 } && hex.All(Uri.IsHexDigit) ? Convert.FromHexString(hex) : null;

    /// <summary>L'empreinte ; les bornes des cases par division entière de la taille.</summary>
    public static byte[] Calculer(Pixels p)
    {
        var e = new byte[64];
        for (var cy = 0; cy < 4; cy++)
        for (var cx = 0; cx < 4; cx++)
        {
            var s = new long[4];
            long n = 0;
            for (var y = cy * p.H / 4; y < (cy + 1) * p.H / 4; y++)
            for (var x = cx * p.L / 4; x < (cx + 1) * p.L / 4; x++, n++)
                for (var k = 0; k < 4; k++) s[k] += p.Rgba[(y * p.L + x) * 4 + k];
            // Une image de moins de 4 pixels de côté laisse des cases vides, à 0.
            for (var k = 0; k < 4; k++) e[(cy * 4 + cx) * 4 + k] = (byte)(n == 0 ? 0 : (s[k] + n / 2) / n);
        }
        return e;
    }

    /// <summary>L'écart moyen entre deux empreintes, de 0 à 255 (255 si elles ne se comparent pas).</summary>
    public static double Distance(byte[] a, byte[] b)
    {
        if (a.Length != b.Length || a.Length == 0) return 255;
        double s = 0;
        for (var i = 0; i < a.Length; i++) s += Math.Abs(a[i] - b[i]);
        return s / a.Length;
    }

    /// <summary>Une copie transformée : lignes retournées, couleurs relues.</summary>
    public static Pixels Appliquer(Pixels p, Transformation t)
    {
        var r = new Pixels(p.L, p.H);
        var rang = p.L * 4;
        for (var y = 0; y < p.H; y++)
        {
            var s = (t.Retourner ? p.H - 1 - y : y) * rang;
            var d = y * rang;
            for (var i = 0; i < rang; i += 4)
            {
                byte cr = p.Rgba[s + i], cg = p.Rgba[s + i + 1], cb = p.Rgba[s + i + 2];
                switch (t.Couleur)
                {
                    case LectureCouleur.RougeBleuEchanges: (cr, cb) = (cb, cr); break;
                    case LectureCouleur.VersSrgb: cr = versSrgb[cr]; cg = versSrgb[cg]; cb = versSrgb[cb]; break;
                    case LectureCouleur.VersLineaire: cr = versLineaire[cr]; cg = versLineaire[cg]; cb = versLineaire[cb]; break;
                }
                r.Rgba[d + i] = cr;
                r.Rgba[d + i + 1] = cg;
                r.Rgba[d + i + 2] = cb;
                r.Rgba[d + i + 3] = p.Rgba[s + i + 3];
            }
        }
        return r;
    }

    /// <summary>
    /// Chaque source vote : pour le retournement si la meilleure transformation retournée
    /// l'emporte sur la meilleure droite (contre dans le cas inverse), et pour la lecture des
    /// couleurs qui l'approche le mieux, quand elle est seule à le faire. Majorité pour le
    /// sens, pluralité pour les couleurs ; à égalité, ni retournement ni changement de couleurs.
    /// </summary>
    public static Vote Voter(List<(Pixels Src, byte[] Empreinte)> sources)
    {
        int pour = 0, contre = 0;
        var voix = new int[lectures.Length];
        foreach (var (src, emp) in sources)
        {
            // Le meilleur écart de chaque lecture des couleurs, droite [0] et retournée [1].
            var ecarts = new double[lectures.Length, 2];
            foreach (var l in lectures)
                for (var r = 0; r < 2; r++)
                    ecarts[(int)l, r] = Distance(Calculer(Appliquer(src, new(r == 1, l))), emp);

            double droite = double.MaxValue, retournee = double.MaxValue;
            var parLecture = new double[lectures.Length];
            for (var l = 0; l < lectures.Length; l++)
            {
                droite = Math.Min(droite, ecarts[l, 0]);
                retournee = Math.Min(retournee, ecarts[l, 1]);
                parLecture[l] = Math.Min(ecarts[l, 0], ecarts[l, 1]);
            }
            if (retournee < droite) pour++;
            else if (droite < retournee) contre++;

            var meilleure = parLecture.Min();
            if (parLecture.Count(d => d == meilleure) == 1) voix[Array.IndexOf(parLecture, meilleure)]++;
        }

        var max = voix.Max();
        var couleur = max > 0 && voix.Count(v => v == max) == 1
            ? (LectureCouleur)Array.IndexOf(voix, max)
            : LectureCouleur.Directe;
        return new Vote(new Transformation(pour > contre, couleur), pour, contre,
            lectures.Select(l => l + " " + voix[(int)l]).ToArray());
    }

    /// <summary>
    /// Garde les plages de lignes inclusives « a-b,c-d », dans l'ordre donné ; "" (ou rien
    /// de lisible) garde tout. « 0-4,30-192,228-240 » d'une image de 241 lignes en garde 181.
    /// </summary>
    public static Pixels GarderLignes(Pixels p, string lignes)
    {
        var gardees = new List<int>();
        foreach (var plage in (lignes ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            var ab = plage.Split('-');
            if (ab.Length != 2 || !int.TryParse(ab[0], out var a) || !int.TryParse(ab[1], out var b)) continue;
            for (var y = Math.Max(0, a); y <= Math.Min(b, p.H - 1); y++) gardees.Add(y);
        }
        if (gardees.Count == 0) return p;

        var rang = p.L * 4;
        var r = new Pixels(p.L, gardees.Count);
        for (var i = 0; i < gardees.Count; i++) Buffer.BlockCopy(p.Rgba, gardees[i] * rang, r.Rgba, i * rang, rang);
        return r;
    }
}
