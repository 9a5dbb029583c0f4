using Albetia.Engine.Cards;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Deals;

/// <summary>FreeCell's classic numbered deals, made with the C runtime's generator as the first
/// numbered FreeCell games were, so game 1 here is the same game 1 players know.</summary>
public static class FreeCellDeals
{
    const int Columns = 8;

    /// <summary>The eight columns of game <paramref name="gameNumber"/>, each bottom to top.</summary>
    public static IReadOnlyList<IReadOnlyList<Card>> Deal(int gameNumber)
    {
        MsCrtRandom random = new((uint)gameNumber);
        Card[] deck = Deck.Ordered();
        List<Card>[] columns = new List<Card>[Columns];
        for (int c = 0; c < Columns; c++)
        {
            columns[c] = [];
        }

        // Each card is drawn from those left, and the last card left takes its place; the cards
        // go out round the columns in turn, so columns 0 to 3 get seven and the rest six.
        for (int left = deck.Length, dealt = 0; left > 0; left--, dealt++)
        {
            int pick = random.Next() % left;
            columns[dealt % Columns].Add(deck[pick]);
            deck[pick] = deck[left - 1];
        }

        return columns;
    }
}
