using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CyreNor;

/// <summary>
/// Plays a sideways shake and/or a colour flash on a button whose input was refused. Each effect is
/// toggled separately in the inspector.
/// </summary>
public class MenuButtonInputFeedback : PersistentSingleton<MenuButtonInputFeedback>
{
    /// <summary>
    /// Bool used for toggling on and off movement of an object when input is unallowed on it
    /// </summary>
    [Header("Movement on failed")]
    [SerializeField] bool _animateButtonOnFailed = default;

    /// <summary>
    /// Duration of the movement animation
    /// </summary>
    [SerializeField] private float _buttonFailedAnimationDuration = 0.5f;

    /// <summary>
    /// Extent of the horizontal displacement when animating an unallowed button
    /// </summary>
    [SerializeField] private float _buttonFailedAnimationMovementExtent = 15f;

    /// <summary>
    /// Speed of the displacement back and forth Lerp
    /// </summary>
    [SerializeField] private float _buttonFailedAnimationMovementSpeed = 0.5f;

    /// <summary>
    /// Bool used for toggling on and off color transition of an object when input is unallowed on it
    /// </summary>
    [Header("Color on failed")]
    [SerializeField] private bool _colorButtonOnFailed = default;

    /// <summary>
    /// Duration of the color animation
    /// </summary>
    [SerializeField] private float _buttonFailedColorAnimationDuration = 0.5f;

    /// <summary>
    /// Color that the button will momentarily change to when an unallowed apply is input
    /// </summary>
    [SerializeField] private Color _buttonFailedColor = Color.red;

    /// <summary>
    /// Keyed by the button's Transform for the shake and by its Image for the flash. Both effects
    /// can run on one button together, while presses made during an effect start nothing new.
    /// </summary>
    private Dictionary<object, Coroutine> _animatedObjectsDictionary = new Dictionary<object, Coroutine>();

    /// <summary>
    /// Method that starts button animation when input is refused
    /// </summary>
    /// <param name="button">Invalid button pressed</param>
    public void OnButtonInputFailed(Button button)
    {
        // Without this check a second shake would record the already displaced position as its
        // rest point, and the button would end up offset.
        if (_animateButtonOnFailed && !_animatedObjectsDictionary.ContainsKey(button.transform))
        {
            var coroutine = StartCoroutine(AnimateObject(button.transform));
            _animatedObjectsDictionary.Add(button.transform, coroutine);
        }

        if(_colorButtonOnFailed && !_animatedObjectsDictionary.ContainsKey(button.image))
        {
            var coroutine = StartCoroutine(ColorObject(button.image));
            _animatedObjectsDictionary.Add(button.image, coroutine);
        }           
    }

    /// <summary>
    /// Coroutine for animating an object when input is refused
    /// </summary>
    /// <param name="buttonTransform">Invalid button pressed transform</param>
    /// <returns></returns>
    private IEnumerator AnimateObject(Transform buttonTransform)
    {
        float timer = 0f;
        Vector3 buttonInitialPosition = buttonTransform.localPosition;
        int direction = 1;

        while (timer < _buttonFailedAnimationDuration)
        {
            float transitionCompletion = timer / _buttonFailedAnimationDuration;

            // The target offset shrinks linearly to zero over the duration. With extent 15, it is
            // 15 units at the start and 7.5 halfway through.
            Vector3 positionToLerpTo = buttonInitialPosition + buttonTransform.right * direction * _buttonFailedAnimationMovementExtent * (1- transitionCompletion);
            // Each frame covers a fixed share of the remaining distance (0.5 moves halfway), so
            // the pace follows frame count rather than time.
            buttonTransform.localPosition = Vector3.Lerp(buttonTransform.localPosition, positionToLerpTo, _buttonFailedAnimationMovementSpeed);

            // The shake turns round once the button is within 10 units of the full-extent point on
            // its current side.
            if (Vector3.Distance(buttonInitialPosition + buttonTransform.right * direction * _buttonFailedAnimationMovementExtent, buttonTransform.localPosition) < 10)
                direction *= -1;

            timer += Time.deltaTime;
            yield return null;
        }

        // Restoring the exact start position and removing the key lets the next refused press
        // animate again.
        buttonTransform.localPosition = buttonInitialPosition;
        _animatedObjectsDictionary.Remove(buttonTransform);
    }
    private IEnumerator ColorObject(Image buttonImage)
    {
        // The dictionary guard ensures this captures the real colour, not the failure colour of an
        // earlier flash still running.
        Color originalColor = buttonImage.color;
        buttonImage.color = _buttonFailedColor;

        float timer = 0f;

        while (timer < _buttonFailedColorAnimationDuration)
        {
            float transitionCompletion = timer / _buttonFailedColorAnimationDuration;
            // The lerp fraction grows each frame from the current colour, so the tint fades fast.
            // The assignment after the loop guarantees the exact original.
            buttonImage.color = Color.Lerp(buttonImage.color, originalColor, transitionCompletion);

            timer += Time.deltaTime;
            yield return null;
        }
        buttonImage.color = originalColor;
        _animatedObjectsDictionary.Remove(buttonImage);
    }    
}
