// Stand-in for Unity's UnityEngine.EventSystems.EventSystem and BaseInputModule: the current selection (with
// select/deselect calls) and UI raycasts computed from the enabled Graphics' rectangles; no input is read;
// IsPointerOverGameObject reports what the host sets.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        public bool pointerOverGameObject;
        public GameObject currentSelectedGameObject { get; private set; }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
            base.OnDisable();
        }

        public bool IsPointerOverGameObject()
        {
            return pointerOverGameObject;
        }

        /// <summary>
        /// A nested call made from inside a select or deselect handler goes ahead here; Unity's
        /// EventSystem refuses it and logs an error.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == currentSelectedGameObject)
            {
                return;
            }
            var data = new BaseEventData(this);
            GameObject previous = currentSelectedGameObject;
            currentSelectedGameObject = selected;
            if (previous != null)
            {
                foreach (IDeselectHandler h in previous.GetComponents<IDeselectHandler>())
                {
                    h.OnDeselect(data);
                }
            }
            if (selected != null)
            {
                foreach (ISelectHandler h in selected.GetComponents<ISelectHandler>())
                {
                    h.OnSelect(data);
                }
            }
        }

        /// <summary>
        /// Results follow Graphic.active order, unsorted, unlike Unity's front-to-back sort, and
        /// carry only the object and the world point.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (Graphic g in Graphic.active)
            {
                Canvas canvas = g.canvas;
                RectTransform rect = g.rectTransform;
                if (!g.raycastTarget || canvas == null || rect == null || !CanvasGroup.Allows(g.transform, group => group.blocksRaycasts))
                {
                    continue;
                }
                Camera cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, eventData.position, cam, out Vector3 world)
                    && rect.rect.Contains(rect.InverseTransformPoint(world)))
                {
                    raycastResults.Add(new RaycastResult { gameObject = g.gameObject, worldPosition = world });
                }
            }
        }
    }
}
