/*
 * Checks SudokuGame's rules directly, without any control. Start deals the easy puzzle 11 and
 * picks the first empty square and its first empty peer. The tests use these to try placing,
 * noting, clearing and clashing. TryPlay returns null when a move is refused, and one overload
 * also gives the reason. Notes are bit masks in which bit n stands for digit n. The last test runs
 * undo and redo, then writes the game as a record and reads it back to check nothing is lost.
 */
using Albetia.Engine.Sudoku;

namespace Albetia.Tests;

/// <summary>The Sudoku rules the game rests on.</summary>
public class SudokuRuleTests
{
    static (SudokuGame Game, int Empty, int Peer) Start()
    {
        var game = SudokuGame.Deal(SudokuLevels.Easy, 11);
        var empty = Enumerable.Range(0, 81).First(square => game[square] == 0);
        // The peer is chosen empty so it can carry notes. First throws if every peer of the square
        // is filled.
        var peer = SudokuGrid.Peers[empty].First(square => game[square] == 0);
        return (game, empty, peer);
    }

    /// <summary>
    /// Gives the lowest digit that no peer holds. For example, with peers holding 1, 2 and 4, the
    /// result is 3.
    /// </summary>
    static int Free(SudokuGame game, int square) =>
        Enumerable.Range(1, 9).First(digit => SudokuGrid.Peers[square].All(peer => game[peer] != digit));

    [Fact]
    public void PlacingANumberAgainRubsItOutAndAGivenStays()
    {
        var (game, empty, _) = Start();
        var digit = Free(game, empty);
        // A result that is not null means the move was taken.
        Assert.NotNull(game.TryPlay(new SudokuRequest(SudokuAction.Place, empty, digit)));
        Assert.Equal(digit, game[empty]);
        // Placing the same digit on the same square again rubs it out.
        Assert.NotNull(game.TryPlay(new SudokuRequest(SudokuAction.Place, empty, digit)));
        Assert.Equal(0, game[empty]);

        // Passes IsGiven as a method group to find the first square that was filled at the start.
        var given = Enumerable.Range(0, 81).First(game.IsGiven);
        Assert.Null(game.TryPlay(new SudokuRequest(SudokuAction.Place, given, 1), out var whyNot));
        Assert.Equal("That number was there at the start, so it stays.", whyNot);
    }

    [Fact]
    public void NotesTurnOnAndOffAndAPlacedNumberRubsItOutOfItsPeers()
    {
        var (game, empty, peer) = Start();
        var digit = Free(game, empty);
        game.TryPlay(new SudokuRequest(SudokuAction.Note, peer, digit));
        // The note for digit d sets bit d alone, so a digit of 3 would read as 8.
        Assert.Equal(1 << digit, game.NotesAt(peer));
        game.TryPlay(new SudokuRequest(SudokuAction.Place, empty, digit));
        // Placing a digit clears that same note from every peer that held it.
        Assert.Equal(0, game.NotesAt(peer));
        // Taking the number back brings the note back.
        game.Undo();
        // Undoing the placement brings back the note that the placement removed from the peer.
        Assert.Equal(1 << digit, game.NotesAt(peer));
        // Noting a digit that is already noted turns the note off again.
        game.TryPlay(new SudokuRequest(SudokuAction.Note, peer, digit));
        Assert.Equal(0, game.NotesAt(peer));
    }

    [Fact]
    public void ClearingTakesTheNumberFirstThenTheNotes()
    {
        var (game, empty, _) = Start();
        // Clearing an empty square with no notes is refused.
        Assert.Null(game.TryPlay(new SudokuRequest(SudokuAction.Clear, empty), out var whyNot));
        Assert.Equal("That square is already empty.", whyNot);
        game.TryPlay(new SudokuRequest(SudokuAction.Note, empty, 4));
        game.TryPlay(new SudokuRequest(SudokuAction.Place, empty, Free(game, empty)));
        // With both a note and a number on the square, the first Clear removes only the number.
        game.TryPlay(new SudokuRequest(SudokuAction.Clear, empty));
        Assert.Equal(0, game[empty]);
        // The second Clear now finds no number on the square, so it clears the notes.
        game.TryPlay(new SudokuRequest(SudokuAction.Note, empty, 2));
        game.TryPlay(new SudokuRequest(SudokuAction.Clear, empty));
        Assert.Equal(0, game.NotesAt(empty));
    }

    [Fact]
    public void ANumberItsRowColumnOrBoxAlreadyHoldsClashes()
    {
        var (game, empty, _) = Start();
        // Takes the first filled peer's digit, so placing it is sure to clash.
        var taken = SudokuGrid.Peers[empty].Select(peer => game[peer]).First(digit => digit != 0);
        game.TryPlay(new SudokuRequest(SudokuAction.Place, empty, taken));
        Assert.True(game.Clashes(empty));
        // A grid with a clash does not count as won.
        Assert.False(game.IsWon);
    }

    [Fact]
    public void UndoRedoAndARecordReadBack()
    {
        var (game, empty, peer) = Start();
        game.TryPlay(new SudokuRequest(SudokuAction.Place, empty, Free(game, empty)));
        game.TryPlay(new SudokuRequest(SudokuAction.Note, peer, 3));
        // Undo takes back the last move, which is the note, and leaves the placed number.
        Assert.NotNull(game.Undo());
        Assert.Equal(0, game.NotesAt(peer));
        Assert.NotNull(game.Redo());
        Assert.Equal(1 << 3, game.NotesAt(peer));

        // Read can return null for a bad record, which is why its result is marked not null.
        // Writing then reading should give back an equal game.
        var read = SudokuRecord.Read(SudokuRecord.Write(game))!;
        // Compares every square's number and notes, as pairs, between the game and the copy read
        // back.
        Assert.Equal(Enumerable.Range(0, 81).Select(square => (game[square], game.NotesAt(square))),
            Enumerable.Range(0, 81).Select(square => (read[square], read.NotesAt(square))));
        // After the redo both moves are in the history again, and the record keeps both.
        Assert.Equal(2, read.History.Count);
    }
}
