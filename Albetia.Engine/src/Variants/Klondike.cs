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
    /// Row by row across the remaining columns: column n gets n+1 cards, and only the first card
    /// placed in each column is face up, being its last one. That uses 28 cards and leaves 24 for
    /// the stock.
    /// </summary>
    private static GameState Deal(Variant variant, int dealNumber)
    {
        Card[] deck = Deck.Shuffled(new Pcg32((ulong)dealNumber, 0x4B4C4F4Eu), decks: 1);
        GameState game = variant.CreateEmptyState();
        int next = 0;
        // The outer loop counts rows and the inner one columns, whatever the names say.
        for (int column = 0; column < 7; column++)
            for (int row = column; row < 7; row++)
                game.Tableau[row].Add(deck[next++], faceUp: row == column);
        while (next < deck.Length)
            game.Stock.Add(deck[next++], faceUp: false);
        return game;
    }

    public static Variant DrawOne { get; } =
        Create("klondike", "Klondike", 1);

    public static Variant DrawThree { get; } =
        Create("klondike-3", "Klondike (draw three)", 3);
}
