namespace Albetia.Engine.Play;

/// <summary>
/// A game in progress: one deal of one variant, the state of its piles, and the moves
/// played so far. It does not know it is on screen.
/// </summary>
public sealed class Game
{
    /// <summary>
    /// Moves made, oldest first; undo pops from the end.
    /// </summary>
    private readonly List<Move> _played = [];
    /// <summary>
    /// Moves undone, most recent last, so redo replays them in the order they were taken back.
    /// </summary>
    private readonly List<Move> _undone = [];

    private Game(Variant variant, int dealNumber, GameState state)
    {
        Variant = variant;
        DealNumber = dealNumber;
        State = state;
    }

    public Variant Variant { get; }
    public int DealNumber { get; }

    /// <summary>The cards and everything kept about the play, as of now.</summary>
    public GameState State { get; }

    /// <summary>The moves made so far, oldest first.</summary>
    public IReadOnlyList<Move> History => _played;

    public bool CanUndo => _played.Count > 0;

    /// <summary>False as soon as a new move is played, since the undone moves no longer follow.</summary>
    public bool CanRedo => _undone.Count > 0;

    /// <summary>
    /// True once every card of every deck is on a foundation.
    /// </summary>
    public bool IsWon
    {
        get
        {
            int onFoundations = 0;
            foreach (Pile foundation in State.Foundations)
            {
                onFoundations += foundation.Count;
            }

            // A full deck is 52 cards, so two decks need 104 on the foundations.
            return onFoundations == 52 * Variant.Decks;
        }
    }

    public static Game Deal(Variant variant, int dealNumber)
    {
        ArgumentNullException.ThrowIfNull(variant);
        // The variant deals itself; the deal number picks which deal of it, so the same pair gives
        // the same start.
        return new Game(variant, dealNumber, variant.Deal(variant, dealNumber));
    }

    public bool IsLegal(MoveRequest request) => MoveRules.IsLegal(Variant, State, request);

    /// <returns>The move that was made, or null if <paramref name="request"/> is not legal now.</returns>
    public Move? TryMove(MoveRequest request) => TryMove(request, out _);

    /// <returns>The move that was made, or null with <paramref name="whyNot"/> saying what goes wrong.</returns>
    public Move? TryMove(MoveRequest request, out string? whyNot)
    {
        if (!MoveRules.TryPlan(Variant, State, request, out Move plan, out whyNot))
        {
            return null;
        }

        Apply(plan.Steps);
        _played.Add(plan);
        // A new move makes the old redo line meaningless, so it is dropped.
        _undone.Clear();
        return plan;
    }

    /// <summary>The steps that will put the old position back, for whatever has to see the change.</summary>
    /// <returns>The steps replayed, or null if there is nothing to undo.</returns>
    public IReadOnlyList<Step>? Undo()
    {
        if (_played.Count == 0)
        {
            return null;
        }

        // Only the last move can be undone, since each later move was planned on the position the
        // earlier ones left.
        Move move = _played[^1];
        _played.RemoveAt(_played.Count - 1);
        // The inverse is built before anything changes, from the steps as they were made.
        IReadOnlyList<Step> inverse = move.InverseSteps;
        Apply(inverse);
        _undone.Add(move);
        return inverse;
    }

    /// <returns>The steps made again, or null if there is nothing to redo.</returns>
    public IReadOnlyList<Step>? Redo()
    {
        if (_undone.Count == 0)
        {
            return null;
        }

        Move move = _undone[^1];
        _undone.RemoveAt(_undone.Count - 1);
        Apply(move.Steps);
        _played.Add(move);
        return move.Steps;
    }

    private void Apply(IReadOnlyList<Step> steps)
    {
        foreach (Step step in steps)
        {
            step.Apply(State);
        }
    }
}
