/*
 * Draws a Sudoku game's 81-square grid and its number pad inside one Avalonia control, and turns
 * keys and taps into calls on a SudokuSession. MeasureOverride computes a SudokuLayout from the
 * width it is given. Render, tap hit-testing and scroll-into-view all reuse that layout, so
 * nothing is drawn or hit until a measure pass has run. The control listens to the session's
 * BoardChanged event; each change refreshes the accessible name, repaints and scrolls the selected
 * square into view. SudokuPalette supplies every brush in a standard and a high-contrast set, and
 * after the first full frame a one-off JSON layout report goes to StartupProbe.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Albetia.App.Startup;
using Albetia.App.ViewModels;
using Albetia.Engine.Presentation;
using Albetia.Engine.Sudoku;
using System;
using System.Globalization;

namespace Albetia.App.Controls
{
    /// <summary>
    /// The board is one control, not eighty-one one-square ones. The whole grid and
    /// the number pad are drawn here, sized by <see cref="SudokuLayout"/> to fit the
    /// width the control is given.
    ///
    /// The control is focusable: arrow keys move between cells, a digit enters,
    /// Delete or Backspace rubs out and N toggles notes. Tapping a cell selects it
    /// and tapping a pad key acts like the matching key.
    ///
    /// Every colour below is a named <see cref="SudokuPalette"/> brush.
    /// </summary>
    public sealed class SudokuBoard : Control
    {
        /// <summary>
        /// Only a getter exists on this control, so the value arrives through the styled property.
        /// A change re-measures and re-renders, and OnPropertyChanged moves the BoardChanged
        /// subscription to the new session.
        /// </summary>
        public static readonly StyledProperty<SudokuSession?> SessionProperty =
            AvaloniaProperty.Register<SudokuBoard, SudokuSession?>(nameof(Session));

        public static readonly StyledProperty<PrintLevel> PrintLevelProperty =
            AvaloniaProperty.Register<SudokuBoard, PrintLevel>(nameof(PrintLevel));

        /// <summary>
        /// HighContrast is registered for render only, not measure, because swapping palettes
        /// changes colours but no sizes.
        /// </summary>
        public static readonly StyledProperty<bool> HighContrastProperty =
            AvaloniaProperty.Register<SudokuBoard, bool>(nameof(HighContrast));

        /// <summary>
        /// ViewportWidth is the fallback width when the measure width is infinite or not positive.
        /// ViewportHeight is passed to the layout and also sets the control's minimum height.
        /// </summary>
        public static readonly StyledProperty<double> ViewportWidthProperty =
            AvaloniaProperty.Register<SudokuBoard, double>(nameof(ViewportWidth));

        public static readonly StyledProperty<double> ViewportHeightProperty =
            AvaloniaProperty.Register<SudokuBoard, double>(nameof(ViewportHeight));

        /// <summary>
        /// The last layout MeasureOverride computed. It stays null until the first measure, and
        /// while it is null Render draws only the backdrop and taps do nothing.
        /// </summary>
        private SudokuLayout? _layout;
        /// <summary>
        /// Held apart from Session so the previously hooked session can still be unhooked after the
        /// property has already changed.
        /// </summary>
        private SudokuSession? _subscribed;
        /// <summary>
        /// Set after the first spoken introduction, so later focus only repeats the short
        /// grid-and-square description.
        /// </summary>
        private bool _introduced;
        private bool _reportedFirstFrame;
        private int _renderCount;

        static SudokuBoard()
        {
            AffectsMeasure<SudokuBoard>(SessionProperty, PrintLevelProperty,
                ViewportWidthProperty, ViewportHeightProperty);
            AffectsRender<SudokuBoard>(SessionProperty, PrintLevelProperty, HighContrastProperty);
            // Focusable by default, so keyboard input reaches OnKeyDown once the board has focus.
            FocusableProperty.OverrideDefaultValue<SudokuBoard>(true);
        }

        public SudokuBoard()
        {
            Tapped += OnTapped;
            // DoubleTapped goes to the same handler, so a quick second tap on a square or pad key
            // is acted on as well.
            DoubleTapped += OnTapped;
            // This is a placeholder name until a session arrives; UpdateName replaces it on every
            // session or board change.
            AutomationProperties.SetName(this, "Sudoku grid");
        }

        public SudokuSession? Session => GetValue(SessionProperty);
        public PrintLevel PrintLevel => GetValue(PrintLevelProperty);
        public bool HighContrast => GetValue(HighContrastProperty);
        public double ViewportWidth => GetValue(ViewportWidthProperty);
        public double ViewportHeight => GetValue(ViewportHeightProperty);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == SessionProperty)
            {
                // The old session is unhooked before the new one is hooked, so a replaced session
                // can no longer repaint this control. Both sides allow null.
                if (_subscribed is not null)
                    _subscribed.BoardChanged -= OnBoardChanged;
                _subscribed = Session;
                if (_subscribed is not null)
                    _subscribed.BoardChanged += OnBoardChanged;
                UpdateName();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The width is chosen in order: the measure width if finite and positive, else
            // ViewportWidth if positive, else 1024. For example, an infinite available width with
            // ViewportWidth 0 lays out at 1024.
            double width = !double.IsInfinity(availableSize.Width) && availableSize.Width > 0
                ? availableSize.Width
                : ViewportWidth > 0 ? ViewportWidth : 1024;
            // The layout gets the viewport height less one, floored at zero, so a ViewportHeight
            // of 0 (not yet set) passes 0.
            _layout = SudokuLayout.Compute(width, Math.Max(0, ViewportHeight - 1), PrintLevel);
            // The height is never less than the viewport, so the backdrop fills the visible area.
            // For example, content 600 high in an 800 viewport measures 800.
            return new Size(_layout.ContentWidth, Math.Max(ViewportHeight, _layout.ContentHeight));
        }

        public override void Render(DrawingContext context)
        {
            var palette = SudokuPalette.Get(HighContrast);
            // The backdrop is painted over the full bounds before the null checks, so even an
            // empty board is not transparent.
            context.DrawRectangle(palette.Backdrop, null, new Rect(Bounds.Size));
            var layout = _layout;
            var session = Session;
            if (layout is null || session is null)
                return;
            DrawGrid(context, session, layout, palette);
            DrawPad(context, session, layout, palette);
            // This runs only after both grid and pad have been drawn; ReportFirstFrame itself
            // decides whether this frame counts.
            ReportFirstFrame(layout);
        }

        protected override void OnGotFocus(FocusChangedEventArgs e)
        {
            base.OnGotFocus(e);
            // Nothing is spoken, and _introduced stays false, when no screen reader is available.
            if (!ScreenReader.Available)
                return;
            var session = Session;
            if (session is null)
                return;
            // The first focus gives the game name and number (formatted with the invariant
            // culture) plus key help. Every later focus gives only the grid name and the selected
            // square.
            string message = _introduced
                ? $"Sudoku grid. {session.Describe(session.Selected)}"
                : string.Create(CultureInfo.InvariantCulture, $"{session.Info.Name}, game {session.Number}. Sudoku grid. ") +
                  "Arrow keys choose a square, 1 to 9 write a number, Delete rubs it " +
                  $"out and N turns notes on and off. {session.Describe(session.Selected)}" +
                  ". Tab reaches the buttons.";
            ScreenReader.Say(message);
            _introduced = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var session = Session;
            // Already-handled events and Control chords are left alone, so shortcuts with Control
            // reach other handlers.
            if (session is null || e.Handled || e.KeyModifiers.HasFlag(KeyModifiers.Control))
                return;
            switch (e.Key)
            {
                // The Key values D1 to D9 are consecutive, so subtracting D1 and adding one gives
                // the digit. For example, D4 gives 4. The numpad range below works the same way.
                case >= Key.D1 and <= Key.D9:
                    session.Press((int)e.Key - (int)Key.D1 + 1);
                    break;
                case >= Key.NumPad1 and <= Key.NumPad9:
                    session.Press((int)e.Key - (int)Key.NumPad1 + 1);
                    break;
                case Key.Left:
                    // The arguments are a row delta and then a column delta, so Left is (0, -1)
                    // and Up is (-1, 0).
                    session.MoveSelection(0, -1);
                    break;
                case Key.Right:
                    session.MoveSelection(0, 1);
                    break;
                case Key.Up:
                    session.MoveSelection(-1, 0);
                    break;
                case Key.Down:
                    session.MoveSelection(1, 0);
                    break;
                // Space and both zero keys clear the square just as Delete and Backspace do.
                case Key.Delete or Key.Back or Key.Space or Key.D0 or Key.NumPad0:
                    session.Clear();
                    break;
                case Key.N:
                    session.ToggleNotes();
                    break;
                default:
                    // Unlisted keys return without setting Handled, so keys such as Tab keep their
                    // normal effect and can move focus on.
                    return;
            }
            e.Handled = true;
        }

        private void OnTapped(object? sender, TappedEventArgs e)
        {
            var session = Session;
            if (session is null || _layout is null)
                return;
            // Focus is taken first, so keys pressed after a tap go to the board.
            Focus();
            var point = e.GetPosition(this);
            // Squares are tested before pad keys. A point hitting neither changes nothing, but the
            // tap is still marked handled.
            if (_layout.HitSquare(point.X, point.Y) is { } square)
            {
                session.Select(square);
            }
            else if (_layout.HitKey(point.X, point.Y) is { } key)
            {
                switch (key)
                {
                    case SudokuKey.Clear:
                        session.Clear();
                        break;
                    case SudokuKey.Notes:
                        session.ToggleNotes();
                        break;
                    default:
                        // A digit key's enum value is pressed as the digit itself, the same cast
                        // DrawPad uses for the key's label.
                        session.Press((int)key);
                        break;
                }
            }
            e.Handled = true;
        }

        private void OnBoardChanged(object? sender, EventArgs e)
        {
            UpdateName();
            // Only a repaint is requested; the existing layout is reused without re-measuring.
            InvalidateVisual();
            if (_layout is not null && Session is { } session)
            {
                var rect = _layout.SquareRect(session.Selected);
                // The rect is grown by 30% of the square width on each side, so a margin around
                // the selection also scrolls into view. For example, a 60-wide square adds 18 on
                // each side.
                this.BringIntoView(new Rect(rect.X, rect.Y, rect.Width, rect.Height).Inflate(rect.Width * 0.3));
            }
        }

        private void UpdateName()
        {
            // The selected square's description is part of the accessible name, so a change of
            // selection also changes what assistive tools read.
            AutomationProperties.SetName(this,
                Session is { } session ? $"Sudoku grid, {session.Describe(session.Selected)}" : "Sudoku grid");
        }

        private static void DrawGrid(DrawingContext context, SudokuSession session,
            SudokuLayout layout, SudokuPalette palette)
        {
            var game = session.Game;
            int selected = session.Selected;
            // A value of 0 means the selected square is empty, which turns off same-digit
            // highlighting below.
            int selectedValue = game[selected];
            double square = layout.SquareSize;

            for (int index = 0; index < 81; index++)
            {
                var r = layout.SquareRect(index);
                var rect = new Rect(r.X, r.Y, r.Width, r.Height);
                int value = game[index];

                // The fill is chosen by precedence: the selected square, then any square holding
                // the selected non-zero digit, then any square sharing its row, column or box,
                // then plain. A matching 5 in the selected row therefore gets SameDigit, not Peer.
                IBrush fill = index == selected ? palette.Selected
                    : selectedValue != 0 && value == selectedValue ? palette.SameDigit
                    : SharesUnit(index, selected) ? palette.Peer
                    : palette.Square;
                context.DrawRectangle(fill, null, rect);

                if (value != 0)
                {
                    // A clash takes priority for the digit colour over both given and entered ink.
                    bool clash = game.Clashes(index);
                    IBrush ink = clash ? palette.Clash : game.IsGiven(index) ? palette.Given : palette.Entered;
                    BoardText.DrawCentred(context, value.ToString(CultureInfo.InvariantCulture),
                        rect, layout.DigitFontSize, ink, isBold: true);
                    if (clash)
                    {
                        // With a 60 square, the clash outline has a stroke of 3, an inset of 7.2
                        // and a corner radius of 4.8. The stroke never drops below 2.
                        double stroke = Math.Max(2, square * 0.05);
                        context.DrawRectangle(null, new Pen(palette.Clash, stroke), rect.Deflate(square * 0.12),
                            square * 0.08, square * 0.08);
                    }
                }
                else if (game.NotesAt(index) is var notes && notes != 0)
                {
                    // Three by three inside the square, digits 1..9 by row.
                    double third = square / 3;
                    for (int digit = 1; digit <= 9; digit++)
                    {
                        // Bit n of the notes mask marks digit n, and bit 0 is never tested. For
                        // example, mask 0b1010 shows notes 1 and 3.
                        if ((notes & (1 << digit)) == 0)
                            continue;
                        // Digit 5 gives column (4 % 3) = 1 and row (4 / 3) = 1, the centre cell;
                        // digit 7 lands bottom left.
                        var cell = new Rect(rect.X + ((digit - 1) % 3) * third,
                            rect.Y + ((digit - 1) / 3) * third, third, third);
                        BoardText.DrawCentred(context, digit.ToString(CultureInfo.InvariantCulture),
                            cell, layout.NoteFontSize, palette.Note, isBold: false);
                    }
                }
            }

            // Lines last, on top of the squares: thin lines inside the boxes, bold
            // lines around them.
            var thin = new Pen(palette.ThinLine, Math.Max(1, square * 0.02));
            // The bold pen is never thinner than 2.5, and the thin pen never thinner than 1.
            var bold = new Pen(palette.BoxLine, Math.Max(2.5, square * 0.06));
            double x = layout.GridX, y = layout.GridY, size = layout.GridSize;
            for (int line = 1; line < 9; line++)
            {
                if (line % 3 == 0)
                    continue;
                context.DrawLine(thin, new Point(x + line * square, y), new Point(x + line * square, y + size));
                context.DrawLine(thin, new Point(x, y + line * square), new Point(x + size, y + line * square));
            }
            for (int line = 0; line <= 9; line += 3)
            {
                context.DrawLine(bold, new Point(x + line * square, y), new Point(x + line * square, y + size));
                context.DrawLine(bold, new Point(x, y + line * square), new Point(x + size, y + line * square));
            }

            // The selection ring last of all, over the lines.
            var ring = layout.SquareRect(selected);
            // The ring is deflated by half its stroke, so the whole stroke stays inside the
            // selected square.
            double ringStroke = Math.Max(3, square * 0.08);
            context.DrawRectangle(null, new Pen(palette.SelectedOutline, ringStroke),
                new Rect(ring.X, ring.Y, ring.Width, ring.Height).Deflate(ringStroke / 2),
                square * 0.06, square * 0.06);
        }

        private static void DrawPad(DrawingContext context, SudokuSession session,
            SudokuLayout layout, SudokuPalette palette)
        {
            var game = session.Game;
            int selected = session.Selected;
            // Notes count only while the selected square is empty. A filled square gives 0, so no
            // digit key shows as in use.
            int selectedNotes = game[selected] == 0 ? game.NotesAt(selected) : 0;
            double square = layout.SquareSize;

            foreach (var key in layout.Keys)
            {
                var r = key.Rect;
                var rect = new Rect(r.X, r.Y, r.Width, r.Height);
                // Key corners are rounded by 14% of the key's shorter side.
                double radius = Math.Min(rect.Width, rect.Height) * 0.14;
                var border = new Pen(palette.KeyBorder, Math.Max(1.5, square * 0.03));
                switch (key.Key)
                {
                    case SudokuKey.Clear:
                        context.DrawRectangle(palette.KeyFace, border, rect, radius, radius);
                        BoardText.DrawCentred(context, "Clear", rect, layout.LabelFontSize, palette.KeyText, isBold: true);
                        break;
                    case SudokuKey.Notes:
                        // While notes mode is on, the Notes key gets the NotesOn fill and a
                        // heavier border in the key-text colour.
                        context.DrawRectangle(session.NotesMode ? palette.NotesOn : palette.KeyFace,
                            session.NotesMode ? new Pen(palette.KeyText, Math.Max(2.5, square * 0.06)) : border,
                            rect, radius, radius);
                        BoardText.DrawCentred(context, session.NotesMode ? "Notes: on" : "Notes: off",
                            rect, layout.LabelFontSize, palette.KeyText, isBold: true);
                        break;
                    default:
                        int digit = (int)key.Key;
                        // In use means the digit is noted in the selected empty square.
                        bool inUse = (selectedNotes & (1 << digit)) != 0;
                        // Done means CountOf reports nine or more copies; in use outranks done
                        // when choosing the face.
                        bool done = game.CountOf(digit) >= 9;
                        // A pad key for a digit already placed everywhere is dimmed;
                        // the keystrokes are still accepted.
                        IBrush face = inUse ? palette.SameDigit : done ? palette.Done : palette.KeyFace;
                        var keyBorder = inUse ? new Pen(palette.Entered, Math.Max(3, square * 0.07)) : border;
                        context.DrawRectangle(face, keyBorder, rect, radius, radius);
                        BoardText.DrawCentred(context, digit.ToString(CultureInfo.InvariantCulture),
                            rect, layout.DigitFontSize, inUse || session.NotesMode ? palette.Entered : palette.KeyText, isBold: true);
                        break;
                }
            }
        }

        /// <summary>
        /// This also returns true when a equals b, but DrawGrid tests for the selected square
        /// first, so that case is never reached.
        /// </summary>
        private static bool SharesUnit(int a, int b) =>
            SudokuGrid.Row(a) == SudokuGrid.Row(b) || SudokuGrid.Column(a) == SudokuGrid.Column(b) ||
            SudokuGrid.Box(a) == SudokuGrid.Box(b);

        private void ReportFirstFrame(SudokuLayout layout)
        {
            if (_reportedFirstFrame)
                return;
            _renderCount++;
            // While ViewportHeight is not set, the report waits and a background repaint is
            // posted, at most twice. Render 1 and render 2 post; render 3 reports whatever the
            // height.
            if (ViewportHeight <= 0 && _renderCount < 3)
            {
                Dispatcher.UIThread.Post(InvalidateVisual, DispatcherPriority.Background);
                return;
            }
            _reportedFirstFrame = true;
            var topLevel = TopLevel.GetTopLevel(this);
            // The JSON is built by hand with the invariant culture, so decimals always use a
            // point. Doubled braces are literal braces in the interpolated string.
            string json = string.Create(CultureInfo.InvariantCulture,
                $"{{\"game\":\"sudoku\",\"square\":{layout.SquareSize:F1},\"indexFont\":{layout.DigitFontSize:F1},\"target\":{layout.TargetFontSize:F0},"
                + $"\"meetsTarget\":{(layout.MeetsTarget ? "true" : "false")},\"padBeside\":{(layout.PadBeside ? "true" : "false")},"
                + $"\"print\":\"{layout.PrintLevel}\",\"boardWidth\":{Bounds.Width:F0},\"viewportHeight\":{ViewportHeight:F0},"
                + $"\"renderScaling\":{topLevel?.RenderScaling ?? 1:F2}}}");
            // With a TopLevel present the report waits for the next animation frame; without one
            // it is sent at once.
            if (topLevel is not null)
                topLevel.RequestAnimationFrame(_ => StartupProbe.Report("board-rendered", json));
            else
                StartupProbe.Report("board-rendered", json);
        }
    }

    /// <summary>
    /// Every colour the board draws with. Standard and high contrast are two sets of
    /// named brushes; nothing in <see cref="SudokuBoard"/> picks a colour inline.
    /// </summary>
    public sealed class SudokuPalette
    {
        /// <summary>
        /// Both palettes are built once and shared, and Get hands out the same two instances every
        /// time.
        /// </summary>
        private static readonly SudokuPalette Standard = new(
            backdrop: "#E6E1D6", square: "#FFFFFF", peer: "#F1F4F8",
            sameDigit: "#E3EEFF", thinLine: "#9A9A9A", boxLine: "#1A1A1A",
            given: "#1A1A1A", entered: "#0047AB", clash: "#B00020", note: "#333F4F",
            keyBorder: "#5A5A5A", done: "#DDDDDD");

        private static readonly SudokuPalette HighContrast = new(
            backdrop: "#000000", square: "#FFFFFF", peer: "#FFFFFF",
            sameDigit: "#E3EEFF", thinLine: "#000000", boxLine: "#000000",
            given: "#000000", entered: "#0033A0", clash: "#9E0000", note: "#000000",
            keyBorder: "#000000", done: "#C8C8C8");

        private SudokuPalette(string backdrop, string square, string peer, string sameDigit,
            string thinLine, string boxLine, string given, string entered, string clash, string note,
            string keyBorder, string done)
        {
            Backdrop = Brush(backdrop);
            Square = Brush(square);
            Peer = Brush(peer);
            SameDigit = Brush(sameDigit);
            ThinLine = Brush(thinLine);
            BoxLine = Brush(boxLine);
            Given = Brush(given);
            Entered = Brush(entered);
            Clash = Brush(clash);
            Note = Brush(note);
            KeyBorder = Brush(keyBorder);
            Done = Brush(done);
        }

        public IBrush Backdrop { get; }
        public IBrush Square { get; }
        public IBrush Peer { get; }
        public IBrush SameDigit { get; }
        public IBrush ThinLine { get; }
        public IBrush BoxLine { get; }
        public IBrush Given { get; }
        public IBrush Entered { get; }
        public IBrush Clash { get; }
        public IBrush Note { get; }
        public IBrush KeyBorder { get; }
        public IBrush Done { get; }
        /// <summary>
        /// These five brushes come from initializers, not constructor arguments, so they are
        /// identical in the standard and high-contrast palettes.
        /// </summary>
        public IBrush KeyFace { get; } = Brush("#FFFFFF");
        public IBrush KeyText { get; } = Brush("#1A1A1A");
        public IBrush Selected { get; } = Brush("#FFF3B0");
        public IBrush SelectedOutline { get; } = Brush("#FFB300");
        public IBrush NotesOn { get; } = Brush("#FFB300");

        public static SudokuPalette Get(bool highContrast) => highContrast ? HighContrast : Standard;

        /// <summary>
        /// The brushes are immutable, so the shared palette instances can be used across every
        /// render without being copied.
        /// </summary>
        private static IBrush Brush(string color) =>
            new ImmutableSolidColorBrush(Color.Parse(color));
    }
}
