namespace Albetia.Engine.Mahjong;
/// <summary>The layouts offered to players. <c>Turtle</c> is the game's default.</summary>
public static class MahjongLayouts {
    /// <summary>Resolves a layout ID in any case; <see langword="null"/> if unknown.</summary>
    public static MahjongLayout? Find(string? id) {
        // Returns the first layout whose ID matches; a null ID never matches, and surrounding
        // spaces are ignored.
        foreach (var layout in All) {
            if (string.Equals(layout.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase)) {
                return layout;
            }
        }
        return null;
    }

    /// <summary>Collects the positions a design places. Rows and blocks are counted in
    /// whole tiles; single tiles are placed in half-tile steps.</summary>
    static List<TilePosition> Build(Action<Builder> design) {
        // Each layout runs its design once, while its static property is initialised.
        var builder = new Builder();
        design(builder);
        return builder.Positions;
    }

    sealed class Builder {
        public List<TilePosition> Positions { get; } = [];

        /// <summary>
        /// Converts whole-tile columns and rows to half-tile steps, so column 3 of row 2 becomes X
        /// 6, Y 4.
        /// </summary>
        public void Row(int level, int row, int from, int to) {
            for (var c = from; c <= to; c++) {
                Positions.Add(new TilePosition(2 * c, 2 * row, level));
            }
        }

        public void Block(int level, int from, int to, int first, int last) {
            for (var r = first; r <= last; r++) {
                Row(level, r, from, to);
            }
        }

        /// <summary>
        /// Takes raw half-tile coordinates, so odd values sit between the whole-tile grid.
        /// </summary>
        public void Tile(int col, int row, int level) => Positions.Add(new TilePosition(col, row, level));
    }

    /// <summary>The <c>Turtle</c>, the default: 144 tiles over five levels.</summary>
    public static MahjongLayout Turtle { get; } = new(
        "mahjong-turtle",
        "Mahjong (turtle)",
        0x4D4A_5455u,
        Build(b => {
            // Level 0 rows hold 12+8+10+12+12+10+8+12 = 84 tiles.
            b.Row(0, 0, 1, 12);
            b.Row(0, 1, 3, 10);
            b.Row(0, 2, 2, 11);
            b.Row(0, 3, 1, 12);
            b.Row(0, 4, 1, 12);
            b.Row(0, 5, 2, 11);
            b.Row(0, 6, 3, 10);
            b.Row(0, 7, 1, 12);
            // Y 7 sits halfway between rows 3 and 4. X 0 is left of column 1; X 26 and 28 are
            // columns 13 and 14, beyond the rows' right end. That brings level 0 to 87.
            b.Tile(0, 7, 0);
            b.Tile(26, 7, 0);
            b.Tile(28, 7, 0);

            // Gives 36 tiles on level 1, 16 on level 2 and 4 on level 3.
            b.Block(1, 4, 9, 1, 6);
            b.Block(2, 5, 8, 2, 5);
            b.Block(3, 6, 7, 3, 4);

            // X 13, Y 7 centres the top tile over the four level 3 tiles, making 144 in all.
            b.Tile(13, 7, 4);
        }));

    /// <summary>The game's second layout: 80 tiles in three levels.</summary>
    public static MahjongLayout Pyramid { get; } = new(
        "mahjong-pyramid",
        "Mahjong (pyramid)",
        0x4D4A_5059u,
        Build(b => {
            // Level 0 has 6 + 48 + 6 = 60 tiles. The top and bottom rows are two tiles narrower
            // than the block.
            b.Row(0, 0, 1, 6);
            b.Block(0, 0, 7, 1, 6);
            b.Row(0, 7, 1, 6);

            // Levels 1 and 2 add 16 and 4, for 80 in all.
            b.Block(1, 2, 5, 2, 5);

            b.Block(2, 3, 4, 3, 4);
        }));

    /// <summary>Every layout, Turtle first.</summary>
    public static IReadOnlyList<MahjongLayout> All { get; } = [Turtle, Pyramid];
}
