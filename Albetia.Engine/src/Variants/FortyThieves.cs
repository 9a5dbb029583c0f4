using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Variants;

/// <summary>
/// Two decks dealt in ten columns of four face up, built down in suit, with the
/// rest in the stock and no redeal. Any card may start an empty column, and only
/// the top card of a column moves.
/// </summary>
public static class FortyThieves
{
    private const ulong DealStream = 0x464F5254ul;

    /// <summary>
    /// Two decks give 104 cards: 40 dealt in four rows across ten columns, 64 to the stock.
    /// </summary>
    private static GameState Deal(Variant variant, int dealNumber)
    {
        Card[] deck = Deck.Shuffled(new Pcg32((ulong)dealNumber, DealStream), decks: 2);
        GameState game = variant.CreateEmptyState();
        int next = 0;
        for (int row = 0; row < 4; row++)
            for (int column = 0; column < 10; column++)
                game.Tableau[column].Add(deck[next++], faceUp: true);
        // Stock cards are face down, and with no recycles the stock is dealt through once.
        while (next < deck.Length)
            game.Stock.Add(deck[next++], faceUp: false);
        return game;
    }

    public static Variant Standard { get; } = new()
    {
        Id = "forty-thieves",
        Name = "Forty Thieves",
        Decks = 2,
        FoundationCount = 8,
        TableauCount = 10,
        HasStock = true,
        HasWaste = true,
        TableauBuild = TableauBuild.SameSuitDown,
        EmptyTableau = EmptyTableau.AnyCard,
        RunPickup = RunPickup.TopCardOnly,
        MaxStockRecycles = 0,
        Deal = Deal,
    };
}
