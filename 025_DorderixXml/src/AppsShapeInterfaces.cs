// Apps.Interface members the image view's parameters implement: a tagged node and a rotated
// rectangle (its centre, size and angle in image pixels).
namespace Apps.Interface
{
    /// <summary>An object that carries a caller's value beside its own data.</summary>
    public interface ITag
    {
        object Tag { get; set; }
    }

    /// <summary>A rectangle turned by Angle (degrees) about its centre.</summary>
    public interface IRect
    {
        float CenterX { get; set; }

        float CenterY { get; set; }

        float Width { get; set; }

        float Height { get; set; }

        float Angle { get; set; }
    }
}
