using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Variants;

/// <summary>
/// Seahaven Towers and Eight Off: columns built down in suit, only kings in an
/// empty column, and the cards left over after the deal go to the cells. What the
/// player may pick up follows from how many cells are empty.
/// </summary>
public static class CellGames
{
    /// <summary>
    /// The stream keeps each game's shuffles apart, so one deal number gives different deals in
    /// different games.
    /// </summary>
    private static Variant Create(
        string id, string name, int columns, int cells, ulong stream) => new()
    {
        Id = id,
        Name = name,
        TableauCount = columns,
        CellCount = cells,
        TableauBuild = TableauBuild.SameSuitDown,
        EmptyTableau = EmptyTableau.KingsOnly,
        RunPickup = RunPickup.FollowsBuild,
        MaxRunLength = MaxRunLength,
        Deal = (variant, deal) => Deal(variant, deal, columns, stream),
    };

    /// <summary>
    /// Whole passes across the columns, then the remainder into cells: 52 over 10 columns is 5 each
    /// with 2 left for cells, and 52 over 8 is 6 each with 4 left.
    /// </summary>
    private static GameState Deal(Variant variant, int dealNumber, int columns, ulong stream)
    {
        Card[] deck = Deck.Shuffled(new Pcg32((ulong)dealNumber, stream), 1);
        GameState game = variant.CreateEmptyState();
        int perColumn = deck.Length / columns;
        int next = 0;
        for (int pass = 0; pass < perColumn; pass++)
            for (int column = 0; column < columns; column++)
                game.Tableau[column].Add(deck[next++], faceUp: true);
        int cell = 0;
        // The leftover must not exceed the cell count, or the cell index runs past the end.
        while (next < deck.Length)
            game.Cells[cell++].Add(deck[next++], faceUp: true);
        return game;
    }

    /// <summary>
    /// One card plus one per empty cell; empty columns do not count here, so with 4 empty cells at
    /// most 5 cards move.
    /// </summary>
    private static int MaxRunLength(GameState state, MoveRequest request)
    {
        int empty = 0;
        foreach (Pile cell in state.Cells)
            if (cell.IsEmpty)
                empty++;
        return empty + 1;
    }

    public static Variant SeahavenTowers { get; } = Create(
        "seahaven", "Seahaven Towers", columns: 10, cells: 4, stream: 0x53454148ul);

    public static Variant EightOff { get; } = Create(
        "eight-off", "Eight Off", columns: 8, cells: 8, stream: 0x38454F46ul);
}
