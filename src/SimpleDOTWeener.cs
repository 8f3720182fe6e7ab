/*
 * Tweens an object and a set of raw images between a start state and an end state, covering
 * position, scale and color, each switched on by its own flag.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class SimpleDOTweener : MonoBehaviour
{
    public GameObject objectToMove;
    public List<RawImage> imagesToFade;

    public bool useInstanceStartPos = true;
    public Vector3 startPos;
    public Vector3 endPos;


    // Scaling.
    public Vector3 startScale;
    public Vector3 endScale;

    // Color.
    public Color startImageColor;
    public Color endImageColor;

    public float duration;

    public bool useScale;
    public bool useMove;
    public bool useImageColorChange;


    private void Start()
    {
        // Replaces the inspector start position with this component's own local position, read
        // once at Start.
        if (useInstanceStartPos)
        {
            startPos = transform.localPosition;
        }
    }

    /// <summary>
    /// Each enabled tween starts at once with the same duration, so moving, scaling and recoloring
    /// run together.
    /// </summary>
    public void SetToEnd()
    {
        if (useScale)
        {
            Scale(endScale);
        }

        if (useMove)
        {
            Move(endPos);
        }

        if (useImageColorChange)
        {
            ImageColors(endImageColor);
        }
    }

    public void SetToStart()
    {
        if (useScale)
        {
            Scale(startScale);
        }

        if (useMove)
        {
            Move(startPos);
        }

        if (useImageColorChange)
        {
            ImageColors(startImageColor);
        }
    }

    void Move(Vector3 targetPos)
    {
        objectToMove.transform.DOLocalMove(targetPos, duration);
    }

    void Scale(Vector3 targetScale)
    {
        objectToMove.transform.DOScale(targetScale, duration);
    }

    void ImageColors(Color targetColor)
    {
        // Every image gets its own color tween toward the same target.
        foreach (RawImage image in imagesToFade)
        {
            image.DOColor(targetColor, duration);
        }
    }
}
