using System.Globalization;

namespace Albetia.Engine.Mahjong;
/// <summary>A face used by a mahjong solitaire layout.</summary>
public readonly struct MahjongTile(TileSuit suit, int rank = 0) : IEquatable<MahjongTile> {
    /// <summary>Every face: nine ranks in each large suit, four winds,
    /// three dragons, one flower and one season — 36 distinct faces.</summary>
    public static IReadOnlyList<MahjongTile> Kinds { get; } = MakeKinds();

    /// <summary>The suit.</summary>
    public TileSuit Suit { get; } = suit;

    /// <summary>The rank within the suit; 0 for the unranked suits.</summary>
    public int Rank { get; } = rank;

    /// <summary>A short label: the number for a ranked suit or the wind's letter;
    /// <see langword="null"/> otherwise.</summary>
    public string? Label => Suit switch {
        TileSuit.Circles or TileSuit.Bamboo or TileSuit.Characters => Rank.ToString(CultureInfo.InvariantCulture),
        TileSuit.Wind => Rank switch { 1 => "E", 2 => "S", 3 => "W", _ => "N" },
        _ => null,
    };

    /// <summary>What an accessibility layer should announce for the face.</summary>
    public string AccessibleName => Suit switch {
        TileSuit.Circles => $"{Rank.ToString(CultureInfo.InvariantCulture)} of circles",
        TileSuit.Bamboo => $"{Rank.ToString(CultureInfo.InvariantCulture)} of bamboo",
        TileSuit.Characters => $"{Rank.ToString(CultureInfo.InvariantCulture)} of characters",
        TileSuit.Wind => (Rank switch { 1 => "East", 2 => "South", 3 => "West", _ => "North" }) + " wind",
        TileSuit.Dragon => (Rank switch { 1 => "Red", 2 => "Green", _ => "White" }) + " dragon",
        TileSuit.Flower => "Flower",
        _ => "Season",
    };

    /// <summary>A compact face name such as <c>4B</c> or <c>SW</c>, for records and
    /// debugging rather than sighted display.</summary>
    public override string ToString() => Suit switch {
        TileSuit.Circles => $"{Rank}C",
        TileSuit.Bamboo => $"{Rank}B",
        TileSuit.Characters => $"{Rank}K",
        TileSuit.Wind => Label + "W",
        TileSuit.Dragon => (Rank switch { 1 => "R", 2 => "G", _ => "W" }) + "D",
        TileSuit.Flower => "FL",
        _ => "SE",
    };

    /// <summary>
    /// The order is fixed: the three ranked suits 1 to 9, then winds, dragons, flower and season,
    /// making 9×3+4+3+1+1 = 36 faces. Code that indexes Kinds depends on this order.
    /// </summary>
    static MahjongTile[] MakeKinds() {
        var kinds = new List<MahjongTile>();
        foreach (var suit in (ReadOnlySpan<TileSuit>)[TileSuit.Circles, TileSuit.Bamboo, TileSuit.Characters]) {
            for (var rank = 1; rank <= 9; rank++) {
                kinds.Add(new MahjongTile(suit, rank));
            }
        }
        // Wind ranks 1 to 4 map to East, South, West and North in Label and AccessibleName. Any
        // other rank also reads as North.
        for (var wind = 1; wind <= 4; wind++) {
            kinds.Add(new MahjongTile(TileSuit.Wind, wind));
        }
        // Dragon ranks 1 and 2 are Red and Green. Rank 3, or any other value, reads as White.
        for (var dragon = 1; dragon <= 3; dragon++) {
            kinds.Add(new MahjongTile(TileSuit.Dragon, dragon));
        }
        // Flower and Season take the default rank 0, so Label is null for both.
        kinds.Add(new MahjongTile(TileSuit.Flower));
        kinds.Add(new MahjongTile(TileSuit.Season));
        return [.. kinds];
    }

    /// <inheritdoc />
    public bool Equals(MahjongTile other) => Suit == other.Suit && Rank == other.Rank;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is MahjongTile other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => unchecked((byte)Suit * -1521134295 + Rank);

    /// <inheritdoc />
    public static bool operator ==(MahjongTile left, MahjongTile right) => left.Equals(right);

    /// <inheritdoc />
    public static bool operator !=(MahjongTile left, MahjongTile right) => !left.Equals(right);
}
