/*
 * Holds the state behind one Sudoku puzzle's board: the cursor square and whether digits go in as
 * notes, with undo, redo and the move history left to the game. Taps and keys become cursor moves
 * or requests. Play hands each request to the game, speaks the result through the screen reader,
 * and finishes in Raise. Raise fires BoardChanged, then the base session's RaiseChanged with any
 * clash or declined message. Undo and Redo go through Replay, which puts the cursor back on the
 * square of the move taken back or redone.
 */
using Albetia.App.Startup;
using Albetia.Engine;
using Albetia.Engine.Sudoku;

namespace Albetia.App.ViewModels;

/// <summary>The state behind the Sudoku board.</summary>
public sealed class SudokuSession : GameSession
{
    /// <summary>Raised after every change the board should draw again.</summary>
    public event EventHandler? BoardChanged;

    public SudokuSession(GameInfo info, SudokuGame game) : base(info, game.Number)
    {
        Game = game;
        // The cursor starts on the first empty square, so the first digit typed lands somewhere
        // playable.
        Selected = FirstEmpty();
    }

    /// <summary>The puzzle being played.</summary>
    public SudokuGame Game { get; }

    /// <summary>The square the cursor is on.</summary>
    public int Selected { get; private set; }

    /// <summary>True while a chosen number is marked as a note rather than a
    /// square's answer.</summary>
    public bool NotesMode { get; private set; }

    /// <summary>
    /// Progress means at least one move is in the game's history, even if later moves have been
    /// undone.
    /// </summary>
    public override bool HasProgress => Game.History.Count > 0;

    public override bool CanUndo => Game.CanUndo;

    public override bool CanRedo => Game.CanRedo;

    public override bool IsWon => Game.IsWon;

    public override string DefaultHint => "Tap a square, then tap a number.";

    public override string Hint => NotesMode
        ? "Notes are on: the numbers you tap are pencilled in. Tap Notes to write numbers again."
        : DefaultHint;

    public override string WonText => "You solved it! Well done. Tap New game to play another.";

    public override string HowToPlay =>
        "Tap a square to choose it, then tap a number to write it in. Tap the "
        + "same number again, or Clear, to rub it out. Turn on Notes to pencil "
        + "in the numbers a square might hold. A number that is twice in a row, "
        + "column or box turns red. Undo takes back any move.";

    public override string HowToPlayWithKeys =>
        "With a keyboard: the arrow keys choose a square, 1 to 9 write a "
        + "number, Delete or 0 rubs it out, N turns notes on and off, Ctrl+Z "
        + "undoes and F2 starts a new puzzle.";

    /// <summary>Chooses a square, and reads it out.</summary>
    public void Select(int square)
    {
        // The cast to uint turns a negative square into a large value, so this one test rejects
        // anything outside 0 to 80.
        if ((uint)square >= 81)
        {
            return;
        }
        Selected = square;
        ScreenReader.Say(Describe(square));
        Raise();
    }

    /// <summary>Moves the cursor a square across or down, stopping at the edge.</summary>
    public void MoveSelection(int rows, int columns)
    {
        // Each coordinate is clamped to 0..8 rather than wrapped. From row 0, moving up by -1
        // gives row 0 again, so the same square is selected and read out again.
        var row = Math.Clamp(SudokuGrid.Row(Selected) + rows, 0, 8);
        var column = Math.Clamp(SudokuGrid.Column(Selected) + columns, 0, 8);
        Select(SudokuGrid.Square(row, column));
    }

    /// <summary>Writes a digit into the selected square, or pencils it in
    /// when notes are on.</summary>
    public void Press(int digit) => Play(new SudokuRequest(
        NotesMode ? SudokuAction.Note : SudokuAction.Place, Selected, digit));

    /// <summary>Clears the selected square.</summary>
    public void Clear() => Play(new SudokuRequest(SudokuAction.Clear, Selected, 0));

    /// <summary>Turns writing notes on and off.</summary>
    public void ToggleNotes()
    {
        NotesMode = !NotesMode;
        ScreenReader.Say(NotesMode ? "Notes on." : "Notes off.");
        Raise();
    }

    /// <inheritdoc />
    public override bool Undo() => Replay(Game.Undo(), "Move undone.");

    /// <inheritdoc />
    public override bool Redo() => Replay(Game.Redo(), "Move redone.");

    /// <inheritdoc />
    public override string Write() => SudokuRecord.Write(Game);

    /// <summary>What a square holds, for the reader.</summary>
    public string Describe(int square)
    {
        // Only the first character of the square's name is upper-cased, so the spoken line begins
        // with a capital.
        var position = char.ToUpperInvariant(SudokuGrid.Name(square)[0])
            + SudokuGrid.Name(square)[1..];
        var digit = Game[square];
        if (digit > 0)
        {
            return position + $", {digit}"
                + (Game.IsGiven(square) ? ", given" : string.Empty)
                + (Game.Clashes(square) ? ", breaks the rules" : string.Empty);
        }
        // The notes value is a bit mask: bit n set means digit n is pencilled in, and zero means
        // no notes.
        var notes = Game.NotesAt(square);
        return notes > 0 ? position + ", empty, notes " + Spoken(notes) : position + ", empty";
    }

    private void Play(SudokuRequest request)
    {
        // The digit is read before the move so that a rub-out can say which number was removed.
        var before = Game[request.Square];
        var move = Game.TryPlay(request, out var declined);
        if (move is null)
        {
            // A declined request still redraws and passes on the game's reason as the
            // announcement.
            Raise(declined);
            return;
        }
        var after = Game[request.Square];
        var name = SudokuGrid.Name(request.Square);
        string? clash = null;
        switch (request.Action)
        {
            case SudokuAction.Place:
                // A Place request can leave the square empty, which happens when the same number
                // is tapped again, so it is read as a rub-out.
                if (after == 0)
                {
                    ScreenReader.Say($"{before} rubbed out of {name}.");
                }
                else
                {
                    ScreenReader.Say(string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{after} in {name}."));
                    // Only a newly written digit is checked for a clash, and the message rides on
                    // Raise as the announcement.
                    clash = ClashMessage(request.Square);
                }
                break;
            case SudokuAction.Clear:
                // Clearing a square that held no digit can only have removed its notes.
                ScreenReader.Say(before == 0 ? $"Notes rubbed out of {name}." : $"{before} rubbed out of {name}.");
                break;
            default:
                // A note request is read through the mask after the move, which shows whether this
                // digit is now pencilled in or rubbed out.
                var noted = (Game.NotesAt(request.Square) & (1 << request.Digit)) != 0;
                ScreenReader.Say(string.Create(System.Globalization.CultureInfo.InvariantCulture,
                    $"Note {request.Digit} {(noted ? "pencilled in" : "rubbed out")}."));
                break;
        }
        Raise(clash);
    }

    private bool Replay(SudokuMove? move, string said)
    {
        if (move is null)
        {
            return false;
        }
        // The cursor follows the undone or redone move, so the player sees where the board
        // changed.
        Selected = move.Request.Square;
        ScreenReader.Say(said);
        Raise();
        return true;
    }

    /// <summary>If writing this digit where it stands would break a rule,
    /// says why.</summary>
    private string? ClashMessage(int square)
    {
        var digit = Game[square];
        // Units are indexed rows 0-8, columns 9-17 and boxes 18-26. A square in column 4 checks
        // unit 13. Row, then column, then box is checked, and the first clash found is reported.
        foreach (var (unit, kind) in new[]
        {
            (SudokuGrid.Row(square), "row"),
            (9 + SudokuGrid.Column(square), "column"),
            (18 + SudokuGrid.Box(square), "box"),
        })
        {
            foreach (var other in SudokuGrid.Units[unit])
            {
                // The square itself is skipped, since it always holds its own digit.
                if (other != square && Game[other] == digit)
                {
                    return string.Create(System.Globalization.CultureInfo.InvariantCulture,
                        $"There is already a {digit} in this {kind}.");
                }
            }
        }
        return null;
    }

    private int FirstEmpty()
    {
        for (var i = 0; i < 81; i++)
        {
            if (Game[i] == 0)
            {
                return i;
            }
        }
        return 0;
    }

    private void Raise(string? announcement = null)
    {
        // BoardChanged comes first so the board redraws before the base session's change notice.
        BoardChanged?.Invoke(this, EventArgs.Empty);
        RaiseChanged(announcement);
    }

    private static string Spoken(int noteMask)
    {
        var digits = new List<string>();
        for (var digit = 1; digit <= 9; digit++)
        {
            if ((noteMask & (1 << digit)) != 0)
            {
                digits.Add(digit.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        // A mask with bits 2, 5 and 7 set is read as "2, 5 and 7", and a single note is read as
        // just its digit.
        return digits.Count == 1
            ? digits[0]
            : string.Join(", ", digits.GetRange(0, digits.Count - 1)) + " and " + digits[^1];
    }
}
