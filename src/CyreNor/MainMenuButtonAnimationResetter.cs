/*
 * Makes a menu's canvas group interactable at start and switches it off as soon as this object's
 * Button is clicked, so the menu stops taking input after one press.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace CyreNor
{
    public class MainMenuButtonAnimationResetter : MonoBehaviour
    {

        [SerializeField]
        private CanvasGroup currentMenuCanvasGroup;

        public void Start()
        {
            currentMenuCanvasGroup.interactable = true;
            GetComponent<Button>().onClick.AddListener(() =>
            {
                currentMenuCanvasGroup.interactable = false;
            });
        }
    }
}
