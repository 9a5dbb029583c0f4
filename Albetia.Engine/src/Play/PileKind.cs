namespace Albetia.Engine.Play;
/// <summary>The five kinds of pile.</summary>
public enum PileKind : byte {
    /// <summary>The draw pile, face down.</summary>
    Stock,

    /// <summary>Where dealt cards go.</summary>
    Waste,

    /// <summary>A foundation.</summary>
    Foundation,

    /// <summary>A stacked column in a solitaire tableau.</summary>
    Tableau,

    /// <summary>A holding cell.</summary>
    Cell,
}
