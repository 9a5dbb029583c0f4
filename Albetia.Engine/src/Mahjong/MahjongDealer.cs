/*
 * Deals a mahjong layout from a game number so that the deal can always be cleared. Deal seeds a
 * Pcg32 from the game number and the layout's stream, lets TilesFor choose the tiles, and passes
 * every place to Arrange. Arrange plays a clearing backwards: it keeps picking two places that are
 * free on the tiles still left and puts a matching pair there. Taking the pairs in the order they
 * were placed therefore clears the board. The game's shuffle also calls Arrange, with only the
 * places still holding tiles, and the game uses IsFree as its rule for freeness.
 */
using System;
using System.Collections.Generic;
using Albetia.Engine.Randomness;

namespace Albetia.Engine.Mahjong;

/// <summary>
/// Builds mahjong deals out of tiles. A layout says where every tile goes; an
/// arrangement puts a tile in every place, so that every one can be taken.
/// </summary>
public static class MahjongDealer
{
    public static MahjongTile[] Deal(MahjongLayout layout, int gameNumber)
        => Deal(layout, gameNumber, null);

    /// <summary>
    /// When history is given, it ends up holding the pairs of places in the order Arrange filled
    /// them, which is a sequence of moves that clears the deal.
    /// </summary>
    internal static MahjongTile[] Deal(
        MahjongLayout layout,
        int gameNumber,
        List<(int PlaceA, int PlaceB)>? history)
    {
        ArgumentNullException.ThrowIfNull(layout);
        var rng = new Pcg32((ulong)gameNumber, layout.Stream);

        // The tiles are fixed in count; which place they go to is not.
        int[] places = new int[layout.Count];
        for (int i = 0; i < places.Length; i++)
        {
            places[i] = i;
        }

        // Arrange returns null only after every attempt has died, and a deal must exist, so that
        // case becomes an exception here.
        return Arrange(layout, places, TilesFor(layout.Count, rng), rng, history)
            ?? throw new InvalidOperationException($"No deal found for {layout.Id} {gameNumber}.");
    }

    /// <summary>
    /// Gives up to four copies of each kind in turn, and wraps back to the first kind once every
    /// kind is used. With count 10 the first kind gets four copies, the second four and the third
    /// two. An even count keeps every group even, which Arrange needs for pairing.
    /// </summary>
    public static List<MahjongTile> TilesFor(int count, IRandomSource rng)
    {
        var kinds = new MahjongTile[MahjongTile.Kinds.Count];
        for (int i = 0; i < kinds.Length; i++)
        {
            kinds[i] = MahjongTile.Kinds[i];
        }

        if (count < 4 * kinds.Length)
        {
            // A layout with fewer tiles than a full set gets a random choice
            // of kinds.
            Shuffle.FisherYates(kinds.AsSpan(), rng);
        }

        var tiles = new List<MahjongTile>(count);
        int kind = 0;
        while (tiles.Count < count)
        {
            int copies = Math.Min(4, count - tiles.Count);
            for (int copy = 0; copy < copies; copy++)
            {
                tiles.Add(kinds[kind]);
            }

            kind = (kind + 1) % kinds.Length;
        }

        return tiles;
    }

    /// <summary>
    /// Puts the tiles pair by pair on places that are free at that point, so
    /// the result can be cleared. Returns null if no such arrangement is found.
    /// </summary>
    public static MahjongTile[]? Arrange(
        MahjongLayout layout,
        IReadOnlyList<int> usedPlaces,
        IReadOnlyList<MahjongTile> tiles,
        IRandomSource rng)
        => Arrange(layout, usedPlaces, tiles, rng, null);

    /// <summary>
    /// Makes up to 400 attempts, each starting from a board that holds every used place and taking
    /// the pairs in a freshly shuffled order. Places outside usedPlaces keep their default value in
    /// the returned array.
    /// </summary>
    internal static MahjongTile[]? Arrange(
        MahjongLayout layout,
        IReadOnlyList<int> usedPlaces,
        IReadOnlyList<MahjongTile> tiles,
        IRandomSource rng,
        List<(int PlaceA, int PlaceB)>? history)
    {
        if (usedPlaces.Count != tiles.Count)
        {
            throw new ArgumentException("There must be a tile for every place.");
        }

        var kinds = new List<MahjongTile>();
        var counts = new Dictionary<MahjongTile, int>();
        // Splits the tiles into pairs: four copies of a kind put that kind in kinds twice, and
        // three copies put it in once, leaving one copy unpaired.
        foreach (var tile in tiles)
        {
            // Every second copy of a tile completes a pair.
            counts[tile] = counts.GetValueOrDefault(tile) + 1;
            if (counts[tile] == 2)
            {
                kinds.Add(tile);
                counts[tile] = 0;
            }
        }

        if (kinds.Count * 2 != tiles.Count)
        {
            throw new ArgumentException("Every tile needs a matching partner.");
        }

        var matches = kinds.ToArray();
        var present = new bool[layout.Count];
        var free = new List<int>(usedPlaces.Count);

        for (int attempt = 0; attempt < 400; attempt++)
        {
            Array.Clear(present);
            foreach (int place in usedPlaces)
            {
                present[place] = true;
            }

            Shuffle.FisherYates(matches.AsSpan(), rng);
            history?.Clear();

            var arrangement = new MahjongTile[layout.Count];
            bool dead = false;

            foreach (var tile in matches)
            {
                free.Clear();
                foreach (int place in usedPlaces)
                {
                    // Both tests are needed because IsFree doesn't check that the place itself
                    // still holds a tile.
                    if (present[place] && IsFree(layout, present, place))
                    {
                        free.Add(place);
                    }
                }

                if (free.Count < 2)
                {
                    dead = true;
                    break;
                }

                int a = free[rng.NextInt(free.Count)];
                free.Remove(a);
                int b = free[rng.NextInt(free.Count)];

                arrangement[a] = tile;
                arrangement[b] = tile;
                history?.Add((a, b));
                // The next pair is chosen on the board without these two, so in play this pair is
                // taken before the next one, and both of its places were free at the same time.
                present[a] = false;
                present[b] = false;
            }

            if (!dead)
            {
                return arrangement;
            }
        }

        return null;
    }

    /// <summary>
    /// Free means nothing present on top, and no present neighbour on at least one side. A tile
    /// with neighbours on both sides is blocked even when nothing covers it.
    /// </summary>
    public static bool IsFree(MahjongLayout layout, bool[] present, int place)
    {
        foreach (int above in layout.Above(place))
        {
            if (present[above])
            {
                return false;
            }
        }

        if (!AnyPresent(layout.Left(place), present))
        {
            return true;
        }

        return !AnyPresent(layout.Right(place), present);
    }

    private static bool AnyPresent(IReadOnlyList<int> places, bool[] present)
    {
        foreach (int place in places)
        {
            if (present[place])
            {
                return true;
            }
        }

        return false;
    }
}
