/*
 * While the mouse control input is held, places a highlight on the canvas over the selected
 * aircraft's static ghost, and hides it otherwise. The ghost's world position goes to viewport
 * space and then to an offset from the canvas centre, and the scale depends on whether the game
 * camera is viewing the ghost.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CyreNor
{
    public class MouseInputShower : MonoBehaviour
    {
        [SerializeField]
        private ControlSurfacesMouseInput _mouseInput;

        [SerializeField]
        private RectTransform _ghostHighlight;

        [SerializeField]
        private Image _ghostHighlightImage;

        private Canvas _parentCanvas;

        void Awake ()
        {
            // Looked up once; the canvas's sizeDelta is used as the screen size when mapping
            // positions.
            _parentCanvas = GetComponentInParent<Canvas>();
        }

        void Update ()
        {
            if (_mouseInput != null && _mouseInput.MouseDown)
            {
                _ghostHighlight.gameObject.SetActive(true);

                Aircraft targListAircraft = SelectionTargettingController.GetSelectedAircraft;

                // With no selected aircraft, the highlight stays active at its last position.
                if (targListAircraft != null)
                {
                    Transform ghostTrans = targListAircraft.GhostObject.StaticGhost;


                    if (ghostTrans != null)
                    {
                        // A negative z means the ghost is behind the camera; without this check
                        // its projection would appear mirrored on screen.
                        if (Camera.main.WorldToScreenPoint(ghostTrans.transform.position).z < 0)
                        {
                            _ghostHighlight.gameObject.SetActive(false);

                            return;
                        }

                        var rt = _parentCanvas.GetComponent<RectTransform>();
                        Vector2 viewport = Camera.main.WorldToViewportPoint(ghostTrans.transform.position);
                        // Maps viewport 0..1 to an offset from the centre: on a 1920×1080 canvas,
                        // viewport (0.75, 0.5) gives (480, 0).
                        Vector2 anchoredPos = new Vector2(viewport.x * rt.sizeDelta.x - rt.sizeDelta.x * 0.5f, viewport.y * rt.sizeDelta.y - rt.sizeDelta.y * 0.5f);

                        _ghostHighlight.anchoredPosition = anchoredPos;

                        if (ScrambleEngineManager.ScrambleCam_Game.IsViewingGhost)
                        {
                            // Viewing the ghost gives a 2× highlight centred on it; otherwise it
                            // is 0.65× with the image raised 33 units.
                            _ghostHighlight.localScale = 2.0f * Vector3.one;
                            _ghostHighlightImage.rectTransform.anchoredPosition = Vector2.zero;
                        }
                        else
                        {
                            _ghostHighlight.localScale = 0.65f * Vector3.one;
                            _ghostHighlightImage.rectTransform.anchoredPosition = new Vector2(0.0f, 33.0f);
                        }
                    }
                }
            }
            else
            {
                _ghostHighlight.gameObject.SetActive(false);
            }
        }
    }
}
