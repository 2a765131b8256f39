/*
 * Declares seven enums, each numbering its members from zero in declaration order with the values
 * written out, so casting to and from int gives the same numbers.
 */
namespace NorriNex
{
    public enum ControlFilterType
    {
        All = 0,
        Toggles = 1,
        Buttons = 2,
        Sliders = 3,
        ColorSwatches = 4
    }

    public enum CornerStyle
    {
        Fillet = 0,
        Chamfer = 1
    }

    public enum EdgeLocation
    {
        Top = 0,
        Right = 1,
        Bottom = 2,
        Left = 3
    }

    /// <summary>
    /// Idle is zero, so a field of this type that is never assigned starts as Idle.
    /// </summary>
    public enum PlacementMode
    {
        Idle = 0,
        AwaitingHingePoint = 1,
        AwaitingOrientationChoice = 2,
        RepositioningDoor = 3,
        AwaitingOpeningPoint = 4,
        AwaitingOpeningConfirm = 5,
        RepositioningOpening = 6
    }

    public enum ShapeType
    {
        Rectangle = 0,
        Ellipse = 1,
        Polygon = 2,
        Custom = 3
    }

    /// <summary>
    /// None is zero here and in SpaceImageStyle, so either enum's default value is None.
    /// </summary>
    public enum SpaceHatchStyle
    {
        None = 0,
        Horizontal = 1,
        Vertical = 2,
        Cross = 3,
        DiagonalCross = 4
    }

    public enum SpaceImageStyle
    {
        None = 0,
        Tile = 1,
        Stretch = 2,
        Center = 3
    }
}
