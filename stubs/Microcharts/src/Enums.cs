// Stands in for Microcharts' LineMode, PointMode and Orientation options.
namespace Microcharts
{
    public enum LineMode
    {
        Straight,
        Spline,
    }

    public enum PointMode
    {
        Circle,
    }

    public enum Orientation
    {
        Horizontal,
        Vertical,
    }
}
