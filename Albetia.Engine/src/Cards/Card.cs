using System.Globalization;

namespace Albetia.Engine.Cards;
/// <summary>A playing card.</summary>
public readonly struct Card : IEquatable<Card> {
    /// <summary>Creates a card.</summary>
    public Card(Rank rank, Suit suit) {
        // Neither value is range-checked, but ShortName indexes by both, so an out-of-range rank
        // or suit throws there.
        Rank = rank;
        Suit = suit;
    }

    /// <summary>The rank. Aces are low.</summary>
    public Rank Rank { get; }

    /// <summary>The suit.</summary>
    public Suit Suit { get; init; }

    /// <summary>Red for hearts and diamonds, black for clubs and spades.</summary>
    public CardColor Color => Suit is Suit.Hearts or Suit.Diamonds ? CardColor.Red : CardColor.Black;

    /// <summary>The rank's usual English label: A, 2 through 10, J, Q, K.</summary>
    public string RankLabel => Rank switch {
        Rank.Ace => "A",
        Rank.Jack => "J",
        Rank.Queen => "Q",
        Rank.King => "K",
        _ => ((byte)Rank).ToString(CultureInfo.InvariantCulture),
    };

    /// <summary>A conventional card code: the rank, with <c>T</c> for ten, followed by
    /// clubs <c>C</c>, diamonds <c>D</c>, hearts <c>H</c> or spades <c>S</c>, so
    /// <c>KH</c>, <c>TS</c>, <c>2C</c>.</summary>
    public string ShortName {
        get {
            // Indexed by rank minus one, because Ace is 1. Ten is index 9 and reads as 'T'.
            const string ranks = "A23456789TJQK";
            // Indexed directly by the suit's value, which runs clubs 0 to spades 3.
            const string suits = "CDHS";
            // For example, King of hearts is ranks[12] and suits[2], giving "KH".
            return $"{ranks[(byte)Rank - 1]}{suits[(byte)Suit]}";
        }
    }

    /// <summary>A spoken card name with no colour reading: for example
    /// <c>Queen of hearts</c>.</summary>
    public string AccessibleName => $"{Rank} of {Suit.ToString().ToLowerInvariant()}";

    /// <summary>This instance rendered in the conventional short form.</summary>
    public override string ToString() => ShortName;

    /// <summary>The card at <paramref name="index"/> of the 52-card standard order
    /// shared by <c>Deck.Ordered</c> and <c>Deck.Shuffled</c>: the aces in suit order,
    /// then the twos, and so on to the kings, so index 0 is <c>AC</c> and index 51 is <c>KS</c>.</summary>
    public static Card FromRankMajorIndex(int index) =>
        index is < 0 or >= 52
            ? throw new ArgumentOutOfRangeException(nameof(index), index, "A standard deck has 52 cards.")
            : new Card((Rank)(index / 4 + 1), (Suit)(index % 4));

    /// <inheritdoc />
    public bool Equals(Card other) => Rank == other.Rank && Suit == other.Suit;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is Card other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => unchecked((byte)Rank * -1521134295 + (byte)Suit);

    /// <inheritdoc />
    public static bool operator ==(Card left, Card right) => left.Equals(right);

    /// <inheritdoc />
    public static bool operator !=(Card left, Card right) => !left.Equals(right);
}
