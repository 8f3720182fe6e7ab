/*
 * Zooms and pans a map's icon container in a UI view. Scrolling changes zoomValue within limits
 * and keeps the point under the cursor fixed, using the flag marker as a reference. Holding a
 * pointer down pans with input axes each frame. Both paths clamp the container's position to
 * bounds built from the map's world size and the ratio zoomValue/initialZoom. Bounds only become
 * finite once SetZoom has given initialZoom a non-zero value.
 */
using CyreNor;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuMapPanAndZoom : MonoBehaviour, IScrollHandler, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// The flag is briefly parented here so its anchored position can be read in view space,
    /// unaffected by the container's scale.
    /// </summary>
    [SerializeField] private RectTransform viewRectTransform;
    private RectTransform rectTransform;
    /// <summary>
    /// The content that is scaled and moved; zoom is applied as its localScale.
    /// </summary>
    [SerializeField] private RectTransform iconContainerTransform;
    /// <summary>
    /// Marker placed under the cursor while zooming. With no flag assigned, scrolling changes
    /// nothing.
    /// </summary>
    [SerializeField] private RectTransform flag; 
    [SerializeField] private float minZoom = 1;
    [SerializeField] private float maxZoom = 3;
    [SerializeField] private float zoomStep = 0.25f;
    [SerializeField] private float panSpeedMultiplier = 2;
    public float zoomValue;
    /// <summary>
    /// Reused buffer for the rect's four world corners.
    /// </summary>
    private Vector3[] corners = new Vector3[4];
    private bool isDragging;

    private MapBounds bounds;
    private Vector3 mapCenter;
    private float mapWidth;
    private float mapHeight;

    /// <summary>
    /// Zoom at which bounds equal the bare map size plus padding. It is zero until SetZoom runs.
    /// </summary>
    private float initialZoom;

    private void Awake()
    {
        zoomValue = 1;
        rectTransform = GetComponent<RectTransform>();
        rectTransform.GetWorldCorners(corners);
        CalculateMapParameters(corners);
        UpdateBounds();
    }

    /// <summary>
    /// Measures the rect's world width, height and centre. Height uses y, but uses z when corners 0
    /// and 1 share a y value, meaning the map lies flat. mapCenter keeps that vertical centre in
    /// its y component. Example: x from -5 to 5 and z from -3 to 3 give width 10, height 6 and
    /// centre (0, 0).
    /// </summary>
    private void CalculateMapParameters(Vector3[] corners)
    {
        var minX = corners.Min(vector => vector.x);
        var maxX = corners.Max(vector => vector.x);
        mapWidth = maxX - minX;

        float worldMapHeightMin;
        float worldMapHeightMax;
        if (corners[0].y != corners[1].y)
        {
            //we use an y-wise map
            worldMapHeightMin = corners.Min(vector => vector.y);
            worldMapHeightMax = corners.Max(vector => vector.y);
        }
        else
        {
            worldMapHeightMin = corners.Min(vector => vector.z);
            worldMapHeightMax = corners.Max(vector => vector.z);
        }

        mapHeight = worldMapHeightMax - worldMapHeightMin;
        mapCenter = new Vector2(mapWidth * 0.5f + minX, mapHeight * 0.5f + worldMapHeightMin);
    }


    private void OnDestroy()
    {
    }

    /// <summary>
    /// Returns the container to the minimum zoom scale. Bounds are not recomputed here.
    /// </summary>
    private void ResetZoom(ScenarioDefinition obj)
    {
        zoomValue = minZoom;
        iconContainerTransform.localScale = Vector3.one * zoomValue;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isDragging = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isDragging = false;
    }

    public void OnScroll(PointerEventData eventData)
    {
        //if scroll down (delta is negative) and zoom is equal to or smaller than min zoom
        //or if scroll up (delta is positive) and zoom is equal to or bigger than max zoom
        if (eventData.scrollDelta.y < 0 && zoomValue <= minZoom ||
            eventData.scrollDelta.y > 0 && zoomValue >= maxZoom) return;

        var viewCorners = new Vector3[4];
        iconContainerTransform.GetWorldCorners(viewCorners);
        var halfXExtent = (viewCorners[2].x - viewCorners[1].x) * 0.5f;
        // Pointer offset from the map centre as a fraction of half the container's width. If
        // halfXExtent is 200 and the pointer is 100 right of centre, the coefficient is 0.5. The
        // flag's x then lands back on the pointer.
        var xCoefficient = (eventData.pointerCurrentRaycast.worldPosition.x - mapCenter.x) / halfXExtent;

        if (flag != null)
        {
            // Unparented before its world position is set, then moved under the view and finally
            // the container.
            flag.transform.parent = null;

            if (viewCorners[1].y != viewCorners[0].y)
            {
                //we use a y-wise map
                var halfYExtent = (viewCorners[1].y - viewCorners[0].y) * 0.5f;
                var yCoefficient = (eventData.pointerCurrentRaycast.worldPosition.y - mapCenter.y) / halfYExtent;

                flag.transform.position = new Vector3(mapCenter.x + halfXExtent * xCoefficient, mapCenter.y + halfYExtent * yCoefficient, 0);
            }
            else
            {
                //we use a z-wise map
                var halfZExtent = (viewCorners[1].z - viewCorners[0].z) * 0.5f;
                var zCoefficient = (eventData.pointerCurrentRaycast.worldPosition.z - mapCenter.y) / halfZExtent;

                flag.transform.position = new Vector3(mapCenter.x + halfXExtent * xCoefficient, 0, mapCenter.y + halfZExtent * zCoefficient);
            }

            flag.transform.parent = viewRectTransform;
            // Flag position in view space before the zoom, compared with the position after it.
            var oldIconPos = flag.anchoredPosition;
            flag.transform.parent = iconContainerTransform;



            // A scroll of +1 with step 0.25 takes zoom from 1 to 1.25. The clamp keeps the result
            // within [minZoom, maxZoom].
            zoomValue += eventData.scrollDelta.y * zoomStep;
            zoomValue = Mathf.Clamp(zoomValue, minZoom, maxZoom);

            // Bounds are rebuilt with the new zoomValue before the position is clamped.
            UpdateBounds();
            iconContainerTransform.localScale = Vector3.one * zoomValue;

            flag.parent = viewRectTransform;
            // How far the point under the cursor moved because of scaling. Subtracting it from the
            // container puts that point back under the cursor.
            var difference = (Vector3)(flag.anchoredPosition - oldIconPos);
            if (difference.z != 0)
            {
                difference.y = difference.z;
            }
            iconContainerTransform.anchoredPosition -= (Vector2)difference;
            iconContainerTransform.anchoredPosition = ClampPositionToBounds(iconContainerTransform.anchoredPosition);
        }
    }

    private void Update()
    {
        // Panning runs only between OnPointerDown and OnPointerUp.
        if (!isDragging) return;

        Vector2 axes = new Vector2(BrInput.Player.GetAxis(6), BrInput.Player.GetAxis(7));
        // The offset is per frame and not scaled by time. Axes (1, 0) with multiplier 2 move the
        // container 2 units right each frame.
        Vector2 movement = iconContainerTransform.anchoredPosition + axes * panSpeedMultiplier;

        UpdateBounds();
        movement = ClampPositionToBounds(movement);

        iconContainerTransform.anchoredPosition = movement;
    }

    private Vector2 ClampPositionToBounds(Vector2 newPosition)
    {
        newPosition.x = Mathf.Clamp(newPosition.x, bounds.Left,
                                                   bounds.Right);
        newPosition.y = Mathf.Clamp(newPosition.y, bounds.Down,
                                                   bounds.Up);
        return newPosition;
    }

    public void SetZoom(float value)
    {
        // Bounds scale with zoomValue/initialZoom, so right after this call the ratio is 1.
        initialZoom = value;
        zoomValue = value;

        iconContainerTransform.localScale = Vector3.one * zoomValue;
    }
    private void UpdateBounds()
    {
        var padding = 100;

        // Each side spans the full map size times the zoom ratio, plus padding. Example: mapWidth
        // 800, zoomValue 2, initialZoom 1 give Right 1700 and Left -1700.
        bounds = new MapBounds()
        {
            Up = mapHeight * zoomValue * (1/initialZoom) + padding,
            Down = -mapHeight * zoomValue * (1/initialZoom) - padding,
            Left = -mapWidth * zoomValue * (1/initialZoom) - padding,
            Right = mapWidth * zoomValue * (1/initialZoom) + padding
        };
    }

    [System.Serializable]
    private struct MapBounds
    {
        public float Up;
        public float Right;
        public float Down;
        public float Left;
    }
}
