/*
 * Turns a list of tile positions into numbered places and gives each place the lists of places
 * above it and beside it on the left and right. Positions are sorted by layer, then row, then
 * column, so place numbers don't depend on the input order. Coordinates count half-tile steps: a
 * tile spans two units each way, so side neighbours sit exactly two apart in X and at most one
 * apart in Y. The constructor compares every ordered pair of positions and rejects an odd count or
 * two tiles that overlap on one layer.
 */
using System;
using System.Collections.Generic;

namespace Albetia.Engine.Mahjong;

/// <summary>
/// A mahjong layout: the places tiles go, and for each place which places lie
/// above it, to its left and to its right.
/// </summary>
public sealed class MahjongLayout
{
    private readonly TilePosition[] _positions;
    private readonly int[][] _above;
    private readonly int[][] _below;
    private readonly int[][] _left;
    private readonly int[][] _right;

    public MahjongLayout(string id, string name, ulong stream, IEnumerable<TilePosition> positions)
    {
        Id = id;
        Name = name;
        Stream = stream;

        var list = new List<TilePosition>(positions);
        list.Sort((a, b) => (a.Z, a.Y, a.X).CompareTo((b.Z, b.Y, b.X)));
        _positions = list.ToArray();

        if (_positions.Length % 2 != 0)
        {
            throw new ArgumentException("A layout needs an even number of tiles.", nameof(positions));
        }

        int count = _positions.Length;
        var above = new List<int>[count];
        var below = new List<int>[count];
        var left = new List<int>[count];
        var right = new List<int>[count];
        for (int i = 0; i < count; i++)
        {
            above[i] = new List<int>();
            below[i] = new List<int>();
            left[i] = new List<int>();
            right[i] = new List<int>();
        }

        for (int a = 0; a < count; a++)
        {
            var pa = _positions[a];
            for (int b = 0; b < count; b++)
            {
                var pb = _positions[b];
                if (a == b)
                {
                    continue;
                }

                // Overlap is tested only against higher layers; a lower tile makes the link when
                // the loop reaches it as a.
                if (pb.Z > pa.Z && pb.Overlaps(pa))
                {
                    above[a].Add(b);
                    below[b].Add(a);
                }
                else if (pb.Z == pa.Z && Math.Abs(pb.Y - pa.Y) < 2)
                {
                    // Example: with pa at X=4, a tile at X=2 is its left neighbour and one at X=6
                    // its right. A tile at X=3 or X=5 overlaps and throws, and one at X=1 or X=7
                    // is no neighbour at all.
                    if (pb.X == pa.X - 2)
                    {
                        left[a].Add(b);
                    }
                    else if (pb.X == pa.X + 2)
                    {
                        right[a].Add(b);
                    }
                    else if (Math.Abs(pb.X - pa.X) < 2)
                    {
                        throw new ArgumentException($"Tiles at {pa} and {pb} overlap.", nameof(positions));
                    }
                }
            }
        }

        _above = Array.ConvertAll(above, static list => list.ToArray());
        _below = Array.ConvertAll(below, static list => list.ToArray());
        _left = Array.ConvertAll(left, static list => list.ToArray());
        _right = Array.ConvertAll(right, static list => list.ToArray());

        foreach (var position in _positions)
        {
            // A tile at X=10 reaches X=12, so Width is the far edge of the furthest tile, and
            // Layers counts Z from zero.
            Width = Math.Max(Width, position.X + 2);
            Height = Math.Max(Height, position.Y + 2);
            Layers = Math.Max(Layers, position.Z + 1);
        }
    }

    public string Id { get; }
    public string Name { get; }

    /// <summary>
    /// The random stream this layout deals from, so one game number names a
    /// different deal in each layout.
    /// </summary>
    public ulong Stream { get; }
    public IReadOnlyList<TilePosition> Positions => _positions;
    public int Count => _positions.Length;

    /// <summary>In half-tile steps.</summary>
    public int Width { get; }
    public int Height { get; }
    public int Layers { get; }

    public IReadOnlyList<int> Above(int place) => _above[place];
    public IReadOnlyList<int> Left(int place) => _left[place];
    public IReadOnlyList<int> Right(int place) => _right[place];

    public override string ToString() => Id;
}
