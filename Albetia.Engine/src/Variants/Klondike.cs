using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Variants;

/// <summary>
/// Klondike: seven columns dealt 1 to 7 with the top of each face up, the rest in
/// the stock, and foundations built up in suit from the ace. Cards may move back
/// off the foundations, and a column left empty can only be refilled with a king.
/// </summary>
public static class Klondike
{
    private static Variant Create(string id, string name, int drawCount) => new()
    {
        Id = id,
        Name = name,
        TableauCount = 7,
        HasStock = true,
        HasWaste = true,
        DrawCount = drawCount,
        TableauBuild = TableauBuild.AlternateColorsDown,
        EmptyTableau = EmptyTableau.KingsOnly,
        RunPickup = RunPickup.FollowsBuild,
        FoundationCardsCanMoveBack = true,
        FlipExposedTableauCards = true,
        Deal = Deal,
    };

    /// <summary>
    /// Row by row across the remaining columns: column n gets n+1 cards, and only the last card
    /// placed in each column, the first of its row, is face up. That uses 28 cards and leaves 24
    /// for the stock.
    /// </summary>
    private static GameState Deal(Variant variant, int dealNumber)
    {
        Card[] deck = Deck.Shuffled(new Pcg32((ulong)dealNumber, 0x4B4C4F4Eu), decks: 1);
        GameState game = variant.CreateEmptyState();
        int next = 0;
        for (int row = 0; row < 7; row++)
            for (int column = row; column < 7; column++)
                game.Tableau[column].Add(deck[next++], faceUp: column == row);
        while (next < deck.Length)
            game.Stock.Add(deck[next++], faceUp: false);
        return game;
    }

    public static Variant DrawOne { get; } =
        Create("klondike", "Klondike", 1);

    public static Variant DrawThree { get; } =
        Create("klondike-3", "Klondike (draw three)", 3);
}
