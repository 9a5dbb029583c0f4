/*
 * Plays Sudoku on the SudokuBoard control in a headless window by tapping points and pressing
 * keys, then reads the results back from the session and the game. Open always deals the easy
 * puzzle 11, so every run starts from the same grid. Tap points come from SudokuLayout, computed
 * from the board's own size and print level. The last test calls the session directly and checks
 * both the status line and what the Host's screen reader was given.
 */
using Albetia.App.Controls;
using Albetia.App.ViewModels;
using Albetia.Engine.Presentation;
using Albetia.Engine.Sudoku;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;

namespace Albetia.Tests;

/// <summary>Playing Sudoku on its board, by taps and by keys.</summary>
public class SudokuBoardTests
{
    static (Window Window, SudokuBoard Board, SudokuSession Session, MainViewModel Model) Open()
    {
        var model = Ui.Open("?game=sudoku-easy&deal=11");
        var window = Ui.Show(model);
        return (window, window.Find<SudokuBoard>("Sudoku"), model.SudokuSession, model);
    }

    /// <summary>
    /// Rebuilds the layout from the board's width, its viewport height less one (never below zero)
    /// and its print level, to find the squares and pads to tap.
    /// </summary>
    static SudokuLayout Layout(SudokuBoard board) =>
        SudokuLayout.Compute(board.Bounds.Width, Math.Max(0, board.ViewportHeight - 1), board.PrintLevel);

    static Point Centre(BoxRect rect) => new(rect.CenterX, rect.CenterY);

    /// <summary>
    /// Returns the smallest digit from 1 to 9 that no peer of the square holds, so placing it never
    /// clashes. If the peers hold 1, 2 and 4, it returns 3. First throws if every digit is already
    /// taken.
    /// </summary>
    static int Free(SudokuGame game, int square) =>
        Enumerable.Range(1, 9).First(digit => SudokuGrid.Peers[square].All(peer => game[peer] != digit));

    [Fact]
    public void ATappedSquareTakesANumberThatTheSameNumberZeroOrClearRubOut() => Ui.Run(() =>
    {
        using var host = new Host();
        var (window, board, session, _) = Open();
        var game = session.Game;
        // Picks the empty square with the highest index, so the tap lands on a square that can
        // still take a number.
        var square = Enumerable.Range(0, 81).Last(index => game[index] == 0);
        window.Tap(board, Centre(Layout(board).SquareRect(square)));
        Assert.Equal(square, session.Selected);

        var digit = Free(game, square);
        // Maps digits 1 to 9 onto keys D1 to D9, so a digit of 5 gives D5. This relies on those
        // keys being consecutive in Key.
        var key = Key.D1 + digit - 1;
        window.Press(key);
        Assert.Equal(digit, game[square]);
        // Pressing the same digit a second time rubs it out.
        window.Press(key);
        Assert.Equal(0, game[square]);
        window.Press(key);
        window.Press(Key.D0);
        Assert.Equal(0, game[square]);

        window.Press(Key.N);
        window.Press(Key.D3);
        // Notes are a bit mask with bit n standing for digit n, so a note of 3 reads as 8.
        Assert.Equal(1 << 3, game.NotesAt(square));
        window.Press(Key.N);
        // Single throws unless exactly one pad in the layout is the Clear key.
        var clear = Layout(board).Keys.Single(pad => pad.Key == SudokuKey.Clear).Rect;
        window.Tap(board, Centre(clear));
        Assert.Equal(0, game.NotesAt(square));
    });

    [Fact]
    public void LeftAndRightMoveAlongTheRowUpAndDownAlongTheColumn() => Ui.Run(() =>
    {
        using var host = new Host();
        var (window, board, session, _) = Open();
        // Square 40 is row 4, column 4, counted from zero in rows of nine. Right adds one (41),
        // Down adds nine (50), and Left then Up lead back to 40.
        window.Tap(board, Centre(Layout(board).SquareRect(40)));
        window.Press(Key.Right);
        Assert.Equal(41, session.Selected);
        window.Press(Key.Down);
        Assert.Equal(50, session.Selected);
        window.Press(Key.Left);
        window.Press(Key.Up);
        Assert.Equal(40, session.Selected);
    });

    [Fact]
    public void AClashSaysWhereTheNumberAlreadyIs() => Ui.Run(() =>
    {
        using var host = new Host();
        var (_, _, session, model) = Open();
        var game = session.Game;
        // Picks the first empty square whose row already holds a number, so that number is sure to
        // clash there.
        var square = Enumerable.Range(0, 81).First(index => game[index] == 0
            && SudokuGrid.Units[SudokuGrid.Row(index)].Any(other => game[other] != 0));
        var inRow = SudokuGrid.Units[SudokuGrid.Row(square)].Select(other => game[other]).First(digit => digit != 0);
        session.Select(square);
        session.Press(inRow);
        Assert.Equal($"There is already a {inRow} in this row.", model.StatusText);
        // The spoken message gives the clash's row and column counted from one, not from zero.
        Assert.Contains($"{inRow} in row {SudokuGrid.Row(square) + 1}, column {SudokuGrid.Column(square) + 1}.", host.Said);
    });
}
