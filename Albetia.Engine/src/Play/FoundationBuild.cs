namespace Albetia.Engine.Play;
/// <summary>How foundations build.</summary>
public enum FoundationBuild {
    /// <summary>Up in suit from the ace.</summary>
    UpInSuit,

    /// <summary>Only complete runs of thirteen.</summary>
    CompleteRuns,
}
