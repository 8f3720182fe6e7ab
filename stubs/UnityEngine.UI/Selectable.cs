// Stand-in for Unity's UnityEngine.UI.Selectable (uGUI): interactable state, pointer/selection tracking and the
// resulting SelectionState passed to DoStateTransition; canvas groups gate interaction.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        [SerializeField]
        private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField]
        private bool m_Interactable = true;
        [SerializeField]
        private Graphic m_TargetGraphic;

        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;

        public Navigation navigation
        {
            get => m_Navigation;
            set => m_Navigation = value;
        }

        public bool interactable
        {
            get => m_Interactable;
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!value && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                Evaluate(false);
            }
        }

        public Image image
        {
            get => m_TargetGraphic as Image;
            set => m_TargetGraphic = value;
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                if (isPointerDown)
                {
                    return SelectionState.Pressed;
                }
                if (hasSelection)
                {
                    return SelectionState.Selected;
                }
                return isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        public virtual bool IsInteractable()
        {
            // Every call walks all parent canvas groups, while Unity caches the result and stops
            // at a group that ignores parent groups.
            return m_Interactable && CanvasGroup.Allows(transform, group => group.interactable);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                hasSelection = true;
            }
            Evaluate(true);
        }

        protected override void OnDisable()
        {
            // Only the flags are cleared here; Unity also snaps the target graphic back to its
            // normal look on disable.
            isPointerInside = isPointerDown = hasSelection = false;
            base.OnDisable();
        }

        private void Evaluate(bool instant)
        {
            if (IsActive())
            {
                DoStateTransition(currentSelectionState, instant);
            }
        }

        /// <summary>
        /// Empty in this stub, unlike Unity, which tints, swaps sprites or animates the target
        /// graphic; only overrides react to state changes.
        /// </summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
        }

        public virtual void Select()
        {
            if (EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // A null event counts as a left press here, where Unity reads its button.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (IsInteractable() && navigation.mode != Navigation.Mode.None)
            {
                Select();
            }
            isPointerDown = true;
            Evaluate(false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            isPointerDown = false;
            Evaluate(false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            Evaluate(false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            Evaluate(false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            Evaluate(false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            Evaluate(false);
        }
    }
}
