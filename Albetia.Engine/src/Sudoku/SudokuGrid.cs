namespace Albetia.Engine.Sudoku;

using System.Numerics;

/// <summary>
/// The shape of a Sudoku grid, worked out once: 27 units of nine squares each (nine rows, nine
/// columns, nine boxes) and the twenty others every square must differ from.
/// </summary>
public static class SudokuGrid
{
    /// <summary>For each square, the indices of its row, column and box among <see cref="Units"/>.</summary>
    static readonly IReadOnlyList<int[]> UnitsOfSquare;

    /// <summary>The 27 units, each as the square indices that make it up. Read only.</summary>
    public static IReadOnlyList<int[]> Units { get; }

    /// <summary>For each square, the twenty squares it shares a unit with. Read only.</summary>
    public static IReadOnlyList<int[]> Peers { get; }

    /// <summary>The row of a square's index, zero being the top row.</summary>
    public static int Row(int square) => square / 9;

    /// <summary>The column of a square's index, zero being the first column.</summary>
    public static int Column(int square) => square % 9;

    /// <summary>The box a square's index lies in; boxes run left to right, then top to bottom.</summary>
    public static int Box(int square) => ((Row(square) / 3) * 3) + (Column(square) / 3);

    /// <summary>The square's index, from its zero-based row and column: the square one down a row is at Square(row + 1, column).</summary>
    public static int Square(int row, int column) => (row * 9) + column;

    /// <summary>The number in a set of candidates: how many there are.</summary>
    public static int Count(int candidates) => BitOperations.PopCount((uint)candidates);

    /// <summary>The smallest number in a set of candidates. The set must not be empty, or the answer is meaningless.</summary>
    public static int First(int candidates) => BitOperations.TrailingZeroCount(candidates);

    /// <summary>
    /// Runs once, before any member is used, so Units and Peers are complete before the solver or a
    /// game reads them.
    /// </summary>
    static SudokuGrid()
    {
        int[][] units = new int[27][];

        // Units 0 to 8 are rows, 9 to 17 columns and 18 to 26 boxes. UnitsOfSquare and the
        // solver's locked-candidates step both rely on this order.
        for (int i = 0; i < 9; i++)
        {
            units[i] = new int[9];      // row i
            units[9 + i] = new int[9];  // column i
            units[18 + i] = new int[9]; // box i
            for (int j = 0; j < 9; j++)
            {
                units[i][j] = (i * 9) + j;
                units[9 + i][j] = (j * 9) + i;
                // Box i starts at row (i / 3) * 3 and column (i % 3) * 3, and j walks that box row
                // by row. For example, i = 4 and j = 5 give row 4, column 5, which is square 41.
                units[18 + i][j] = ((((i / 3) * 3) + (j / 3)) * 9) + ((i % 3) * 3) + (j % 3);
            }
        }

        int[][] unitsOfSquare = new int[81][];
        int[][] peers = new int[81][];
        for (int square = 0; square < 81; square++)
        {
            // Each entry gets exactly three units: its row, its column and its box, in that order.
            unitsOfSquare[square] = [Row(square), 9 + Column(square), 18 + Box(square)];

            // A set, because a square's row and box share squares. Those are kept once, leaving 8
            // + 8 + 4 = 20 peers, sorted ascending.
            SortedSet<int> peerSet = [];
            foreach (int unit in unitsOfSquare[square])
            {
                foreach (int other in units[unit])
                {
                    if (other != square)
                    {
                        peerSet.Add(other);
                    }
                }
            }
            peers[square] = new int[peerSet.Count];
            peerSet.CopyTo(peers[square]);
        }

        Units = units;
        UnitsOfSquare = unitsOfSquare;
        Peers = peers;
    }

    /// <summary>A square's name for a screen reader, its row and column counted from one as a game would call them.</summary>
    public static string Name(int square) => FormattableString.Invariant($"row {Row(square) + 1}, column {Column(square) + 1}");
}
