/*
 * Fades a Shapes renderer where it crosses an edge of the Body rectangle of the
 * ScrambleWindowManager above it. It does this by turning the fill into a world-space linear
 * gradient, transparent at the mask edge and fully coloured a margin inside. On the first Update,
 * Initialize finds the fill interface and the mask, and picks the world axis the object's up lies
 * along along with half-extents on it. CalculateMask then runs every frame, choosing the upper
 * edge, the lower edge or a solid fill. The object's up must lie along a world axis for this to
 * work.
 */
using Shapes;
using UnityEngine;

public class ShapesMask : MonoBehaviour
{
    private IFillable fillableComponent;
    private ShapeRenderer shapeComponent;
    private Rectangle rectangleShapesMask;

    private float upperLimit = 50f;
    private float lowerLimit;
    private float height;
    private float maskHeight;

    private Vector3 direction;

    /// <summary>
    /// Scratch colour: the end fill colour with alpha set to 0, used as the transparent gradient
    /// start.
    /// </summary>
    private Color transparent = Color.white;

    private bool _hasInitialized = false;

    /// <summary>
    /// World-space distance over which the fill goes from transparent at the mask edge to the full
    /// end colour.
    /// </summary>
    [SerializeField]
    private float margin = 0.1f;

    void Initialize()
    {
        shapeComponent = GetComponent<ShapeRenderer>();

        if (shapeComponent is IFillable)
        {
            fillableComponent = shapeComponent as IFillable;
        }

        // GetComponentInParent searches this object and then its ancestors, so the nearest
        // ScrambleWindowManager's Body is used as the mask.
        rectangleShapesMask = GetComponentInParent<ScrambleWindowManager>().Body;

        CalculateHeight();
        fillableComponent.FillSpace = FillSpace.World;
        fillableComponent.FillType = FillType.LinearGradient;
        CalculateMask();
        _hasInitialized = true;
    }

    void CalculateHeight()
    {
        var bounds = shapeComponent.GetWorldBounds();
        var maskBounds = rectangleShapesMask.GetWorldBounds();
        // Checking |dot| above 0.99 accepts up pointing either way along an axis, within about 8
        // degrees. direction is always set to the positive axis.
        if (Mathf.Abs(Vector3.Dot(transform.up, Vector3.up)) > 0.99f)
        {
            // height is the shape's half-extent along the chosen axis, and maskHeight is the
            // mask's full extent along it.
            height = bounds.max.y - bounds.center.y;
            upperLimit = maskBounds.max.y;
            lowerLimit = maskBounds.min.y;
            maskHeight = upperLimit - lowerLimit;
            direction = Vector3.up;
        } else if (Mathf.Abs(Vector3.Dot(transform.up, Vector3.right)) > 0.99f)
        {
            height = bounds.max.x - bounds.center.x;
            upperLimit = maskBounds.max.x;
            lowerLimit = maskBounds.min.x;
            maskHeight = upperLimit - lowerLimit;
            direction = Vector3.right;
        } else if (Mathf.Abs(Vector3.Dot(transform.up, Vector3.forward)) > 0.99f)
        {
            height = bounds.max.z - bounds.center.z;
            upperLimit = maskBounds.max.z;
            lowerLimit = maskBounds.min.z;
            maskHeight = upperLimit - lowerLimit;
            direction = Vector3.forward;
        } else
        {
            // Here direction stays at its zero default, so every comparison in CalculateMask
            // compares 0 with 0 and the shape keeps a solid fill.
            Debug.LogError("UI not aligned with any global direction. Shapes masks will not work properly");
        }
    }

    void Update()
    {
        if (!_hasInitialized)
        {
            Initialize();
        }

        if (!shapeComponent)
        {
            shapeComponent = GetComponent<ShapeRenderer>();
        }

        //Fades the image out as it reaches the upper limit via linear lerp on the image alpha
        //from 1 to zero
        CalculateMask();
    }

    /// <summary>
    /// Multiplying by the unit axis zeroes the other two components, and
    /// GetFirstNonZeroValueOfVector returns the one left, which is the coordinate along the axis.
    /// For example, with direction up, a shape centred at y 2 with height 1 has its top at 3. A
    /// mask centred at 0 with maskHeight 4 has its top at 2. Since 3 &gt; 2, the upper branch runs.
    /// </summary>
    void CalculateMask()
    {
        var imageBounds = shapeComponent.GetWorldBounds();
        var maskBounds = rectangleShapesMask.GetWorldBounds();
        if (GetFirstNonZeroValueOfVector(MultiplyCoordinates(imageBounds.center + direction * height, direction)) >
            GetFirstNonZeroValueOfVector(MultiplyCoordinates(maskBounds.center + direction * maskHeight * 0.5f, direction)))
        {
            // The gradient runs from transparent at the mask's top edge to the end colour margin
            // below it; with the edge at 2 and margin 0.1, it is opaque from 1.9 down.
            fillableComponent.FillLinearStart = MultiplyCoordinates(maskBounds.center + direction * maskHeight * 0.5f, direction);
            fillableComponent.FillLinearEnd = MultiplyCoordinates(maskBounds.center + (direction * maskHeight * 0.5f), direction) - direction * margin;

            fillableComponent.FillColorEnd = fillableComponent.FillColorEnd;
            transparent  = fillableComponent.FillColorEnd;
            transparent.a = 0f;
            fillableComponent.FillColorStart = transparent;
        } 
        else if (GetFirstNonZeroValueOfVector(MultiplyCoordinates(imageBounds.center - direction * height, direction)) <
            GetFirstNonZeroValueOfVector(MultiplyCoordinates(maskBounds.center - direction * maskHeight * 0.5f, direction)))
        {
            fillableComponent.FillLinearStart = MultiplyCoordinates(maskBounds.center - direction * maskHeight * 0.5f, direction);
            fillableComponent.FillLinearEnd = MultiplyCoordinates(maskBounds.center - direction * maskHeight * 0.5f, direction) + direction * margin;

            fillableComponent.FillColorEnd = fillableComponent.FillColorEnd;
            transparent = fillableComponent.FillColorEnd;
            transparent.a = 0f;
            fillableComponent.FillColorStart = transparent;
        }
        else
        {
            // Fully inside the mask: making both ends the same colour leaves a solid fill.
            fillableComponent.FillColorStart = fillableComponent.FillColorEnd;
            fillableComponent.FillColorEnd = fillableComponent.FillColorEnd;
        }

    }

    /// <summary>
    /// By construction the input has only one component that can be non-zero, so even an axis
    /// coordinate of exactly 0 comes back as 0.
    /// </summary>
    float GetFirstNonZeroValueOfVector(Vector3 vector)
    {
        if (vector.x != 0f)
        {
            return vector.x;
        } else if (vector.y != 0f)
        {
            return vector.y;
        } else
        {
            return vector.z;
        }
    }

    Vector3 MultiplyCoordinates(Vector3 firstVector, Vector3 secondVector)
    {
        return new Vector3(firstVector.x * secondVector.x, firstVector.y * secondVector.y, firstVector.z * secondVector.z);
    }
}
