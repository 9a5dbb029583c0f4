namespace Albetia.Engine.Presentation;

/// <summary>
/// Input for <see cref="TableauLayout.Compute"/> (presentation only; no UI
/// types).
/// </summary>
public readonly record struct TableauLayoutRequest(
    double ViewportWidth,
    double ViewportHeight,
    int Columns,
    int LongestColumnFaceUp,
    int LongestColumnFaceDown,
    PrintLevel PrintLevel,
    bool HasTopRow = true,
    double HeightFitCardWidth = double.PositiveInfinity);

/// <summary>
/// Card-size-driven Solitaire layout. Every rect is a pure output of this
/// math, in native pixels, sized so the card index label clears the print
/// level's readability floor where the viewport allows.
/// </summary>
public sealed record TableauLayout
{
    /// <summary>Readability target the layout was computed for.</summary>
    public required PrintLevel PrintLevel { get; init; }

    /// <summary>Number of tableau columns.</summary>
    public required int Columns { get; init; }

    /// <summary>Card width; the derived height is <see cref="CardHeight"/>.</summary>
    public required double CardWidth { get; init; }

    /// <summary>Card height as a multiple of the width (1.4).</summary>
    public double CardAspectRatio { get; init; } = 1.4;

    /// <summary>Card height: <see cref="CardWidth"/> × <see cref="CardAspectRatio"/>.</summary>
    public double CardHeight => CardWidth * CardAspectRatio;

    /// <summary>Index-corner label font size in native pixels (index ratio × card width).</summary>
    public required double IndexFontSize { get; init; }

    /// <summary>The print level's readability floor for the index label, in native px.</summary>
    public required double TargetIndexFontSize { get; init; }

    /// <summary>Vertical offset between stacked face-up cards.</summary>
    public required double FanOffset { get; init; }

    /// <summary>Vertical offset between stacked face-down cards.</summary>
    public required double FaceDownFanOffset { get; init; }

    public required double ColumnGap { get; init; }

    public required double SideMargin { get; init; }

    /// <summary>Top edge of the top row (stock, waste, foundations).</summary>
    public required double TopRowY { get; init; }

    /// <summary>Top edge of tableau column stacks.</summary>
    public required double TableauY { get; init; }

    /// <summary>Horizontal extent of the laid-out content.</summary>
    public required double ContentWidth { get; init; }

    /// <summary>Vertical extent of the top row plus the longest column stack.</summary>
    public required double ContentHeight { get; init; }

    /// <summary>True when the index font meets the target size.</summary>
    public required bool MeetsTarget { get; init; }

    /// <summary>True when the content is taller than a finite viewport height.</summary>
    public required bool NeedsVerticalScroll { get; init; }

    public required bool NeedsHorizontalScroll { get; init; }

    /// <summary>Left edge of column <c>index</c> in native pixels.</summary>
    public double ColumnX(int index) => SideMargin + index * (CardWidth + ColumnGap);

    /// <summary>
    /// Fits the card width to the viewport on both axes, capped at 240 px and
    /// floored at 24 px. When the height alone would push the index label
    /// below its target, the width fit wins up to the readable card size.
    /// </summary>
    public static TableauLayout Compute(TableauLayoutRequest request)
    {
        if (request.Columns < 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(request), request.Columns, "At least one column is required.");
        }

        if (request.ViewportWidth <= 0 || double.IsNaN(request.ViewportWidth) || double.IsInfinity(request.ViewportWidth))
        {
            throw new ArgumentOutOfRangeException(
                nameof(request), request.ViewportWidth, "Viewport width must be finite and positive.");
        }

        var printLevel = PrintLevelSpec.For(request.PrintLevel);
        var indexRatio = printLevel.IndexFontRatio;
        var columns = request.Columns;
        const double cardAspect = 1.4;

        // Face-up fan clears the index label plus a small margin.
        var fanFraction = 0.07 + 1.2 * indexRatio;
        // Width in card widths: the columns, a 0.06 gap between each pair, and 0.1 margin on each
        // side. Seven columns give 7.56.
        var columnUnits = columns + (columns - 1) * 0.06 + 0.2;

        // In card widths: top margin, top row, face-down and face-up fans,
        // the last card and a bottom margin.
        var heightUnits = 0.1 + (request.HasTopRow ? cardAspect + 0.2 : 0.0)
                              + Math.Max(0, request.LongestColumnFaceDown) * 0.12
                              + Math.Max(0, request.LongestColumnFaceUp - 1) * fanFraction
                              + cardAspect
                              + 0.1;

        var hasHeight = request.ViewportHeight > 0 && !double.IsInfinity(request.ViewportHeight);
        var byWidth = request.ViewportWidth / columnUnits;
        var byHeight = hasHeight ? request.ViewportHeight / heightUnits : double.PositiveInfinity;
        // A positive HeightFitCardWidth caps the height fit further; the infinite default leaves
        // byHeight as it is.
        if (request.HeightFitCardWidth > 0)
        {
            byHeight = Math.Min(byHeight, request.HeightFitCardWidth);
        }

        var cardWidth = Math.Min(Math.Min(byWidth, byHeight), 240.0);
        var readableWidth = printLevel.TargetIndexFontPx / indexRatio;
        // Only when height alone made the cards unreadable does the width fit raise the card up to
        // readable size, so the layout then scrolls vertically instead of shrinking text.
        if (cardWidth < readableWidth && byHeight < byWidth)
        {
            cardWidth = Math.Min(Math.Min(byWidth, readableWidth), 240.0);
        }

        // The 24 px floor is applied last and can override the 240 cap only when the viewport
        // width is tiny.
        cardWidth = Math.Max(cardWidth, 24.0);

        var columnGap = 0.06 * cardWidth;
        var contentWidth = cardWidth * columnUnits;
        // Extra width is split evenly as side margins, never less than 0.1 card width; when the
        // cards overflow the margin stays at that minimum.
        var sideMargin = Math.Max(0.1 * cardWidth, (request.ViewportWidth - columns * cardWidth - (columns - 1) * columnGap) / 2.0);
        var contentHeight = cardWidth * heightUnits;
        var indexFontSize = indexRatio * cardWidth;

        return new TableauLayout
        {
            PrintLevel = request.PrintLevel,
            Columns = columns,
            CardWidth = cardWidth,
            IndexFontSize = indexFontSize,
            TargetIndexFontSize = printLevel.TargetIndexFontPx,
            FanOffset = fanFraction * cardWidth,
            FaceDownFanOffset = 0.12 * cardWidth,
            ColumnGap = columnGap,
            SideMargin = sideMargin,
            TopRowY = 0.1 * cardWidth,
            TableauY = 0.1 * cardWidth + (request.HasTopRow ? (cardAspect + 0.2) * cardWidth : 0.0),
            ContentWidth = contentWidth,
            ContentHeight = contentHeight,
            MeetsTarget = indexFontSize >= printLevel.TargetIndexFontPx - 0.01,
            NeedsVerticalScroll = hasHeight && contentHeight > request.ViewportHeight + 0.5,
            NeedsHorizontalScroll = contentWidth > request.ViewportWidth + 0.5,
        };
    }
}
