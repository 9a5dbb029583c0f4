using Albetia.Engine.Variants;

namespace Albetia.Engine.Play;

/// <summary>
/// Plays a game out on its own once every card left can go to the foundations, so the
/// player need only press a button to finish.
/// </summary>
public static class AutoFinish
{
    /// <summary>
    /// The first legal move of a top card to a foundation, looking through the piles in the
    /// order <see cref="GameState.AllPiles"/> gives them and passing over the stock and the
    /// foundations themselves. Null when there is no such move.
    /// </summary>
    public static MoveRequest? NextMove(Variant variant, GameState state)
    {
        // Stock is skipped because drawing from it is not a move to a foundation; foundations are
        // skipped so nothing shuffles between them.
        foreach (Pile source in state.AllPiles)
        {
            if (source.IsEmpty || source.Id.Kind is PileKind.Stock or PileKind.Foundation)
            {
                continue;
            }
            foreach (Pile foundation in state.Foundations)
            {
                MoveRequest move = new(source.Id, foundation.Id);
                // Each foundation is asked in turn, so with several that could take the card the
                // earliest one in the list wins.
                if (MoveRules.IsLegal(variant, state, move))
                {
                    return move;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Whether the game can be played out from here: the stock is empty, and playing every
    /// move <see cref="NextMove"/> offers leaves no card outside the foundations.
    /// </summary>
    /// <remarks>
    /// The moves are only tried: the position is put back as it was before this returns.
    /// </remarks>
    public static bool CanFinish(Variant variant, GameState state)
    {
        Pile? stock = state.Stock;
        if (stock is not null && !stock.IsEmpty)
        {
            return false;
        }

        // Every step applied is kept so the finally block can take them back newest first.
        List<Step> tried = [];
        try
        {
            // Each move puts at least one card on a foundation, so the loop ends once no top card
            // fits anywhere.
            while (NextMove(variant, state) is { } move)
            {
                MoveRules.TryPlan(variant, state, move, out Move? plan, out string? _);
                // NextMove only returns moves IsLegal accepts, and TryPlan plans exactly those, so
                // plan is set here.
                foreach (Step step in plan!.Steps)
                {
                    step.Apply(state);
                    tried.Add(step);
                }
            }

            foreach (Pile pile in state.AllPiles)
            {
                if (pile.Id.Kind != PileKind.Foundation && !pile.IsEmpty)
                {
                    return false;
                }
            }

            return true;
        }
        finally
        {
            // Undoing in reverse order matters: a flip applied after a move must be undone before
            // that move is.
            for (int i = tried.Count - 1; i >= 0; i--)
            {
                tried[i].Inverse().Apply(state);
            }
        }
    }
}
