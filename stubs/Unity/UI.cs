// Stand-in for Unity's UI (UnityEngine.Canvas, CanvasGroup, RenderMode and UnityEngine.UI:
// Graphic, MaskableGraphic, Image, GraphicRaycaster, RectMask2D): property bags; nothing is drawn.
// What a player would see is read back by Hote.TextesAffiches.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public Canvas() { }
        public Canvas(IntPtr pointeur) : base(pointeur) { }

        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public bool pixelPerfect { get; set; }
        public float scaleFactor { get; set; } = 1f;

        internal override bool VeutRectTransform => true;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public CanvasGroup() { }
        public CanvasGroup(IntPtr pointeur) : base(pointeur) { }

        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        protected Graphic() { }
        protected Graphic(IntPtr pointeur) : base(pointeur) { }

        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
        protected MaskableGraphic() { }
        protected MaskableGraphic(IntPtr pointeur) : base(pointeur) { }
    }

    public class Image : MaskableGraphic
    {
        public Image() { }
        public Image(IntPtr pointeur) : base(pointeur) { }

        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class GraphicRaycaster : UIBehaviour
    {
        public GraphicRaycaster() { }
        public GraphicRaycaster(IntPtr pointeur) : base(pointeur) { }
    }

    /// <summary>
    /// Clips nothing here, whereas Unity's RectMask2D clips child graphics to its rect and fades
    /// their edges by softness.
    /// </summary>
    public class RectMask2D : UIBehaviour
    {
        public RectMask2D() { }
        public RectMask2D(IntPtr pointeur) : base(pointeur) { }

        /// <summary>Fondu des bords, en pixels (horizontal, vertical).</summary>
        public Vector2Int softness { get; set; }
    }
}
