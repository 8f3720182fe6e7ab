/*
 * Keeps two arrow sprites below an aircraft and colours and flips them by how speed and height
 * change between two states: red and flipped for a drop, green and upright for a rise.
 * CheckStateArrows shows or hides both arrows, and UpdateLabel hides them until they have been
 * shown once.
 */
using UnityEngine;

using CyreNor;

public class PhysicsStateIndicator : MonoBehaviour
{
    [SerializeField] private SpriteRenderer SpeedArrow;
    [SerializeField] private SpriteRenderer AltitudeArrow;

    [SerializeField] private float speedScale = 1.0f;
    [SerializeField] private float altitudeScale = 1.0f;
    [SerializeField] private float altitudeOffset = 0.0f;
    [SerializeField] private bool _isArrowsVisible = false;
    private bool _isUIForcedOff = false;
    /// <summary>
    /// Pins the indicator 5.5 units below its parent every frame, so it needs a parent transform.
    /// </summary>
    void Update()
    {
        // this makes the UI track the aircraft ... 
        transform.position = transform.parent.position + new Vector3(0, -5.5f, 0);
    }

    public void UpdateLabel(Transform transform, AircraftPhysicsStates state, int shotsRemaining, Aircraft aircraft)
    {
        if (!_isArrowsVisible)
        {
            CheckStateArrows(false);
        }
    }
    
    public void CheckStateArrows(bool showArrows)
    {
        if (showArrows)
        {
            SpeedArrow.enabled = true;
            AltitudeArrow.enabled = true;

            // The flag is never cleared, so once shown, the arrows are no longer hidden by
            // UpdateLabel.
            _isArrowsVisible = true;
        }
        else
        {
            SpeedArrow.enabled = false;
            AltitudeArrow.enabled = false;
        }
    }
    
    public void UpdateStateArrows(float startYPos, float endYPos, AircraftPhysicsStates startState, AircraftPhysicsStates endState)
    {
        // If either speed or height is unchanged, neither arrow is updated.
        if (startState.Velocity.magnitude == endState.Velocity.magnitude)
            return;
        if (startYPos == endYPos)
            return;
        
        if (startState.Velocity.magnitude > endState.Velocity.magnitude)
        {
            SpeedArrow.flipY = true;
            SpeedArrow.color = Color.red;
        }
        else
        {
            SpeedArrow.flipY = false;
            SpeedArrow.color = Color.green;
        }

        if (startYPos > endYPos)
        {  
            AltitudeArrow.flipY = true;
            AltitudeArrow.color = Color.red;
        }
        else
        {
            AltitudeArrow.flipY = false;
            AltitudeArrow.color = Color.green;
        }
    }
}
