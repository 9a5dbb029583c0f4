namespace Albetia.Engine.Presentation;

/// <summary>A rectangle on the board, in device-independent pixels, half-open on its right and bottom edges.</summary>
public readonly record struct BoxRect(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;

    public double Bottom => Y + Height;

    public double CenterX => X + Width / 2;

    public double CenterY => Y + Height / 2;

    /// <summary>Whether the point lies inside: the left and top edges count, the right and bottom ones don't.</summary>
    public bool Contains(double x, double y) => x >= X && x < Right && y >= Y && y < Bottom;
}
