namespace Albetia.Engine.Sudoku;

using Albetia.Engine.Randomness;

/// <summary>
/// What the logical solver got out of a puzzle: whether it finished, and then the hardest technique
/// it had to use to do it.
/// </summary>
public readonly record struct SudokuSolveResult(bool Solved, SudokuTechnique Hardest);

/// <summary>
/// The logical solver, used to check that a puzzle can be finished with a level's techniques and
/// to make random complete grids.
/// </summary>
public static partial class SudokuSolver
{
    /// <summary>
    /// For each count of items up to nine and each subset size up to three, the bit masks of the
    /// subsets of that size.
    /// </summary>
    static readonly int[][] CombinationTable = MakeCombinations();

    static int[][] MakeCombinations()
    {
        // There are ten item counts (0 to 9) and four subset sizes (0 to 3), indexed as count * 4
        // + size. For example, 9 items taken 2 at a time sit at index 38 and hold 36 masks.
        int[][] table = new int[(9 * 4) + 4][];
        for (int candidates = 0; candidates <= 9; candidates++)
        {
            for (int size = 0; size < 4; size++)
            {
                List<int> combination = [];
                // Each mask picks positions 0 to count-1 in a local list, not squares or numbers.
                // For example, with count 3 and size 2 the masks are 0b011, 0b101 and 0b110.
                for (int subset = 0; subset < (1 << candidates); subset++)
                {
                    if (SudokuGrid.Count(subset) == size)
                    {
                        combination.Add(subset);
                    }
                }
                table[(candidates * 4) + size] = [.. combination];
            }
        }
        return table;
    }

    /// <summary>Runs every technique at or below the limit until one finds something or none can, reporting whether the grid was finished and the hardest thing it had to use.</summary>
    public static SudokuSolveResult Solve(ReadOnlySpan<int> givens, SudokuTechnique limit)
    {
        Board board = new(givens);
        SudokuTechnique hardest = SudokuTechnique.NakedSingle;

        // A technique that finds a contradiction sets Broken and reports progress, so the loop
        // stops on the next check.
        while (!board.Broken && board.Filled < 81)
        {
            SudokuTechnique? applied = null;
            // After any progress the search starts again from the easiest technique, so a harder
            // one is used only when every easier one finds nothing. This relies on the enum being
            // ordered easiest first.
            for (SudokuTechnique technique = SudokuTechnique.NakedSingle; technique <= limit; technique++)
            {
                if (board.Apply(technique))
                {
                    applied = technique;
                    break;
                }
            }

            if (applied is not SudokuTechnique used)
            {
                break;
            }

            hardest = used > hardest ? used : hardest;
        }

        // Hardest starts at NakedSingle even when nothing was needed, and it is only meaningful
        // when Solved is true.
        return new SudokuSolveResult(!board.Broken && board.Filled == 81, hardest);
    }

    /// <summary>
    /// One complete grid chosen at random from the random source given.
    /// </summary>
    public static int[] RandomSolution(IRandomSource random)
    {
        int[] solution = new int[81];
        Search(solution, 1, random);
        return solution;
    }

    // The grid being solved: the numbers placed and, for each empty square, the candidates still
    // open as a bit mask (bit n for the number n).
    sealed class Board
    {
        public readonly int[] Values = new int[81];

        readonly int[] _candidates = new int[81];

        public Board(ReadOnlySpan<int> givens)
        {
            if (givens.Length != 81)
            {
                throw new ArgumentException("A Sudoku grid has 81 squares.", nameof(givens));
            }

            // 0b11_1111_1110 sets bits 1 to 9, meaning every number is still open.
            Array.Fill(_candidates, 0b11_1111_1110);
            for (int square = 0; square < 81; square++)
            {
                int digit = givens[square];
                if (digit != 0)
                {
                    // A given whose bit an earlier peer already cleared means two peers share a
                    // number, so the grid is marked broken.
                    if (digit < 1 || digit > 9 || (_candidates[square] & (1 << digit)) == 0)
                    {
                        Broken = true;
                        return;
                    }

                    // Placing as givens are read keeps candidates consistent, which is what makes
                    // the clash test above work.
                    Place(square, digit);
                }
            }
        }

        public int Filled { get; private set; }

        public bool Broken { get; private set; }

        public bool Apply(SudokuTechnique technique) => technique switch
        {
            SudokuTechnique.NakedSingle => NakedSingles(),
            SudokuTechnique.HiddenSingle => HiddenSingles(),
            SudokuTechnique.LockedCandidates => LockedCandidates(),
            SudokuTechnique.NakedPair => NakedSubsets(2),
            SudokuTechnique.HiddenPair => HiddenSubsets(2),
            SudokuTechnique.NakedTriple => NakedSubsets(3),
            SudokuTechnique.HiddenTriple => HiddenSubsets(3),
            SudokuTechnique.XWing => XWings(),
            _ => false,
        };

        void Place(int square, int digit)
        {
            Values[square] = digit;
            _candidates[square] = 0;
            Filled++;
            int bit = 1 << digit;
            foreach (int peer in SudokuGrid.Peers[square])
            {
                // Filled squares have candidates 0, so the techniques that scan candidates never
                // count filled squares.
                _candidates[peer] &= ~bit;
            }
        }

        bool Eliminate(int square, int mask)
        {
            int before = _candidates[square];
            _candidates[square] = before & ~mask;
            return _candidates[square] != before;
        }

        // A square left with only one number has to hold that number; an empty square with no
        // number left at all makes the puzzle unsolvable.
        bool NakedSingles()
        {
            bool progress = false;
            for (int square = 0; square < 81; square++)
            {
                if (Values[square] != 0)
                {
                    continue;
                }
                int candidates = _candidates[square];
                if (candidates == 0)
                {
                    Broken = true;
                    // True stops the solver: Broken is set and Solve's loop ends.
                    return true;
                }
                if (SudokuGrid.Count(candidates) == 1)
                {
                    Place(square, SudokuGrid.First(candidates));
                    progress = true;
                }
            }
            return progress;
        }

        // A number a unit has only one square left for goes in that square; a number a unit has
        // no square left for makes the puzzle unsolvable.
        bool HiddenSingles()
        {
            bool progress = false;
            foreach (int[] unit in SudokuGrid.Units)
            {
                for (int digit = 1; digit <= 9; digit++)
                {
                    int bit = 1 << digit;
                    int count = 0;
                    int square = -1;
                    bool alreadyThere = false;
                    // A number already placed in the unit is skipped, because its candidates have
                    // been cleared from all of the unit's other squares.
                    foreach (int place in unit)
                    {
                        if (Values[place] == digit)
                        {
                            alreadyThere = true;
                            break;
                        }
                        if ((_candidates[place] & bit) != 0)
                        {
                            count++;
                            square = place;
                        }
                    }
                    if (!alreadyThere)
                    {
                        if (count == 0)
                        {
                            Broken = true;
                            return true;
                        }
                        if (count == 1)
                        {
                            Place(square, digit);
                            progress = true;
                        }
                    }
                }
            }
            return progress;
        }

        // A number a box can only hold in one row or column can go nowhere else in that row or
        // column; a number a row or column can only hold in one box can go nowhere else in that
        // box.
        bool LockedCandidates()
        {
            bool progress = false;
            for (int unit = 0; unit < SudokuGrid.Units.Count; unit++)
            {
                int[] squares = SudokuGrid.Units[unit];
                // Units 18 and up are boxes, checked against one row or column. Rows and columns
                // are checked against one box.
                bool isBox = unit >= 18;
                for (int digit = 1; digit <= 9; digit++)
                {
                    int bit = 1 << digit;
                    int rows = 0;
                    int columns = 0;
                    int boxes = 0;
                    int count = 0;
                    foreach (int square in squares)
                    {
                        if ((_candidates[square] & bit) != 0)
                        {
                            rows |= 1 << SudokuGrid.Row(square);
                            columns |= 1 << SudokuGrid.Column(square);
                            boxes |= 1 << SudokuGrid.Box(square);
                            count++;
                        }
                    }
                    // A single candidate in a unit is a hidden single's work. It is left to that
                    // technique so it is not counted as locked candidates.
                    if (count < 2)
                    {
                        continue;
                    }

                    int[]? eliminateIn = null;
                    if (isBox && SudokuGrid.Count(rows) == 1)
                    {
                        eliminateIn = SudokuGrid.Units[SudokuGrid.First(rows)];
                    }
                    else if (isBox && SudokuGrid.Count(columns) == 1)
                    {
                        eliminateIn = SudokuGrid.Units[9 + SudokuGrid.First(columns)];
                    }
                    else if (!isBox && SudokuGrid.Count(boxes) == 1)
                    {
                        eliminateIn = SudokuGrid.Units[18 + SudokuGrid.First(boxes)];
                    }
                    if (eliminateIn is null)
                    {
                        continue;
                    }

                    foreach (int square in eliminateIn)
                    {
                        // The unit's own squares keep the number. Only the rest of the shared row,
                        // column or box loses it.
                        if (Array.IndexOf(squares, square) < 0)
                        {
                            progress |= Eliminate(square, bit);
                        }
                    }
                }
            }
            return progress;
        }

        // N squares in a unit holding only N numbers between them have to hold those numbers,
        // so no other square of the unit holds any of them.
        bool NakedSubsets(int size)
        {
            bool progress = false;
            Span<int> open = stackalloc int[9];
            foreach (int[] unit in SudokuGrid.Units)
            {
                int openCount = 0;
                for (int i = 0; i < 9; i++)
                {
                    int mask = _candidates[unit[i]];
                    int count = SudokuGrid.Count(mask);
                    // Only empty squares with between 2 and size candidates can belong to a subset
                    // of that size.
                    if (Values[unit[i]] == 0 && count >= 2 && count <= size)
                    {
                        open[openCount++] = i;
                    }
                }
                foreach (int subset in Combinations(openCount, size))
                {
                    int union = 0;
                    int positions = 0;
                    for (int s = 0; s < openCount; s++)
                    {
                        if ((subset & (1 << s)) != 0)
                        {
                            union |= _candidates[unit[open[s]]];
                            positions |= 1 << open[s];
                        }
                    }
                    // Count(union) == size means the chosen squares hold exactly size numbers
                    // between them.
                    if (SudokuGrid.Count(union) != size)
                    {
                        continue;
                    }
                    for (int i = 0; i < 9; i++)
                    {
                        // Filled squares are skipped because their candidates are already 0.
                        if ((positions & (1 << i)) == 0 && Values[unit[i]] == 0)
                        {
                            progress |= Eliminate(unit[i], union);
                        }
                    }
                }
            }
            return progress;
        }

        // The same thing from the numbers rather than the squares: N numbers that can only go in
        // the same N squares of a unit have to go there, so nothing else goes in those squares.
        bool HiddenSubsets(int size)
        {
            bool progress = false;
            Span<int> digits = stackalloc int[9];
            Span<int> placesOf = stackalloc int[9];
            foreach (int[] unit in SudokuGrid.Units)
            {
                int digitCount = 0;
                for (int digit = 1; digit <= 9; digit++)
                {
                    int bit = 1 << digit;
                    int positions = 0;
                    bool placed = false;
                    for (int i = 0; i < 9; i++)
                    {
                        placed |= Values[unit[i]] == digit;
                        if ((_candidates[unit[i]] & bit) != 0)
                        {
                            positions |= 1 << i;
                        }
                    }
                    int count = SudokuGrid.Count(positions);
                    // A number that can go in only one square is left to hidden singles.
                    if (!placed && count >= 2 && count <= size)
                    {
                        digits[digitCount] = digit;
                        placesOf[digitCount++] = positions;
                    }
                }
                foreach (int subset in Combinations(digitCount, size))
                {
                    int covered = 0;
                    int numbers = 0;
                    for (int s = 0; s < digitCount; s++)
                    {
                        if ((subset & (1 << s)) != 0)
                        {
                            covered |= placesOf[s];
                            numbers |= 1 << digits[s];
                        }
                    }
                    if (SudokuGrid.Count(covered) != size)
                    {
                        continue;
                    }
                    for (int i = 0; i < 9; i++)
                    {
                        if ((covered & (1 << i)) != 0)
                        {
                            // The chosen squares keep only the subset's numbers. For example, with
                            // numbers 3 and 7 the mask removes every other bit from 1 to 9.
                            progress |= Eliminate(unit[i], 0b11_1111_1110 & ~numbers);
                        }
                    }
                }
            }
            return progress;
        }

        // A number two rows can each hold only in the same two columns must take those columns
        // in those two rows, so no other row holds it in those columns; and the same with rows
        // and columns swapped.
        bool XWings()
        {
            bool progress = false;
            Span<int> placesByLine = stackalloc int[9];
            for (int digit = 1; digit <= 9; digit++)
            {
                int bit = 1 << digit;
                for (int orientation = 0; orientation < 2; orientation++)
                {
                    bool alongRow = orientation == 0;

                    for (int line = 0; line < 9; line++)
                    {
                        int positions = 0;
                        for (int along = 0; along < 9; along++)
                        {
                            // Orientation 0 scans rows and records columns. Orientation 1 swaps
                            // the two.
                            if ((_candidates[alongRow ? SudokuGrid.Square(line, along) : SudokuGrid.Square(along, line)] & bit) != 0)
                            {
                                positions |= 1 << along;
                            }
                        }
                        placesByLine[line] = positions;
                    }

                    for (int first = 0; first < 9; first++)
                    {
                        if (SudokuGrid.Count(placesByLine[first]) != 2)
                        {
                            continue;
                        }
                        for (int second = first + 1; second < 9; second++)
                        {
                            // Equal masks with exactly two bits mean the number's two places line
                            // up in the same two positions.
                            if (placesByLine[second] != placesByLine[first])
                            {
                                continue;
                            }
                            for (int across = 0; across < 9; across++)
                            {
                                if ((placesByLine[first] & (1 << across)) == 0)
                                {
                                    continue;
                                }
                                for (int otherLine = 0; otherLine < 9; otherLine++)
                                {
                                    if (otherLine != first && otherLine != second)
                                    {
                                        progress |= Eliminate(alongRow
                                            ? SudokuGrid.Square(otherLine, across)
                                            : SudokuGrid.Square(across, otherLine), bit);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return progress;
        }

        static int[] Combinations(int count, int size) => CombinationTable[(count * 4) + size];
    }
}
