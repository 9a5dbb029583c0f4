using Albetia.Engine.Cards;

namespace Albetia.Engine.Play;

/// <summary>
/// Deciding whether a move is allowed, and if so what it is made of. Nothing here reads or
/// writes anything: it looks at a position and gives an answer, so a move can be asked about
/// before it is made, and so it can be made again exactly the same way later to be undone.
/// </summary>
public static class MoveRules
{
    /// <summary>Everything a move does to the game, for code drawing it and code remembering it.</summary>
    /// <returns>Whether the move is allowed; if not, <paramref name="whyNot"/> says what the player has done wrong.</returns>
    public static bool TryPlan(
        Variant variant, GameState state, MoveRequest request, out Move? move, out string? whyNot)
    {
        move = null;
        whyNot = Check(variant, state, request);
        if (whyNot is not null)
        {
            return false;
        }

        // Stock clicks and placements are planned differently; every other pile goes through
        // placement.
        List<Step> steps =
            request.From.Kind == PileKind.Stock ? PlanStock(variant, state, request) : PlanPlacement(variant, state, request);
        // Adding the rest of a full run changes what the move is made of, so it is planned
        // on top of the move and not instead of it, and undo takes it back with the move.
        if (variant.FoundationBuild == FoundationBuild.CompleteRuns)
        {
            AddCompletedRuns(variant, state, steps);
        }
        move = new Move(request, steps);
        return true;
    }

    public static bool IsLegal(Variant variant, GameState state, MoveRequest request) =>
        Check(variant, state, request) is null;

    /// <returns>Whether <paramref name="count"/> cards can be taken off from the top of <paramref name="pile"/>.</returns>
    public static bool CanPickUp(Variant variant, Pile pile, int count)
    {
        return count >= 1 && count <= pile.FaceUpCount && (count == 1 || IsPickableRun(variant, pile, count));
    }

    public static bool CanBuildOnFoundation(Pile foundation, Card card) =>
        foundation.Top is { } top
            ? top.Card.Suit == card.Suit && top.Card.Rank + 1 == card.Rank
            : card.Rank == Rank.Ace; // any ace may start any foundation: suits are not distinguished here

    public static bool CanBuildOnTableauCard(TableauBuild build, Card onto, Card card)
    {
        if (onto.Rank != card.Rank + 1)
        {
            return false;
        }

        return build switch
        {
            TableauBuild.AlternateColorsDown => card.Color != onto.Color,
            TableauBuild.SameSuitDown => card.Suit == onto.Suit,
            TableauBuild.AnySuitDown => true,
            _ => false,
        };
    }

    private static string? Check(Variant variant, GameState state, MoveRequest request)
    {
        (PileId fromId, PileId toId, int count) = request;
        if (!state.Has(fromId))
        {
            return "This game has no such pile.";
        }

        // A stock click is judged on its own terms before the target is looked at, since dealing
        // to the columns names no single target.
        if (fromId.Kind == PileKind.Stock)
        {
            return CheckStock(variant, state, request);
        }

        if (!state.Has(toId))
        {
            return "This game has no such pile.";
        }

        if (fromId == toId)
        {
            return "The cards are already there.";
        }

        Pile from = state[fromId];
        Pile to = state[toId];

        if (count < 1 || count > from.Count)
        {
            return "There are not that many cards there.";
        }

        if (count > from.FaceUpCount)
        {
            return "Face-down cards cannot be moved.";
        }

        switch (fromId.Kind)
        {
            case PileKind.Waste:
            case PileKind.Cell:
                if (count != 1)
                {
                    return "Only the top card can be moved from there.";
                }

                break;
            case PileKind.Foundation:
                if (!variant.FoundationCardsCanMoveBack)
                {
                    return "Cards on a foundation stay there.";
                }

                if (count != 1)
                {
                    return "Only the top card can be moved from there.";
                }

                break;
            case PileKind.Tableau:
                if (count > 1)
                {
                    if (!IsPickableRun(variant, from, count))
                    {
                        return "Those cards are not in sequence.";
                    }

                    // The variant may limit how many cards move at once by free space, given the
                    // position and the request.
                    if (variant.MaxRunLength is { } limit && count > limit(state, request))
                    {
                        return "Not enough free space to move that many cards.";
                    }
                }

                break;
        }

        // The card that has to fit is the bottom one of those being moved; the rest follow it.
        Card card = from[from.Count - count].Card;
        switch (toId.Kind)
        {
            case PileKind.Foundation:
                if (variant.FoundationBuild == FoundationBuild.CompleteRuns)
                {
                    // Runs go up whole through AddCompletedRuns, never by the player's move.
                    return "Full runs from king to ace go to the foundations by themselves.";
                }

                if (count != 1)
                {
                    return "Cards go to a foundation one at a time.";
                }

                return CanBuildOnFoundation(to, card) ? null : "That card does not go on this foundation yet.";
            case PileKind.Cell:
                if (count != 1)
                {
                    return "A free cell holds one card.";
                }

                return to.IsEmpty ? null : "That free cell is full.";
            case PileKind.Tableau:
                if (to.Top is not { } onto)
                {
                    return variant.EmptyTableau switch
                    {
                        EmptyTableau.AnyCard => null,
                        EmptyTableau.KingsOnly => card.Rank == Rank.King
                            ? null
                            : "Only a king can go in an empty column.",
                        _ => "Nothing can go in an empty column.",
                    };
                }

                return onto.FaceUp && CanBuildOnTableauCard(variant.TableauBuild, onto.Card, card)
                    ? null
                    : "That card does not fit there.";
            default:
                return "Cards cannot be put there.";
        }
    }

    private static string? CheckStock(Variant variant, GameState state, MoveRequest request)
    {
        if (variant.StockDeal == StockDeal.OneToEachColumn)
        {
            // Here the stock is assumed to exist, since only variants with a stock deal from it.
            if (state.Stock.IsEmpty)
            {
                return "There are no more cards to deal.";
            }

            // Some variants refuse to deal while any column is empty.
            if (variant.DealNeedsEveryColumnFilled)
            {
                foreach (Pile column in state.Tableau)
                {
                    if (column.IsEmpty)
                    {
                        return "Put a card in every empty column before dealing.";
                    }
                }
            }

            return null;
        }

        if (request.To.Kind != PileKind.Waste || state.Waste is null)
        {
            return "The stock deals to the waste pile.";
        }

        if (!state.Stock.IsEmpty)
        {
            return null;
        }

        if (state.Waste.IsEmpty)
        {
            return "The stock is empty.";
        }

        // A limit of null means the waste can be turned over without end.
        return variant.MaxStockRecycles is { } limit && state[GameCounter.StockRecycles] >= limit
            ? "No more passes through the stock."
            : null;
    }

    private static bool IsPickableRun(Variant variant, Pile pile, int count)
    {
        if (variant.RunPickup == RunPickup.TopCardOnly)
        {
            return false;
        }

        if (variant.RunPickup == RunPickup.AnyFaceUp)
        {
            return true;
        }

        TableauBuild build =
            variant.RunPickup == RunPickup.SameSuitRun ? TableauBuild.SameSuitDown : variant.TableauBuild;
        // Each neighbouring pair in the taken run must fit, bottom to top; a run of n cards has n
        // - 1 pairs to check.
        for (int i = pile.Count - count; i < pile.Count - 1; i++)
        {
            if (!CanBuildOnTableauCard(build, pile[i].Card, pile[i + 1].Card))
            {
                return false;
            }
        }

        return true;
    }

    private static List<Step> PlanStock(Variant variant, GameState state, MoveRequest request)
    {
        List<Step> steps = [];
        Pile stock = state.Stock;

        // One card face up to each column in turn, for as long as the stock lasts.
        if (variant.StockDeal == StockDeal.OneToEachColumn)
        {
            // With 3 cards left and 10 columns, only the first 3 columns get one.
            for (int column = 0; column < state.Tableau.Count && column < stock.Count; column++)
            {
                steps.Add(new MoveCardsStep(PileId.Stock, PileId.Tableau(column), 1));
                steps.Add(new FlipStep(PileId.Tableau(column), true));
            }

            return steps;
        }

        if (!stock.IsEmpty)
        {
            // With a draw of three and two cards left, only two are drawn.
            int count = Math.Min(variant.DrawCount, stock.Count);
            for (int i = 0; i < count; i++)
            {
                steps.Add(new MoveCardsStep(PileId.Stock, request.To, 1));
                steps.Add(new FlipStep(request.To, true));
            }

            return steps;
        }

        // The stock is empty: the waste pile is turned back over onto it, and the pass is counted.
        steps.Add(new CounterStep(GameCounter.StockRecycles, 1));
        // Each card is turned face down before it goes, so the stock ends face down and in reverse
        // order of the waste.
        for (int i = 0; i < state.Waste!.Count; i++)
        {
            steps.Add(new FlipStep(request.To, false));
            steps.Add(new MoveCardsStep(request.To, PileId.Stock, 1));
        }

        return steps;
    }

    /// <summary>
    /// Builds onto <paramref name="steps"/> every full run this move leaves sitting on a
    /// tableau, moved up to the first empty foundation. Each step added is applied before
    /// the next is planned, so the position each one is judged against is the one it will
    /// actually be played into.
    /// </summary>
    /// <remarks>
    /// It goes round again until nothing more moves. A face-down card that a run put away
    /// leaves uncovered is turned up when the variant turns exposed tableau cards.
    /// </remarks>
    private static void AddCompletedRuns(Variant variant, GameState state, List<Step> steps)
    {
        List<Step> undo = [];
        try
        {
            // The planned steps are played into the state first, so runs are judged after the move
            // is made.
            foreach (Step step in steps)
            {
                step.Apply(state);
                undo.Add(step);
            }

            bool movedAny = true;
            while (movedAny)
            {
                movedAny = false;
                foreach (Pile column in state.Tableau)
                {
                    if (!IsCompleteRun(column))
                    {
                        continue;
                    }

                    // Runs fill the foundations in order; once none is empty, no more runs can go
                    // up.
                    Pile? destination = FirstEmpty(state.Foundations);
                    if (destination is null)
                    {
                        return;
                    }

                    List<Step> extra =
                    [
                        new MoveCardsStep(column.Id, destination.Id, 13),
                    ];
                    // The card under the thirteen is index Count - 14; with exactly thirteen there
                    // is none to turn.
                    if (variant.FlipExposedTableauCards && column.Count > 13 &&
                        !column[column.Count - 14].FaceUp)
                    {
                        extra.Add(new FlipStep(column.Id, true));
                    }

                    foreach (Step step in extra)
                    {
                        step.Apply(state);
                        undo.Add(step);
                        steps.Add(step);
                    }

                    movedAny = true;
                }
            }
        }
        finally
        {
            // The state is only borrowed for planning: every step applied here is taken back.
            for (int i = undo.Count - 1; i >= 0; i--)
            {
                undo[i].Inverse().Apply(state);
            }
        }
    }

    /// <summary>
    /// True when the cards at the top of <paramref name="pile"/> are a full thirteen, face up, going
    /// down in one suit from the king to the ace.
    /// </summary>
    public static bool IsCompleteRun(Pile pile)
    {
        if (pile.Count < 13)
        {
            return false;
        }

        // With 20 cards, the king must sit at index 7 and the ace on top at 19.
        int run = pile.Count - 13;
        if (!pile[run].FaceUp || pile[run].Card.Rank != Rank.King)
        {
            return false;
        }

        for (int i = run + 1; i < pile.Count; i++)
        {
            if (!pile[i].FaceUp || !CanBuildOnTableauCard(TableauBuild.SameSuitDown, pile[i - 1].Card, pile[i].Card))
            {
                return false;
            }
        }

        return true;
    }

    private static Pile? FirstEmpty(IReadOnlyList<Pile> piles)
    {
        foreach (Pile pile in piles)
        {
            if (pile.IsEmpty)
            {
                return pile;
            }
        }

        return null;
    }

    private static List<Step> PlanPlacement(Variant variant, GameState state, MoveRequest request)
    {
        List<Step> steps = [new MoveCardsStep(request.From, request.To, request.Count)];
        Pile from = state[request.From];

        if (variant.FlipExposedTableauCards && request.From.Kind == PileKind.Tableau &&
            from.Count > request.Count && !from[from.Count - request.Count - 1].FaceUp)
        {
            steps.Add(new FlipStep(request.From, true));
        }

        return steps;
    }
}
