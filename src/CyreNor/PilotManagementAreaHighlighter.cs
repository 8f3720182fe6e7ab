using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace CyreNor
{
    //This class is in charge of highlighting the areas to signal if you can or you can't put your pilot there
    //It also handles the animation that occurs when you can't add someone to that area
    public class PilotManagementAreaHighlighter : MonoBehaviour
    {
        //Paremeters the designer can set to adjust the animation that plays when the pilot can't be assigned to a certain slot
        [SerializeField] private float _blockedGraphicWiggleWidth = 100f;
        [SerializeField] private float _blockedGraphicWiggleSpeed = 10f;
        [SerializeField] private float _blockedGraphicWiggleNumber = 10f;
        [SerializeField] private float _blockedGraphicWiggleDuration = 1f;

        [SerializeField] private UIDroppableZone _droppableZone = null;

        //The graphic that covers the slot when it's blocked (ex. padlock, X)
        [SerializeField] private GameObject _blockedAreaGraphic = null;

        //Background graphic shown when the slot is blocked
        [SerializeField] private GameObject _blockedAreaBackgroundGraphic = null;

        //The graphic that surrounds the squadron slot
        [SerializeField] private Image _areaBorderGraphic = null;

        //The rectransform of the slot being highlighted
        [SerializeField] private RectTransform _rectTransform = null;

        //The rectransfrom of the graphic that is shown when the slot is blocked
        RectTransform _padlockRectTransform = null;

        /// <summary>
        /// Screen rect stored at Start; the hover test recomputes the corners every frame instead
        /// of using it.
        /// </summary>
        Rect rect;

        float _padlockInitialXPosition;

        private void Start()
        {
            //Cache the extents of the highlighted area
            rect = RectTransformToScreenSpace(_rectTransform, ScrambleEngineManager.UIFXCamera);
            _padlockRectTransform = _blockedAreaGraphic.transform.GetChild(0).GetComponent<RectTransform>();
            _padlockInitialXPosition = _padlockRectTransform.anchoredPosition.x;

            //This method plays the animation that occurs when you attempt to move a pilot to a slot that does not support it (forcing them back to where they came from)
            _droppableZone.OnDroppedElementFailed += () =>
            {
                StopAllCoroutines();
                StartCoroutine(BlockedGraphicAnimation());
            };

            //Play the animation when you attept to take a pilot from a locked slot
            _droppableZone.GetLinkedZone().OnGrabbedElementFailed += () =>
            {
                StopAllCoroutines();
                StartCoroutine(BlockedGraphicAnimation());
            };
        }

        private void Update()
        {
            if (_droppableZone.GetLinkedZone().Interactable)
            {
                _blockedAreaBackgroundGraphic.SetActive(false);
            }
            else
            {
                _blockedAreaBackgroundGraphic.SetActive(true);
            }

            //If we're not currently moving a pilot to this slot, hide the area highlight
            if (!DraggableUIElement.IsDraggingItem)
            {
                _areaBorderGraphic.gameObject.SetActive(false);
                return;
            }

            //While we're moving a pilot, highlight the slot depending on whether or not it's one that supports the pilot we're trying to move
            if (PointInPolygon(Input.mousePosition, ScrambleEngineManager.UIFXCamera))
            {
                if (!_droppableZone.GetLinkedZone().Interactable)
                {
                    _areaBorderGraphic.gameObject.SetActive(true);
                    _areaBorderGraphic.color = Color.red;
                }
                else
                {
                    _areaBorderGraphic.gameObject.SetActive(true);
                    _areaBorderGraphic.color = Color.green;
                }
            }
            else
            {
                _blockedAreaGraphic.SetActive(false);
                _areaBorderGraphic.gameObject.SetActive(false);
            }
        }

        //Plays the animation that occurs when a pilot can't be asigned to the slot (the card doesn't match what the slot supports)
        IEnumerator BlockedGraphicAnimation()
        {
            float time = 0;

            float width = _blockedGraphicWiggleWidth;

            _blockedAreaGraphic.SetActive(true);

            Vector2 direction = Vector2.right;

            Vector2 targetPosition = new Vector2(_padlockInitialXPosition + direction.x * width, _padlockRectTransform.anchoredPosition.y);

            while (time < _blockedGraphicWiggleDuration)
            {
                if(Mathf.Abs(_padlockRectTransform.anchoredPosition.x - _padlockInitialXPosition) >= width * 0.8f)
                {
                    width *= (1f - (1f / _blockedGraphicWiggleNumber));

                    direction *= -1;

                    targetPosition = new Vector2(_padlockInitialXPosition + direction.x * width, _padlockRectTransform.anchoredPosition.y);
                }

                // The lerp factor grows with elapsed time and goes above 1 after Duration/Number
                // seconds, at which point the padlock jumps straight to the target.
                _padlockRectTransform.anchoredPosition = Vector2.Lerp(_padlockRectTransform.anchoredPosition, targetPosition, (_blockedGraphicWiggleNumber * time )/ _blockedGraphicWiggleDuration);

                time += Time.deltaTime;

                yield return null;
            }

            // Puts the padlock back at its starting X so an interrupted wiggle leaves no offset
            // behind.
            _padlockRectTransform.anchoredPosition = new Vector2(_padlockInitialXPosition, _padlockRectTransform.anchoredPosition.y);

            _blockedAreaGraphic.SetActive(false);
        }

        /// <summary>
        /// Assumes corner 0 is bottom-left and corner 2 is top-right, which is the order
        /// GetWorldCorners returns.
        /// </summary>
        public Rect RectTransformToScreenSpace(RectTransform transform, Camera cam)
        {
            Vector3[] worldCorners = new Vector3[4];
            Vector3[] corners = new Vector3[4];

            transform.GetWorldCorners(worldCorners);

            for (int i = 0; i < 4; ++i)
            {
                corners[i] = cam.WorldToScreenPoint(worldCorners[i]);
            }

            return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }

        /// <summary>
        /// Even-odd ray cast against the four screen-space corners, so it still works when the slot
        /// is rotated.
        /// </summary>
        private bool PointInPolygon(Vector2 mousePos, Camera cam)
        {
            Vector3[] worldCorners = new Vector3[4];
            Vector3[] corners = new Vector3[4];

            _rectTransform.GetWorldCorners(worldCorners);

            for (int i = 0; i < 4; ++i)
            {
                corners[i] = cam.WorldToScreenPoint(worldCorners[i]);
            }

            List<Vector2> polygon = new List<Vector2>() { new Vector2(corners[0].x, corners[0].y),
            new Vector2(corners[1].x, corners[1].y),new Vector2(corners[2].x, corners[2].y), new Vector2(corners[3].x, corners[3].y) };

            int polygonLength = polygon.Count;
            bool inside = false;

            // start / end point for the current polygon segment.
            int j = polygonLength - 1;

            for (int i = 0; i < polygonLength; i++)
            {
                // find segments whose end points lie on either side of the tested point's Y
                // and check whether a horizontal ray from the tested point crosses them
                if ((polygon[i].y >= mousePos.y) != (polygon[j].y >= mousePos.y) &&
                   (mousePos.x <= (polygon[j].x - polygon[i].x) * (mousePos.y - polygon[i].y)
                    / (polygon[j].y - polygon[i].y) + polygon[i].x))
                {
                    inside = !inside; // to signify that this point matches
                }
                j = i;
            }

            return inside;
        }
    }
}
