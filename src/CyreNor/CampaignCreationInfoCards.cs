/*
 * Pages through a serialized list of info cards, each with a title and body, using previous and
 * next buttons, and shows the current card with its position, such as 2/5. Start draws the first
 * card and wires the buttons. Each click moves _cardNumber by one, shows or hides the buttons at
 * the ends of the list and redraws the card.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


namespace CyreNor{
    public class CampaignCreationInfoCards : MonoBehaviour{
        
        [System.Serializable]
        struct InfoCard{
            public string Title;
            [TextArea] public string BodyText;
        }

        [SerializeField] List<InfoCard> _infoCards = new List<InfoCard>();

        [SerializeField] Button _previousCardButton;
        [SerializeField] Button _nextCardButton;
        [SerializeField] TextMeshProUGUI _cardTitleText;
        [SerializeField] TextMeshProUGUI _cardBodyText;
        [SerializeField] TextMeshProUGUI _cardNumberText;

        /// <summary>
        /// Zero-based index into _infoCards; it starts at 0, the first card.
        /// </summary>
        private int _cardNumber;

        private void Start(){
            SetCardText();
            _previousCardButton.onClick.AddListener(OnPreviousCardButtonClicked);
            _nextCardButton.onClick.AddListener(OnNextCardButtonClicked);
        }

        private void OnNextCardButtonClicked(){
            _cardNumber++;
            // With 5 cards, the next button hides once index 4, the last card, is reached.
            if(_cardNumber >= _infoCards.Count -1)
                _nextCardButton.gameObject.SetActive(false);

            _previousCardButton.gameObject.SetActive(true);

            SetCardText();
        }

        private void OnPreviousCardButtonClicked(){
            _cardNumber--;
            if(_cardNumber == 0)
                _previousCardButton.gameObject.SetActive(false);

            _nextCardButton.gameObject.SetActive(true);

            SetCardText();
        }

        void SetCardText(){
            _cardTitleText.text = _infoCards[_cardNumber].Title;
            _cardBodyText.text = _infoCards[_cardNumber].BodyText;

            // The position is shown one-based, so index 0 of 5 cards reads 1/5.
            _cardNumberText.text = $"{_cardNumber + 1}/{_infoCards.Count.ToString()}";
        }
    }
}
