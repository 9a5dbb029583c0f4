namespace Albetia.Engine.Mahjong;
/// <summary>What a move does.</summary>
public enum MahjongAction : byte {
    /// <summary>Remove a matching pair's tiles.</summary>
    Remove,

    /// <summary>Redeal the remaining tiles among their positions.</summary>
    Shuffle,
}
