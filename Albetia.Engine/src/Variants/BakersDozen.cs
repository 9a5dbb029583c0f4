using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Variants;

/// <summary>
/// One of the classics: 52 cards into thirteen columns of four, built down in any
/// suit, with the kings put at the bottom of their column. Nothing may fill an
/// empty column.
/// </summary>
public static class BakersDozen
{
    /// <summary>
    /// Each column takes every thirteenth card of the shuffled deck, so column 0 gets cards 0, 13,
    /// 26 and 39.
    /// </summary>
    private static GameState Deal(Variant variant, int dealNumber)
    {
        Card[] deck = Deck.Shuffled(new Pcg32((ulong)dealNumber, 0x42414B45u), decks: 1);
        GameState game = variant.CreateEmptyState();
        for (int column = 0; column < 13; column++)
        {
            Card[] dealt = new Card[4];
            for (int index = 0; index < 4; index++)
                dealt[index] = deck[index * 13 + column];
            // Kings go in first so they lie beneath the other cards; relative order within each
            // group is kept.
            foreach (Card card in dealt)
                if (card.Rank == Rank.King)
                    game.Tableau[column].Add(card, faceUp: true);
            foreach (Card card in dealt)
                if (card.Rank != Rank.King)
                    game.Tableau[column].Add(card, faceUp: true);
        }
        return game;
    }

    public static Variant Standard { get; } = new()
    {
        Id = "bakers-dozen",
        Name = "Baker's Dozen",
        TableauCount = 13,
        TableauBuild = TableauBuild.AnySuitDown,
        EmptyTableau = EmptyTableau.Nothing,
        RunPickup = RunPickup.TopCardOnly,
        Deal = Deal,
    };
}
