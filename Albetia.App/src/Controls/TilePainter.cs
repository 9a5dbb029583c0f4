/*
 * Draws one mahjong tile on an Avalonia DrawingContext. DrawTile paints a slanted side band offset
 * down-right of the cell, then the rounded face over it, then an optional label at the top-left
 * and a suit picture. DrawPicture scales the shared 100×100 path geometries into a target rect and
 * chooses the shape from the tile's Suit and Rank. Colours come from the palette. The geometries
 * are parsed once and reused on every call.
 */
using System;
using Avalonia;
using Avalonia.Media;
using Albetia.Engine.Mahjong;

namespace Albetia.App.Controls;

/// <summary>
/// 牌面绘制：圆角牌面 + 右下投影 + 字/画。
/// 用 DrawingContext 直接画，配色由 MahjongPalette 给。
/// </summary>
public static class TilePainter
{
    // -------- 几何（SVG path，viewBox 0..100）--------

    private static readonly Geometry Circle = Geometry.Parse(
        "M50,6 A44,44 0 1 1 49.9,6 Z M50,22 A28,28 0 1 0 50.1,22 Z M50,38 A12,12 0 1 1 49.9,38 Z");

    /// <summary>
    /// Filled stick; DrawPicture adds the two white node lines at y 36 and 64 on top of it.
    /// </summary>
    private static readonly Geometry BambooStick = Geometry.Parse(
        "M30,8 Q50,0 70,8 L70,92 Q50,100 30,92 Z");

    /// <summary>
    /// Wan, Zhong and Fa are drawn as strokes with no fill, so their width comes from the pen in
    /// DrawPicture.
    /// </summary>
    private static readonly Geometry Wan = Geometry.Parse(
        "M10,22 L90,22 M46,22 C46,52 36,74 12,92 M40,48 L80,48 C80,70 78,84 64,92 L54,86");

    private static readonly Geometry Zhong = Geometry.Parse(
        "M22,30 L78,30 L78,68 L22,68 Z M50,6 L50,94");

    private static readonly Geometry Fa = Geometry.Parse(
        "M28,10 L20,32 M12,34 L88,34 M62,10 L70,22 M54,34 C52,58 38,78 14,92 M42,58 L78,58 C68,76 54,86 34,94 M46,66 C58,78 72,86 90,92");

    /// <summary>
    /// At rank 1 the arrow points right, reaching x 94; other ranks rotate it.
    /// </summary>
    private static readonly Geometry Arrow = Geometry.Parse(
        "M10,42 L60,42 L60,22 L94,50 L60,78 L60,58 L10,58 Z");

    /// <summary>画一张牌。</summary>
    /// <param name="side">侧面投影在 X/Y 两轴的偏移量，作用于已经算好的牌格矩形</param>
    /// <param name="labelSize">标签字号</param>
    public static void DrawTile(DrawingContext ctx, MahjongTile tile, Rect cell, double side,
                           double labelSize, MahjongPalette pal, IBrush face, IPen? edge = null)
    {
        var w = cell.Width;
        // cut is both the chamfer of the side band and the corner radius of the face; for example,
        // w = 50 gives 4.
        var cut = w * 0.08;

        // The border width is floored at 1 so very narrow tiles still show an edge.
        var sideBorder = new Pen(pal.SideEdge, Math.Max(1, w * 0.015));
        var sidePath = new StreamGeometry();
        using (var g = sidePath.Open())
        {
            // The polygon starts at the face's top-right corner, inset by cut, and steps
            // down-right by side. It then runs down the right edge and back along the bottom to
            // the bottom-left inset. With side = 0 it collapses onto the face's own edges.
            g.BeginFigure(new Point(cell.Right - cut, cell.Y), true);
            g.LineTo(new Point(cell.Right + side - cut, cell.Y + side));
            g.LineTo(new Point(cell.Right + side, cell.Y + side + cut));
            g.LineTo(new Point(cell.Right + side, cell.Bottom + side - cut));
            g.LineTo(new Point(cell.Right + side - cut, cell.Bottom + side));
            g.LineTo(new Point(cell.X + side, cell.Bottom + side));
            g.LineTo(new Point(cell.X + cut, cell.Bottom));
            g.EndFigure(true);
        }
        // The side band must be drawn before the face, so the face covers the part that overlaps
        // it.
        ctx.DrawGeometry(pal.Side, sideBorder, sidePath);

        // When no edge pen is given, the palette border is used, with a width proportional to the
        // tile width.
        ctx.DrawRectangle(face, edge ?? new Pen(pal.Border, Math.Max(1, w * pal.BorderRatio)), cell, cut, cut);

        var ink = pal.Ink(tile);
        var pad = w * 0.08;

        // A tile without a label takes the centred, larger picture path.
        var suitLabel = tile.Label;
        if (suitLabel != null)
        {
            var labelText = BoardText.Get(suitLabel, labelSize, ink, true);
            ctx.DrawText(labelText, new Point(cell.X + pad, cell.Y + pad * 0.4));

            // 几何放在右下角。
            const double pictureRatio = 0.62; // picture 占牌宽的比
            // The picture is 62% of the width, but shrunk to fit below the label. For example, w =
            // 60, h = 80 and labelSize = 16 give pad 4.8 and min(37.2, 58.4) = 37.2.
            var pictureSize = Math.Min(w * pictureRatio, cell.Height - (pad * 2) - labelSize * 0.75);
            // The picture is anchored at the bottom-right, with the same pad as margin.
            var pictureX = cell.Right - pad - pictureSize;
            var pictureY = cell.Bottom - pad - pictureSize;
            DrawPicture(ctx, tile, new Rect(pictureX, pictureY, pictureSize, pictureSize), ink);
        }
        else
        {
            // 无标签：几何居中，占单元格短边的 80%。
            var full = Math.Min(w, cell.Height) * 0.80;
            DrawPicture(ctx, tile,
                new Rect(cell.Center.X - full / 2, cell.Center.Y - full / 2, full, full), ink);
        }
    }

    /// <summary>把牌的几何缩进 rect（100×100 的 viewBox 等比缩放到 rect 尺寸）。</summary>
    private static void DrawPicture(DrawingContext ctx, MahjongTile tile, Rect rect, IBrush ink)
    {
        // Only the width sets the scale, so the picture stays square even if the rect is not.
        var s = rect.Width / 100;
        // A width of 11 is in viewBox units; the transform scales it along with the shapes.
        var stroke = new Pen(ink, 11, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
        // Scaling happens before translating, so viewBox point (100,100) lands on the rect's
        // bottom-right corner.
        using (ctx.PushTransform(Matrix.CreateScale(s, s) * Matrix.CreateTranslation(rect.X, rect.Y)))
        {
            switch (tile.Suit)
            {
                case TileSuit.Circles: // 筒：几个同心环
                    ctx.DrawGeometry(ink, null, Circle);
                    return;

                case TileSuit.Bamboo: // 条：一根竹棍 + 两道节
                    ctx.DrawGeometry(ink, null, BambooStick);
                    var node = new Pen(Brushes.White, 5);
                    ctx.DrawLine(node, new Point(28, 36), new Point(72, 36));
                    ctx.DrawLine(node, new Point(28, 64), new Point(72, 64));
                    return;

                case TileSuit.Characters: // 万：横划 / 捺 / 竖钩
                    ctx.DrawGeometry(null, stroke, Wan);
                    return;

                case TileSuit.Wind: // 风：箭头绕中心按 Rank 转 90° 的倍数
                    // The arrow rotates about (50,50), nested inside the outer transform. Rank 1
                    // gives 0°, rank 2 gives 90° (pointing down in y-down coordinates), and rank 3
                    // gives 180°.
                    using (ctx.PushTransform(Matrix.CreateTranslation(-50, -50)
                        * Matrix.CreateRotation(Math.PI / 2 * (tile.Rank - 1))
                        * Matrix.CreateTranslation(50, 50)))
                    {
                        ctx.DrawGeometry(ink, null, Arrow);
                    }
                    return;

                case TileSuit.Dragon:
                    // Rank 1 draws Zhong, rank 2 draws Fa, and any other rank falls through to the
                    // white-board frame.
                    if (tile.Rank == 1)
                    {
                        ctx.DrawGeometry(null, stroke, Zhong);   // 中：方框 + 中竖
                    }
                    else if (tile.Rank == 2)
                    {
                        ctx.DrawGeometry(null,                   // 发
                            new Pen(ink, 9, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round), Fa);
                    }
                    else
                    {
                        // 白板：方框 + 框内小方
                        ctx.DrawRectangle(null, new Pen(ink, 8), new Rect(16, 8, 68, 84), 6, 6);
                        ctx.DrawRectangle(null, new Pen(ink, 4), new Rect(30, 22, 40, 56), 3, 3);
                    }
                    return;

                case TileSuit.Flower: // 花：四瓣 + 白心
                    // Four petals of radius 19 sit at the top, right, bottom and left, overlapping
                    // at the middle.
                    foreach (var (x, y) in new[] { (50.0, 26.0), (74.0, 50.0), (50.0, 74.0), (26.0, 50.0) })
                    {
                        ctx.DrawEllipse(ink, null, new Point(x, y), 19, 19);
                    }
                    // The white centre is drawn last so it covers where the petals overlap.
                    ctx.DrawEllipse(Brushes.White, new Pen(ink, 6), new Point(50, 50), 13, 13);
                    return;

                default: // 其他：圆心 + 八道光芒
                    ctx.DrawEllipse(ink, null, new Point(50, 50), 22, 22);
                    var ray = new Pen(ink, 8, lineCap: PenLineCap.Round);
                    // Eight rays, 45° apart, run from radius 32 to 45, leaving a gap outside the
                    // 22-radius disc.
                    for (var i = 0; i < 8; i++)
                    {
                        var a = i * Math.PI / 4;
                        ctx.DrawLine(ray,
                            new Point(50 + 32 * Math.Cos(a), 50 + 32 * Math.Sin(a)),
                            new Point(50 + 45 * Math.Cos(a), 50 + 45 * Math.Sin(a)));
                    }
                    return;
            }
        }
    }
}
