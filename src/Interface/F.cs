using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Exil.Interface
{
    /// <summary>
    /// Les atomes de construction. Rien ici n'appelle le jeu : ce sont des rectangles, des images,
    /// des textes, des couleurs.
    /// </summary>
    internal static class F
    {
        // --- les nœuds -----------------------------------------------------

        /// <summary>Canevas propre, hors du canevas du jeu, gardé d'une scène à l'autre.</summary>
        public static Canvas Canevas(string nom, int ordre, bool bloqueSouris = false)
        {
            // Kept across scene loads. Garder receives every node built here.
            var go = TenueUnity.Garder(new GameObject("Exil_" + nom), "canevas " + nom);
            UnityEngine.Object.DontDestroyOnLoad(go);
            // Layer 5 is Unity's built-in UI layer.
            go.layer = 5;
            var c = go.AddComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = ordre;
            c.pixelPerfect = false;
            // Without a raycaster this canvas never intercepts mouse clicks.
            if (bloqueSouris)
            {
                go.AddComponent<GraphicRaycaster>();
            }

            return c;
        }

        public static RectTransform Noeud(Transform parent, string nom)
        {
            var go = TenueUnity.Garder(new GameObject("Exil_" + nom), "noeud " + nom);
            go.layer = 5;
            var rt = go.AddComponent<RectTransform>();
            // Local values are kept relative to the parent instead of preserving the world
            // position.
            rt.SetParent(parent, false);
            return rt;
        }

        /// <summary>Placement dans les <b>coordonnées de l'écran</b> – gauche → droite, haut → bas :
        /// l'ancrage et le pivot sont en haut à gauche, et l'axe vertical, pris à l'envers par UGUI,
        /// est inversé ici.</summary>
        public static void Placer(RectTransform rt, float x, float y, float l, float h)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            // Example: x 10, y 20 gives an anchored position of (10, -20), that is 10 right of and
            // 20 below the parent's top-left corner.
            rt.anchoredPosition = new Vector2(x, -y);
            rt.sizeDelta = new Vector2(l, h);
        }

        // --- gabarit d'écran : les pièces naissent centrées

        /// <summary>Comme <see cref="Placer"/>, mais la position est celle du <i>centre</i> de la
        /// pièce : ancrage en haut à gauche, pivot au milieu de la pièce. Pour tout ce qu'on veut
        /// superposer sur un centre commun sans calcul.</summary>
        public static void PlacerCentre(RectTransform rt, float cx, float cy, float l, float h)
        {
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Example: cx 50 with a width of 20 spans x 40 to 60.
            rt.anchoredPosition = new Vector2(cx, -cy);
            rt.sizeDelta = new Vector2(l, h);
        }

        /// <summary>La pièce épouse le panneau dans lequel elle est posée, quand le panneau
        /// change de taille.</summary>
        public static void Remplir(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Zero offsets make the rectangle match the parent exactly.
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        /// <summary>
        /// Slicing is on by default here, while ImgCentre defaults to off.
        /// </summary>
        public static Image Img(Transform parent, string nom, Sprite s, float x, float y, float l, float h, Color c, bool tranches = true)
        {
            var rt = Noeud(parent, nom);
            Placer(rt, x, y, l, h);
            return Habiller(rt, s, c, tranches);
        }

        public static Image ImgCentre(Transform parent, string nom, Sprite s, float cx, float cy, float l, float h, Color c, bool tranches = false)
        {
            var rt = Noeud(parent, nom);
            PlacerCentre(rt, cx, cy, l, h);
            return Habiller(rt, s, c, tranches);
        }

        /// <summary>Une image sur un nœud déjà posé : la pièce existante, le sprite, la teinte.
        /// L'image est découpée en tranches si le sprite a une bordure et qu'on le demande
        /// (<paramref name="tranches"/>).</summary>
        public static Image Habiller(RectTransform rt, Sprite s, Color c, bool tranches = false)
        {
            var img = rt.gameObject.AddComponent<Image>();
            // Images never catch clicks, so they do not block what lies beneath them.
            img.raycastTarget = false;
            if (s != null)
            {
                img.sprite = s;
                img.type = TypePour(s, tranches);
            }

            // With no sprite the image is a plain tinted rectangle.
            img.color = c;
            // Gardée au registre, pour que l'échange des sprites la retrouve avec sa découpe.
            images.Add((img, tranches));
            return img;
        }

        private static Image.Type TypePour(Sprite s, bool tranches)
        {
            if (s == null || !tranches)
            {
                return Image.Type.Simple;
            }

            var b = s.border;
            // A border summing above 0.1 means the sprite has slicing borders.
            return (b.x + b.y + b.z + b.w > 0.1f) ? Image.Type.Sliced : Image.Type.Simple;
        }

        /// <summary>Échange un sprite dans les images déjà posées, sans reconstruire le panneau.
        /// Une image que le jeu a détruite entre-temps est passée sous silence.</summary>
        public static void RemplacerSprite(Sprite ancien, Sprite nouveau)
        {
            foreach (var (img, tranches) in images)
            {
                try
                {
                    // Only images still showing the old sprite are changed.
                    if (!TenueUnity.Vivant(img) || img.sprite != ancien)
                    {
                        continue;
                    }

                    img.sprite = nouveau;
                    // The type is recomputed because the new sprite may gain or lose a border.
                    img.type = TypePour(nouveau, tranches);
                }
                catch
                {
                    // L'image est partie avec son panneau.
                }
            }
        }

        public static TextMeshProUGUI Txt(Transform parent, string nom, string texte, Role role, float taille, Color c, TextAlignmentOptions alignement, float x, float y, float l, float h)
        {
            var rt = Noeud(parent, nom);
            Placer(rt, x, y, l, h);

            var t = rt.gameObject.AddComponent<TextMeshProUGUI>();
            var police = Polices.De(role);
            if (police != null)
            {
                t.font = police;
            }

            t.fontSize = taille;
            t.color = c;
            t.alignment = alignement;
            // The text stays on one line, and overflow ends in an ellipsis.
            t.enableWordWrapping = false;
            t.overflowMode = TextOverflowModes.Ellipsis;
            t.raycastTarget = false;
            // Texte brut : il ne passe pas par le moteur de balises.
            t.richText = false;
            t.text = texte;

            // Gardé au registre, pour que le rafraîchissement des polices le retrouve.
            textes.Add((t, role));
            return t;
        }

        /// <summary>Redonne à chaque texte la police de son rôle quand elle a changé. Une police
        /// absente laisse le texte tel quel.</summary>
        public static void RafraichirPolices()
        {
            foreach (var (t, role) in textes)
            {
                try
                {
                    var f = Polices.De(role);
                    if (f != null && TenueUnity.Vivant(t) && t.font != f)
                    {
                        t.font = f;
                    }
                }
                catch
                {
                    // Texte disparu avec son panneau.
                }
            }
        }

        /// <summary>Un texte de couleur doublé de son ombre, décalée d'un pixel et demi. Renvoie
        /// le texte et l'ombre.</summary>
        public static (TextMeshProUGUI texte, TextMeshProUGUI ombre) TxtOmbre(Transform parent, string nom, string texte,
            Role role, float taille, Color c, TextAlignmentOptions alignement, float x, float y, float l, float h,
            float alphaOmbre = 0.85f)
        {
            // The shadow is created first, so it is the earlier sibling and is drawn beneath the
            // text. The offset of 1.5 on both axes puts it below and to the right.
            var o = Txt(parent, nom + "_ombre", texte, role, taille, new Color(0f, 0f, 0f, alphaOmbre),
                alignement, x + 1.5f, y + 1.5f, l, h);
            return (Txt(parent, nom, texte, role, taille, c, alignement, x, y, l, h), o);
        }

        // --- écriture mesurée : rien n'est écrit si la valeur n'a pas changé -------

        public static void Montrer(Component c, bool oui)
        {
            if (c == null)
            {
                return;
            }

            var g = c.gameObject;
            // Writing only on change spares Unity redundant state changes when this is called
            // every frame.
            if (g.activeSelf != oui)
            {
                g.SetActive(oui);
            }
        }

        public static void Couleur(Graphic g, Color c)
        {
            if (g == null)
            {
                return;
            }

            var a = g.color;
            // Tolerance covers the summed channel differences. Example: alpha moving from 0.5 to
            // 0.501 differs by 0.001, so nothing is written.
            if (Math.Abs(a.r - c.r) + Math.Abs(a.g - c.g) + Math.Abs(a.b - c.b) + Math.Abs(a.a - c.a) > 0.002f)
            {
                g.color = c;
            }
        }

        public static void Texte(TMP_Text t, string s)
        {
            if (t == null)
            {
                return;
            }

            if (t.text != s)
            {
                t.text = s;
            }
        }

        public static void Echelle(Transform tr, float s)
        {
            if (tr == null)
            {
                return;
            }

            // Only x is compared, because this method always writes a uniform scale with z at 1.
            if (Math.Abs(tr.localScale.x - s) > 0.0005f)
            {
                tr.localScale = new Vector3(s, s, 1f);
            }
        }

        /// <summary>Position dans les coordonnées de l'écran, comme à la création : le nœud
        /// s'ancre en haut à gauche et l'axe vertical y est pris à l'envers.</summary>
        public static void Position(RectTransform rt, float x, float y)
        {
            if (rt == null)
            {
                return;
            }

            var p = rt.anchoredPosition;
            // The stored y is negated, so the two cancel. Example: y 20 is stored as -20, and -20
            // + 20 = 0 means no change.
            if (Math.Abs(p.x - x) > 0.01f || Math.Abs(p.y + y) > 0.01f)
            {
                rt.anchoredPosition = new Vector2(x, -y);
            }
        }

        public static void Taille(RectTransform rt, float l, float h)
        {
            if (rt == null)
            {
                return;
            }

            var s = rt.sizeDelta;
            if (Math.Abs(s.x - l) > 0.01f || Math.Abs(s.y - h) > 0.01f)
            {
                rt.sizeDelta = new Vector2(l, h);
            }
        }

        public static float Largeur(TMP_Text t, string s)
        {
            try
            {
                // Measures s with t's font and size, not t's current text.
                return t.GetPreferredValues(s).x;
            }
            catch
            {
                // Rough estimate when measuring fails. Example: 10 characters at size 20 gives
                // 100.
                return s.Length * t.fontSize * 0.5f;
            }
        }

        // --- le registre ---------------------------------------------------

        private static readonly List<(Image, bool)> images = new List<(Image, bool)>();
        private static readonly List<(TextMeshProUGUI, Role)> textes = new List<(TextMeshProUGUI, Role)>();
    }
}
