/*
 * Holds one game of mahjong patience and changes it only through moves made of steps, each step
 * giving a place's tile before and after. TryPlay plans a move with TryPlan, passes its steps to
 * Apply and pushes it on the played list. Undo applies the last played move's inverse steps and
 * moves it to the undone list, and Redo does the reverse. A new move empties the undone list. A
 * shuffle request rearranges the remaining tiles through MahjongDealer.Arrange, with a generator
 * seeded from the game number and the count of moves played.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Mahjong;

/// <summary>
/// A and B are the two places of a pair request. They default to -1, which TryPlan rejects as out
/// of range, so a pair request must set both.
/// </summary>
public readonly record struct MahjongRequest(MahjongAction Action, int A = -1, int B = -1)
{
    public static MahjongRequest Shuffle => new(MahjongAction.Shuffle);

    public override string ToString() => Action == MahjongAction.Shuffle ? "shuffle" : $"{A}+{B}";
}

/// <summary>One tile changing places.</summary>
public sealed record MahjongStep(int Place, MahjongTile? Before, MahjongTile? After)
{
    public MahjongStep Inverse() => new(Place, After, Before);
}

public sealed class MahjongMove
{
    public MahjongMove(MahjongRequest request, IReadOnlyList<MahjongStep> steps)
    {
        Request = request;
        Steps = steps;
    }

    public MahjongRequest Request { get; }
    public IReadOnlyList<MahjongStep> Steps { get; }
    /// <summary>
    /// The steps are inverted in reverse order so that later steps are undone first, and a new
    /// array is built on each read.
    /// </summary>
    public IReadOnlyList<MahjongStep> InverseSteps
        => Steps.Reverse().Select(static step => step.Inverse()).ToArray();
}

/// <summary>
/// One game of mahjong patience: which tiles are still on the table, whether
/// a request is legal, and undo and redo of the moves made.
/// </summary>
public sealed partial class MahjongGame
{
    private readonly MahjongTile?[] _tiles;
    /// <summary>
    /// Whether each place still has a tile. Freeness checks and TilesLeft read this rather than
    /// _tiles.
    /// </summary>
    private readonly bool[] _present;
    private readonly List<MahjongMove> _played = new();
    private readonly List<MahjongMove> _undone = new();

    /// <summary>
    /// A null usedPlaces fills every place from arrangement; otherwise only the listed places get a
    /// tile.
    /// </summary>
    private MahjongGame(
        MahjongLayout layout,
        int number,
        MahjongTile[] arrangement,
        IReadOnlyCollection<int>? usedPlaces = null)
    {
        Layout = layout;
        Number = number;
        _tiles = new MahjongTile?[layout.Count];
        _present = new bool[layout.Count];

        for (int place = 0; place < layout.Count; place++)
        {
            if (usedPlaces is null || usedPlaces.Contains(place))
            {
                _tiles[place] = arrangement[place];
                _present[place] = true;
            }
        }
    }

    public MahjongLayout Layout { get; }
    public int Number { get; }

    public IReadOnlyList<MahjongMove> History => _played;
    public bool CanUndo => _played.Count > 0;
    public bool CanRedo => _undone.Count > 0;
    public int TilesLeft => _present.Count(static present => present);
    public bool IsWon => TilesLeft == 0;

    public static MahjongGame Deal(MahjongLayout layout, int gameNumber)
        => new(layout, gameNumber, MahjongDealer.Deal(layout, gameNumber));

    public MahjongTile? this[int place] => _tiles[place];
    public bool IsPresent(int place) => _present[place];

    /// <summary>Nothing on top of it. Only an exposed tile can be taken.</summary>
    public bool IsExposed(int place)
    {
        foreach (int above in Layout.Above(place))
        {
            if (_present[above])
            {
                return false;
            }
        }

        return _present[place];
    }

    /// <summary>Exposed, and clear to the left or the right.</summary>
    public bool IsFree(int place) => _present[place] && MahjongDealer.IsFree(Layout, _present, place);

    /// <summary>Why a tile can't be taken as it stands, or null if it can.</summary>
    public string? WhyNotFree(int place)
    {
        // The checks run from the most basic up, so a covered tile reports the tile on top even if
        // its sides are blocked as well.
        if (!_present[place])
        {
            return "That tile has been taken.";
        }

        if (!IsExposed(place))
        {
            return "That tile has another tile on top of it. Only tiles with nothing on top can be taken.";
        }

        return IsFree(place)
            ? null
            : "That tile has tiles on both sides. Only tiles with a free left or right side can be taken.";
    }

    /// <summary>Other free tiles that match the free tile at the given place.</summary>
    public IEnumerable<int> FreeMatches(int place)
    {
        // The method is lazy: nothing is checked until it is enumerated, and an empty or non-free
        // place yields nothing.
        var tile = _tiles[place];
        if (tile is null || !IsFree(place))
        {
            yield break;
        }

        for (int other = 0; other < Layout.Count; other++)
        {
            if (other != place && _tiles[other] == tile && IsFree(other))
            {
                yield return other;
            }
        }
    }

    /// <summary>
    /// How many pairs of matching free tiles can be taken right now.
    /// </summary>
    public int FreePairCount()
    {
        var shown = new Dictionary<MahjongTile, int>();
        for (int place = 0; place < Layout.Count; place++)
        {
            if (_tiles[place] is { } tile && IsFree(place))
            {
                shown[tile] = shown.GetValueOrDefault(tile) + 1;
            }
        }

        int pairs = 0;
        foreach (int copies in shown.Values)
        {
            // n free copies of one kind give n(n-1)/2 pairs: 2 copies give 1, 3 give 3 and 4 give
            // 6.
            pairs += copies * (copies - 1) / 2;
        }

        return pairs;
    }

    public bool HasMove => FreePairCount() > 0;

    public MahjongMove? TryPlay(MahjongRequest request) => TryPlay(request, out _);

    public MahjongMove? TryPlay(MahjongRequest request, out string? reason)
    {
        if (!TryPlan(request, out var steps, out reason))
        {
            return null;
        }

        var move = new MahjongMove(request, steps);
        // The steps are applied before the move is recorded. Clearing _undone afterwards means
        // redo is lost once a new move is made.
        Apply(move.Steps);
        _played.Add(move);
        _undone.Clear();
        return move;
    }

    public MahjongMove? Undo()
    {
        if (_played.Count == 0)
        {
            return null;
        }

        var move = _played[^1];
        _played.RemoveAt(_played.Count - 1);
        Apply(move.InverseSteps);
        _undone.Add(move);
        return move;
    }

    public MahjongMove? Redo()
    {
        if (_undone.Count == 0)
        {
            return null;
        }

        var move = _undone[^1];
        _undone.RemoveAt(_undone.Count - 1);
        Apply(move.Steps);
        _played.Add(move);
        return move;
    }

    private bool TryPlan(MahjongRequest request, out List<MahjongStep> steps, out string? reason)
    {
        steps = new List<MahjongStep>();
        reason = null;

        if (request.Action == MahjongAction.Shuffle)
        {
            return PlanShuffle(steps, out reason);
        }

        (_, int a, int b) = request;
        // Casting to uint folds the negative check into the upper bound: -1 becomes 4294967295,
        // which is never below Count.
        if ((uint)a >= (uint)Layout.Count || (uint)b >= (uint)Layout.Count || a == b)
        {
            reason = "Choose two different tiles.";
            return false;
        }

        // The first reason found wins: a's problem comes before b's, and a mismatch is reported
        // only when both tiles are free.
        reason = WhyNotFree(a) ?? WhyNotFree(b);
        if (reason is null && _tiles[a] != _tiles[b])
        {
            reason = "Those two tiles don't match.";
        }

        if (reason is not null)
        {
            return false;
        }

        // A taken tile is recorded as going from its tile to null, and Undo reverses that step.
        steps.Add(new MahjongStep(a, _tiles[a], null));
        steps.Add(new MahjongStep(b, _tiles[b], null));
        return true;
    }

    private bool PlanShuffle(List<MahjongStep> steps, out string? reason)
    {
        reason = null;

        var usedPlaces = new List<int>();
        var tiles = new List<MahjongTile>();
        for (int place = 0; place < Layout.Count; place++)
        {
            if (_tiles[place] is { } tile)
            {
                usedPlaces.Add(place);
                tiles.Add(tile);
            }
        }

        if (usedPlaces.Count == 0)
        {
            reason = "There are no tiles left to shuffle.";
            return false;
        }

        // Seeded from the game number and the moves made so far, so the same
        // game shuffles the same way at the same point.
        var rng = new Pcg32((ulong)Number, Layout.Stream + 1ul + (ulong)_played.Count);
        // The stream is offset from the deal's by one plus the moves played. A shuffle therefore
        // never reuses the deal's stream, and undoing back to the same count repeats the same
        // shuffle. Only the places still holding tiles are rearranged, and the result can again be
        // cleared pair by pair.
        var target = MahjongDealer.Arrange(Layout, usedPlaces, tiles, rng);
        if (target is null)
        {
            reason = "These tiles can't be shuffled into a game that can be finished. Undo takes back moves, so you can try another way.";
            return false;
        }

        // Places whose tile stays the same get no step, so undo and redo touch only the tiles that
        // moved.
        foreach (int place in usedPlaces)
        {
            var tile = target[place];
            if (_tiles[place] != tile)
            {
                steps.Add(new MahjongStep(place, _tiles[place], tile));
            }
        }

        return true;
    }
}
