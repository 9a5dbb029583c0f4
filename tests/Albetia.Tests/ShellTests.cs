/*
 * Drives the main view model's commands across card games, Sudoku and Mahjong: undo and redo, new
 * game, restart, choosing a deal number, resuming a saved game from the menu, display settings
 * that carry over, what the screen reader is told, and the rules and home links. Most tests work
 * on the model alone; the speech test also shows a window so that a button can take focus. Digits
 * joins a Sudoku game's 81 squares into one string, so a whole grid can be compared in one assert.
 */
using Albetia.App.ViewModels;
using Albetia.Engine.Mahjong;
using Albetia.Engine.Play;
using Albetia.Engine.Presentation;
using Albetia.Engine.Sudoku;
using Avalonia.Controls;

namespace Albetia.Tests;

/// <summary>The commands, menu, settings, saving, speech and links around whichever game is shown.</summary>
public class ShellTests
{
    static string Digits(SudokuGame game) => string.Concat(Enumerable.Range(0, 81).Select(square => game[square]));

    [Fact]
    public void UndoAndRedoWorkInEachFamily() => Ui.Run(() =>
    {
        using var host = new Host();
        var cards = Ui.Open("?game=klondike&deal=8");
        // Tapping the stock with index -1 turns one card to the waste, as the Waste counts after
        // undo and redo show.
        cards.CardSession.Tap(PileId.Stock, -1);
        cards.UndoCommand.Execute(null);
        Assert.Equal(0, cards.CardSession.Game.State.Waste!.Count);
        cards.RedoCommand.Execute(null);
        Assert.Equal(1, cards.CardSession.Game.State.Waste!.Count);

        var sudoku = Ui.Open("?game=sudoku-gentle&deal=8");
        var before = Digits(sudoku.SudokuSession.Game);
        // Pressing 5 changes the grid; undo must bring back the earlier digits and redo the later
        // ones.
        sudoku.SudokuSession.Press(5);
        var after = Digits(sudoku.SudokuSession.Game);
        sudoku.UndoCommand.Execute(null);
        Assert.Equal(before, Digits(sudoku.SudokuSession.Game));
        sudoku.RedoCommand.Execute(null);
        Assert.Equal(after, Digits(sudoku.SudokuSession.Game));

        var mahjong = Ui.Open("?game=mahjong-pyramid&deal=8");
        var game = mahjong.MahjongSession.Game;
        var a = Enumerable.Range(0, game.Layout.Count).First(place => game.FreeMatches(place).Any());
        mahjong.MahjongSession.Tap(a);
        mahjong.MahjongSession.Tap(game.FreeMatches(a).First());
        mahjong.UndoCommand.Execute(null);
        // Undo puts both tiles of the pair back, and redo takes them away again.
        Assert.True(game.IsPresent(a));
        mahjong.RedoCommand.Execute(null);
        Assert.False(game.IsPresent(a));
    });

    [Fact]
    public void UndoAfterAQuickNewGameGoesBackToTheGameLeft() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=klondike&deal=8");
        model.CardSession.Tap(PileId.Stock, -1);
        // The new game is dealt after one stock turn, yet Undo still returns to deal 8 with its
        // single history entry.
        model.NewGameCommand.Execute(null);
        Assert.Equal("New game dealt. Undo takes you back to the game you left.", model.StatusText);
        Assert.True(model.CanUndo);
        model.UndoCommand.Execute(null);
        Assert.Equal("Klondike · game 8", model.GameTitle);
        Assert.Single(model.CardSession.Game.History);
        Assert.Equal("Back to the game you were playing.", model.StatusText);
    });

    [Fact]
    public void RestartAndPlayThisNumberDealAgainAndANumberOutOfRangeIsRefused() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=freecell&deal=8");
        var column = model.CardSession.Game.State.Tableau[0];
        // The top card of column 0 goes to free cell 0, which makes one history entry.
        model.CardSession.Tap(column.Id, column.Count - 1);
        model.CardSession.Tap(PileId.Cell(0), -1);
        Assert.Single(model.CardSession.Game.History);
        // Restart keeps the deal number and empties the history.
        model.RestartCommand.Execute(null);
        Assert.Empty(model.CardSession.Game.History);
        Assert.Equal("FreeCell · game 8", model.GameTitle);
        Assert.Equal("Started this game again from the beginning.", model.StatusText);

        model.DealText = "617";
        model.ApplyDealCommand.Execute(null);
        Assert.Equal("FreeCell · game 617", model.GameTitle);
        // 0 and 1000001 fall outside 1 to 1,000,000, and abc is not a number. Each is refused,
        // DealText goes back to the last accepted 617, and the range message is shown.
        foreach (var refused in new[] { "0", "1000001", "abc" })
        {
            model.DealText = refused;
            model.ApplyDealCommand.Execute(null);
            Assert.Equal("617", model.DealText);
            Assert.Equal("Game numbers go from 1 to 1,000,000.", model.StatusText);
        }
    });

    [Fact]
    public void ChoosingAGameFromTheMenuResumesItsUnfinishedSavedGame() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=klondike&deal=8");
        model.CardSession.Tap(PileId.Stock, -1);
        // Switching to Sudoku and back brings Klondike deal 8 back with its one move and a message
        // saying so.
        model.Games.Single(choice => choice.Game.Id == "sudoku-hard").IsSelected = true;
        Assert.True(model.IsSudoku);
        model.Games.Single(choice => choice.Game.Id == "klondike").IsSelected = true;
        Assert.Equal("Klondike · game 8", model.GameTitle);
        Assert.Single(model.CardSession.Game.History);
        Assert.Equal("Here is the Klondike game you left.", model.StatusText);
    });

    [Fact]
    public void DisplaySettingsAreSavedAndTakenUpAgainAtTheNextStart() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=klondike&deal=8");
        // All three settings changed on the first model must show up on a second model opened
        // afterwards.
        model.IsExtraLargePrint = true;
        model.FourColor = true;
        model.HighContrast = true;

        var next = Ui.Open("?game=klondike&deal=8");
        Assert.Equal(PrintLevel.ExtraLarge, next.PrintLevel);
        Assert.True(next.FourColor && next.HighContrast);
        // Settings in the address win over the saved ones.
        Assert.Equal(PrintLevel.Standard, Ui.Open("?game=klondike&print=standard").PrintLevel);
    });

    [Fact]
    public void TheScreenReaderHearsAMoveAStatusAndAFocusedButton() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=klondike&deal=8");
        var window = Ui.Show(model);
        model.CardSession.Tap(PileId.Stock, -1);
        // Said[^1] is the most recent line spoken.
        Assert.StartsWith("Turned over the ", host.Said[^1]);
        model.DealText = "0";
        model.ApplyDealCommand.Execute(null);
        Assert.Equal("Game numbers go from 1 to 1,000,000.", host.Said[^1]);
        // The first visible tool button takes focus, and its name is spoken in the form "name,
        // button".
        window.Find<StackPanel>("ToolButtons").Children.OfType<Button>().First(button => button.IsVisible).Focus();
        Assert.Equal("New game, button", host.Said[^1]);
    });

    [Fact]
    public void TheRulesAndHomePageLinksOpenTheirPaths() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=klondike-3&deal=8");
        Assert.True(model.ShowSiteLinks);
        Assert.Equal("Klondike rules", model.RulesLinkText);
        model.OpenRulesCommand.Execute(null);
        model.OpenHomeCommand.Execute(null);
        // Rules opens the variant's family path, /klondike/ for klondike-3, and Home opens the
        // root, in that order.
        Assert.Equal(["/klondike/", "/"], host.Opened);
    });
}
