using Avalonia.Threading;
using Albetia.App.Controls;
using Albetia.App.Startup;
using Albetia.Engine;
using Albetia.Engine.Play;

namespace Albetia.App.ViewModels;

/// <summary>
/// One deal of a card game, played with taps.
/// </summary>
public sealed class CardSession : GameSession, IBoardSession
{
    private Selection? _selection;
    private DispatcherTimer? _finishTimer;

    // Whether auto-finish can be offered now; kept so Hint and CanAct need not ask the engine.
    private bool _canFinish;

    public CardSession(GameInfo game, Game dealt)
        : base(game, dealt.DealNumber)
    {
        Game = dealt;
        _canFinish = AutoFinish.CanFinish(dealt.Variant, dealt.State);
    }

    public event EventHandler<BoardChange>? BoardChanged;

    /// <summary>The game in progress.</summary>
    public Game Game { get; }

    /// <summary>What is picked up now, if anything — drawn by the window.</summary>
    public Selection? Selection => _selection;

    public override bool HasProgress => Game.History.Count > 0;

    public override bool CanUndo => Game.CanUndo;

    public override bool CanRedo => Game.CanRedo;

    public override bool IsWon => Game.IsWon;

    public override string DefaultHint => "Tap a card, then tap where it should go.";

    public override string Hint => _canFinish
        ? "Every card can go to the foundations now. Tap Finish to put them there."
        : "Tap a card, then tap where it should go.";

    public override string WonText =>
        "You won! Well done. Tap New game to play another.";

    public override string HowToPlay =>
        "Tap a card to pick it up, then tap where it should go. Tap a card twice to send it to "
        + "the best place. Tap the deck to turn over more cards. Undo takes back any move.";

    public override string HowToPlayWithKeys =>
        "With a keyboard: the arrow keys move around the table, Enter picks up and puts down, "
        + "Escape puts the cards back, Ctrl+Z undoes and F2 deals a new game.";

    /// <summary>The word on the finishing command.</summary>
    public override string ActionLabel => "Finish";

    public override bool CanAct => _canFinish;

    /// <summary>
    /// Handles a tap on a pile: picks up, puts down or lets go.
    /// </summary>
    public void Tap(PileId pile, int position)
    {
        // Any tap ends a running auto-finish first, so the timer and the player never move cards
        // at the same time.
        Stop();
        TapResult result = TapToMove.Tap(Game, _selection, pile, position);
        switch (result.Outcome)
        {
            case TapOutcome.Selected:
                _selection = result.Selection;
                Raise(new BoardChange(BoardChangeKind.Selection, null),
                    result.Message ?? PickedUp(result.Selection!.Value));
                break;

            case TapOutcome.Moved:
                _selection = null;
                ScreenReader.Say(Described(result.Move!));
                Raise(new BoardChange(BoardChangeKind.Moved, result.Move!.Steps),
                    CompletesRun(result.Move) ? "A full run from king to ace went to the foundations." : null);
                break;

            default:
                // Nothing to pick up or move: let go of whatever was held.
                _selection = null;
                Raise(new BoardChange(BoardChangeKind.Selection, null), result.Message);
                break;
        }
    }

    public void ClearSelection()
    {
        if (_selection is null)
        {
            return;
        }
        _selection = null;
        Raise(new BoardChange(BoardChangeKind.Selection, null), null);
    }

    public override bool Undo()
    {
        Stop();
        _selection = null; // whatever was picked up before the undo is not it any longer
        IReadOnlyList<Step>? undone = Game.Undo();
        if (undone is null)
        {
            return false;
        }
        ScreenReader.Say("Move undone.");
        Raise(new BoardChange(BoardChangeKind.Moved, undone), null);
        return true;
    }

    public override bool Redo()
    {
        Stop();
        _selection = null;
        IReadOnlyList<Step>? redone = Game.Redo();
        if (redone is null)
        {
            return false;
        }
        ScreenReader.Say("Move redone.");
        Raise(new BoardChange(BoardChangeKind.Moved, redone), null);
        return true;
    }

    /// <summary>
    /// Auto finish: makes the next finishing move every fifth of a second until none is left.
    /// </summary>
    public override void Act()
    {
        _selection = null;
        // A single timer runs the whole finish, and Stop clears it; while it is set, Update keeps
        // Finish from being offered again.
        _finishTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
        _finishTimer.Tick += (_, _) => FinishStep();
        _finishTimer.Start();
        // The first step runs at once rather than waiting 200 ms for the first tick.
        FinishStep();
    }

    /// <summary>
    /// Stops a finishing run, if one is going.
    /// </summary>
    public override void Stop()
    {
        if (_finishTimer is null)
        {
            return;
        }
        // Clearing the field before Update matters: Update offers auto-finish only when no timer
        // is set.
        _finishTimer.Stop();
        _finishTimer = null;
        // Stop raises its own quiet refresh, since a finish may end on a failed step with no board
        // change to report.
        Update();
        RaiseRefreshed();
    }

    public override string Write() => GameRecord.Write(Game);

    private void Raise(BoardChange change, string? announcement)
    {
        BoardChanged?.Invoke(this, change);
        Update();
        RaiseChanged(announcement);
    }

    /// <summary>Works out whether auto-finish can be offered now.</summary>
    private void Update()
    {
        // False while a finish is running or the game is won, so the Finish command cannot start a
        // second run.
        _canFinish = _finishTimer is null && !Game.IsWon && AutoFinish.CanFinish(Game.Variant, Game.State);
    }

    /// <summary>
    /// One step of the finishing run.
    /// </summary>
    private void FinishStep()
    {
        MoveRequest? next = AutoFinish.NextMove(Game.Variant, Game.State);
        // Ends the run when no finishing move is left or the engine turns the chosen move down.
        if (next is not { } move || Game.TryMove(move) is not { } done)
        {
            Stop();
            return;
        }

        Raise(new BoardChange(BoardChangeKind.Moved, done.Steps), null);
        // A won game has nothing left to finish, so the timer stops without waiting for a tick
        // that finds no move.
        if (Game.IsWon)
        {
            Stop();
        }
    }

    /// <summary>
    /// Whether the move put a full run of thirteen cards on the foundations.
    /// </summary>
    private static bool CompletesRun(Move move) => move.Steps.Any(step =>
        step is MoveCardsStep { To.Kind: PileKind.Foundation, Count: 13 });

    /// <summary>
    /// What the move did, in words for the screen reader, or null when there is nothing to say.
    /// </summary>
    private string? Described(Move move)
    {
        // Only the first card step is described; any later steps in the move go unspoken.
        MoveCardsStep? place = move.Steps.OfType<MoveCardsStep>().FirstOrDefault();
        if (place is null)
        {
            return null; // no cards moved, nothing to say
        }

        Pile after = Game.State[place.To];

        // The first of the moved cards, where it now lies.
        PlacedCard? put = after.Count >= place.Count ? after[after.Count - place.Count] : null;

        // Turning cards from the deck names only the card left on top of the waste, and says
        // nothing if it lies face down.
        if (place.From.Kind is PileKind.Stock && place.To.Kind is PileKind.Waste)
        {
            return after.Top is { FaceUp: true } top
                ? "Turned over the " + top.Card.AccessibleName.ToLowerInvariant() + "."
                : null;
        }
        // Any other move out of the deck is a deal across the columns.
        if (place.From.Kind is PileKind.Stock)
        {
            return "Dealt a card onto every column.";
        }
        if (place.From.Kind is PileKind.Waste && place.To.Kind is PileKind.Stock)
        {
            return "The deck is turned back over.";
        }

        // Says nothing when the moved cards cannot be found where they went or the first of them
        // lies face down.
        if (put is not { FaceUp: true } head)
        {
            return null;
        }

        string what = head.Card.AccessibleName;
        string text = place.Count == 1
            ? what
            : $"{place.Count} cards, from the {what.ToLowerInvariant()} down,";
        string onto = PileNames.Describe(place.To).ToLowerInvariant();
        // Only the first letter is raised, so "3 cards, from the ..." and a card name both begin a
        // sentence.
        return $"{char.ToUpperInvariant(text[0])}{text[1..]} to {onto}.";
    }

    private string PickedUp(Selection selection)
    {
        Pile pile = Game.State[selection.Pile];
        // The picked-up run is the top selection.Count cards, so its first card lies
        // selection.Count places below the top.
        string what = pile[pile.Count - selection.Count].Card.AccessibleName.ToLowerInvariant();
        return selection.Count == 1
            ? $"You picked up the {what}. Tap where it should go, or tap it again to send it to the best place."
            : $"You picked up {selection.Count} cards, from the {what} down. Tap where they should go.";
    }
}
