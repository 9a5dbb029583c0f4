namespace Albetia.Engine.Play;
/// <summary>What a tap did.</summary>
public enum TapOutcome {
    /// <summary>Something is now selected.</summary>
    Selected,

    /// <summary>A move was made.</summary>
    Moved,

    /// <summary>The selection was cleared and nothing moved.</summary>
    Cleared,

    /// <summary>The target refused; the selection, if any, stays.</summary>
    Refused,
}
