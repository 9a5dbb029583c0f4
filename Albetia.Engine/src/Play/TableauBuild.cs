namespace Albetia.Engine.Play;
/// <summary>How tableau columns build down.</summary>
public enum TableauBuild {
    /// <summary>Down by one, alternating colours.</summary>
    AlternateColorsDown,

    /// <summary>Down by one, one suit.</summary>
    SameSuitDown,

    /// <summary>Down by one, any suit.</summary>
    AnySuitDown,

    /// <summary>No building: each column stands alone.</summary>
    None,
}
