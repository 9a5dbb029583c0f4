namespace Albetia.Engine.Mahjong;
/// <summary>A tile face's suit.</summary>
public enum TileSuit : byte {
    /// <summary>Circles (dots).</summary>
    Circles,

    /// <summary>Bamboo (stripes).</summary>
    Bamboo,

    /// <summary>Characters.</summary>
    Characters,

    /// <summary>Winds.</summary>
    Wind,

    /// <summary>Dragons.</summary>
    Dragon,

    /// <summary>Flowers.</summary>
    Flower,

    /// <summary>Seasons.</summary>
    Season,
}
