namespace Albetia.App.Controls;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;

using Albetia.Engine.Play;
using Albetia.Engine.Presentation;

using Albetia.App.Startup;

/// <summary>
/// The whole table in one control: every pile laid out by the engine, every card drawn
/// here, and every move played out as a short slide.
///
/// Motion lives on its own layer drawn above the still one, so only that layer is
/// repainted while cards are in flight.
///
/// Input is a single tap hit-tested through the engine, plus a keyboard cursor that moves
/// card by card. Both end in <see cref="IBoardSession.Tap"/>.
/// </summary>
public sealed partial class GameBoard : Control
{
    public static readonly StyledProperty<IBoardSession?> SessionProperty =
        AvaloniaProperty.Register<GameBoard, IBoardSession?>(nameof(Session));

    public static readonly StyledProperty<PrintLevel> PrintLevelProperty =
        AvaloniaProperty.Register<GameBoard, PrintLevel>(nameof(PrintLevel));

    /// <summary>Draws each suit in its own colour.</summary>
    public static readonly StyledProperty<bool> FourColorProperty =
        AvaloniaProperty.Register<GameBoard, bool>(nameof(FourColor));

    public static readonly StyledProperty<bool> HighContrastProperty =
        AvaloniaProperty.Register<GameBoard, bool>(nameof(HighContrast));

    /// <summary>
    /// The height the window actually has, supplied from outside, since the height the
    /// board is offered may be unbounded.
    /// </summary>
    public static readonly StyledProperty<double> ViewportHeightProperty =
        AvaloniaProperty.Register<GameBoard, double>(nameof(ViewportHeight));

    private static readonly TimeSpan SlideTime = TimeSpan.FromMilliseconds(180);

    private readonly Layer _still;
    private readonly Layer _moving;
    private readonly List<Flight> _flights = new();
    private readonly Stopwatch _flightClock = new();
    private readonly HashSet<PileId> _targets = new();
    private BoardLayout? _layout;
    private Dictionary<PileId, BoxRect[]> _shown = new();
    private double _layoutWidth = 1024;
    private double _sizingHeight;
    private bool _resizeCards = true;
    private IBoardSession? _subscribed;
    private bool _framePending;
    private PileHit? _cursor;
    private bool _introduced;
    private int _renderCount;
    private bool _reportedFirstFrame;

    static GameBoard()
    {
        // FourColor and HighContrast only change colours, so they repaint without a new measure.
        AffectsMeasure<GameBoard>(SessionProperty, PrintLevelProperty, ViewportHeightProperty);

        // The board must take focus for the keyboard cursor and OnKeyDown to work.
        FocusableProperty.OverrideDefaultValue<GameBoard>(true);
    }

    /// <summary>
    /// Builds the still and moving layers and listens for taps.
    /// </summary>
    public GameBoard()
    {
        _still = new Layer(RenderStill);
        _moving = new Layer(RenderMoving);

        // Added after the still layer so that flying cards, targets and the cursor draw on top of
        // resting cards.
        VisualChildren.Add(_still);
        VisualChildren.Add(_moving);

        Tapped += OnTapped;
        // A quick second tap arrives as DoubleTapped, not Tapped; routing it to the same handler
        // keeps it from being lost.
        DoubleTapped += OnTapped;

        AutomationProperties.SetName(this, "Card table");
    }

    public IBoardSession? Session => GetValue(SessionProperty);

    public PrintLevel PrintLevel => GetValue(PrintLevelProperty);

    public bool FourColor => GetValue(FourColorProperty);

    public bool HighContrast => GetValue(HighContrastProperty);

    public double ViewportHeight => GetValue(ViewportHeightProperty);

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs aChange)
    {
        base.OnPropertyChanged(aChange);

        if (aChange.Property == SessionProperty)
        {
            // Unhooked before switching, so an old session can no longer redraw this board.
            if (_subscribed != null)
            {
                _subscribed.BoardChanged -= OnBoardChanged;
            }

            _subscribed = Session;

            if (_subscribed != null)
            {
                _subscribed.BoardChanged += OnBoardChanged;
            }

            _flights.Clear();
            // The keyboard cursor survives a session change only if it was showing; it then
            // restarts at the default pile, since the old pile and index belong to the previous
            // game.
            _cursor = _cursor != null ? DefaultCursor() : null;
            UpdateCursorName();
            UpdateTargets();
        }

        if (aChange.Property == SessionProperty || aChange.Property == PrintLevelProperty)
        {
            _resizeCards = true;
        }

        if (aChange.Property == SessionProperty
            || aChange.Property == PrintLevelProperty
            || aChange.Property == FourColorProperty
            || aChange.Property == HighContrastProperty
            || aChange.Property == ViewportHeightProperty)
        {
            Redraw();
        }
    }

    // -----------------------------------------------------------------
    //  Layout
    // -----------------------------------------------------------------

    protected override Size MeasureOverride(Size aAvailable)
    {
        // An infinite width is answered with the default board width.
        double width = double.IsInfinity(aAvailable.Width) || aAvailable.Width <= 0 ? 1024 : aAvailable.Width;
        // Compared before ComputeLayout, because ComputeLayout overwrites _layoutWidth with the
        // new width.
        bool widthChanged = Math.Abs(width - _layoutWidth) > 0.01;

        ComputeLayout(width);

        _still.Measure(aAvailable);
        _moving.Measure(aAvailable);

        if (widthChanged)
        {
            Redraw();
        }

        // At least the viewport height is claimed, so the felt fills the window even when the
        // content is shorter.
        return _layout != null
            ? new Size(Math.Max(width, _layout.ContentWidth), Math.Max(ViewportHeight, _layout.ContentHeight))
            : new Size(width, Math.Max(ViewportHeight, 0));
    }

    /// <summary>
    /// Paints the felt itself.
    /// </summary>
    public override void Render(DrawingContext aContext)
    {
        aContext.DrawRectangle(
            CardPalette.Get(HighContrast, FourColor).Felt,
            null,
            new Rect(Bounds.Size));
    }

    protected override Size ArrangeOverride(Size aFinal)
    {
        _still.Arrange(new Rect(aFinal));
        _moving.Arrange(new Rect(aFinal));
        return aFinal;
    }

    /// <summary>
    /// Draws everything that is resting. Flying cards are left out; the moving layer
    /// draws them.
    /// </summary>
    private void RenderStill(DrawingContext aContext)
    {
        BoardLayout? layout = _layout;
        Game? game = Session?.Game;

        if (layout == null || game == null)
        {
            return;
        }

        CardPalette palette = CardPalette.Get(HighContrast, FourColor);

        // Keyed by pile and index, the same key the flights use, so a card is skipped here exactly
        // when the moving layer draws it.
        HashSet<(PileId, int)> flying = new();

        foreach (Flight flight in _flights)
        {
            flying.Add((flight.Pile, flight.Index));
        }

        GameState state = game.State;
        Selection? held = Session!.Selection;
        double counterSize = Math.Max(10, layout.Cards.IndexFontSize * 0.8);

        foreach (PileLayout pile in layout.Piles)
        {
            Pile model = state[pile.Id];

            // Cards from this index up belong to the held group. Nothing held means
            // nothing is marked.
            int firstHeld = held is { } h && h.Pile == pile.Id ? model.Count - h.Count : int.MaxValue;
            // A waste spread draws from its highest resting card up, hiding what lies below it. A
            // right-fanned pile starts no lower than FanLimit cards from the top. Any other fan
            // draws every card.
            int top = pile.Fan switch
            {
                Fan.None => TopStill(model, flying),
                Fan.Right => Math.Max(0, Math.Min(TopStill(model, flying), model.Count - pile.FanLimit)),
                _ => 0
            };

            bool drawn = false;

            for (int index = Math.Max(top, 0); index < model.Count; index++)
            {
                if (flying.Contains((pile.Id, index)))
                {
                    continue;
                }

                DrawPlaced(
                    aContext,
                    model[index],
                    ToRect(layout.CardRect(model, index)),
                    layout,
                    palette,
                    index >= firstHeld);

                drawn = true;
            }

            if (!drawn)
            {
                DrawEmpty(aContext, game, pile, palette, counterSize);
            }
            else if (pile.Id.Kind == PileKind.Stock && game.Variant.StockDeal == StockDeal.OneToEachColumn)
            {
                // How many rounds the stock still deals across the columns.
                int rounds = (model.Count + state.Tableau.Count - 1) / state.Tableau.Count;

                CardPainter.DrawBackLabel(
                    aContext,
                    ToRect(layout.CardRect(model, model.Count - 1)),
                    rounds.ToString(CultureInfo.InvariantCulture),
                    counterSize,
                    palette);
            }
        }

        ReportFirstFrame(layout);
    }

    /// <summary>
    /// Draws only the cards in flight, the move targets, and the keyboard cursor. This
    /// layer is invalidated every frame of an animation.
    /// </summary>
    private void RenderMoving(DrawingContext aContext)
    {
        BoardLayout? layout = _layout;
        Game? game = Session?.Game;

        if (layout == null || game == null)
        {
            return;
        }

        CardPalette palette = CardPalette.Get(HighContrast, FourColor);

        GameState state = game.State;
        double progress = FlightProgress();

        // Sorted by pile and position so flying cards overlap in the order they rest.
        _flights.Sort(static (a, b) => (a.Pile.Kind, a.Pile.Index, a.Index).CompareTo((b.Pile.Kind, b.Pile.Index, b.Index)));

        foreach (Flight flight in _flights)
        {
            Pile model = state[flight.Pile];

            // A flight can outlive its card when the pile shrank after the slide began, so indexes
            // past the end are skipped.
            if (flight.Index >= model.Count)
            {
                continue;
            }

            DrawPlaced(
                aContext,
                model[flight.Index],
                ToRect(Lerp(flight.From, layout.CardRect(model, flight.Index), progress)),
                layout,
                palette,
                aHeld: false);
        }

        // Targets are hidden while cards are in flight and reappear once the slide is over.
        if (_flights.Count == 0)
        {
            DrawTargets(aContext, state, layout, palette);
        }

        DrawCursor(aContext, state, layout, palette);

        if (_flights.Count > 0)
        {
            if (progress >= 1)
            {
                // A completed slide is not left resting here: the still layer owns every
                // card, and the two must agree by the time the flight is over or a card
                // would be drawn twice for a frame.
                Dispatcher.UIThread.Post(
                    () =>
                    {
                        // Checked again when the post runs, because a new move may have restarted
                        // the clock in between, and those newer flights must not be dropped.
                        if (FlightProgress() >= 1)
                        {
                            _flights.Clear();
                            Redraw();
                        }
                    },
                    DispatcherPriority.Render);
            }
            else
            {
                // Each frame of the slide is requested by the one before it; nothing
                // else invalidates this layer while cards are in flight.
                RequestFrame();
            }
        }
    }

    // -----------------------------------------------------------------
    //  Keyboard
    // -----------------------------------------------------------------

    protected override void OnGotFocus(FocusChangedEventArgs aEvent)
    {
        base.OnGotFocus(aEvent);

        if (!ScreenReader.Available)
        {
            return;
        }

        if (Session is not { } session)
        {
            return;
        }

        // The first focus gives the game name, the deal and the keys. Later focuses give a short
        // line that includes the cursor's place.
        string line = _introduced
            ? _cursor == null
                ? "Card table"
                : "Card table. " + AutomationProperties.GetName(this)
            : string.Create(CultureInfo.InvariantCulture, $"{session.Game.Variant.Name}, game {session.Game.DealNumber}.")
              + " Card table. Arrow keys move between cards, Enter picks them up and puts them down, Escape puts them back. Tab reaches the buttons.";

        ScreenReader.Say(line);
        _introduced = true;
    }

    protected override void OnKeyDown(KeyEventArgs aEvent)
    {
        base.OnKeyDown(aEvent);

        if (Session is not { } session || _layout == null || aEvent.Handled)
        {
            return;
        }

        switch (aEvent.Key)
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

            // Keys 1 to 9 pick columns 0 to 8, and 0 picks column 9.
            case >= Key.D1 and <= Key.D9:
                JumpToColumn((int)aEvent.Key - (int)Key.D1);
                break;

            case >= Key.NumPad1 and <= Key.NumPad9:
                JumpToColumn((int)aEvent.Key - (int)Key.NumPad1);
                break;

            case Key.D0 or Key.NumPad0:
                JumpToColumn(9);
                break;

            case Key.Enter or Key.Space:
                if (_cursor is { } activating)
                {
                    // Cards in flight are landed first, so any slide the tap starts begins from
                    // resting places.
                    FinishFlights();
                    session.Tap(activating.Pile, activating.CardIndex);
                }
                else
                {
                    ShowCursor(DefaultCursor());
                }
                break;

            case Key.Escape:
                if (session.Selection != null)
                {
                    session.ClearSelection();
                }
                else if (_cursor != null)
                {
                    ShowCursor(null);
                }
                else
                {
                    return;
                }
                break;

            default:
                return;
        }

        // Only keys acted on are marked handled; the rest, including Escape with nothing to undo,
        // go on to other handlers.
        aEvent.Handled = true;
    }

    /// <summary>
    /// Lands every card still in flight at once.
    /// </summary>
    private void FinishFlights()
    {
        if (_flights.Count > 0)
        {
            _flights.Clear();
            Redraw();
        }
    }

    // -----------------------------------------------------------------
    //  Mouse / touch
    // -----------------------------------------------------------------

    private void OnTapped(object? aSender, TappedEventArgs aEvent)
    {
        if (Session is not { } session || _layout == null)
        {
            return;
        }

        // Focus is taken so the keyboard works after a tap. The keyboard cursor is hidden because
        // a tap works without it.
        Focus();
        FinishFlights();
        ShowCursor(null);

        Point point = aEvent.GetPosition(this);
        PileHit? hit = _layout.HitTest(session.Game.State, point.X, point.Y);

        if (hit is { } found)
        {
            session.Tap(found.Pile, found.CardIndex);
        }
        else
        {
            session.ClearSelection();
        }

        aEvent.Handled = true;
    }

    // -----------------------------------------------------------------
    //  Motion
    // -----------------------------------------------------------------

    private void OnBoardChanged(object? aSender, BoardChange aChange)
    {
        if (aChange.Kind == BoardChangeKind.Moved && aChange.Steps != null)
        {
            Animate(aChange.Steps);
        }

        UpdateTargets();

        // The cursor is kept only on a pile that still exists in the current state.
        if (_cursor is { Pile: var pile, CardIndex: var index }
            && Session is { } session
            && session.Game.State.Has(pile))
        {
            Pile model = session.Game.State[pile];

            // After anything but a selection change, or when the cursor is beyond the
            // pile, it goes back to the top card.
            if (index >= model.Count || aChange.Kind != BoardChangeKind.Selection || index < 0)
            {
                _cursor = new PileHit(pile, model.Count - 1);
            }

            UpdateCursorName();
        }

        // A selection change alters only highlights, not the size of the table, so no new measure
        // is needed.
        if (aChange.Kind is not BoardChangeKind.Selection)
        {
            InvalidateMeasure();
        }

        Redraw();
    }

    /// <summary>
    /// Plays one completed move as a slide.
    ///
    /// Each card starts where it was last drawn, and only cards whose place changed are
    /// flown.
    /// </summary>
    private void Animate(IReadOnlyList<Step> aSteps)
    {
        // Also taken when nothing has been drawn yet, so the next move has a layout to start from.
        if (_layout == null || _shown.Count == 0)
        {
            // Nothing has been drawn yet, so there is no "from" to interpolate.
            ComputeLayout(_layoutWidth);
            return;
        }

        // Walk the steps over copies of the current layout, taking cards still in flight
        // at the place they have reached.
        Dictionary<PileId, BoxRect[]> walk = new();

        foreach (KeyValuePair<PileId, BoxRect[]> entry in _shown)
        {
            // Copied so that moving mid-flight cards below does not change _shown.
            walk[entry.Key] = (BoxRect[])entry.Value.Clone();
        }

        double now = FlightProgress();

        foreach (Flight flight in _flights)
        {
            if (walk.TryGetValue(flight.Pile, out BoxRect[]? rects) && flight.Index < rects.Length)
            {
                // A card that is still sliding starts its new slide from where it has got to, not
                // from its old target, so it does not jump.
                rects[flight.Index] = Lerp(flight.From, rects[flight.Index], now);
            }
        }

        // For every pile, each slot records which card of the starting picture now sits there.
        // Replaying the steps over this map says where each card came from.
        Dictionary<PileId, List<(PileId Pile, int Index)>> positions = new();

        foreach (KeyValuePair<PileId, BoxRect[]> entry in walk)
        {
            List<(PileId Pile, int Index)> indexed = new(entry.Value.Length);

            for (int index = 0; index < entry.Value.Length; index++)
            {
                indexed.Add((entry.Key, index));
            }

            positions[entry.Key] = indexed;
        }

        _flights.Clear();

        try
        {
            foreach (Step step in aSteps)
            {
                if (step is MoveCardsStep move)
                {
                    // A step that takes more cards than the pile holds makes GetRange throw
                    // ArgumentOutOfRangeException, which the catch below handles.
                    List<(PileId, int)> source = positions[move.From];
                    List<(PileId, int)> picked = source.GetRange(source.Count - move.Count, move.Count);
                    source.RemoveRange(source.Count - move.Count, move.Count);
                    positions[move.To].AddRange(picked);
                }
            }
        }
        catch (ArgumentException)
        {
            // Steps that do not fit the picture fall back to no motion rather than a
            // wrong one.
            ComputeLayout(_layoutWidth);
            return;
        }

        // Recomputed only after the walk, so _shown now holds the resting places after the move
        // and the walk still holds the starting ones.
        ComputeLayout(_layoutWidth);

        foreach (KeyValuePair<PileId, List<(PileId Pile, int Index)>> entry in positions)
        {
            // Piles whose count disagrees with the replay get no motion; their cards simply appear
            // in place.
            if (!_shown.TryGetValue(entry.Key, out BoxRect[]? current) || current.Length != entry.Value.Count)
            {
                continue;
            }

            for (int index = 0; index < entry.Value.Count; index++)
            {
                (PileId fromPile, int fromIndex) = entry.Value[index];
                BoxRect from = walk[fromPile][fromIndex];

                // Only cards that actually moved are flown.
                if (Math.Abs(from.X - current[index].X) > 0.5 || Math.Abs(from.Y - current[index].Y) > 0.5)
                {
                    _flights.Add(new Flight(entry.Key, index, from));
                }
            }
        }

        if (_flights.Count > 0)
        {
            // All the new flights share one clock, so every card in the move lands together.
            _flightClock.Restart();
            RequestFrame();
        }
    }

    private void ComputeLayout(double aWidth)
    {
        // The height cards are sized against is sticky: it is only taken up again when
        // asked to, when there is none yet, or when the width changed.
        if (_resizeCards || _sizingHeight <= 0 || Math.Abs(aWidth - _layoutWidth) > 0.01)
        {
            _sizingHeight = ViewportHeight;
            _resizeCards = false;
        }

        _layoutWidth = aWidth;

        Game? game = Session?.Game;

        if (game == null)
        {
            _layout = null;
            _shown = new Dictionary<PileId, BoxRect[]>();
            return;
        }

        // One pixel of slack.
        BoardLayout layout = BoardLayout.Compute(new BoardLayoutRequest(
            game.Variant,
            game.State,
            aWidth,
            Math.Max(0, _sizingHeight - 1),
            PrintLevel,
            2));

        Dictionary<PileId, BoxRect[]> rects = new();

        foreach (Pile pile in game.State.AllPiles)
        {
            BoxRect[] all = new BoxRect[pile.Count];

            for (int index = 0; index < all.Length; index++)
            {
                all[index] = layout.CardRect(pile, index);
            }

            rects[pile.Id] = all;
        }

        _layout = layout;
        _shown = rects;
    }

    private void Redraw()
    {
        InvalidateVisual();
        _still.InvalidateVisual();
        _moving.InvalidateVisual();
    }

    /// <summary>
    /// Repaints the moving layer on the top level's next frame, falling back to the
    /// dispatcher when the board is not in a top level.
    /// </summary>
    private void RequestFrame()
    {
        // Repeated requests within one frame collapse into a single repaint.
        if (_framePending)
        {
            return;
        }

        _framePending = true;

        if (TopLevel.GetTopLevel(this) is { } top)
        {
            top.RequestAnimationFrame(_ =>
            {
                _framePending = false;
                _moving.InvalidateVisual();
            });
        }
        else
        {
            Dispatcher.UIThread.Post(
                () =>
                {
                    _framePending = false;
                    _moving.InvalidateVisual();
                },
                DispatcherPriority.Render);
        }
    }

    // -----------------------------------------------------------------
    //  Navigation
    // -----------------------------------------------------------------

    private void UpdateTargets()
    {
        _targets.Clear();

        if (Session is { Selection: { } held } session)
        {
            foreach (PileId pile in TapToMove.Targets(session.Game, held))
            {
                _targets.Add(pile);
            }
        }
    }

    private void Navigate(NavDirection aDirection)
    {
        if (_cursor is not { Pile: var pile, CardIndex: var index }
            || Session is not { } session
            || _layout == null)
        {
            ShowCursor(DefaultCursor());
            return;
        }

        Pile model = session.Game.State[pile];

        // Up and down first step through the cards of a tableau column. Walking back
        // down is always allowed; walking up only onto a card the engine would carry.
        if (pile.Kind == PileKind.Tableau && index >= 0)
        {
            if (aDirection == NavDirection.Up
                && index > 0
                && MoveRules.CanPickUp(session.Game.Variant, model, model.Count - index + 1))
            {
                ShowCursor(new PileHit(pile, --index));
                return;
            }

            if (aDirection == NavDirection.Down && index < model.Count - 1)
            {
                ShowCursor(new PileHit(pile, ++index));
                return;
            }
        }

        // Outside a column, or at its ends, the layout picks the neighbouring pile; where it has
        // none, the cursor stays put.
        PileId? neighbour = _layout.Neighbor(pile, aDirection);

        if (neighbour is { } next)
        {
            // An empty pile gives index -1, which CursorRect and DescribeCursor treat as the
            // pile's empty slot.
            ShowCursor(new PileHit(next, session.Game.State[next].Count - 1));
        }
    }

    private void JumpToColumn(int aColumn)
    {
        if (Session is not { } session || aColumn >= session.Game.State.Tableau.Count)
        {
            return;
        }

        PileId pile = PileId.Tableau(aColumn);
        ShowCursor(new PileHit(pile, session.Game.State[pile].Count - 1));
    }

    private PileHit? DefaultCursor()
    {
        if (Session is not { } session)
        {
            return null;
        }

        // A held group's pile comes first, so the cursor starts where the next move will be made.
        PileId pile = session.Selection is { } held ? held.Pile : PileId.Tableau(0);
        return new PileHit(pile, session.Game.State[pile].Count - 1);
    }

    private void ShowCursor(PileHit? aHit)
    {
        _cursor = aHit;
        UpdateCursorName();

        if (aHit is { } hit && _layout != null && Session is { } session)
        {
            // The outline is inflated slightly so that scrolling keeps the cursor frame visible,
            // not only the card.
            this.BringIntoView(ToRect(CursorRect(session.Game.State, _layout, hit)).Inflate(_layout.CardWidth * 0.1));
        }

        _moving.InvalidateVisual();
    }

    private void UpdateCursorName()
    {
        if (_cursor is not { } hit || Session is not { } session)
        {
            AutomationProperties.SetName(this, "Card table");
            return;
        }

        string announcement = DescribeCursor(session.Game.State[hit.Pile], hit.CardIndex);

        // The text is spoken only when it changes, so repeated updates at the same place stay
        // quiet.
        if (announcement != AutomationProperties.GetName(this))
        {
            AutomationProperties.SetName(this, announcement);
            ScreenReader.Say(announcement);
        }
    }

    // -----------------------------------------------------------------
    //  Drawing
    // -----------------------------------------------------------------

    /// <summary>
    /// Words for what the cursor stands on. The position in its pile matters: every card
    /// of a column has the same pile name.
    /// </summary>
    private static string DescribeCursor(Pile aPile, int aCardIndex)
    {
        string name = PileNames.Describe(aPile.Id);

        if (aPile.IsEmpty)
        {
            return name + ", empty";
        }

        string Cards(int aCount)
        {
            return aCount == 1 ? "card" : "cards";
        }

        string result = aPile.Id.Kind switch
        {
            PileKind.Stock => name + string.Create(CultureInfo.InvariantCulture, $", {aPile.Count} {Cards(aPile.Count)}"),
            _ when aCardIndex >= 0 && aCardIndex < aPile.Count => Describe(aPile, aCardIndex),
            _ => name
        };

        // The face-down count is added only for tableau columns.
        int buried = aPile.Count - aPile.FaceUpCount;

        if (buried > 0 && aPile.Id.Kind == PileKind.Tableau)
        {
            result += string.Create(CultureInfo.InvariantCulture, $", {buried} face down");
        }

        return result;

        string Describe(Pile aFound, int aIndex)
        {
            string line = name;

            // A face-down card is announced by its pile name only.
            if (aFound[aIndex].FaceUp)
            {
                line += ", " + aFound[aIndex].Card.AccessibleName.ToLowerInvariant();

                int onTop = aFound.Count - 1 - aIndex;

                if (onTop > 0)
                {
                    line += string.Create(CultureInfo.InvariantCulture, $", {onTop} {Cards(onTop)} on it");
                }
            }

            return line;
        }
    }

    private void DrawPlaced(
        DrawingContext aContext,
        PlacedCard aPlaced,
        Rect aRect,
        BoardLayout aLayout,
        CardPalette aPalette,
        bool aHeld)
    {
        if (aPlaced.FaceUp)
        {
            CardPainter.DrawCard(aContext, aPlaced.Card, aRect, aLayout.Cards, aPalette, aHeld);
        }
        else
        {
            CardPainter.DrawBack(aContext, aRect, aPalette);
        }
    }

    private static void DrawEmpty(
        DrawingContext aContext,
        Game aGame,
        PileLayout aPile,
        CardPalette aPalette,
        double aFontSize)
    {
        Rect slot = ToRect(aPile.Slot);
        Variant variant = aGame.Variant;
        GameState state = aGame.State;

        // An empty stock that can still be turned over from the waste shows the recycle
        // mark.
        if (aPile.Id.Kind == PileKind.Stock
            && state.Waste is { IsEmpty: false }
            && (variant.MaxStockRecycles is not { } recycles
                || state[GameCounter.StockRecycles] < recycles))
        {
            CardPainter.DrawRecycleSlot(aContext, slot, aPalette);
            return;
        }

        if (!aPile.Anchors)
        {
            return;
        }

        string? label = aPile.Id.Kind switch
        {
            PileKind.Foundation => variant.FoundationBuild == FoundationBuild.CompleteRuns ? "K–A" : "A",
            PileKind.Tableau when variant.EmptyTableau == EmptyTableau.KingsOnly => "K",
            _ => null
        };

        CardPainter.DrawSlot(aContext, slot, aPalette, label, aFontSize);
    }

    private void DrawTargets(DrawingContext aContext, GameState aState, BoardLayout aLayout, CardPalette aPalette)
    {
        if (_targets.Count == 0)
        {
            return;
        }

        double width = aLayout.CardWidth;
        Pen pen = new(aPalette.TargetOutline, Math.Max(3, width * 0.045), new DashStyle([2.0, 1.2], 0));

        foreach (PileId target in _targets)
        {
            Pile pile = aState[target];
            // An empty target is outlined at its slot; otherwise the top card is outlined.
            BoxRect rect = pile.IsEmpty ? aLayout[target].Slot : aLayout.CardRect(pile, pile.Count - 1);

            aContext.DrawRectangle(null, pen, ToRect(rect).Inflate(width * 0.03), width * 0.09, width * 0.09);
        }
    }

    private void DrawCursor(DrawingContext aContext, GameState aState, BoardLayout aLayout, CardPalette aPalette)
    {
        if (_cursor is not { } hit || !aState.Has(hit.Pile))
        {
            return;
        }

        double width = aLayout.CardWidth;
        Rect rect = ToRect(CursorRect(aState, aLayout, hit)).Inflate(width * 0.06);

        aContext.DrawRectangle(
            null,
            new Pen(aPalette.Cursor, Math.Max(3, width * 0.05)),
            rect,
            width * 0.1,
            width * 0.1);
    }

    /// <summary>
    /// The cards a cursor hit actually outlines: in a column fanned down, from the card
    /// under the cursor to the top card.
    /// </summary>
    private static BoxRect CursorRect(GameState aState, BoardLayout aLayout, PileHit aHit)
    {
        Pile pile = aState[aHit.Pile];

        if (pile.IsEmpty || aHit.CardIndex < 0)
        {
            return aLayout[aHit.Pile].Slot;
        }

        // The outline always reaches the top card. In a column fanned down it starts from the card
        // under the cursor, covering every card that would be carried.
        BoxRect card = aLayout.CardRect(pile, pile.Count - 1);
        BoxRect carried = aLayout[aHit.Pile].Fan == Fan.Down
            ? aLayout.CardRect(pile, Math.Min(aHit.CardIndex, pile.Count - 1))
            : card;

        // The outline runs from the top-left of the first carried card to the bottom-right of the
        // top card.
        return new BoxRect(carried.X, carried.Y, card.Right - carried.X, card.Bottom - carried.Y);
    }

    /// <summary>
    /// The highest card of a pile that is not in flight, or the pile's count when all of
    /// it is.
    /// </summary>
    private static int TopStill(Pile aPile, HashSet<(PileId, int)> aFlying)
    {
        for (int index = aPile.Count - 1; index >= 0; index--)
        {
            if (!aFlying.Contains((aPile.Id, index)))
            {
                return index;
            }
        }

        // Returning Count when every card is in flight makes the still layer draw nothing for that
        // pile.
        return aPile.Count;
    }

    private static BoxRect Lerp(BoxRect aFrom, BoxRect aTo, double aProgress)
    {
        // Only the position is interpolated, and the size is always the target's. For example, at
        // progress 0.5, X goes from 100 toward 200 and lands on 150.
        return new BoxRect(
            aFrom.X + (aTo.X - aFrom.X) * aProgress,
            aFrom.Y + (aTo.Y - aFrom.Y) * aProgress,
            aTo.Width,
            aTo.Height);
    }

    private static Rect ToRect(BoxRect aRect)
    {
        return new Rect(aRect.X, aRect.Y, aRect.Width, aRect.Height);
    }

    private sealed class Layer : Control
    {
        private readonly Action<DrawingContext> _render;

        public Layer(Action<DrawingContext> aRender)
        {
            _render = aRender;
        }

        public override void Render(DrawingContext aContext)
        {
            // The layer holds no state of its own; it draws through the board's callback, so each
            // layer can be invalidated by itself.
            _render(aContext);
        }
    }

    /// <summary>
    /// A card's segment of a slide: where it lands is in <see cref="GameBoard"/>'s
    /// per-pile map, so where it has come from is all that has to be recorded with it.
    /// </summary>
    private readonly record struct Flight
    {
        public Flight(PileId aPile, int aIndex, BoxRect aFrom)
        {
            Pile = aPile;
            Index = aIndex;
            From = aFrom;
        }

        public PileId Pile { get; }

        public int Index { get; }

        public BoxRect From { get; }
    }
}
