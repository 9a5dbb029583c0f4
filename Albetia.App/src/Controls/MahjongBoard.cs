using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using Albetia.App.Startup;
using Albetia.App.ViewModels;
using Albetia.Engine.Mahjong;
using Albetia.Engine.Presentation;
using System;
using System.Globalization;
using System.Linq;

namespace Albetia.App.Controls
{
    /// <summary>
    /// The Mahjong table in one control: every tile still on it drawn by <see cref="TilePainter"/>,
    /// lowest level first, at the size <see cref="MahjongBoardLayout"/> gives for the viewport.
    ///
    /// Free tiles have the brightest faces, and the free matches of the picked tile are outlined
    /// in blue. A tap is hit-tested to a tile and handed to the session; the arrow keys move a
    /// cursor between tiles, Enter taps the tile under it and Escape lets go.
    /// </summary>
    public sealed class MahjongBoard : Control
    {
        /// <summary>
        /// Null Session draws only the backdrop and ignores input.
        /// </summary>
        public static readonly StyledProperty<MahjongSession?> SessionProperty =
            AvaloniaProperty.Register<MahjongBoard, MahjongSession?>(nameof(Session));

        public static readonly StyledProperty<PrintLevel> PrintLevelProperty =
            AvaloniaProperty.Register<MahjongBoard, PrintLevel>(nameof(PrintLevel));

        public static readonly StyledProperty<bool> HighContrastProperty =
            AvaloniaProperty.Register<MahjongBoard, bool>(nameof(HighContrast));

        public static readonly StyledProperty<double> ViewportWidthProperty =
            AvaloniaProperty.Register<MahjongBoard, double>(nameof(ViewportWidth));

        public static readonly StyledProperty<double> ViewportHeightProperty =
            AvaloniaProperty.Register<MahjongBoard, double>(nameof(ViewportHeight));

        private MahjongBoardLayout? _layout;
        private MahjongSession? _subscribed;
        private int? _cursor;
        private bool _introduced;
        private bool _reportedFirstFrame;
        private int _renderCount;

        static MahjongBoard()
        {
            AffectsMeasure<MahjongBoard>(SessionProperty, PrintLevelProperty,
                ViewportWidthProperty, ViewportHeightProperty);
            AffectsRender<MahjongBoard>(SessionProperty, PrintLevelProperty, HighContrastProperty);
            // The board must take focus for the keyboard cursor to work.
            FocusableProperty.OverrideDefaultValue<MahjongBoard>(true);
        }

        public MahjongBoard()
        {
            Tapped += OnTapped;
            // A quick second tap arrives as DoubleTapped; it is the second tile of a pair.
            DoubleTapped += OnTapped;
            AutomationProperties.SetName(this, "Mahjong table");
        }

        public MahjongSession? Session => GetValue(SessionProperty);
        public PrintLevel PrintLevel => GetValue(PrintLevelProperty);
        public bool HighContrast => GetValue(HighContrastProperty);
        public double ViewportWidth => GetValue(ViewportWidthProperty);
        public double ViewportHeight => GetValue(ViewportHeightProperty);

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == SessionProperty)
            {
                if (_subscribed is not null)
                    _subscribed.BoardChanged -= OnBoardChanged;
                _subscribed = Session;
                if (_subscribed is not null)
                    _subscribed.BoardChanged += OnBoardChanged;
                // The old cursor belongs to the old game's layout.
                _cursor = _cursor is not null ? DefaultCursor() : null;
                UpdateName();
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Inside a horizontal scroller the width is infinite, so the viewport's is used.
            double width = !double.IsInfinity(availableSize.Width) && availableSize.Width > 0
                ? availableSize.Width
                : ViewportWidth > 0 ? ViewportWidth : 1024;
            if (Session is not { } session)
            {
                _layout = null;
                return new Size(width, Math.Max(0, ViewportHeight));
            }
            _layout = MahjongBoardLayout.Compute(session.Game.Layout, width, Math.Max(0, ViewportHeight - 1), PrintLevel);
            return new Size(_layout.ContentWidth, Math.Max(ViewportHeight, _layout.ContentHeight));
        }

        public override void Render(DrawingContext context)
        {
            var palette = MahjongPalette.Get(HighContrast);
            context.DrawRectangle(palette.Backdrop, null, new Rect(Bounds.Size));
            var layout = _layout;
            var session = Session;
            if (layout is null || session is null)
                return;

            var game = session.Game;
            var matches = session.Selected is { } picked ? game.FreeMatches(picked).ToHashSet() : [];
            var outline = new Pen(palette.MatchOutline, Math.Max(3, layout.TileWidth * 0.07));
            var pickedOutline = new Pen(palette.PickedOutline, Math.Max(3, layout.TileWidth * 0.07));
            // Places are sorted by level, then row, then column, so lower tiles are drawn first and
            // each tile covers the side of the one before it.
            for (int index = 0; index < game.Layout.Count; index++)
            {
                if (game[index] is not { } tile)
                    continue;
                IBrush face = session.Selected == index ? palette.PickedFace
                    : game.IsFree(index) ? palette.FreeFace
                    : palette.BlockedFace;
                IPen? edge = session.Selected == index ? pickedOutline : matches.Contains(index) ? outline : null;
                TilePainter.DrawTile(context, tile, ToRect(layout.TileRect(game.Layout.Positions[index])),
                    side: layout.Depth, labelSize: layout.LabelFontSize, palette, face, edge);
            }

            if (_cursor is { } cursor)
            {
                var rect = ToRect(layout.TileRect(game.Layout.Positions[cursor])).Inflate(layout.TileWidth * 0.08);
                context.DrawRectangle(null, new Pen(palette.Cursor, Math.Max(3, layout.TileWidth * 0.06)), rect,
                    layout.TileWidth * 0.12, layout.TileWidth * 0.12);
            }
            ReportFirstFrame(layout);
        }

        protected override void OnGotFocus(FocusChangedEventArgs e)
        {
            base.OnGotFocus(e);
            if (!ScreenReader.Available || Session is not { } session)
                return;
            // The long introduction is spoken only on the first focus.
            string message = _introduced
                ? "Mahjong table." + (_cursor is { } cursor ? " " + session.Describe(cursor) : "")
                : string.Create(CultureInfo.InvariantCulture, $"{session.Info.Name}, game {session.Number}. Mahjong table. ") +
                  "Arrow keys move between tiles, Enter picks a tile and then its match, Escape lets go. Tab reaches the buttons.";
            ScreenReader.Say(message);
            _introduced = true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            var session = Session;
            if (session is null || _layout is null || e.Handled || e.KeyModifiers.HasFlag(KeyModifiers.Control))
                return;
            switch (e.Key)
            {
                case Key.Left:
                    Navigate(NavDirection.Left);
                    break;
                case Key.Right:
                    Navigate(NavDirection.Right);
                    break;
                case Key.Up:
                    Navigate(NavDirection.Up);
                    break;
                case Key.Down:
                    Navigate(NavDirection.Down);
                    break;
                case Key.Enter or Key.Space:
                    if (_cursor is { } cursor)
                        session.Tap(cursor);
                    else
                        ShowCursor(DefaultCursor());
                    break;
                case Key.Escape:
                    if (session.Selected is not null)
                        session.ClearSelection();
                    else if (_cursor is not null)
                        ShowCursor(null);
                    else
                        return;
                    break;
                // Keys not used here go on to focus navigation and the shortcuts.
                default:
                    return;
            }
            e.Handled = true;
        }

        private void OnTapped(object? sender, TappedEventArgs e)
        {
            if (Session is not { } session || _layout is null)
                return;
            // Taking focus on tap means keys pressed after a tap reach the board; the cursor is
            // hidden because a tap works without it.
            Focus();
            ShowCursor(null);
            var point = e.GetPosition(this);
            if (_layout.HitTest(session.Game, point.X, point.Y) is { } index)
                session.Tap(index);
            else
                session.ClearSelection();
            e.Handled = true;
        }

        private void OnBoardChanged(object? sender, MahjongChange change)
        {
            // A cursor on a tile just taken moves to another one still there.
            if (_cursor is { } cursor && Session is { } session && !session.Game.IsPresent(cursor))
                _cursor = DefaultCursor();
            UpdateName();
            InvalidateVisual();
        }

        private void Navigate(NavDirection direction)
        {
            if (_cursor is not { } cursor || Session is not { } session || _layout is null)
            {
                ShowCursor(DefaultCursor());
                return;
            }
            // Where there is no tile that way, the cursor stays put.
            if (_layout.Neighbor(session.Game, cursor, direction) is { } next)
                ShowCursor(next);
        }

        /// <summary>The picked tile, or else the first free tile, or else the first tile still there.</summary>
        private int? DefaultCursor()
        {
            if (Session is not { } session)
                return null;
            var game = session.Game;
            if (session.Selected is { } picked)
                return picked;
            int? present = null;
            for (int index = 0; index < game.Layout.Count; index++)
            {
                if (game.IsFree(index))
                    return index;
                if (present is null && game.IsPresent(index))
                    present = index;
            }
            return present;
        }

        private void ShowCursor(int? index)
        {
            _cursor = index;
            UpdateName();
            if (index is { } shown && _layout is not null && Session is { } session)
            {
                var rect = ToRect(_layout.TileRect(session.Game.Layout.Positions[shown]));
                this.BringIntoView(rect.Inflate(_layout.TileWidth * 0.3));
            }
            InvalidateVisual();
        }

        /// <summary>Names the board after the tile under the cursor, and says it when it changes.</summary>
        private void UpdateName()
        {
            if (_cursor is not { } cursor || Session is not { } session)
            {
                AutomationProperties.SetName(this, "Mahjong table");
                return;
            }
            string name = session.Describe(cursor);
            if (name != AutomationProperties.GetName(this))
            {
                AutomationProperties.SetName(this, name);
                ScreenReader.Say(name);
            }
        }

        private static Rect ToRect(BoxRect rect) => new(rect.X, rect.Y, rect.Width, rect.Height);

        /// <summary>
        /// Reports the first rendered frame once, as the other boards do: put off while the
        /// viewport height is still zero, for at most two more frames.
        /// </summary>
        private void ReportFirstFrame(MahjongBoardLayout layout)
        {
            if (_reportedFirstFrame)
                return;
            _renderCount++;
            if (ViewportHeight <= 0 && _renderCount < 3)
            {
                Dispatcher.UIThread.Post(InvalidateVisual, DispatcherPriority.Background);
                return;
            }
            _reportedFirstFrame = true;
            var topLevel = TopLevel.GetTopLevel(this);
            string json = string.Create(CultureInfo.InvariantCulture,
                $"{{\"game\":\"mahjong\",\"tile\":{layout.TileWidth:F1},\"indexFont\":{layout.LabelFontSize:F1},\"target\":{layout.TargetFontSize:F0},"
                + $"\"meetsTarget\":{(layout.MeetsTarget ? "true" : "false")},"
                + $"\"print\":\"{layout.PrintLevel}\",\"boardWidth\":{Bounds.Width:F0},\"viewportHeight\":{ViewportHeight:F0},"
                + $"\"renderScaling\":{topLevel?.RenderScaling ?? 1:F2}}}");
            if (topLevel is not null)
                topLevel.RequestAnimationFrame(_ => StartupProbe.Report("board-rendered", json));
            else
                StartupProbe.Report("board-rendered", json);
        }
    }

    /// <summary>
    /// Every colour the Mahjong table draws with, in a standard and a high-contrast set, as
    /// <see cref="SudokuPalette"/> has.
    /// </summary>
    public sealed class MahjongPalette
    {
        private static readonly MahjongPalette Standard = new(
            backdrop: "#1E5E3A", freeFace: "#FFFDF5", blockedFace: "#CFC8B4", side: "#D9C79A",
            sideEdge: "#8A7A52", border: "#6B6250", borderRatio: 0.015,
            circles: "#0047AB", bamboo: "#00663A", characters: "#B00020", honours: "#1A1A1A");

        /// <summary>
        /// High contrast keeps the faces apart by lightness alone and draws every line black.
        /// </summary>
        private static readonly MahjongPalette HighContrast = new(
            backdrop: "#000000", freeFace: "#FFFFFF", blockedFace: "#9A9A9A", side: "#FFD60A",
            sideEdge: "#000000", border: "#000000", borderRatio: 0.04,
            circles: "#0033A0", bamboo: "#005A2B", characters: "#9E0000", honours: "#000000");

        private readonly IBrush _circles;
        private readonly IBrush _bamboo;
        private readonly IBrush _characters;
        private readonly IBrush _honours;

        private MahjongPalette(string backdrop, string freeFace, string blockedFace, string side,
            string sideEdge, string border, double borderRatio,
            string circles, string bamboo, string characters, string honours)
        {
            Backdrop = Brush(backdrop);
            FreeFace = Brush(freeFace);
            BlockedFace = Brush(blockedFace);
            Side = Brush(side);
            SideEdge = Brush(sideEdge);
            Border = Brush(border);
            BorderRatio = borderRatio;
            _circles = Brush(circles);
            _bamboo = Brush(bamboo);
            _characters = Brush(characters);
            _honours = Brush(honours);
        }

        public IBrush Backdrop { get; }
        /// <summary>The brightest face, for a tile that can be taken.</summary>
        public IBrush FreeFace { get; }
        public IBrush BlockedFace { get; }
        public IBrush Side { get; }
        public IBrush SideEdge { get; }
        public IBrush Border { get; }
        /// <summary>The face border's width as a share of the tile's width.</summary>
        public double BorderRatio { get; }
        /// <summary>
        /// The picked tile, its matches and the cursor look the same in both sets.
        /// </summary>
        public IBrush PickedFace { get; } = Brush("#FFF3B0");
        public IBrush PickedOutline { get; } = Brush("#FFB300");
        public IBrush MatchOutline { get; } = Brush("#0A6CFF");
        public IBrush Cursor { get; } = Brush("#66CCFF");

        /// <summary>The ink a tile's face is drawn in, one colour to each ranked suit.</summary>
        public IBrush Ink(MahjongTile tile) => tile.Suit switch
        {
            TileSuit.Circles => _circles,
            TileSuit.Bamboo => _bamboo,
            TileSuit.Characters => _characters,
            // The red and green dragons take the characters' and the bamboo's inks.
            TileSuit.Dragon => tile.Rank switch { 1 => _characters, 2 => _bamboo, _ => _honours },
            _ => _honours,
        };

        public static MahjongPalette Get(bool highContrast) => highContrast ? HighContrast : Standard;

        private static IBrush Brush(string color) =>
            new ImmutableSolidColorBrush(Color.Parse(color));
    }
}
