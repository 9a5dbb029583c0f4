/*
 * Sets up FreeCell. The deal takes the columns FreeCellDeals gives for the game number and lays
 * them on the tableau face up. The run limit counts empty cells and empty columns and hands both
 * to FreeCellRules, along with whether the move lands on an empty column.
 */
using Albetia.Engine.Cards;
using Albetia.Engine.Deals;
using Albetia.Engine.Play;
using Albetia.Engine.Rules;

namespace Albetia.Engine.Variants;

/// <summary>
/// FreeCell, dealt by game number. How many cards may move at once follows from
/// the free cells and the empty columns.
/// </summary>
public static class FreeCell
{
    public static Variant Standard { get; } = new()
    {
        Id = "freecell",
        Name = "FreeCell",
        TableauCount = 8,
        CellCount = 4,
        TableauBuild = TableauBuild.AlternateColorsDown,
        EmptyTableau = EmptyTableau.AnyCard,
        RunPickup = RunPickup.FollowsBuild,
        Deal = Deal,
        MaxRunLength = MaxRunLength,
    };

    private static GameState Deal(Variant variant, int gameNumber)
    {
        GameState game = variant.CreateEmptyState();
        IReadOnlyList<IReadOnlyList<Card>> columns = FreeCellDeals.Deal(gameNumber);
        // Column i of the deal fills tableau column i, keeping the deal's card order.
        for (int index = 0; index < columns.Count; index++)
            foreach (Card card in columns[index])
                game.Tableau[index].Add(card, faceUp: true);
        return game;
    }

    private static int MaxRunLength(GameState state, MoveRequest request)
    {
        int freeCells = 0;
        foreach (Pile cell in state.Cells)
            if (cell.IsEmpty)
                freeCells++;
        int emptyColumns = 0;
        foreach (Pile column in state.Tableau)
            if (column.IsEmpty)
                emptyColumns++;
        // Only a move onto an empty tableau column sets this. That column is still counted in
        // emptyColumns, and FreeCellRules gets both values.
        bool targetEmpty = request.To.Kind == PileKind.Tableau && state[request.To].IsEmpty;
        return FreeCellRules.MaxMovableCards(freeCells, emptyColumns, targetEmpty);
    }
}
