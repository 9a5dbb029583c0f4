namespace Albetia.Engine.Sudoku;

using Albetia.Engine.Randomness;

/// <summary>
/// A puzzle's 81 givens together with the solution they lead to.
/// </summary>
public sealed class SudokuPuzzle
{
    readonly int[] _givens;
    readonly int[] _solution;

    /// <summary>Both must be 81 squares long.</summary>
    public SudokuPuzzle(IReadOnlyList<int> givens, IReadOnlyList<int> solution)
    {
        // Both lists are copied into private arrays, so later changes by the caller do not reach
        // the puzzle.
        if (givens.Count != 81 || solution.Count != 81)
        {
            throw new ArgumentException("A Sudoku grid has 81 squares.");
        }

        _givens = new int[81];
        _solution = new int[81];
        for (int square = 0; square < 81; square++)
        {
            _givens[square] = givens[square];
            _solution[square] = solution[square];
        }
    }

    /// <summary>The givens, with 0 where none are: the squares a game dealt from this puzzle starts out knowing.</summary>
    public IReadOnlyList<int> Givens => _givens;

    /// <summary>The 81 givens row by row with a full stop where none are: the puzzle in the plain text most Sudoku sites publish it as.</summary>
    public override string ToString()
    {
        System.Text.StringBuilder digits = new(81);
        foreach (int given in _givens)
        {
            // Givens are 1 to 9, so each one is a single character and the text is always 81
            // characters.
            digits.Append(given != 0 ? (char)('0' + given) : '.');
        }

        return digits.ToString();
    }
}

/// <summary>
/// Making a puzzle: fill a blank grid at random, then take numbers away while the puzzle can still
/// be solved with the level's techniques; see <see cref="SudokuLevels"/> for what each level allows.
/// </summary>
public static class SudokuGenerator
{
    public static SudokuPuzzle Generate(SudokuLevel level, int number)
    {
        ArgumentNullException.ThrowIfNull(level);

        // The game number seeds the generator and the level picks its stream. The same number
        // therefore deals different puzzles at different levels, and the same puzzle every time at
        // one level.
        Pcg32 random = new((ulong)number, level.Stream);

        // There is no other exit. The loop ends at the latest on attempt 40, whatever the solver
        // says.
        for (int attempt = 1; ; attempt++)
        {
            int[] solution = SudokuSolver.RandomSolution(random);
            int[] candidate = (int[])solution.Clone();
            int left = 81;

            // Takes a square and its mirror away, keeping them out only if enough givens are left
            // and the puzzle can still be solved with the level's techniques.
            void TryTakeAway(int a, int b)
            {
                // A square that is its own mirror, the centre square 40, counts as one given.
                // Otherwise two givens come out.
                int takingAway = a == b ? 1 : 2;
                // Refused before touching the candidate, so MinGivens is never crossed, even for a
                // moment.
                if (left - takingAway < level.MinGivens)
                {
                    return;
                }

                candidate[a] = 0;
                candidate[b] = 0;
                // Removals are kept only while the level's own solver can still finish. Because
                // the solver only deduces, a puzzle it can finish has just one solution.
                if (SudokuSolver.Solve(candidate, level.Hardest).Solved)
                {
                    left -= takingAway;
                }
                else
                {
                    candidate[a] = solution[a];
                    candidate[b] = solution[b];
                }
            }

            // Squares 0 to 40 paired with 80 - a cover all 81 squares in 180-degree rotational
            // pairs. For example, 0 pairs with 80 and 40 pairs with itself.
            int[] mirrorPairs = new int[41];
            for (int i = 0; i < 41; i++)
            {
                mirrorPairs[i] = i;
            }
            Shuffle.FisherYates(mirrorPairs.AsSpan(), random);

            foreach (int a in mirrorPairs)
            {
                TryTakeAway(a, 80 - a);
            }

            // Only levels without a minimum (Medium and Hard here) go on to single removals.
            if (level.MinGivens == 0)
            {
                // Then each given left is tried on its own, in shuffled order, which gives up the
                // symmetry for fewer givens.
                int[] asked = new int[81];
                for (int i = 0; i < 81; i++)
                {
                    asked[i] = i;
                }
                Shuffle.FisherYates(asked.AsSpan(), random);

                foreach (int a in asked)
                {
                    // Squares already emptied are skipped, so an empty square is never counted as
                    // removed a second time.
                    if (candidate[a] != 0)
                    {
                        TryTakeAway(a, a);
                    }
                }
            }

            // The puzzle is kept when the level names no easier technique, when that technique
            // cannot solve it, or after 40 attempts.
            if (level.BeyondReachOf is not SudokuTechnique reached
                || !SudokuSolver.Solve(candidate, reached).Solved
                || attempt >= 40)
            {
                return new SudokuPuzzle(candidate, solution);
            }
        }
    }
}
