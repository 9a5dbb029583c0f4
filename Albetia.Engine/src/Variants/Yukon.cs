using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Variants;

/// <summary>
/// Yukon: Klondike's deal, with the rest of the deck dealt face up onto the six
/// right-hand columns, four cards each. Any face-up card may be picked up together
/// with everything on it.
///
/// There is no stock: the columns are the whole game. An empty column takes only
/// a king.
/// </summary>
public static class Yukon
{
    /// <summary>
    /// Klondike's 28-card triangle first, then four face-up rows over columns 1 to 6: 24 more
    /// cards, using all 52 with no stock.
    /// </summary>
    private static GameState Deal(Variant variant, int dealNumber)
    {
        Card[] deck = Deck.Shuffled(new Pcg32((ulong)dealNumber, 0x59554B4Fu), decks: 1);
        GameState game = variant.CreateEmptyState();
        int next = 0;
        for (int row = 0; row < 7; row++)
            for (int column = row; column < 7; column++)
                game.Tableau[column].Add(deck[next++], faceUp: column == row);
        for (int row = 0; row < 4; row++)
            for (int column = 1; column < 7; column++)
                game.Tableau[column].Add(deck[next++], faceUp: true);
        return game;
    }

    public static Variant Standard { get; } = new()
    {
        Id = "yukon",
        Name = "Yukon",
        TableauCount = 7,
        TableauBuild = TableauBuild.AlternateColorsDown,
        EmptyTableau = EmptyTableau.KingsOnly,
        RunPickup = RunPickup.AnyFaceUp,
        FlipExposedTableauCards = true,
        Deal = Deal,
    };
}
