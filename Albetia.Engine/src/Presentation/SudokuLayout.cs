namespace Albetia.Engine.Presentation;

/// <summary>One tappable key and its rectangle.</summary>
public readonly record struct SudokuKeyLayout(SudokuKey Key, BoxRect Rect);

/// <summary>
/// Pure layout math for the Sudoku play board (no UI types; native pixels).
/// The caller only supplies the available content area; this chooses the board
/// square size, the keypad arrangement for the available aspect ratio, spacing,
/// and reports whether readable fonts still fit.
/// </summary>
public sealed class SudokuLayout
{
    readonly SudokuKeyLayout[] _keys;

    SudokuLayout(
        PrintLevel printLevel,
        double squareSize,
        double gridX,
        double gridY,
        bool padBeside,
        SudokuKeyLayout[] keys,
        double contentWidth,
        double contentHeight)
    {
        PrintLevel = printLevel;
        SquareSize = squareSize;
        GridX = gridX;
        GridY = gridY;
        PadBeside = padBeside;
        _keys = keys;
        ContentWidth = contentWidth;
        ContentHeight = contentHeight;
    }

    public PrintLevel PrintLevel { get; }

    public double SquareSize { get; }

    public double GridX { get; }

    public double GridY { get; }

    public double GridSize => 9 * SquareSize;

    /// <summary>
    /// Beside layout: the keypad sits to the right of the grid when that
    /// arrangement suits the available area better. Otherwise: num-row /
    /// note-row / action-row below the grid.
    /// </summary>
    public bool PadBeside { get; }

    public IReadOnlyList<SudokuKeyLayout> Keys => _keys;

    /// <summary>Grid digit as a fraction of the square side: <c>0.62 × square</c>.</summary>
    public double DigitFontSize => 0.62 * SquareSize;

    /// <summary>Pencil note digit: <c>0.27 × square</c>.</summary>
    public double NoteFontSize => 0.27 * SquareSize;

    /// <summary>
    /// Grid-digit font must clear this floor, the print level's
    /// TargetIndexFontPx.
    /// </summary>
    public double TargetFontSize => PrintLevelSpec.For(PrintLevel).TargetIndexFontPx;

    /// <summary>Keypad digit and Clear/Notes label size: at least <c>0.36 × square</c>.</summary>
    public double LabelFontSize =>
        Math.Max(PrintLevelSpec.For(PrintLevel).UiFontSize, 0.36 * SquareSize);

    /// <summary>
    /// True when the grid digit font clears its floor. <see cref="Compute"/>
    /// still returns a boxed layout when false.
    /// </summary>
    public bool MeetsTarget => DigitFontSize >= TargetFontSize - 0.01;

    public double ContentWidth { get; }

    public double ContentHeight { get; }

    public BoxRect SquareRect(int index) => new(
        GridX + (index % 9) * SquareSize,
        GridY + (index / 9) * SquareSize,
        SquareSize,
        SquareSize);

    /// <summary>Flat-index hit test on the grid; clamps within the board.</summary>
    public int? HitSquare(double x, double y)
    {
        if (x < GridX || y < GridY || x >= GridX + GridSize || y >= GridY + GridSize)
        {
            return null;
        }

        var col = (int)((x - GridX) / SquareSize);
        var row = (int)((y - GridY) / SquareSize);
        // The bounds check rules out out-of-grid points; clamping guards against floating-point
        // division landing on 9 at the far edge.
        return Math.Clamp(row, 0, 8) * 9 + Math.Clamp(col, 0, 8);
    }

    /// <summary>Keypad hit test; null when the point is on no key.</summary>
    public SudokuKey? HitKey(double x, double y)
    {
        // Returns the first key whose rect contains the point; keys do not overlap, so order does
        // not matter.
        foreach (var key in _keys)
        {
            if (key.Rect.Contains(x, y))
            {
                return key.Key;
            }
        }

        return null;
    }

    /// <summary>
    /// Compute the board layout for a viewport. Callers check
    /// <see cref="MeetsTarget"/> to decide whether the sizes are readable.
    /// </summary>
    /// <param name="viewportWidth">Usable content width in native pixels (&gt; 0).</param>
    /// <param name="viewportHeight">
    /// Usable content height in native pixels, or ≤ 0/∞ for “no height cap”.
    /// </param>
    /// <param name="printLevel">Readability target (text-size spectrum; Normal default).</param>
    public static SudokuLayout Compute(
        double viewportWidth,
        double viewportHeight,
        PrintLevel printLevel)
    {
        var vw = viewportWidth;
        var vh = viewportHeight;
        if (vw <= 0 || double.IsNaN(vw) || double.IsInfinity(vw))
        {
            throw new ArgumentOutOfRangeException(
                nameof(viewportWidth), viewportWidth, "Viewport width must be finite and positive.");
        }

        var target = PrintLevelSpec.For(printLevel);
        const double targetDigitRatio = 0.62;
        // Squares are never smaller than the size at which the 0.62 digit ratio reaches the print
        // level's target font, so a large target can make the board overflow the viewport.
        var minSquare = target.TargetIndexFontPx / targetDigitRatio;

        // Zero, negative or infinite height means no height cap; only the width then limits the
        // square.
        var heightLimited = vh > 0 && !double.IsInfinity(vh);

        // Beside layout (13.4w x 9.6h) vs stacked layout (9.6w x 13.85h), in
        // squares. Target digits drive the minimum square size.
        const double landscapeWidthUnits = 13.4;
        const double landscapeHeightUnits = 9.6;
        const double portraitWidthUnits = 9.6;
        const double portraitHeightUnits = 13.85;

        // Square side for a layout in squares: the smaller of the width and height fits, capped at
        // 96 px, then raised to the readable minimum. With vw 960 and no cap, 960 / 13.4 is about
        // 71.6.
        double Fit(double widthUnits, double heightUnits)
        {
            var byWidth = vw / widthUnits;
            var byHeight = heightLimited ? vh / heightUnits : double.PositiveInfinity;
            return Math.Max(Math.Min(Math.Min(byWidth, byHeight), 96.0), minSquare);
        }

        var landscapeSquare = Fit(landscapeWidthUnits, landscapeHeightUnits);
        var portraitSquare = Fit(portraitWidthUnits, portraitHeightUnits);
        // A half-pixel slack keeps rounding error from marking an exact fit as overflowing.
        var landscapeBox = landscapeSquare * landscapeWidthUnits <= vw + 0.5;
        var portraitBox = portraitSquare * portraitWidthUnits <= vw + 0.5;

        // Choose the layout that fits the viewport width. If both fit,
        // prefer the one with the larger square. If neither fits, prefer the
        // one with the smaller overflow box.
        bool usePadBeside;
        if (landscapeBox != portraitBox)
        {
            usePadBeside = landscapeBox;
        }
        else if (landscapeBox)
        {
            usePadBeside = landscapeSquare >= portraitSquare;
        }
        else
        {
            // Neither layout fits, so the narrower total width wins, since it overflows less
            // horizontally.
            usePadBeside = landscapeSquare * landscapeWidthUnits
                           < portraitSquare * portraitWidthUnits;
        }

        var boardSquare = usePadBeside ? landscapeSquare : portraitSquare;
        var unitWidth = usePadBeside ? landscapeWidthUnits : portraitWidthUnits;
        var unitHeight = usePadBeside ? landscapeHeightUnits : portraitHeightUnits;

        var boxWidth = boardSquare * unitWidth;
        var boxHeight = boardSquare * unitHeight;
        // Centers the box horizontally; when the box overflows the offset stays at zero instead of
        // going negative.
        var leftSide = Math.Max(0.0, (vw - boxWidth) / 2.0);
        var topSide = heightLimited ? Math.Max(0.0, (vh - boxHeight) / 2.0) : 0.0;

        // 0.30-square margin around the grid.
        var gridX = leftSide + 0.3 * boardSquare;
        var gridY = topSide + 0.3 * boardSquare;
        var keyGap = 0.15 * boardSquare;

        // One slot per digit 1 to 9, then Clear at index 9 and Notes at index 10; both branches
        // fill every slot.
        var keys = new SudokuKeyLayout[1 + 9 + 1];

        if (usePadBeside)
        {
            // 3x3 digit pad with Clear and Notes rows below, centered on the grid.
            var keySize = Math.Max(boardSquare, 44.0);
            // The pad starts half a square to the right of the grid's right edge.
            var padX = gridX + GridSide(boardSquare) + 0.5 * boardSquare;
            var numbersHeight = 5 * keySize + 4 * keyGap;
            // The pad is centered vertically on the grid only when it is shorter; a taller pad
            // starts at the grid top and runs below it.
            var numbersTop = gridY + Math.Max(0, (GridSide(boardSquare) - numbersHeight) / 2.0);

            for (var i = 0; i < 9; i++)
            {
                // Digit keys cast 1 to 9 straight to SudokuKey, so those enum values must equal
                // the digits.
                var digit = i + 1;
                var col = i % 3;
                var row = i / 3;
                keys[i] = new SudokuKeyLayout(
                    (SudokuKey)digit,
                    new BoxRect(padX + col * (keySize + keyGap), numbersTop + row * (keySize + keyGap), keySize, keySize));
            }

            var pairWidth = 3 * keySize + 2 * keyGap;
            keys[9] = new SudokuKeyLayout(SudokuKey.Clear, new BoxRect(padX, numbersTop + 3 * (keySize + keyGap), pairWidth, keySize));
            keys[10] = new SudokuKeyLayout(SudokuKey.Notes, new BoxRect(padX, numbersTop + 4 * (keySize + keyGap), pairWidth, keySize));
        }
        else
        {
            // Num row / note row / action row under the grid. Keys are at
            // least 44 px tall for tap comfort.
            var stackKeySize = Math.Max(1.15 * boardSquare, 44.0);
            // Five key widths plus four gaps span the 9-square grid width.
            var stackKeyWidth = (9 * boardSquare - 4 * keyGap) / 5.0;
            var stackedTop = gridY + GridSide(boardSquare) + 0.5 * boardSquare;

            // First five keys on the num row, remaining four on the note row.
            for (var i = 0; i < 9; i++)
            {
                var digit = i + 1;
                var row = i < 5 ? 0 : 1;
                var col = i < 5 ? i : i - 5;
                keys[i] = new SudokuKeyLayout(
                    (SudokuKey)digit,
                    new BoxRect(gridX + col * (stackKeyWidth + keyGap), stackedTop + row * (stackKeySize + keyGap), stackKeyWidth, stackKeySize));
            }

            // Clear on the note row, underneath the fifth digit.
            keys[9] = new SudokuKeyLayout(
                SudokuKey.Clear,
                new BoxRect(gridX + 4 * (stackKeyWidth + keyGap), stackedTop + stackKeySize + keyGap, stackKeyWidth, stackKeySize));
            // Notes on the action row, spanning all columns.
            keys[10] = new SudokuKeyLayout(
                SudokuKey.Notes,
                new BoxRect(gridX, stackedTop + 2 * (stackKeySize + keyGap), GridSide(boardSquare), stackKeySize));

            // The key rows may reach below the nominal box.
            boxHeight = Math.Max(
                boxHeight,
                stackedTop + 3 * stackKeySize + 2 * keyGap + 0.3 * boardSquare - topSide);
        }

        var contentWidth = Math.Max(vw, boxWidth);
        // Content is never shorter than a finite viewport; with no height cap it is just the
        // laid-out height.
        var contentHeight = Math.Max(heightLimited ? vh : 0, topSide + boxHeight);

        return new SudokuLayout(
            printLevel,
            boardSquare,
            gridX,
            gridY,
            usePadBeside,
            keys,
            contentWidth,
            contentHeight);
    }

    static double GridSide(double square) => 9 * square;
}
