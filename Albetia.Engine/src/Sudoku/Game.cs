namespace Albetia.Engine.Sudoku;

/// <summary>
/// A game of Sudoku at one of the levels: the 81 squares being filled in, with pencil marks, undo
/// and redo. The squares the game was dealt with are given and never changed by anything a player
/// asks for.
/// </summary>
public sealed class SudokuGame
{
    /// <summary>
    /// Placed numbers, 0 for empty, indexed by square. Given squares start with their givens and no
    /// request ever changes them.
    /// </summary>
    readonly int[] _digits = new int[81];
    /// <summary>
    /// Pencil marks as bits 1 to 9. A square only gains marks while it holds no number.
    /// </summary>
    readonly int[] _notes = new int[81];

    readonly List<SudokuMove> _played = [];
    /// <summary>
    /// Moves taken back, most recent last. This list only stays valid while nothing new is played
    /// on top of them.
    /// </summary>
    readonly List<SudokuMove> _undone = [];

    SudokuGame(SudokuLevel level, int number, SudokuPuzzle puzzle)
    {
        Level = level;
        Number = number;
        Puzzle = puzzle;

        for (int square = 0; square < 81; square++)
        {
            _digits[square] = puzzle.Givens[square];
        }
    }

    /// <summary>The level the game is being played at.</summary>
    public SudokuLevel Level { get; }

    /// <summary>The game's number, which together with <see cref="Level"/> decides the puzzle dealt.</summary>
    public int Number { get; }

    /// <summary>The puzzle the game was dealt.</summary>
    public SudokuPuzzle Puzzle { get; }

    /// <summary>The number at a square's index, 0 where none has been written yet; a given square's is its given number.</summary>
    public int this[int square] => _digits[square];

    /// <summary>Whether a square held one of the numbers the game was dealt with; those never change.</summary>
    public bool IsGiven(int square) => Puzzle.Givens[square] != 0;

    /// <summary>The pencil marks turned on in a square, as a bitmask of candidates (bit 1 marking 1 and so on).</summary>
    public int NotesAt(int square) => _notes[square];

    /// <summary>What has been done and not yet taken back, oldest first. Taking one back moves it to the redo list; asking for something new empties that.</summary>
    public IReadOnlyList<SudokuMove> History => _played;

    /// <summary>Whether there is something to take back.</summary>
    public bool CanUndo => _played.Count > 0;

    /// <summary>Whether there is something to bring back again.</summary>
    public bool CanRedo => _undone.Count > 0;

    /// <summary>
    /// Whether every square is filled in with no square clashing with another.
    /// </summary>
    public bool IsWon
    {
        get
        {
            for (int square = 0; square < 81; square++)
            {
                // An empty square fails at once, so a board with any gap is never won, clashes or
                // not.
                if (_digits[square] == 0 || Clashes(square))
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// A new game in the level named, with its puzzle dealt at random from the number; the same
    /// level and number always give the same puzzle.
    /// </summary>
    public static SudokuGame Deal(SudokuLevel level, int number) => new(level, number, SudokuGenerator.Generate(level, number));

    /// <summary>
    /// Whether a filled square shares its number with another square in its row, column or box.
    /// An empty square clashes with nothing.
    /// </summary>
    public bool Clashes(int square)
    {
        int digit = _digits[square];
        if (digit == 0)
        {
            return false;
        }

        foreach (int other in SudokuGrid.Peers[square])
        {
            if (_digits[other] == digit)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>How many squares hold the number.</summary>
    public int CountOf(int digit)
    {
        int count = 0;
        foreach (int have in _digits)
        {
            count += have == digit ? 1 : 0;
        }

        return count;
    }

    /// <summary>
    /// Plays a request as described on <see cref="SudokuAction"/> and records it, or returns
    /// <c>null</c> when it is refused.
    /// </summary>
    public SudokuMove? TryPlay(SudokuRequest request) => TryPlay(request, out _);

    /// <summary>The same, also giving the reason for a refusal.</summary>
    public SudokuMove? TryPlay(SudokuRequest request, out string? whyNot)
    {
        // Everything is checked and planned before any square changes, so a refused request leaves
        // the game untouched.
        if (!TryPlan(request, out List<SudokuStep>? steps, out whyNot))
        {
            return null;
        }

        SudokuMove move = new(request, steps);
        Apply(move.Steps);
        _played.Add(move);
        // A new move makes the undone ones meaningless, because their steps expect the old
        // squares. So redo is dropped here.
        _undone.Clear();
        return move;
    }

    /// <summary>
    /// Takes the last move back, or <c>null</c> when there is nothing to take back. Taking one back
    /// will not be refused for any other reason, because refusing it would strand the player with
    /// no way out of a mistaken number.
    /// </summary>
    public SudokuMove? Undo()
    {
        if (_played.Count == 0)
        {
            return null;
        }

        SudokuMove move = _played[^1];
        _played.RemoveAt(_played.Count - 1);
        // The steps of a move touch distinct squares (the square itself and then its peers), so
        // applying the inverses in the same order restores the old state.
        Apply(move.InverseSteps);
        _undone.Add(move);
        return move;
    }

    /// <summary>
    /// Brings the last move taken back again, or <c>null</c> when there is nothing to bring back.
    /// </summary>
    public SudokuMove? Redo()
    {
        if (_undone.Count == 0)
        {
            return null;
        }

        SudokuMove move = _undone[^1];
        _undone.RemoveAt(_undone.Count - 1);
        Apply(move.Steps);
        _played.Add(move);
        return move;
    }

    bool TryPlan(SudokuRequest request, out List<SudokuStep> steps, out string? whyNot)
    {
        steps = [];
        whyNot = null;

        (SudokuAction action, int square, int value) = request;
        // The uint cast also turns negative squares into large values that fail here. Clear is the
        // only action whose value is not checked.
        if ((uint)square >= 81 || (action != SudokuAction.Clear && (value < 1 || value > 9)))
        {
            whyNot = "There is no such square or number.";
            return false;
        }

        // Once the puzzle is won, every request is refused, including clearing. Undo still works,
        // because it does not come through here.
        if (IsWon)
        {
            whyNot = "The puzzle is solved. Tap New game for another.";
            return false;
        }

        // Checked after the range check, since IsGiven indexes the givens with the square.
        if (IsGiven(square))
        {
            whyNot = "That number was there at the start, so it stays.";
            return false;
        }

        int digit = _digits[square];
        int notes = _notes[square];

        switch (action)
        {
            case SudokuAction.Place:
                // Placing the number already there takes it out again. The marks stay as they are,
                // which after a placement means none.
                if (digit == value)
                {
                    steps.Add(new SudokuStep(square, digit, 0, notes, notes));
                }
                else
                {
                    steps.Add(new SudokuStep(square, digit, value, notes, 0));
                    // Marks use bit n for number n, so bit 0 is never set. For example, 5 is
                    // 0b100000.
                    int bit = 1 << value;
                    foreach (int other in SudokuGrid.Peers[square])
                    {
                        if ((_notes[other] & bit) != 0)
                        {
                            // Only peers with the mark get a step, so undo restores exactly the
                            // marks this placement rubbed out.
                            steps.Add(new SudokuStep(other, _digits[other], _digits[other], _notes[other], _notes[other] & ~bit));
                        }
                    }
                }
                break;

            case SudokuAction.Clear:
                if (digit != 0)
                {
                    // Clearing a number leaves the square's marks as they were.
                    steps.Add(new SudokuStep(square, digit, 0, notes, notes));
                }
                else if (notes != 0)
                {
                    steps.Add(new SudokuStep(square, 0, 0, notes, 0));
                }
                else
                {
                    whyNot = "That square is already empty.";
                    return false;
                }
                break;

            case SudokuAction.Note:
                if (digit != 0)
                {
                    whyNot = "That square has a number in it. Rub it out first to pencil in notes.";
                    return false;
                }
                // XOR turns the mark on if it was off and off if it was on, so the same request
                // twice cancels out.
                steps.Add(new SudokuStep(square, 0, 0, notes, notes ^ (1 << value)));
                break;
        }

        return true;
    }

    void Apply(IReadOnlyList<SudokuStep> steps)
    {
        foreach (SudokuStep step in steps)
        {
            // Each step names the state it expects, so a step applied twice or out of order throws
            // instead of silently overwriting the square.
            if (_digits[step.Square] != step.OldDigit || _notes[step.Square] != step.OldNotes)
            {
                throw new InvalidOperationException($"Square {step.Square} is not as the step expects.");
            }

            _digits[step.Square] = step.NewDigit;
            _notes[step.Square] = step.NewNotes;
        }
    }
}
