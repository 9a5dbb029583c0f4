namespace Albetia.Engine.Presentation;
/// <summary>A cursor or selection direction.</summary>
public enum NavDirection {
    /// <summary>Left.</summary>
    Left,

    /// <summary>Right.</summary>
    Right,

    /// <summary>Up.</summary>
    Up,

    /// <summary>Down.</summary>
    Down,
}
