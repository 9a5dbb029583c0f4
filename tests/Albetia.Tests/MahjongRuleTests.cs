/*
 * Exercises MahjongGame's rules directly on turtle deal 3: why a tile is not free, which removals
 * TryPlay refuses and the reasons it gives, how a shuffle keeps the tile count and undoes and
 * redoes one step at a time alongside removals, and how MahjongRecord writes and reads a game.
 * FreePair takes the lowest place with any free match together with that place's first match, so
 * each test makes the same opening move.
 */
using Albetia.Engine.Mahjong;

namespace Albetia.Tests;

/// <summary>The Mahjong rules the game rests on.</summary>
public class MahjongRuleTests
{
    static MahjongGame Turtle() => MahjongGame.Deal(MahjongLayouts.Turtle, 3);

    static (int A, int B) FreePair(MahjongGame game)
    {
        var a = Enumerable.Range(0, game.Layout.Count).First(place => game.FreeMatches(place).Any());
        return (a, game.FreeMatches(a).First());
    }

    [Fact]
    public void ATileIsFreeCoveredOrBlockedOnBothSides()
    {
        var game = Turtle();
        var places = Enumerable.Range(0, game.Layout.Count).ToList();
        // A free tile gives null from WhyNotFree, while covered and blocked tiles each get a
        // reason starting with their own sentence.
        var covered = places.First(place => !game.IsExposed(place));
        var blocked = places.First(place => game.IsExposed(place) && !game.IsFree(place));
        var free = places.First(game.IsFree);
        Assert.Null(game.WhyNotFree(free));
        Assert.StartsWith("That tile has another tile on top of it.", game.WhyNotFree(covered));
        Assert.StartsWith("That tile has tiles on both sides.", game.WhyNotFree(blocked));
    }

    [Fact]
    public void AMatchingFreePairIsTakenAndAMismatchOrATakenTileRefused()
    {
        var game = Turtle();
        var (a, b) = FreePair(game);
        var other = Enumerable.Range(0, game.Layout.Count).First(place => game.IsFree(place) && game[place] != game[a]);
        // On refusal the out overload returns null and puts the reason in whyNot.
        Assert.Null(game.TryPlay(new MahjongRequest(MahjongAction.Remove, a, other), out var whyNot));
        Assert.Equal("Those two tiles don't match.", whyNot);
        Assert.NotNull(game.TryPlay(new MahjongRequest(MahjongAction.Remove, a, b)));
        Assert.Equal(game.Layout.Count - 2, game.TilesLeft);
        // Playing the same pair again after it is taken is refused, because a is gone.
        Assert.Null(game.TryPlay(new MahjongRequest(MahjongAction.Remove, a, b), out whyNot));
        Assert.Equal("That tile has been taken.", whyNot);
    }

    [Fact]
    public void AShuffleMovesTheTilesLeftAndUndoRedoReplayIt()
    {
        var game = Turtle();
        var (a, b) = FreePair(game);
        game.TryPlay(new MahjongRequest(MahjongAction.Remove, a, b));
        var before = Enumerable.Range(0, game.Layout.Count).Select(place => game[place]).ToList();
        // The shuffle returns steps that each hold an After tile, and the number of tiles left
        // stays at Count - 2.
        var shuffle = game.TryPlay(MahjongRequest.Shuffle)!;
        Assert.NotEmpty(shuffle.Steps);
        Assert.All(shuffle.Steps, step => Assert.NotNull(step.After));
        Assert.Equal(game.Layout.Count - 2, game.TilesLeft);
        var after = Enumerable.Range(0, game.Layout.Count).Select(place => game[place]).ToList();

        // Undo goes back one play at a time: the first restores the order from before the shuffle,
        // the second restores the removed pair. Two redos then reapply both and give the shuffled
        // order again.
        game.Undo();
        Assert.Equal(before, Enumerable.Range(0, game.Layout.Count).Select(place => game[place]));
        game.Undo();
        Assert.Equal(game.Layout.Count, game.TilesLeft);
        game.Redo();
        game.Redo();
        Assert.Equal(after, Enumerable.Range(0, game.Layout.Count).Select(place => game[place]));
    }

    [Fact]
    public void ARecordReadsBackAsTheSameGame()
    {
        var game = Turtle();
        var (a, b) = FreePair(game);
        game.TryPlay(new MahjongRequest(MahjongAction.Remove, a, b));
        game.TryPlay(MahjongRequest.Shuffle);
        var record = MahjongRecord.Write(game);
        // After a leading 1, the record holds the layout id, the deal number, each removed pair as
        // a-b and S for a shuffle, in the order played.
        Assert.Equal($"1 mahjong-turtle 3 {a}-{b} S", record);
        var read = MahjongRecord.Read(record)!;
        // Reading the record back must give the same tile at every place.
        Assert.Equal(Enumerable.Range(0, game.Layout.Count).Select(place => game[place]),
            Enumerable.Range(0, read.Layout.Count).Select(place => read[place]));
        // A pair that names the same place twice makes Read return null.
        Assert.Null(MahjongRecord.Read($"1 mahjong-turtle 3 {a}-{a}"));
    }
}
