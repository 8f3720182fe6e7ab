/*
 * Displays one score row: a count, a per-unit point value and their product, with the value and
 * the product coloured by sign. The panel calls SetValues on each refresh, and the row keeps no
 * state beyond its text references and colours.
 */
using TMPro;
using UnityEngine;

namespace CyreNor
{
    public class MatchDetailsScoreEntry : MonoBehaviour
    {
        #region vars

        [Header("Text References")]
        [SerializeField]
        private TextMeshProUGUI _labelText;
        [SerializeField]
        private TextMeshProUGUI _countText;
        [SerializeField]
        private TextMeshProUGUI _valueText;
        [SerializeField]
        private TextMeshProUGUI _scoreText;

        [Header("Text Colors")]
        [SerializeField]
        private Color _positiveColor = Color.white;
        [SerializeField]
        private Color _neutralColor = Color.gray;
        [SerializeField]
        private Color _negativeColor = Color.black;

        #endregion

        #region functions

        public void SetValues(int count, int value, bool animate = false)
        {
            _countText.text = count.ToString();
            _valueText.text = value.ToString();

            // For example, count 3 and value -20 give -60 in the negative colour, while count 0
            // gives 0 in the neutral colour.
            int score = count * value;

            _scoreText.text = score.ToString();

            //set the point color based on value
            if (value < 0)
            {
                _valueText.color = _negativeColor;
                // A negative value with a count of 0 yields 0, which takes the neutral colour.
                if (score < 0)
                {
                    _scoreText.color = _negativeColor;
                }
                else
                {
                    _scoreText.color = _neutralColor;
                }
            }
            else
            {
                // A zero value still gets the positive colour for the value text, but its product
                // is 0 and so is neutral.
                _valueText.color = _positiveColor;

                if (score > 0)
                {
                    _scoreText.color = _positiveColor;
                }
                else
                {
                    _scoreText.color = _neutralColor;
                }
            }
        }

        #endregion
    }
}
