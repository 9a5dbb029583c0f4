/*
 * Computes the pixel geometry of a card-solitaire board. Compute first sizes the tableau through
 * TableauLayout against the variant's deal shape. When that misses the target, it may split the
 * columns into two rows, and then it places the stock, waste, cells and foundations in a top strip
 * and stacks the tableau rows below. The result keeps one PileLayout per pile, which CardRect,
 * HitTest and Neighbor read to turn card indexes into rects, points into piles and direction keys
 * into piles. Deal shapes are measured once per variant id and shared by every layout through a
 * static concurrent cache.
 */
using System.Collections.Concurrent;
using Albetia.Engine.Play;

namespace Albetia.Engine.Presentation;

/// <summary>
/// The whole board for one variant at one viewport size: the tableau columns and the row of piles above them.
/// </summary>
public sealed class BoardLayout
{
    /// <summary>
    /// Shared by all layouts and threads; keyed by variant id, so each variant is dealt only once
    /// to measure its tallest column.
    /// </summary>
    private static readonly ConcurrentDictionary<string, (int FaceUpCount, int FaceDownCount)> DealShapes = new();

    private readonly Dictionary<PileId, PileLayout> _piles;
    private readonly int _tableauPerRow;
    private readonly double _topRowHeight;

    private BoardLayout(
        TableauLayout tableau,
        int tableauRows,
        int tableauPerRow,
        double topRowHeight,
        Dictionary<PileId, PileLayout> piles,
        double contentWidth,
        double contentHeight)
    {
        Cards = tableau;
        TableauRows = tableauRows;
        _tableauPerRow = tableauPerRow;
        _topRowHeight = topRowHeight;
        _piles = piles;
        ContentWidth = contentWidth;
        ContentHeight = contentHeight;
    }

    public TableauLayout Cards { get; }

    public double CardWidth => Cards.CardWidth;

    /// <summary>How many rows the tableau columns occupy (1, or 2 when splitting them grows the card index noticeably).</summary>
    public int TableauRows { get; }

    public double ContentWidth { get; }

    public double ContentHeight { get; }

    public IEnumerable<PileLayout> Piles => _piles.Values;

    public PileLayout this[PileId id] => _piles[id];

    public static BoardLayout Compute(BoardLayoutRequest request)
    {
        var variant = request.Variant ?? throw new ArgumentNullException(nameof(request), "A variant is required.");
        var state = request.State ?? throw new ArgumentNullException(nameof(request), "A table is required.");
        var columns = variant.TableauCount;

        // Size against the deal's shape, with room for a few more face-up cards on the tallest column.
        var shape = DealShape(variant);
        // This one-row sizing passes the real viewport height and an infinite final argument,
        // unlike the two-row attempt below, which fills that slot with a height-derived cap.
        var sizing = new TableauLayoutRequest(
            request.ViewportWidth,
            request.ViewportHeight,
            columns,
            shape.FaceUpCount + 4,
            shape.FaceDownCount,
            request.PrintLevel,
            true,
            double.PositiveInfinity);
        var tableau = TableauLayout.Compute(sizing);
        var rows = 1;
        if (!tableau.MeetsTarget && request.MaxTableauRows > 1 &&
            columns > 1)
        {
            // The deal misses the target in one row; try the columns in two rows, capped so the board fits the viewport height.
            var perRow = (columns + 1) / 2;
            // Filling the height only happens when a finite, positive viewport height was given;
            // otherwise no cap and no overflow correction apply.
            var filling = request.ViewportHeight is > 0 and not double.PositiveInfinity;
            // This trial sizing passes height 0 and drops the +4 headroom; it only supplies a card
            // width whose two-row board height can be measured.
            var twoRowSizing = TableauLayout.Compute(new TableauLayoutRequest(
                request.ViewportWidth,
                0,
                perRow,
                shape.FaceUpCount,
                shape.FaceDownCount,
                request.PrintLevel,
                true,
                double.PositiveInfinity));
            // Scales the trial width by viewport height over measured height; for example, width
            // 100 and a measured height of 1200 in a 900px viewport give a cap of 75.
            var filledCap = filling
                ? twoRowSizing.CardWidth * request.ViewportHeight / TwoRowHeight(variant, state, twoRowSizing, perRow, shape)
                : double.PositiveInfinity;
            var twoRow = TableauLayout.Compute(new TableauLayoutRequest(
                request.ViewportWidth,
                0,
                perRow,
                shape.FaceUpCount,
                shape.FaceDownCount,
                request.PrintLevel,
                true,
                filledCap));
            // Two rows are adopted only for a clear gain: with a 20px one-row index the two-row
            // index must exceed 21px, otherwise the one-row layout stays.
            if (twoRow.IndexFontSize > tableau.IndexFontSize * 1.05)
            {
                var overflow = filling ? TwoRowHeight(variant, state, twoRow, perRow, shape) - request.ViewportHeight : 0;
                if (overflow > 0.5)
                {
                    // Still taller than the viewport: flatten the card just enough to take the overflow back.
                    var aspect = twoRow.CardAspectRatio - overflow / (2 * twoRow.CardWidth);
                    twoRow = twoRow with { CardAspectRatio = Math.Max(1, aspect) };
                }

                tableau = twoRow;
                rows = 2;
            }
        }

        // This is the ceiling of columns over rows, so it equals columns when rows is 1.
        var columnsPerRow = (columns + rows - 1) / rows;
        var cardWidth = tableau.CardWidth;
        var cardHeight = tableau.CardHeight;
        var piles = new Dictionary<PileId, PileLayout>();

        // The stock / waste, cells and foundations sit above the tableau, one slot per tableau column.
        var topGroups = TopGroups(variant, state, columnsPerRow);
        var topY = tableau.TopRowY;
        var placements = PlaceGroups(topGroups, columnsPerRow);
        var topRows = 0;
        // PlaceGroups reports each group's starting column and strip row, and the number of strip
        // rows is one more than the highest row index.
        foreach (var (_, _, topRow) in placements)
        {
            topRows = Math.Max(topRows, topRow + 1);
        }

        // With more than one row anywhere, the top piles shrink to a short strip.
        var stacked = rows > 1 || topRows > 1;
        // In stacked mode a top slot is only as tall as one face-up plus one face-down fan offset,
        // not a full card.
        var topHeight = stacked
            ? tableau.FanOffset + tableau.FaceDownFanOffset
            : cardHeight;
        var placed = 0;
        foreach (var (groups, column, topRow) in placements)
        {
            // Strip rows are separated by 0.06 card widths.
            var y = topY + topRow * (topHeight + 0.06 * cardWidth);
            var at = column;
            foreach (var (id, span) in groups)
            {
                // The at variable is a column index within the row, so ColumnX maps it to the same
                // x as the tableau column below.
                var slot = new BoxRect(tableau.ColumnX(at), y, cardWidth, topHeight);

                // A wide foundation block spreads every foundation evenly across the columns it spans.
                if (id.Kind == PileKind.Foundation && span > 1)
                {
                    var foundationCount = state.Foundations.Count;
                    // The spacing spreads the foundations from the first to the last spanned
                    // column; for example, 8 foundations over span 4 space by a seventh of that
                    // distance. Math.Max avoids a zero divisor when there is one foundation.
                    var spacing = (tableau.ColumnX(at + span - 1) - tableau.ColumnX(at)) / Math.Max(1, foundationCount - 1);
                    for (var i = 0; i < foundationCount; i++)
                    {
                        // Every foundation gets its own layout, but only the first is marked as an
                        // anchor.
                        var pileId = PileId.Foundation(i);
                        piles[pileId] = new PileLayout(
                            pileId,
                            slot with { X = slot.X + i * spacing },
                            Fan.None,
                            FanLimit: 1,
                            FanStep: 0,
                            HitBottom: slot.Bottom,
                            Anchors: i == 0);
                    }
                }
                else if (id.Kind == PileKind.Waste && span > 1)
                {
                    // The fan limit is at least 2 so the step divisor is never zero; with draw 3
                    // over a span of 2, the step is half the distance between the two columns.
                    var fanLimit = Math.Max(2, variant.DrawCount);
                    var step = (tableau.ColumnX(at + span - 1) - tableau.ColumnX(at)) / (fanLimit - 1);

                    piles[id] = new PileLayout(
                        id,
                        slot,
                        Fan.Right,
                        FanLimit: fanLimit,
                        FanStep: step,
                        HitBottom: slot.Bottom,
                        Anchors: true);
                }
                else
                {
                    piles[id] = new PileLayout(
                        id,
                        slot,
                        Fan.None,
                        FanLimit: 1,
                        FanStep: 0,
                        HitBottom: slot.Bottom,
                        Anchors: true);
                }

                // The next pile in the group starts after the columns this one spans.
                at += span;
            }

            placed = Math.Max(placed, topRow + 1);
        }

        // When stacked, the tableau starts below the strip: the placed strip heights, the
        // 0.06-width gaps between them, and a 0.2-width gap.
        var tableauY = !stacked
            ? tableau.TableauY
            : topY + placed * topHeight + (placed - 1) * 0.06 * cardWidth + 0.2 * cardWidth;

        // Each tableau row is as tall as its tallest column, but never shorter than the deal's shape.
        var columnExtent = ColumnExtent(tableau, shape.FaceUpCount, shape.FaceDownCount);
        var rowY = tableauY;
        for (var row = 0; row < rows; row++)
        {
            var first = row * columnsPerRow;
            var last = Math.Min(columns, first + columnsPerRow);
            var extent = columnExtent;
            for (var c = first; c < last; c++)
            {
                // The live column can be taller than the deal shape, so the row grows to fit it.
                extent = Math.Max(extent, ColumnExtent(tableau, state.Tableau[c]));
            }

            var rowBottom = rowY + extent;
            // Only the last row's hit area runs to infinity, so clicks anywhere below it reach its
            // columns; earlier rows stop at the gap before the next row.
            var hitBottom = row == rows - 1 ? double.PositiveInfinity : rowBottom + 0.2 * cardWidth;
            for (var c = first; c < last; c++)
            {
                var pileId = PileId.Tableau(c);
                piles[pileId] = new PileLayout(
                    pileId,
                    new BoxRect(tableau.ColumnX(c - first), rowY, cardWidth, cardHeight),
                    Fan.Down,
                    FanLimit: int.MaxValue,
                    FanStep: 0,
                    HitBottom: hitBottom,
                    Anchors: true);
            }

            // Rows are separated by 0.2 card widths.
            rowY = rowBottom + 0.2 * cardWidth;
        }

        // Removes the final row gap and adds a 0.1-width bottom margin.
        var height = rowY - 0.2 * cardWidth + 0.1 * cardWidth;
        var width = Math.Max(request.ViewportWidth, tableau.ContentWidth);
        return new BoardLayout(tableau, rows, columnsPerRow, topHeight, piles, width, height);
    }

    /// <summary>The rect of the card at <paramref name="index"/> in the pile, following the pile's fan.</summary>
    public BoxRect CardRect(Pile pile, int index)
    {
        // The dictionary indexer throws if the pile has no layout.
        var layout = _piles[pile.Id];
        switch (layout.Fan)
        {
            case Fan.Down:
                var y = layout.Slot.Y;
                // The card's y is the sum of the offsets of the cards before it, face-up and
                // face-down cards using different offsets; indexes past the pile's end stop at its
                // count.
                for (var i = 0; i < index && i < pile.Count; i++)
                {
                    y += pile[i].FaceUp ? Cards.FanOffset : Cards.FaceDownFanOffset;
                }

                return layout.Slot with { Y = y };
            case Fan.Right:
                // Only the top FanLimit cards fan out, and older ones share position 0; for
                // example, with 5 cards and a limit of 3, index 4 sits at position 2 and index 1
                // at position 0.
                var shown = Math.Min(layout.FanLimit, pile.Count);
                var position = Math.Max(0, index - (pile.Count - shown));
                return layout.Slot with { X = layout.Slot.X + position * layout.FanStep };
            default:
                return layout.Slot;
        }
    }

    /// <summary>The card (topmost first) or empty pile under this point; below a down-fanned column counts as its last card.</summary>
    public PileHit? HitTest(GameState state, double x, double y)
    {
        // Piles are tried in dictionary order and the first hit wins; within a pile, higher
        // indexes are checked first so the card drawn on top is picked.
        foreach (var layout in _piles.Values)
        {
            var pile = state[layout.Id];
            for (var i = pile.Count - 1; i >= 0; i--)
            {
                if (CardRect(pile, i).Contains(x, y))
                {
                    return new PileHit(layout.Id, i);
                }
            }

            // Index -1 marks an empty pile's slot.
            if (pile.IsEmpty && layout.Slot.Contains(x, y))
            {
                return new PileHit(layout.Id, -1);
            }

            // This also catches points between a fanned column's last card and its HitBottom; on
            // an empty column it yields -1 as well.
            if (layout.Fan == Fan.Down &&
                x >= layout.Slot.X && x < layout.Slot.Right &&
                y >= layout.Slot.Y && y < layout.HitBottom)
            {
                return new PileHit(layout.Id, pile.Count - 1);
            }
        }

        return null;
    }

    /// <summary>The pile whose slot center lies nearest the given direction, off-axis distance counting double.</summary>
    public PileId? Neighbor(PileId id, NavDirection direction)
    {
        var from = _piles[id].Slot;
        PileId? best = null;
        var bestScore = double.PositiveInfinity;
        foreach (var layout in _piles.Values)
        {
            if (layout.Id == id)
            {
                continue;
            }

            var dx = layout.Slot.CenterX - from.CenterX;
            var dy = layout.Slot.CenterY - from.CenterY;
            // Each candidate is rotated into (distance ahead, sideways offset); the default arm
            // handles Down.
            var along = direction switch
            {
                NavDirection.Left => (-dx, dy),
                NavDirection.Right => (dx, dy),
                NavDirection.Up => (-dy, dx),
                _ => (dy, dx),
            };

            // Candidates less than one pixel ahead are ignored, which also drops piles level with
            // the current one.
            if (along.Item1 < 1)
            {
                continue;
            }

            // For example, 100px ahead and 30px aside scores 160, so a pile 150px straight ahead
            // wins.
            var score = along.Item1 + (2 * Math.Abs(along.Item2));
            if (score < bestScore)
            {
                bestScore = score;
                best = layout.Id;
            }
        }

        return best;
    }

    /// <summary>The face-up and face-down counts of the deal's tallest tableau column, cached per variant.</summary>
    public static (int FaceUpCount, int FaceDownCount) DealShape(Variant variant) =>
        DealShapes.GetOrAdd(variant.Id, _ =>
        {
            var dealt = variant.Deal(variant, 1);
            // Starting at one face-up card means only columns with two or more cards can replace
            // the default; the strict comparison keeps the first of equally tall columns.
            var faceUp = 1;
            var faceDown = 0;
            foreach (var pile in dealt.Tableau)
            {
                if (pile.Count > faceUp + faceDown)
                {
                    faceUp = Math.Max(1, pile.FaceUpCount);
                    faceDown = pile.Count - pile.FaceUpCount;
                }
            }

            return (faceUp, faceDown);
        });

    /// <summary>
    /// Sums the vertical stack of a two-row board at the given sizing: a 0.1-width top margin, the
    /// strip rows and their 0.06-width gaps, a 0.2-width gap, two deal-shape column extents
    /// separated by 0.2, and a 0.1-width bottom margin.
    /// </summary>
    private static double TwoRowHeight(
        Variant variant,
        GameState state,
        TableauLayout tableau,
        int perRow,
        (int FaceUpCount, int FaceDownCount) shape)
    {
        var topRows = 0;
        foreach (var (_, _, topRow) in PlaceGroups(TopGroups(variant, state, perRow), perRow))
        {
            topRows = Math.Max(topRows, topRow + 1);
        }

        var cardWidth = tableau.CardWidth;
        return 0.1 * cardWidth +
               topRows * (tableau.FanOffset + tableau.FaceDownFanOffset) +
               Math.Max(0, topRows - 1) * 0.06 * cardWidth +
               0.2 * cardWidth +
               2 * ColumnExtent(tableau, shape.FaceUpCount, shape.FaceDownCount) +
               0.2 * cardWidth +
               0.1 * cardWidth;
    }

    /// <summary>
    /// For example, 3 face-down and 2 face-up cards give 3 face-down offsets, 1 face-up offset and
    /// one card height.
    /// </summary>
    private static double ColumnExtent(TableauLayout tableau, int faceUp, int faceDown) =>
        faceDown * tableau.FaceDownFanOffset + Math.Max(0, faceUp - 1) * tableau.FanOffset + tableau.CardHeight;

    private static double ColumnExtent(TableauLayout tableau, Pile pile)
    {
        if (pile.IsEmpty)
        {
            // An empty column still reserves one card height.
            return tableau.CardHeight;
        }

        var faceUp = pile.FaceUpCount;
        return ColumnExtent(tableau, faceUp, pile.Count - faceUp);
    }

    private static List<List<(PileId Id, int Width)>> TopGroups(Variant variant, GameState state, int columns)
    {
        var groups = new List<List<(PileId Id, int Width)>>();
        if (state.Stock != null || state.Waste != null)
        {
            var group = new List<(PileId Id, int Width)>();
            if (state.Stock != null)
            {
                group.Add((PileId.Stock, 1));
            }

            if (state.Waste != null)
            {
                // The waste takes two columns when more than one card is drawn, so the drawn cards
                // can fan right.
                group.Add((PileId.Waste, variant.DrawCount > 1 ? 2 : 1));
            }

            groups.Add(group);
        }

        AddGroup(groups, state.Cells);
        if (variant.FoundationBuild == FoundationBuild.CompleteRuns && state.Foundations.Count > 1)
        {
            // Complete-run foundations share one block over the columns left free.
            var used = 0;
            foreach (var group in groups)
            {
                used += Width(group);
            }

            // The span is what remains after the other groups, minus one gap column when any
            // exist, clamped between 1 and the foundation count. For example, 10 columns with a
            // width-2 stock and waste give 10 - 2 - 1 = 7.
            var span = Math.Clamp(columns - used - (used > 0 ? 1 : 0), 1, state.Foundations.Count);
            // Only Foundation(0) is listed; Compute expands that block into every foundation.
            groups.Add(new List<(PileId Id, int Width)> { (PileId.Foundation(0), span) });
        }
        else
        {
            AddGroup(groups, state.Foundations);
        }

        return groups;
    }

    private static void AddGroup(List<List<(PileId Id, int Width)>> groups, IReadOnlyList<Pile> piles)
    {
        // An empty pile list adds no group, so it takes no columns.
        if (piles.Count == 0)
        {
            return;
        }

        var group = new List<(PileId Id, int Width)>();
        foreach (var pile in piles)
        {
            group.Add((pile.Id, 1));
        }

        groups.Add(group);
    }

    /// <summary>
    /// Places the groups in one row when they fit (the first at the left, the rest packed to the right);
    /// otherwise each group starts its own row, wrapping when it is wider than the columns.
    /// </summary>
    private static List<(List<(PileId Id, int Width)> Group, int Column, int Row)> PlaceGroups(
        List<List<(PileId Id, int Width)>> groups,
        int columns)
    {
        var placements = new List<(List<(PileId Id, int Width)> Group, int Column, int Row)>();
        var total = 0;
        foreach (var group in groups)
        {
            total += Width(group);
        }

        if (total <= columns)
        {
            // When everything fits in one row, groups after the first are packed from the right
            // edge inward. For example, with 7 columns and widths [2, 4], the second group starts
            // at column 3 and the first at 0.
            var right = columns;
            for (var i = groups.Count - 1; i >= 1; i--)
            {
                right -= Width(groups[i]);
                placements.Add((groups[i], right, 0));
            }

            if (groups.Count > 0)
            {
                placements.Add((groups[0], 0, 0));
            }

            return placements;
        }

        // When they do not fit, each group starts a new row at column 0 and wraps; a single entry
        // wider than the columns still gets its own row.
        var row = 0;
        foreach (var group in groups)
        {
            var current = new List<(PileId Id, int Width)>();
            var width = 0;
            foreach (var entry in group)
            {
                if (width + entry.Width > columns && current.Count > 0)
                {
                    placements.Add((current, 0, row++));
                    current = new List<(PileId Id, int Width)>();
                    width = 0;
                }

                current.Add(entry);
                width += entry.Width;
            }

            placements.Add((current, 0, row++));
        }

        return placements;
    }

    private static int Width(List<(PileId Id, int Width)> group)
    {
        var width = 0;
        foreach (var entry in group)
        {
            width += entry.Width;
        }

        return width;
    }
}
