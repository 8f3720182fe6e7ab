// Stand-in for the Shapes vector-drawing asset: the enums the game's code and serialized fields use.
namespace Shapes
{
    /// <summary>
    /// Declares Shapes' enums, several with fewer members than the asset's own; DashType has only
    /// Basic.
    /// </summary>
    public enum ShapesBlendMode
    {
        Opaque,
        Transparent
    }

    public enum ThicknessSpace
    {
        Meters,
        Pixels
    }

    public enum LineGeometry
    {
        Flat2D,
        Billboard,
        Volumetric3D
    }

    public enum LineEndCap
    {
        None,
        Square,
        Round
    }

    public enum DiscGeometry
    {
        Flat2D,
        Billboard
    }

    public enum RegularPolygonGeometry
    {
        Flat2D,
        Billboard
    }

    public enum DashType
    {
        Basic
    }

    public enum DashSpace
    {
        Meters,
        Relative
    }

    public enum FillType
    {
        LinearGradient,
        RadialGradient
    }

    public enum FillSpace
    {
        Local,
        World
    }

    public enum ScaleMode
    {
        Uniform,
        Coordinate
    }
}
