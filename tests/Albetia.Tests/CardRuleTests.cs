/*
 * Tests the card rules of several variants against games built card by card, after clearing away
 * the variant's dealt cards. Table.Set lays cards by short name, the last one named on top, and a
 * leading # marks a face-down card. Each check calls TryMove, which returns a move or null, and
 * its out overload gives the refusal message that is asserted. Undo and redo, game records,
 * auto-finish and tap-to-move are checked the same way on small hand-made positions.
 */
using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.Engine.Variants;

namespace Albetia.Tests;

/// <summary>The card rules that the card games rest on.</summary>
public class CardRuleTests
{
    /// <summary>
    /// Deals game 1 only to get the variant's piles and rules, then clears them, so each test
    /// places just the cards it needs.
    /// </summary>
    static Game Empty(Variant variant)
    {
        var game = Game.Deal(variant, 1);
        Table.Clear(game.State);
        return game;
    }

    static readonly PileId T0 = PileId.Tableau(0), T1 = PileId.Tableau(1), T2 = PileId.Tableau(2);

    [Fact]
    public void EachBuildingRuleTakesAFittingCardAndRefusesAnother()
    {
        // Alternate colours (Klondike): a red nine on a black ten, not a red one.
        var klondike = Empty(Klondike.DrawOne);
        // With one card in each column, each move tests only the building rule, and column 0's ten
        // is the target.
        Table.Set(klondike.State, T0, "TS");
        Table.Set(klondike.State, T1, "9H");
        Table.Set(klondike.State, T2, "9C");
        Assert.NotNull(klondike.TryMove(new MoveRequest(T1, T0)));
        Assert.Null(klondike.TryMove(new MoveRequest(T2, T0), out var whyNot));
        Assert.Equal("That card does not fit there.", whyNot);

        // In suit (Seahaven Towers): only the nine of the ten's suit.
        var seahaven = Empty(CellGames.SeahavenTowers);
        Table.Set(seahaven.State, T0, "TS");
        Table.Set(seahaven.State, T1, "9H");
        Table.Set(seahaven.State, T2, "9S");
        // Seahaven builds in suit, so the red nine that Klondike took is refused here.
        Assert.Null(seahaven.TryMove(new MoveRequest(T1, T0)));
        Assert.NotNull(seahaven.TryMove(new MoveRequest(T2, T0)));
    }

    [Fact]
    public void OnlyAKingGoesIntoAnEmptyColumnWhereTheRulesSaySo()
    {
        var game = Empty(Klondike.DrawOne);
        Table.Set(game.State, T1, "QH");
        Table.Set(game.State, T2, "KC");
        // Column 0 is empty, so Klondike refuses the queen and takes only the king.
        Assert.Null(game.TryMove(new MoveRequest(T1, T0), out var whyNot));
        Assert.Equal("Only a king can go in an empty column.", whyNot);
        Assert.NotNull(game.TryMove(new MoveRequest(T2, T0)));

        var freeCell = Empty(FreeCell.Standard);
        Table.Set(freeCell.State, T1, "QH");
        Assert.NotNull(freeCell.TryMove(new MoveRequest(T1, T0)));
    }

    [Fact]
    public void FreeCellMovesNoLongerARunThanItsFreeCellsAndColumnsAllow()
    {
        var game = Empty(FreeCell.Standard);
        Table.Set(game.State, T0, "TS");
        // Filling columns 2 to 7 and all four cells leaves no free cell and no empty column, so
        // the two-card run 9H 8C cannot go onto the ten.
        Table.Set(game.State, T1, "9H", "8C");
        for (var column = 2; column < 8; column++)
            Table.Set(game.State, PileId.Tableau(column), "2H");
        for (var cell = 0; cell < 4; cell++)
            Table.Set(game.State, PileId.Cell(cell), "3H");
        Assert.Null(game.TryMove(new MoveRequest(T1, T0, 2), out var whyNot));
        Assert.Equal("Not enough free space to move that many cards.", whyNot);

        // Set with no cards empties cell 3; one free cell is then enough for the two-card run.
        Table.Set(game.State, PileId.Cell(3));
        Assert.NotNull(game.TryMove(new MoveRequest(T1, T0, 2)));
    }

    [Fact]
    public void SpiderSendsACompletedRunOfOneSuitToTheFoundation()
    {
        var game = Empty(Spider.OneSuit);
        // The face-down four sits under a run from king to two of spades; the ace from column 1
        // completes it.
        Table.Set(game.State, T0, "#4S", "KS", "QS", "JS", "TS", "9S", "8S", "7S", "6S", "5S", "4S", "3S", "2S");
        Table.Set(game.State, T1, "AS");
        Table.Set(game.State, T2, "AH");
        var move = game.TryMove(new MoveRequest(T1, T0));
        Assert.NotNull(move);
        // 13 is a whole suit from king to ace, moved off column 0 onto the first foundation.
        Assert.Equal(13, game.State.Foundations[0].Count);
        // The card left under the run is turned over.
        Assert.True(game.State[T0].Top!.Value.FaceUp);
        // A run broken by another suit is not picked up whole.
        Table.Set(game.State, T1, "3S", "2H");
        Table.Set(game.State, T2, "4S");
        // Column 2's four is spades, but the pair 3S 2H mixes suits, so the two-card move is
        // refused.
        Assert.Null(game.TryMove(new MoveRequest(T1, T2, 2)));
    }

    [Fact]
    public void TheDeckTurnsOverThenRecyclesAsOftenAsTheGameAllows()
    {
        var klondike = Empty(Klondike.DrawOne);
        // 3C is on top, so the first click turns it onto the waste and the second turns 2C.
        Table.Set(klondike.State, PileId.Stock, "#2C", "#3C");
        Assert.NotNull(klondike.TryMove(MoveRequest.ClickStock));
        Assert.Equal("3C", klondike.State.Waste!.Top!.Value.Card.ShortName);
        Assert.NotNull(klondike.TryMove(MoveRequest.ClickStock));
        // Empty stock: the waste goes back face down, in its first order.
        Assert.NotNull(klondike.TryMove(MoveRequest.ClickStock));
        Assert.Equal(1, klondike.State[GameCounter.StockRecycles]);
        Assert.Equal("3C", klondike.State.Stock!.Top!.Value.Card.ShortName);
        Assert.False(klondike.State.Stock!.Top!.Value.FaceUp);

        // Forty Thieves has an empty stock and a waste of one card, and allows no pass back
        // through it.
        var fortyThieves = Empty(FortyThieves.Standard);
        Table.Set(fortyThieves.State, PileId.Waste, "2C");
        Assert.Null(fortyThieves.TryMove(MoveRequest.ClickStock, out var whyNot));
        Assert.Equal("No more passes through the stock.", whyNot);
    }

    [Fact]
    public void AutoFinishPlaysEveryCardUpAndTheGameIsWon()
    {
        var game = Empty(Klondike.DrawOne);
        // Only the kings are left: the queens of three suits are up, so KD on top of column 0
        // plays first, then KC, then KS.
        Table.FillFoundation(game.State, 0, Suit.Clubs, Rank.Queen);
        Table.FillFoundation(game.State, 1, Suit.Diamonds, Rank.Queen);
        Table.FillFoundation(game.State, 2, Suit.Hearts, Rank.King);
        Table.FillFoundation(game.State, 3, Suit.Spades, Rank.Queen);
        Table.Set(game.State, T0, "KC", "KD");
        Table.Set(game.State, T1, "KS");
        Assert.True(AutoFinish.CanFinish(game.Variant, game.State));
        // NextMove returns null once nothing can be played, which ends the loop.
        while (AutoFinish.NextMove(game.Variant, game.State) is { } next)
            Assert.NotNull(game.TryMove(next));
        Assert.True(game.IsWon);

        // A face-down card in the way leaves nothing to finish.
        var blocked = Empty(Klondike.DrawOne);
        Table.FillFoundation(blocked.State, 0, Suit.Clubs, Rank.Queen);
        // KC can go up, but the face-down KD under it blocks the rest.
        Table.Set(blocked.State, T0, "#KD", "KC");
        Assert.False(AutoFinish.CanFinish(blocked.Variant, blocked.State));
    }

    [Fact]
    public void UndoAndRedoPutTheCardsBackAndForth()
    {
        var game = Game.Deal(Klondike.DrawOne, 42);
        var start = game.State.Describe();
        var move = game.TryMove(MoveRequest.ClickStock)!;
        var after = game.State.Describe();
        Assert.NotNull(game.Undo());
        Assert.Equal(start, game.State.Describe());
        Assert.NotNull(game.Redo());
        Assert.Equal(after, game.State.Describe());
        // After one undo and one redo there is nothing left to redo.
        Assert.Null(game.Redo());
        game.Undo();
        game.TryMove(MoveRequest.ClickStock);
        // A new move drops what could have been redone.
        Assert.False(game.CanRedo);
    }

    [Fact]
    public void AGameRecordReadsBackAsTheSameGame()
    {
        var game = Game.Deal(Klondike.DrawThree, 9);
        for (var i = 0; i < 5; i++)
            game.TryMove(MoveRequest.ClickStock);
        var record = GameRecord.Write(game);
        var read = GameRecord.Read(record)!;
        Assert.Equal(game.State.Describe(), read.State.Describe());
        // Writing the read game gives the same text, so reading and writing lose nothing for this
        // game.
        Assert.Equal(record, GameRecord.Write(read));
        // A move the game would refuse spoils the whole record.
        Assert.Null(GameRecord.Read("1 klondike-3 9 T1-F1"));
        Assert.Null(GameRecord.Read("1 nosuchgame 9"));
    }

    [Fact]
    public void TappingPicksUpPutsDownAndSendsATwiceTappedCardToTheBestPlace()
    {
        var game = Empty(Klondike.DrawOne);
        Table.Set(game.State, T0, "TS");
        Table.Set(game.State, T1, "9H");
        Table.Set(game.State, T2, "AC");
        // The first tap on the nine picks it up, and the tap on column 0 puts it on the ten.
        var picked = TapToMove.Tap(game, null, T1, 0);
        Assert.Equal(TapOutcome.Selected, picked.Outcome);
        Assert.Equal(TapOutcome.Moved, TapToMove.Tap(game, picked.Selection, T0, 0).Outcome);
        Assert.Equal(2, game.State[T0].Count);

        var ace = TapToMove.Tap(game, null, T2, 0);
        // Tapping the ace's own pile again, with it picked up, sends it to a foundation.
        TapToMove.Tap(game, ace.Selection, T2, 0);
        Assert.Equal(1, game.State.Foundations.Sum(pile => pile.Count));
    }
}
