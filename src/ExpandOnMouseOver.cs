/*
 * Grows a button with a DOTween scale tween while the pointer is over it and shrinks it when the
 * pointer leaves. Hover requests that arrive mid-tween are queued, and Update replays them once
 * the tween finishes. With staySelected set, selecting the aircraft whose AirspaceID equals this
 * button's planeID keeps the button enlarged, and selecting any other aircraft shrinks it.
 */
using DG.Tweening;
using CyreNor;
using CyreNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ExpandOnMouseOver : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private float scaleFactor;
    [SerializeField]
    private float scaleTime;
    [SerializeField]
    private bool staySelected;

    private bool _isScaling;
    private bool _isScaledUp;

    private bool _queueUpscale;
    private bool _queueDownscale;

    private int _planeID;
    private bool _isSelected;

    private void Awake()
    {
        // The handler sits on a static event, so OnDestroy removes it to stop calls reaching a
        // destroyed button.
        SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
    }

    private void OnDestroy()
    {
        SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
    }

    private void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
    {
        if (newlySelectedObject is Aircraft)
        {
            OnAircraftSelected(newlySelectedObject as Aircraft);
        }
        else if (newlySelectedObject is ScenarioEditorAircraftSlot)
        {
            OnAircraftSelected((newlySelectedObject as ScenarioEditorAircraftSlot).SpawnedAircraft);
        }
    }

    void Start()
    {
        _planeID = GetComponent<SelectAircraftButton>().planeID;

        // Applying the current selection at start lets a button for an already selected aircraft
        // begin enlarged.
        HandleSelectedObjectChanged(SelectionTargettingController.Instance.SelectedObject);
    }

    void Update()
    {
        if (_isScaling)
        {
            //Hack for fixing weird issue where scaling happens and then the button position jumps wildly. 
            //Known issue with unity and rebuilding horizontal/vertical layout components.
            LayoutRebuilder.MarkLayoutForRebuild(transform.GetComponentInParent<RectTransform>());
        }
        else if (!_isScaledUp && _queueUpscale)
        {
            // At most one queued action runs per frame, and only after the tween has finished.
            _queueUpscale = false;
            scaleUp();
        }
        else if (_isScaledUp && _queueDownscale && !_isSelected)
        {
            _queueDownscale = false;
            scaleDown();
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Re-entering cancels a shrink queued by an earlier exit, so a quick move out and back in
        // leaves the button large.
        _queueDownscale = false;
        if (!_isScaling)
        {
            if (!_isScaledUp)
            {
                scaleUp();
            }
        }
        else
        {
            _queueUpscale = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!_isScaling && !_isSelected)
        {
            if (_isScaledUp)
            {
                scaleDown();
            }
        }
        else
        {
            // The shrink is queued when a tween is running or the button is selected; Update
            // applies it only once selection clears.
            _queueDownscale = true;
        }
    }

    private void scaleUp()
    {
        _isScaling = true;

        // Only x and y are scaled, so scaleFactor 1.2 gives (1.2, 1.2, 1). The flags change in
        // OnComplete, so _isScaling stays true for scaleTime seconds.
        transform.DOScale(new Vector3(scaleFactor, scaleFactor, 1), scaleTime).OnComplete(() =>
        {
            _isScaling = false;
            _isScaledUp = true;
        });
    }

    private void scaleDown()
    {
        _isScaling = true;

        transform.DOScale(Vector3.one, scaleTime).OnComplete(() =>
        {
            _isScaling = false;
            _isScaledUp = false;
        });
    }

    private void OnAircraftSelected(Aircraft aircraft)
    {
        // The this check skips a component that Unity has already destroyed.
        if (staySelected && this != null)
        {
            SelectAircraftButton scAir = GetComponent<SelectAircraftButton>();
            if (scAir != null)
            {
                _planeID = scAir.planeID;
                if (aircraft.info.AirspaceID == _planeID)
                {
                    _isSelected = true;
                    scaleUp();
                }
                else
                {
                    _isSelected = false;
                    scaleDown();
                }
            }
        }
    }
}
