/*
 * Spins the object from mouse or joystick drag input and keeps the drag speed as momentum after
 * release. Each Update decides whether a drag is active, then either takes the speed from the
 * input axes or eases it toward zero. When permaSpin is on, the speed is held rather than eased
 * away. The result is applied as world-space yaw and pitch.
 */
using UnityEngine;

public class InertiaMouseDrag : MonoBehaviour
{
    public float maxSpeed = 10f;
    public float rotationSpeed = 2.5f;
    public float lerpSpeed = 0.1f;
    public float initialSpin = 0.5f;
    public bool permaSpin;

    private Vector3 speed;
    private Vector3 avgSpeed;
    private bool dragging;

    private void OnEnable()
    {
        SetInitialSpin();
    }

    private void SetInitialSpin()
    {
        speed = new Vector3(initialSpin, 0, 0);
    }

    public void TogglePermaSpin()
    {
        permaSpin = !permaSpin;
        if (permaSpin)
        {
            SetInitialSpin();
        }
    }

    private void OnMouseUp()
    {
        dragging = false;
    }

    private void OnMouseDrag()
    {
        dragging = true;
    }

    private void Update()
    {
        // On a joystick, holding the button replaces the dragging flag that the mouse callbacks
        // set.
        if(BrInput._currentControllerType == Rewired.ControllerType.Joystick)
        {
            dragging = BrInput.Player.GetButton(58);//camoShutterClick
        }

        if (dragging)
        {
            speed = new Vector3(-BrInput.Player.GetAxis(6), BrInput.Player.GetAxis(7), 0); // rightStickX, rightStickY
            if(BrInput._currentControllerType != Rewired.ControllerType.Joystick)
            {
                // Mouse axes are scaled down, so an axis value of 1 gives a speed of 0.2.
                speed = speed / 5.0f;
            }
            avgSpeed = Vector3.Lerp(avgSpeed, speed, Time.deltaTime);
        }
        else
        {
            // A zero lerp factor under permaSpin leaves speed unchanged, so the spin persists.
            float lerpSpeedToUse = permaSpin ? 0 : lerpSpeed;
            float lerpScale = Time.deltaTime * lerpSpeedToUse;
            // With lerpSpeed 0.1 and a deltaTime of 0.02, the factor is 0.002, so the speed keeps
            // 99.8% of its value each frame.
            speed = Vector3.Lerp(speed, Vector3.zero, lerpScale);

            // Ease the speed back towards the maximum if perma spin is on and speed is at or above it
            if (permaSpin && speed.magnitude >= maxSpeed)
            {
                Vector3 clampedSpeed = Vector3.ClampMagnitude(speed, maxSpeed);
                // Moves 10% of the way toward the capped speed each frame instead of snapping to
                // it.
                speed = Vector3.Lerp(speed, clampedSpeed, 0.1f);
            }
        }

        transform.Rotate(Vector3.up, speed.x * rotationSpeed, Space.World);
        // Rotating around the left axis by -speed.y is the same as rotating around the right axis
        // by speed.y.
        transform.Rotate(Vector3.left, -speed.y * rotationSpeed, Space.World);

    }
}
