/*
 * Drives a Klondike game through the shown window by taps on the board and by key presses, then
 * checks the session's selection, move history, foundations, waste and status. FindDeal searches
 * deal numbers upward for one whose tableau tops hold an ace and also a legal column-to-column
 * move that avoids the ace's column, so both kinds of test can rely on both. Centre recomputes the
 * board layout from the board's own width, viewport height and print level, so a tap lands on a
 * pile's top card or on its empty slot. The finish test instead rebuilds the table by hand so only
 * three kings are left to play.
 */
using Albetia.App.Controls;
using Albetia.App.ViewModels;
using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Presentation;
using Albetia.Engine.Variants;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;

namespace Albetia.Tests;

/// <summary>Playing a card game on the card table, by taps and by keys.</summary>
public class CardTableTests
{
    /// <summary>A Klondike deal with an ace on top of one column and a card that fits on another column.</summary>
    static (int Deal, int Ace, int From, int To) FindDeal()
    {
        // The loop has no upper bound and only ends by returning, so it runs until some deal fits.
        for (var deal = 1; ; deal++)
        {
            var game = Game.Deal(Klondike.DrawOne, deal);
            // The null-forgiving Top! relies on each tableau column holding a card right after the
            // deal.
            var tops = game.State.Tableau.Select(pile => pile.Top!.Value.Card).ToList();
            // FindIndex gives -1 when no top card is an ace, and the ace >= 0 test below then
            // moves straight on to the next deal.
            var ace = tops.FindIndex(card => card.Rank == Rank.Ace);
            // Both ends of the move avoid the ace's column, so the ace is still on top for the
            // double tap later; seven columns are assumed.
            for (var from = 0; from < 7 && ace >= 0; from++)
                for (var to = 0; to < 7; to++)
                    if (from != ace && to != ace && game.IsLegal(new MoveRequest(PileId.Tableau(from), PileId.Tableau(to))))
                        return (deal, ace, from, to);
        }
    }

    static Point Centre(GameBoard board, CardSession session, PileId pile)
    {
        var game = session.Game;
        // The height is the viewport less one, never below zero, and width and print level are
        // read from the board, so the rectangles come from the same measurements the board
        // reports.
        var layout = BoardLayout.Compute(new BoardLayoutRequest(game.Variant, game.State, board.Bounds.Width,
            Math.Max(0, board.ViewportHeight - 1), board.PrintLevel, 2));
        var model = game.State[pile];
        // An empty pile is aimed at its slot; otherwise the aim is the last card, at index Count -
        // 1, which is the top card.
        var rect = model.IsEmpty ? layout[pile].Slot : layout.CardRect(model, model.Count - 1);
        return new Point(rect.CenterX, rect.CenterY);
    }

    [Fact]
    public void TapsPickUpPutDownSendATwiceTappedCardHomeAndTurnTheDeck() => Ui.Run(() =>
    {
        using var host = new Host();
        var (deal, ace, from, to) = FindDeal();
        var model = Ui.Open($"?game=klondike&deal={deal}");
        var window = Ui.Show(model);
        var board = window.Find<GameBoard>("Board");
        var session = model.CardSession;
        // Taps are sent only after the board-rendered mark, since before that the board's Bounds
        // may still be zero and the layout unusable.
        Ui.SettleUntil(() => host.Marks.Contains("board-rendered"));
        Assert.Contains("board-rendered", host.Marks);

        // The first tap selects the from column; the tap on the target completes the move, clears
        // the selection and adds exactly one history entry.
        window.Tap(board, Centre(board, session, PileId.Tableau(from)));
        Assert.Equal(PileId.Tableau(from), session.Selection?.Pile);
        window.Tap(board, Centre(board, session, PileId.Tableau(to)));
        Assert.Null(session.Selection);
        Assert.Single(session.Game.History);

        // The point is taken once and tapped twice: the first tap selects the ace, and the second
        // sends it home, so the foundations then hold one card in all.
        var acePoint = Centre(board, session, PileId.Tableau(ace));
        window.Tap(board, acePoint);
        window.Tap(board, acePoint);
        Assert.Equal(1, session.Game.State.Foundations.Sum(pile => pile.Count));

        // On a draw-one deal, tapping the stock turns exactly one card to the waste, and that turn
        // can be undone.
        window.Tap(board, Centre(board, session, PileId.Stock));
        Assert.Equal(1, session.Game.State.Waste!.Count);
        Assert.True(model.CanUndo);
    });

    [Fact]
    public void ArrowKeysMoveTheCursorEnterPicksUpAndPutsDownEscapePutsBack() => Ui.Run(() =>
    {
        using var host = new Host();
        var (deal, _, from, to) = FindDeal();
        var model = Ui.Open($"?game=klondike&deal={deal}");
        var window = Ui.Show(model);
        var board = window.Find<GameBoard>("Board");
        var session = model.CardSession;

        // The first key shows the cursor on the first column; Right walks along the columns.
        void GoTo(int column)
        {
            window.Press(Key.Left);
            // The comma in "Column n," keeps column 1 from also matching a name like "Column 10".
            // Down is pressed whenever the name does not start with "Column ".
            while (!AutomationProperties.GetName(board).StartsWith($"Column {column + 1},"))
                window.Press(AutomationProperties.GetName(board).StartsWith("Column ") ? Key.Right : Key.Down);
        }

        GoTo(from);
        window.Press(Key.Enter);
        Assert.Equal(PileId.Tableau(from), session.Selection?.Pile);
        // Escape puts the card back without a move, which the later Single check on history
        // confirms.
        window.Press(Key.Escape);
        Assert.Null(session.Selection);
        // The cursor has not moved since the Escape, so Enter picks up the from column again.
        window.Press(Key.Enter);
        GoTo(to);
        window.Press(Key.Enter);
        Assert.Single(session.Game.History);
        // The announcement ends with the one-based target, e.g. index 2 gives "to column 3.".
        Assert.Contains(host.Said, line => line.EndsWith($"to column {to + 1}."));
    });

    [Fact]
    public void FinishPlaysTheRestToTheFoundationsAndTheGameIsWon() => Ui.Run(async () =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=klondike&deal=5");
        var state = model.CardSession.Game.State;
        // After clearing, clubs, diamonds and spades reach the queen and hearts the king, so KC,
        // KD and KS alone on three columns are all that is left to play.
        Table.Clear(state);
        Table.FillFoundation(state, 0, Suit.Clubs, Rank.Queen);
        Table.FillFoundation(state, 1, Suit.Diamonds, Rank.Queen);
        Table.FillFoundation(state, 2, Suit.Hearts, Rank.King);
        Table.FillFoundation(state, 3, Suit.Spades, Rank.Queen);
        Table.Set(state, PileId.Tableau(0), "KC");
        Table.Set(state, PileId.Tableau(1), "KD");
        Table.Set(state, PileId.Tableau(2), "KS");
        // Picking up a card has the session look at the table again.
        model.CardSession.Tap(PileId.Tableau(0), 0);
        // Dropping the card just picked up leaves CanAct and the Finish label describing the
        // table, not a pending pick-up.
        model.CardSession.ClearSelection();
        Assert.True(model.CanAct);
        Assert.Equal("Finish", model.ActionLabel);

        model.ActCommand.Execute(null);
        // The win is not checked right after Execute; IsWon is polled up to 50 times with 50 ms
        // delays, about 2.5 seconds at most, giving the finishing moves time to play.
        for (var wait = 0; wait < 50 && !model.IsWon; wait++)
            await Task.Delay(50);
        Assert.True(model.IsWon);
        Assert.Equal("You won! Well done. Tap New game to play another.", model.StatusText);
    });
}
