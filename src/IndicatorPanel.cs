using UnityEngine;
using CyreNor;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Places a pooled arrow at the screen edge for each off-screen aircraft, pointing toward it.
/// </summary>
public class IndicatorPanel : UIBaseObject {
    public float sinModifier, cosModifier, boundsModifier;
    public Sprite LWIcon, RAFIcon;
    public Camera mainCam;
    [SerializeField] CanvasGroup _myCanvasGroup;

    public List<AircraftIndicatorArrow> arrowPool = new List<AircraftIndicatorArrow>();
    public AircraftIndicatorArrow arrowPrefab;
    int arrowPoolCursor;

    protected override void LateUpdate() {
        base.LateUpdate();
        Paint();
    }

    /// <summary>
    /// Rebuilds every frame: the cursor rewinds, arrows are handed out in order, and surplus ones
    /// are destroyed.
    /// </summary>
    void Paint() {
        // reset lists and cursors
        resetPool();

        foreach(Aircraft p in Airspace.AllPlanes()) {
            SetIndicators(PaletteManagerSO.GetPaletteViaAirSection(p.info.section)._groupBadgeColors.ImageColor, p);
        }
        cleanPool();
    }

    public IEnumerator StopPopping(float delay, AircraftIndicator indicator)
    {
        yield return new WaitForSeconds(delay);
        indicator.reticleImage.material.SetFloat("_isPopping", 0f);
    }

    void SetIndicators(Color sideCol, Aircraft plane)
    {
        if (plane != null)
        {
            // 1 determine if the plane is on the screen
            Vector3 targetPos = mainCam.WorldToScreenPoint(plane.transform.position);

            // z > 0 means in front of the camera; only planes in front and inside the screen get
            // no arrow.
            if (targetPos.z > 0 && targetPos.x > 0 && targetPos.x < Screen.width && targetPos.y > 0 && targetPos.y < Screen.height)
            {
                //Not off screen
                return;
            }
            else
            {
                // 2
                // Check if the target's z axis is negative, indicating it's behind us
                // Since we can't just divide by the negative z, or the angle will be flipped, we have to multiply each axis
                // by -1 around the screen centre
                if (targetPos.z < 0)
                {
                    // Mirroring the projected point through the screen centre keeps the direction
                    // from centre facing the plane.
                    targetPos = new Vector3(Screen.width, Screen.height, 0f) - targetPos;
                }

                // 3 destination vector is half the screen's dimensions
                Vector3 target = new Vector3(Screen.width, Screen.height, 0f) / 2f;

                // 4 vector from that destination to the target
                targetPos -= target;

                // 5 find the angle from this relative position, using atan2
                float angle = Mathf.Atan2(targetPos.y, targetPos.x);

                // 6 change the angle by -90 degrees, using Math.PI / 2 or Mathf.PI /2
                angle -= Mathf.PI / 2;

                // 7 find the cosine and sine of the angle
                float cos = Mathf.Cos(angle);
                // Sine is negated so, after the -90 shift, sin follows screen x and cos screen y.
                float sin = -Mathf.Sin(angle);

                // 8 scale the sine and cosine values
                targetPos = target + new Vector3(sin * sinModifier, cos * cosModifier, 0);

                // 9 find the slope of the angle formed by the vector we have
                float m = cos / sin;

                // 10 our boundary dimensions will be screen width and height / 2
                Vector3 boundsVector = target * boundsModifier;

                // 11 check which side of the screen we are on and do the calcs

                if (cos > 0)
                {
                    // First clamps to the top or bottom edge, then to a side edge if x overshoots;
                    // e.g. bounds (480, 270), m = 0.5 gives 540 on top, clamped to (480, 240).
                    targetPos = new Vector3(boundsVector.y / m, boundsVector.y, 0f);
                }
                else
                {
                    targetPos = new Vector3(-boundsVector.y / m, -boundsVector.y, 0f);
                }

                if (targetPos.x > boundsVector.x)
                {
                    targetPos = new Vector3(boundsVector.x, boundsVector.x * m, 0f);
                }
                else if (targetPos.x < -boundsVector.x)
                {
                    targetPos = new Vector3(-boundsVector.x, -boundsVector.x * m, 0f);
                }

                // 12 readjust for target
                targetPos += target;

                // 13 spawn indicator and arrow
                AircraftIndicatorArrow arrow = getArrow();
                arrow.aircraft = plane;
                arrow.image.color = sideCol;

                switch (plane.info.airForce)
                {
                    case AirForceType.RoyalAirForce:
                        arrow.FactionIcon.sprite = RAFIcon;
                        break;

                    case AirForceType.Luftwaffe:
                        arrow.FactionIcon.sprite = LWIcon;
                        break;
                }

                // From forward to forward is the identity, so the icon's world rotation resets
                // while the arrow turns.
                arrow.FactionIcon.transform.transform.rotation = Quaternion.FromToRotation(Vector3.forward, Vector3.forward);

                if(!plane._visibleStates.IsControlled)
                {
                    // Uncontrolled planes keep the arrow object but make its image fully
                    // transparent.
                    arrow.image.color = new Color(0f, 0f, 0f, 0f);
                }

                // angle is in radians; Quaternion.EulerAngles takes radians, unlike
                // Quaternion.Euler.
                arrow.GetComponent<RectTransform>().SetPositionAndRotation(targetPos, Quaternion.EulerAngles(0f, 0f, angle));
            }
        }
        else
        {
            Debug.Log("!!Trying to draw Null Plane!!");
        }
    }

    void resetPool() {
        arrowPoolCursor = 0;
    }
    AircraftIndicatorArrow getArrow() {
        AircraftIndicatorArrow r;
        if(arrowPoolCursor < arrowPool.Count)
            r = arrowPool[arrowPoolCursor] ;
        else {
            // Parent set with worldPositionStays false so the new arrow takes the panel's local
            // layout.
            r = Instantiate(arrowPrefab);
            r.transform.SetParent(transform, false);
            arrowPool.Add(r);
        }
        arrowPoolCursor++;
        return r;
    }
    void cleanPool() {
        // Removes from the end so earlier arrows keep their pool slots for the next frame.
        while(arrowPool.Count > arrowPoolCursor) {
            AircraftIndicatorArrow remove = arrowPool[arrowPool.Count-1];
            arrowPool.Remove(remove);
            Destroy(remove.gameObject);
        }
    }

    public override void UpdateRenderers() {
        bool active = !_state_Hiding;

        // Hides through alpha only; arrows are still placed while hidden.
        _myCanvasGroup.alpha = (active) ? 1 : 0;
    }
}
