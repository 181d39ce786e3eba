// Stand-in for Unity's event system (UnityEngine.EventSystems: UIBehaviour, EventSystem): only the
// selected object, which tells whether the game's text field has the keyboard.
using System;

namespace UnityEngine.EventSystems
{
    /// <summary>Base des composants d'interface : ils veulent une RectTransform.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }
        protected UIBehaviour(IntPtr pointeur) : base(pointeur) { }

        internal override bool VeutRectTransform => true;
    }

    public class EventSystem : UIBehaviour
    {
        public EventSystem() { }
        public EventSystem(IntPtr pointeur) : base(pointeur) { }

        private static EventSystem courant;

        /// <summary>Le système d'événements actif (null une fois détruit).</summary>
        public static EventSystem current { get => courant == null ? null : courant; set => courant = value; }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>Sélectionne un objet ; un champ de saisie quitté perd le clavier.</summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            var avant = currentSelectedGameObject;
            if (avant != null && avant != selected && avant.GetComponent<TMPro.TMP_InputField>() is TMPro.TMP_InputField champ && champ != null)
                champ.isFocused = false;
            currentSelectedGameObject = selected;
        }
    }
}
