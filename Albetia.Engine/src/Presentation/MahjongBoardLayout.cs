using Albetia.Engine.Mahjong;

namespace Albetia.Engine.Presentation;

/// <summary>
/// How a Mahjong Solitaire layout maps to screen pixels: seat coordinates (half a tile width per x, half a tile height per y)
/// scaled, shifted up-left by `z` depth steps, and centered with a `0.2` tile-width margin. The tile fits the viewport both
/// ways where it can, is capped at 110px, and never gets so small that its label misses the print level's index size.
/// </summary>
public sealed class MahjongBoardLayout
{
    private MahjongBoardLayout(PrintLevel printLevel, double tileWidth, double originX, double originY, double contentWidth, double contentHeight)
    {
        PrintLevel = printLevel;
        TileWidth = tileWidth;
        OriginX = originX;
        OriginY = originY;
        ContentWidth = contentWidth;
        ContentHeight = contentHeight;
    }

    public PrintLevel PrintLevel { get; }

    public double TileWidth { get; }

    /// <summary>1.3 tile widths.</summary>
    public double TileHeight => TileWidth * 1.3;

    /// <summary>Offset per level, thirteen hundredths of a tile width.</summary>
    public double Depth => TileWidth * 0.13;

    public double OriginX { get; }

    public double OriginY { get; }

    /// <summary>Tile label size, six tenths of a tile width.</summary>
    public double LabelFontSize => 0.6 * TileWidth;

    public double TargetFontSize => PrintLevelSpec.For(PrintLevel).TargetIndexFontPx;

    /// <summary>Whether the tile label reaches the print level's target size.</summary>
    public bool MeetsTarget => LabelFontSize >= TargetFontSize - 0.01;

    /// <summary>The board's extent in pixels, at least the viewport.</summary>
    public double ContentWidth { get; }

    public double ContentHeight { get; }

    /// <summary>A tile's pixel rect: seat offset scaled, and shifted left-up by `z · depth`.</summary>
    public BoxRect TileRect(TilePosition position) =>
        new(OriginX + position.X / 2d * TileWidth - position.Z * Depth,
            OriginY + position.Y / 2d * TileHeight - position.Z * Depth,
            TileWidth,
            TileHeight);

    /// <summary>The present tile holding this point, later tiles in the layout first; removed tiles are skipped.</summary>
    public int? HitTest(MahjongGame game, double x, double y)
    {
        for (var i = game.Layout.Count - 1; i >= 0; i--)
        {
            if (!game.IsPresent(i))
            {
                continue;
            }

            var rect = TileRect(game.Layout.Positions[i]);
            // Hit area extends by one depth step to the right and bottom, which covers the tile's
            // drawn side.
            if (x >= rect.X && x < rect.Right + Depth && y >= rect.Y && y < rect.Bottom + Depth)
            {
                return i;
            }
        }

        return null;
    }

    /// <summary>The exposed tile whose center lies nearest the given direction from this tile's center.</summary>
    public int? Neighbor(MahjongGame game, int index, NavDirection direction)
    {
        var from = TileRect(game.Layout.Positions[index]);
        int? best = null;
        var bestScore = double.PositiveInfinity;
        for (var i = 0; i < game.Layout.Count; i++)
        {
            if (i == index || !game.IsExposed(i))
            {
                continue;
            }

            var rect = TileRect(game.Layout.Positions[i]);
            var dx = (rect.CenterX - from.CenterX) / TileWidth;
            var dy = (rect.CenterY - from.CenterY) / TileHeight;
            var along = direction switch
            {
                NavDirection.Left => (-dx, dy),
                NavDirection.Right => (dx, dy),
                NavDirection.Up => (-dy, dx),
                _ => (dy, dx),
            };

            // Unlike the pile version, the threshold here is measured in tile units, so tiles just
            // over a quarter tile ahead still count.
            if (along.Item1 < 0.25)
            {
                continue;
            }

            var score = along.Item1 + (2 * Math.Abs(along.Item2));
            if (score < bestScore)
            {
                bestScore = score;
                best = i;
            }
        }

        return best;
    }

    public static MahjongBoardLayout Compute(MahjongLayout layout, double viewportWidth, double viewportHeight, PrintLevel printLevel)
    {
        ArgumentNullException.ThrowIfNull(layout);
        if (viewportWidth <= 0 || double.IsNaN(viewportWidth) || double.IsInfinity(viewportWidth))
        {
            throw new ArgumentOutOfRangeException(nameof(viewportWidth), viewportWidth, "Viewport width must be finite and positive.");
        }

        var minX = double.MaxValue;
        var minY = double.MaxValue;
        var maxX = double.MinValue;
        var maxY = double.MinValue;
        foreach (var position in layout.Positions)
        {
            // Extents are in tile-width units, with height at 1.3 and depth at 0.13 per level.
            // These must stay in step with TileHeight and Depth.
            var left = (position.X / 2d) - (position.Z * 0.13);
            var top = (position.Y / 2d * 1.3) - (position.Z * 0.13);
            minX = Math.Min(minX, left);
            minY = Math.Min(minY, top);
            maxX = Math.Max(maxX, left + 1 + 0.13);
            maxY = Math.Max(maxY, top + 1.3 + 0.13);
        }

        const double pad = 0.2 * 2;
        var widthUnits = maxX - minX + pad;
        var heightUnits = maxY - minY + pad;
        // A non-positive or infinite height means the board scrolls vertically, so only the width
        // limits tile size.
        var heightLimited = viewportHeight > 0 && !double.IsInfinity(viewportHeight);
        var tileWidth = Math.Min(viewportWidth / widthUnits, heightLimited ? viewportHeight / heightUnits : double.PositiveInfinity);
        tileWidth = Math.Min(tileWidth, 110);
        // The minimum size is applied last, so the label target wins over both the fit and the
        // 110px cap. For example, a target of 32px needs a tile width of about 53.3.
        tileWidth = Math.Max(tileWidth, PrintLevelSpec.For(printLevel).TargetIndexFontPx / 0.6);

        var width = widthUnits * tileWidth;
        var height = heightUnits * tileWidth;
        // Centered when the board is narrower than the viewport. The offset then moves the
        // layout's minimum corner in by the 0.2 margin.
        var originX = Math.Max(0, (viewportWidth - width) / 2) + ((0.2 - minX) * tileWidth);
        var originY = (heightLimited ? Math.Max(0, (viewportHeight - height) / 2) : 0) + ((0.2 - minY) * tileWidth);
        return new(printLevel, tileWidth, originX, originY, Math.Max(viewportWidth, width), Math.Max(heightLimited ? viewportHeight : 0, height));
    }
}
