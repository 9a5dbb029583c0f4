using Albetia.Engine.Randomness;
namespace Albetia.Engine.Cards;
/// <summary>Card decks as arrays.</summary>
public static class Deck {
    /// <summary>Unshuffled decks back to back in standard order: the aces in suit
    /// order, then the twos, and so on to the kings, with multiple decks simply
    /// concatenated.</summary>
    public static Card[] Ordered(int decks = 1) {
        // Zero or negative counts throw rather than returning an empty deck.
        if (decks < 1) {
            throw new ArgumentOutOfRangeException(nameof(decks), decks, "At least one deck is required.");
        }
        // Each deck adds 52 cards, so two decks give 104.
        var cards = new Card[52 * decks];
        for (var i = 0; i < cards.Length; i++) {
            // Wraps the index so each extra deck repeats the same order. Index 53 is card 1, which
            // is AD.
            cards[i] = Card.FromRankMajorIndex(i % 52);
        }
        return cards;
    }

    /// <summary><paramref name="decks"/> ordered decks Fisher-Yates shuffled together
    /// by <paramref name="random"/>.</summary>
    public static Card[] Shuffled(IRandomSource random, int decks = 1) {
        ArgumentNullException.ThrowIfNull(random);
        // Every deck goes into one array and is shuffled together, not deck by deck.
        var cards = Ordered(decks);
        // The result depends only on the draws, so a seeded source reproduces the same deal.
        Shuffle.FisherYates(cards.AsSpan(), random);
        return cards;
    }
}
