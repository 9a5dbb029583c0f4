namespace Albetia.Engine.Rules;

/// <summary>
/// How many cards a FreeCell move can carry at once:
/// <c>(empty free cells + 1) * 2 ** empty columns</c>, an empty destination column not counting.
/// </summary>
public static class FreeCellRules
{
    /// <summary>
    /// How many cards can be moved on to a column at once, given how many free cells and columns
    /// are empty.
    /// </summary>
    /// <param name="emptyFreeCells">Empty free cells; cannot be negative.</param>
    /// <param name="emptyColumns">Empty columns, counting the destination if it is one; cannot be negative.</param>
    /// <param name="movingToEmptyColumn">Whether the move ends at an empty column, which then does not count; needs at least one empty column.</param>
    public static int MaxMovableCards(int emptyFreeCells, int emptyColumns, bool movingToEmptyColumn)
    {
        if (emptyFreeCells < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(emptyFreeCells), emptyFreeCells, "Cannot be negative.");
        }
        if (emptyColumns < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(emptyColumns), emptyColumns, "Cannot be negative.");
        }
        if (movingToEmptyColumn && emptyColumns == 0)
        {
            throw new ArgumentException("The destination is an empty column, so at least one column must be empty.", nameof(emptyColumns));
        }

        // For example, 2 free cells and 1 empty column give (2 + 1) << 1 = 6. If that column is
        // the destination, the shift is 0 and the answer is 3.
        int counted = movingToEmptyColumn ? emptyColumns - 1 : emptyColumns;
        // The shift doubles the result for each counted empty column, so large counts overflow
        // int.
        return (emptyFreeCells + 1) << counted;
    }
}
