namespace Albetia.Engine.Presentation;
/// <summary>How a pile's cards spread out on screen.</summary>
public enum Fan {
    /// <summary>No separation: the cards share one place.</summary>
    None,

    /// <summary>Each card sits below the one before it.</summary>
    Down,

    /// <summary>Each card sits to the right of the one before it.</summary>
    Right,
}
