// Stand-in for Unity's UnityEngine.UI.Graphic and MaskableGraphic (uGUI): holds colour and material; draws nothing.
// Enabled graphics are listed for the event system's raycasts.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        internal static readonly List<Graphic> active = new List<Graphic>();

        [SerializeField]
        private Color m_Color = Color.white;
        [SerializeField]
        private bool m_RaycastTarget = true;
        [SerializeField]
        protected Material m_Material;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public virtual Material material
        {
            // With no material set, this stub's getter gives null, unlike Unity, which falls back
            // to the graphic's default material.
            get => m_Material;
            set => m_Material = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        protected override void OnEnable()
        {
            base.OnEnable();
            active.Add(this);
        }

        protected override void OnDisable()
        {
            active.Remove(this);
            base.OnDisable();
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }
}
