/*
 * Squadron choice button that shows a team sprite and the squadron ID and colors itself
 * highlighted when its squadron is the current one. On click it switches the current squadron and
 * has the menu manager rebuild its aircraft buttons. Highlight state is set in Initialize by
 * reference to CurrentSquadron, then kept up through SquadronManager.OnCurrentSquadronChanged,
 * which compares squadron IDs.
 */
namespace CyreNor
{
    using System;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class MenuAvailableSquadronSelectionButton : MonoBehaviour
    {
        [SerializeField] Color highlightedColor;
        [SerializeField] Color unhighlightedColor;
        [SerializeField] Sprite iconRAF;
        [SerializeField] Sprite iconLW;

        [SerializeField] Image teamIcon; //image showing if squadron is RAF or LW
        [SerializeField] TextMeshProUGUI squadronIDText;
        [SerializeField] Button buttonComponent;

        private bool isRAF;
        private SquadronData associatedSquadron;

        private Image imageComponent;
        /// <summary>
        /// Looked up lazily and cached; when this object has no Image, Highlight and Unhighlight
        /// color backgroundRectangle instead.
        /// </summary>
        public Image ImageComponent
        {
            get
            {
                if (imageComponent == null)
                {
                    imageComponent = GetComponent<Image>();
                }
                return imageComponent;
            }
            set
            {
                imageComponent = value;
            }
        }
        public Image backgroundRectangle;

        /// <summary>
        /// Raised on a real squadron switch, after the scrambled squadron is cleared and before the
        /// new squadron is made current.
        /// </summary>
        public static Action OnChangedSquadron;

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the button keeps reacting while
            // disabled.
            SquadronManager.OnCurrentSquadronChanged += CheckSquadronForHighlight;
        }

        private void OnDestroy()
        {
            SquadronManager.OnCurrentSquadronChanged -= CheckSquadronForHighlight;
        }

        /// <summary>
        /// Matches by SquadronID, so Initialize must have set associatedSquadron first.
        /// </summary>
        private void CheckSquadronForHighlight(string newSquadronID)
        {
            if (newSquadronID == associatedSquadron.SquadronID)
            {
                Highlight();
            }
            else
            {
                Unhighlight();
            }
        }

        public void Unhighlight()
        {
            if (ImageComponent != null)
            {
                ImageComponent.color = unhighlightedColor;
            }
            else
            {
                backgroundRectangle.color = unhighlightedColor;
            }
        }

        public void Highlight()
        {
            if (ImageComponent != null)
            {
                ImageComponent.color = highlightedColor;
            }
            else
            {
                backgroundRectangle.color = highlightedColor;
            }
        }

        public void Initialize(SquadronData squadron)
        {
            associatedSquadron = squadron;
            isRAF = squadron.IsRAF;
            if (isRAF)
            {
                SetRAFImage();
            }
            else
            {
                SetLWImage();
            }
            // Reference comparison with the current squadron sets the starting color.
            if (associatedSquadron == PersistentSingleton<SquadronManager>.Instance.CurrentSquadron)
            {
                Highlight();
            }
            else
            {
                Unhighlight();
            }

            squadronIDText.text = squadron.SquadronID;

            // Each call to Initialize adds another click listener.
            buttonComponent.onClick.AddListener(ButtonBehavior);
        }

        public void ButtonBehavior()
        {
            // Clicking the squadron that is already current does nothing.
            if (PersistentSingleton<SquadronManager>.Instance.CurrentSquadron == associatedSquadron)
            {
                return;
            }

            MenuScrambledSquadronsManager.Instance.DeactivateCurrentPlaneModel();

            PersistentSingleton<SquadronManager>.Instance.ClearScrambledSquadron();
            OnChangedSquadron?.Invoke();
            PersistentSingleton<SquadronManager>.Instance.ChangeCurrentSquadron(associatedSquadron.SquadronID);

            // now refresh contents using new current squadron
            int newIndex = MenuScrambledSquadronsManager.Instance.DestroyAircraftSelectionButtons();

            MenuScrambledSquadronsManager.Instance.PopulateFromSquadronManager();

            MenuScrambledSquadronsManager.Instance.RefreshAvailableButtonIndexes(newIndex);
            MenuScrambledSquadronsManager.Instance.CheckBackgroundSilhouete();
        }

        private void SetLWImage()
        {
            teamIcon.sprite = iconLW;
        }

        private void SetRAFImage()
        {
            teamIcon.sprite = iconRAF;
        }
    }
}
