/*
 * Plays Mahjong through the MahjongBoard control and its session. It covers tapping matching free
 * tiles, the messages for covered, blocked and mismatched tiles, the Shuffle action on a stuck
 * saved game, cursor keys with spoken names, a plural announcement, a redone shuffle that removes
 * nothing, and one pixel of a painted tile. Face recomputes the layout from the board's own
 * viewport and print level and returns a tile's centre only when a hit test there finds that same
 * tile, so taps go only where they reach the tile meant. Places lists every place index of the
 * layout.
 */
using Albetia.App.Controls;
using Albetia.App.ViewModels;
using Albetia.Engine;
using Albetia.Engine.Mahjong;
using Albetia.Engine.Presentation;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.Runtime.InteropServices;

namespace Albetia.Tests;

/// <summary>Playing Mahjong on its board, by taps and by keys.</summary>
public class MahjongBoardTests
{
    static (Window Window, MahjongBoard Board, MainViewModel Model) Open(string query)
    {
        var model = Ui.Open(query);
        var window = Ui.Show(model);
        return (window, window.Find<MahjongBoard>("Mahjong"), model);
    }

    /// <summary>The middle of a tile's face when no other tile lies over it there.</summary>
    static Point? Face(MahjongBoard board, MahjongGame game, int place)
    {
        // The height is the viewport less one and never below zero, so the layout is asked for the
        // same space as on the card board.
        var layout = MahjongBoardLayout.Compute(game.Layout, board.ViewportWidth, Math.Max(0, board.ViewportHeight - 1), board.PrintLevel);
        var rect = layout.TileRect(game.Layout.Positions[place]);
        // Null when the hit test at the centre reports any other place, such as a tile lying over
        // this one.
        return layout.HitTest(game, rect.CenterX, rect.CenterY) == place ? new Point(rect.CenterX, rect.CenterY) : null;
    }

    static IEnumerable<int> Places(MahjongGame game) => Enumerable.Range(0, game.Layout.Count);

    [Fact]
    public void TwoFreeMatchingTilesTappedOnTheChosenLayoutGo() => Ui.Run(() =>
    {
        using var host = new Host();
        var (window, board, model) = Open("?game=mahjong-turtle&deal=3");
        // Choosing the pyramid in the games menu replaces the turtle the query opened, so the game
        // is read only after settling.
        model.Games.Single(choice => choice.Game.Id == "mahjong-pyramid").IsSelected = true;
        Ui.Settle();
        var game = model.MahjongSession.Game;
        Assert.Equal("mahjong-pyramid", game.Layout.Id);
        // Taps wait for the board-rendered mark, so the board has been drawn before points on it
        // are used.
        Ui.SettleUntil(() => host.Marks.Contains("board-rendered"));
        Assert.Contains("board-rendered", host.Marks);

        // The tile a must show its face and must have at least one free match that also shows its
        // face, so both taps can be aimed at real points.
        var a = Places(game).First(place => game.FreeMatches(place).Any(match => Face(board, game, match) is not null) && Face(board, game, place) is not null);
        var b = game.FreeMatches(a).First(match => Face(board, game, match) is not null);
        window.Tap(board, Face(board, game, a)!.Value);
        Assert.Equal(a, model.MahjongSession.Selected);
        window.Tap(board, Face(board, game, b)!.Value);
        // Both matched tiles leave the board and the selection clears.
        Assert.False(game.IsPresent(a) || game.IsPresent(b));
        Assert.Null(model.MahjongSession.Selected);
    });

    [Fact]
    public void ACoveredOrBlockedTileSaysWhyAndAMismatchPicksTheNewTile() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=mahjong-turtle&deal=3");
        var session = model.MahjongSession;
        var game = session.Game;
        // A tile that is not exposed is covered; one that is exposed but not free has tiles on
        // both sides. Each tap sets the status to the reason and selects nothing.
        session.Tap(Places(game).First(place => !game.IsExposed(place)));
        Assert.StartsWith("That tile has another tile on top of it.", model.StatusText);
        session.Tap(Places(game).First(place => game.IsExposed(place) && !game.IsFree(place)));
        Assert.StartsWith("That tile has tiles on both sides.", model.StatusText);
        Assert.Null(session.Selected);

        var first = Places(game).First(game.IsFree);
        // other is a free tile with a different face from first, so the two taps make a mismatch;
        // the status then names the newly picked tile in lower case.
        var other = Places(game).First(place => game.IsFree(place) && game[place] != game[first]);
        session.Tap(first);
        session.Tap(other);
        Assert.Equal(other, session.Selected);
        Assert.Equal($"Those two don't match, so the {game[other]!.Value.AccessibleName.ToLowerInvariant()} is picked instead.", model.StatusText);
    });

    [Fact]
    public void ShuffleIsOfferedOnceNoPairIsLeftAndMixesTheTiles() => Ui.Run(() =>
    {
        using var host = new Host();
        // Taking the first free pair each time, a game gets stuck before it is cleared.
        var stuck = Enumerable.Range(1, 200).Select(deal =>
        {
            var game = MahjongGame.Deal(MahjongLayouts.Pyramid, deal);
            // FirstOrDefault with -1 ends the loop once no place has a free match. Otherwise the
            // first such place is removed together with its first match, and a game left unwon
            // this way is stuck.
            while (Places(game).FirstOrDefault(place => game.FreeMatches(place).Any(), -1) is var a and >= 0)
                game.TryPlay(new MahjongRequest(MahjongAction.Remove, a, game.FreeMatches(a).First()));
            return game;
        }).First(game => !game.IsWon);
        // The stuck game's record is stored under its game key, so opening the same deal starts
        // from the stuck position.
        host.Store["game:mahjong-pyramid"] = MahjongRecord.Write(stuck);

        var model = Ui.Open($"?game=mahjong-pyramid&deal={stuck.Number}");
        Assert.Equal("Shuffle", model.ActionLabel);
        Assert.True(model.CanAct);
        model.ActCommand.Execute(null);
        Assert.Equal("The tiles are shuffled. Undo puts them back as they were.", model.StatusText);
        // Shuffling moves the remaining tiles but removes none, so the number of tiles left does
        // not change.
        Assert.Equal(stuck.TilesLeft, model.MahjongSession.Game.TilesLeft);
        // The stored record gains " S" at its end for the shuffle.
        Assert.Equal(MahjongRecord.Write(stuck) + " S", host.Store["game:mahjong-pyramid"]);
    });

    [Fact]
    public void ArrowKeysMoveTheCursorEnterTapsItsTileAndEscapeLetsGo() => Ui.Run(() =>
    {
        using var host = new Host();
        var (window, board, model) = Open("?game=mahjong-turtle&deal=3");
        var session = model.MahjongSession;
        // The first Right shows the cursor on a tile whose accessible name ends in ", free", and
        // that same name is spoken.
        window.Press(Key.Right);
        var name = AutomationProperties.GetName(board);
        Assert.EndsWith(", free", name);
        Assert.Contains(name, host.Said);
        window.Press(Key.Enter);
        Assert.NotNull(session.Selected);
        // While a tile is held, the board's name is the session's description of the selected
        // place.
        Assert.Equal(session.Describe(session.Selected!.Value), AutomationProperties.GetName(board));
        window.Press(Key.Escape);
        Assert.Null(session.Selected);
        // After Escape, Right moves the cursor on to a different tile.
        window.Press(Key.Right);
        Assert.NotEqual(name, AutomationProperties.GetName(board));
    });

    [Fact]
    public void APairIsSpokenInPluralAndARedoneShuffleRemovesNoTiles() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=mahjong-turtle&deal=3");
        var session = model.MahjongSession;
        var game = session.Game;
        // A circles tile is chosen so the line reads "Pair of <rank>s of circles taken."; the
        // turtle starts with 144 tiles, so one pair leaves 142.
        var a = Places(game).First(place => game[place]?.Suit == TileSuit.Circles && game.FreeMatches(place).Any());
        var rank = game[a]!.Value.Rank;
        session.Tap(a);
        session.Tap(game.FreeMatches(a).First());
        Assert.Contains($"Pair of {rank}s of circles taken. 142 tiles left.", host.Said);

        List<MahjongChange> changes = [];
        session.BoardChanged += (_, change) => changes.Add(change);
        // Every board change raised by the action, its undo and its redo is collected, and none of
        // them may list removed tiles.
        session.Act();
        session.Undo();
        session.Redo();
        Assert.All(changes, change => Assert.Empty(change.Removed));
    });

    [Fact]
    public void ATileSideRunsStraightDownItsRightEdge() => Ui.Run(() =>
    {
        // A 60-wide tile at (10,10) with a side of 8: the bevel is 4.8, so the side's right edge
        // stands at x 78 from y 22.8 down, and (76,26) lies on the side.
        using var bitmap = new RenderTargetBitmap(new PixelSize(100, 110));
        // The inner using closes the drawing context before CopyPixels reads the bitmap.
        using (var context = bitmap.CreateDrawingContext())
            TilePainter.DrawTile(context, new MahjongTile(TileSuit.Circles, 5), new Rect(10, 10, 60, 78), side: 8,
                labelSize: 12, MahjongPalette.Get(false), Brushes.White);
        var pixel = new byte[4];
        // The buffer is pinned so its address stays fixed while CopyPixels writes to it; a 4-byte
        // buffer and a 4-byte stride cover the single pixel.
        var pinned = GCHandle.Alloc(pixel, GCHandleType.Pinned);
        bitmap.CopyPixels(new PixelRect(76, 26, 1, 1), pinned.AddrOfPinnedObject(), 4, 4);
        pinned.Free();
        Assert.Equal(new byte[] { 0x9A, 0xC7, 0xD9, 0xFF }, pixel);
    });
}
