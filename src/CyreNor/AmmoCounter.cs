/*
 * Shows the selected aircraft's first weapon as a disc arc and an ammo count. Selection changes,
 * received only in play mode, set the gun. Update then redraws every frame, in edit mode too, and
 * falls back to a half-full disc and a count of 1 when there is no gun. UpdateRenderers only
 * toggles the two discs for the hidden state and leaves the text alone.
 */
using UnityEngine;
using TMPro;
using Shapes;

namespace CyreNor
{
  [ExecuteInEditMode]
  public class AmmoCounter : UIBaseObject
  {
    [Header("References")]
    [SerializeField] Disc               _ammoDisc;
    [SerializeField] Disc               _backgroundDisc;
    [SerializeField] TextMeshProUGUI    _ammoCountTextField;

    [Header("Parameters")]
    [SerializeField] float              _discFullAngle_deg;
    [SerializeField] float              _discEmptyAngle_deg;

    Gun _parentGun;
    int _ammoCount;
    float _ammoAngle_deg;



    void Awake()
    {
      // It subscribes only while playing; in edit mode no selection events arrive, so the fallback
      // display is shown.
      if(Application.isPlaying)
      {
        SelectionTargettingController.OnSelectedObjectChanged += HandleSelectedObjectChanged;
      }
    }

    protected override void Start(){if(Application.isPlaying){ base.Start(); }}

    void OnDestroy()
    {
      SelectionTargettingController.OnSelectedObjectChanged -= HandleSelectedObjectChanged;
    }

    public void HandleSelectedObjectChanged(MonoBehaviour newlySelectedObject)
    {
      if(newlySelectedObject is Aircraft)
      {
        // Only the first entry of Weapons is tracked, and any selection that is not an aircraft
        // clears the gun.
        _parentGun = (newlySelectedObject as Aircraft).Weapons[0];
      }
      else
      {
        _parentGun = null;
      }
    }



    public override void UpdateRenderers()
    {
      if(_state_Hiding)
      {
        _ammoDisc.gameObject.SetActive(false);
        _backgroundDisc.gameObject.SetActive(false);
        return;
      }

      _ammoDisc.gameObject.SetActive(true);
      _backgroundDisc.gameObject.SetActive(true);
      return;
    }

      void Update()
      {
        RenderAmmo();
      }

      void RenderAmmo()
      {
        float discRenderPercent = 0.5f;
        _ammoCount = 1;
        if(_parentGun != null)
        {
          _ammoCount = _parentGun.VisibleState.ClipAmmo;
          discRenderPercent = _parentGun.AmmoPercentage;
        }

        _ammoAngle_deg = PercentToDiscAngle(discRenderPercent);
        // The ammo arc runs from the fill angle to the empty angle, while the background always
        // spans from full to empty.
        _ammoDisc.AngRadiansStart = _ammoAngle_deg*Mathf.Deg2Rad;
        _ammoDisc.AngRadiansEnd = _discEmptyAngle_deg*Mathf.Deg2Rad;

        _backgroundDisc.AngRadiansStart = _discFullAngle_deg*Mathf.Deg2Rad;
        _backgroundDisc.AngRadiansEnd = _discEmptyAngle_deg*Mathf.Deg2Rad;

        _ammoCountTextField.text = "Ammo: "+_ammoCount.ToString("N0");
      }

      /// <summary>
      /// Maps 0 to 1 onto the empty to full angles; with empty at 0 and full at 180 degrees, 25%
      /// gives 45.
      /// </summary>
      float PercentToDiscAngle(float percentToRender)
      {
        return Mathf.Lerp(_discEmptyAngle_deg,_discFullAngle_deg,percentToRender);
      }
  }
}
