using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Variants;

/// <summary>
/// Spider over two decks in ten columns: 54 cards dealt face down with the top of
/// each column turned up, and the other 50 in the stock, dealt one to each column
/// once no column is empty. Cards build down in any suit, a run of one suit moves
/// together, and a complete run goes to a foundation. Any card may fill an empty
/// column.
///
/// With fewer suits in play the suits are folded before the shuffle: one suit makes
/// every card a spade, two make the red cards hearts and the black ones spades.
/// </summary>
public static class Spider
{
    /// <summary>
    /// Only the suit folding differs between the three Spider games; deal shape and rules are
    /// shared.
    /// </summary>
    private static Variant Create(string id, string name, int suitsInPlay) => new()
    {
        Id = id,
        Name = name,
        Decks = 2,
        FoundationCount = 8,
        TableauCount = 10,
        HasStock = true,
        StockDeal = StockDeal.OneToEachColumn,
        DealNeedsEveryColumnFilled = true,
        TableauBuild = TableauBuild.AnySuitDown,
        EmptyTableau = EmptyTableau.AnyCard,
        RunPickup = RunPickup.SameSuitRun,
        FoundationBuild = FoundationBuild.CompleteRuns,
        FlipExposedTableauCards = true,
        Deal = (variant, deal) => Deal(variant, deal, suitsInPlay),
    };

    /// <summary>
    /// Folding has to happen before shuffling, so the suits in play follow only from the deal
    /// number and the suit count.
    /// </summary>
    private static GameState Deal(Variant variant, int dealNumber, int suitsInPlay)
    {
        Card[] deck = Deck.Ordered(decks: 2);
        for (int index = 0; index < deck.Length; index++)
            deck[index] = deck[index] with { Suit = Fold(deck[index].Suit, suitsInPlay) };
        Shuffle.FisherYates(deck.AsSpan(), new Pcg32((ulong)dealNumber, 0x53504944u));

        GameState game = variant.CreateEmptyState();
        // Cards go round the columns in turn: 54 over 10 gives the first four columns 6 cards and
        // the other six 5.
        for (int index = 0; index < 54; index++)
            game.Tableau[index % 10].Add(deck[index], faceUp: false);
        // Each column's top is turned up only after all 54 are placed.
        foreach (Pile column in game.Tableau)
            column.SetTopFaceUp(faceUp: true);
        // The stock is filled from the end of the deck backwards, so the last shuffled card lies
        // at the bottom and card 54 on top.
        for (int index = deck.Length - 1; index >= 54; index--)
            game.Stock.Add(deck[index], faceUp: false);
        return game;
    }

    /// <summary>
    /// Any count other than 1 or 2 keeps the real suits, including 4.
    /// </summary>
    private static Suit Fold(Suit suit, int suitsInPlay) => suitsInPlay switch
    {
        1 => Suit.Spades,
        2 => suit is Suit.Hearts or Suit.Diamonds ? Suit.Hearts : Suit.Spades,
        _ => suit,
    };

    public static Variant OneSuit { get; } = Create("spider-1", "Spider (one suit)", 1);

    public static Variant TwoSuits { get; } =
        Create("spider-2", "Spider (two suits)", 2);

    public static Variant FourSuits { get; } =
        Create("spider-4", "Spider (four suits)", 4);
}
