/*
 * On Start, points the canvas at ScrambleEngineManager.UIFXCamera, then optionally removes this
 * component; the camera assignment stays in place.
 */
using UnityEngine;


namespace CyreNor
{
    public class AssignRenderCameraToCanvas : MonoBehaviour
    {
        public Canvas _canvas;
        public bool _destroyComponentAfterStart;

        void Start()
        {
            _canvas.worldCamera = ScrambleEngineManager.UIFXCamera;

            if (_destroyComponentAfterStart)
            {
                Destroy(this);
            }
        }
    }
}
