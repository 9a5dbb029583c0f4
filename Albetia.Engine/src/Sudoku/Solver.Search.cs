namespace Albetia.Engine.Sudoku;

using Albetia.Engine.Randomness;

public static partial class SudokuSolver
{
    /// <summary>
    /// Fills the empty squares of <paramref name="grid"/> by backtracking, trying each square's open
    /// numbers in an order drawn from <paramref name="random"/>, and stops once <paramref name="wanted"/>
    /// solutions have been found, leaving the last one in the grid. Returns how many were found; a
    /// grid with no solution comes back as it was.
    /// </summary>
    static int Search(int[] grid, int wanted, IRandomSource random)
    {
        // The empty square with the fewest open numbers is tried first, which keeps the search short.
        int best = -1;
        int bestOpen = 0;
        for (int square = 0; square < 81; square++)
        {
            if (grid[square] != 0)
            {
                continue;
            }

            int open = 0b11_1111_1110;
            foreach (int peer in SudokuGrid.Peers[square])
            {
                open &= ~(1 << grid[peer]);
            }

            if (best < 0 || SudokuGrid.Count(open) < SudokuGrid.Count(bestOpen))
            {
                best = square;
                bestOpen = open;
            }
        }

        if (best < 0)
        {
            return 1;
        }

        int[] digits = new int[SudokuGrid.Count(bestOpen)];
        for (int i = 0, candidates = bestOpen; candidates != 0; i++, candidates &= candidates - 1)
        {
            digits[i] = SudokuGrid.First(candidates);
        }
        Shuffle.FisherYates(digits.AsSpan(), random);

        int found = 0;
        foreach (int digit in digits)
        {
            grid[best] = digit;
            found += Search(grid, wanted - found, random);
            if (found >= wanted)
            {
                return found;
            }
        }

        grid[best] = 0;
        return found;
    }
}
