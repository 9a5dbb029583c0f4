using Albetia.Engine.Cards;

namespace Albetia.Engine.Play;

/// <summary>The cards a player has picked up: the top <see cref="Count"/> cards of <see cref="Pile"/>.</summary>
public readonly record struct Selection(PileId Pile, int Count);

/// <summary>What one tap did, the selection standing after it, the move it made and a message for the player.</summary>
public sealed record TapResult(TapOutcome Outcome, Selection? Selection = null, Move? Move = null, string? Message = null);

/// <summary>One player's tap, turned into the change that follows from it.</summary>
public static class TapToMove
{
    /// <summary>What one tap does.</summary>
    /// <param name="game">The game being played.</param>
    /// <param name="selection">The cards picked up by an earlier tap, if any.</param>
    /// <param name="pile">What the player tapped.</param>
    /// <param name="card">
    /// Where on it, counted from the bottom; negative when no particular card was tapped.
    /// </param>
    public static TapResult Tap(Game game, Selection? selection, PileId pile, int card)
    {
        // A tap on the stock ignores and keeps no selection. It always asks the game to deal,
        // whatever was picked up before.
        if (pile.Kind == PileKind.Stock)
            return Play(game, MoveRequest.ClickStock, TapOutcome.Refused);

        if (selection is not { } standing)
            return PickUp(game, pile, card);

        if (standing.Pile == pile)
        {
            var from = game.State[pile];
            // The number of cards from the tapped one to the top. With 7 cards and card 4 that is
            // 3, and it matches a selection of 3. A tap with no card counts as matching.
            var under = card < 0 ? standing.Count : from.Count - card;
            // Tapping a different card in the same tableau pile starts a new selection there
            // instead of moving. On other piles only the top card can be picked up, so any tap
            // there plays the selection.
            if (under != standing.Count && pile.Kind == PileKind.Tableau)
                return PickUp(game, pile, card);

            if (BestMove(game, standing) is not { } taken)
                return new TapResult(TapOutcome.Cleared, null, null, "That card has nowhere to go right now.");

            return Play(game, taken, TapOutcome.Cleared);
        }

        // A tap on another pile tries to drop the selection there.
        var attempt = new MoveRequest(standing.Pile, pile, standing.Count);
        return Play(game, attempt, TapOutcome.Cleared);
    }

    public static TapResult PickUp(Game game, PileId from, int card)
    {
        var state = game.State;
        if (!state.Has(from) || from.Kind == PileKind.Stock)
            return new TapResult(TapOutcome.Refused, null, null, "Tap a card first, then tap where it should go.");
        var pile = state[from];
        if (pile.IsEmpty)
            return new TapResult(TapOutcome.Refused, null, null, "Tap a card first, then tap where it should go.");

        // Off the tableau, or a tableau tap that hits no card, picks up just the top card.
        var count = 1;
        switch (from.Kind)
        {
            case PileKind.Foundation:
                // Some variants keep foundation cards where they are.
                if (!game.Variant.FoundationCardsCanMoveBack)
                    return new TapResult(TapOutcome.Refused, null, null, "Cards on a foundation stay there.");
                break;
            case PileKind.Tableau:
                // Picking up a card in a tableau pile takes every card above it too.
                if (card >= 0 && card < pile.Count)
                {
                    if (!pile[card].FaceUp)
                        return new TapResult(TapOutcome.Refused, null, null, "That card is face down.");
                    // Card 2 of a 5-card pile picks up the cards at 2, 3 and 4, so count is 3.
                    count = pile.Count - card;
                    if (!MoveRules.CanPickUp(game.Variant, pile, count))
                        return new TapResult(TapOutcome.Refused, null, null, "Those cards are not in order, so they can't move together.");
                }

                break;
        }

        var selection = new Selection(from, count);
        // The selection stands even with nowhere to go. The message only warns the player.
        var message = BestMove(game, selection) is null ? "That card has nowhere to go right now." : null;
        return new TapResult(TapOutcome.Selected, selection, null, message);
    }

    /// <summary>Every pile <paramref name="selection"/> could land on right now, in a stable order.</summary>
    public static IEnumerable<PileId> Targets(Game game, Selection selection)
    {
        var state = game.State;
        foreach (var pile in state.AllPiles)
            if (pile.Id != selection.Pile && game.IsLegal(new MoveRequest(selection.Pile, pile.Id, selection.Count)))
                yield return pile.Id;
    }

    /// <summary>
    /// The pile <paramref name="selection"/> should go to when there are several: a foundation, then a tableau
    /// pile of the same suit, then any other non-empty tableau pile, then an empty tableau pile, then a cell.
    /// </summary>
    public static MoveRequest? BestMove(Game game, Selection selection)
    {
        var state = game.State;
        var from = selection.Pile;
        // The lowest of the selected cards, the one that has to fit wherever the selection lands.
        var moving = state[from][state[from].Count - selection.Count].Card;
        // Only a tableau selection that takes every card in its pile counts as whole. It is used
        // to skip empty tableau piles as a target.
        var whole = from.Kind == PileKind.Tableau && selection.Count == state[from].Count;

        // Foundations first, unless the cards are coming off one.
        if (from.Kind != PileKind.Foundation && First(state.Foundations)
            is { } foundation)
            return foundation;

        // Non-empty tableau piles next, those of the same suit before the rest.
        if (First(state.Tableau, requireEmpty: false, sameSuitOnly: true) is { } sameSuit)
            return sameSuit;

        if (First(state.Tableau, requireEmpty: false) is { } filled)
            return filled;

        // Moving a whole tableau pile onto an empty one gains nothing.
        if (!whole && First(state.Tableau, requireEmpty: true) is { } empty)
            return empty;

        // Cards already in a cell or on a foundation are not put in a cell.
        if (from.Kind is PileKind.Cell or PileKind.Foundation)
            return null;

        return First(state.Cells);

        // A null requireEmpty takes piles empty or not. sameSuitOnly skips empty piles, as they
        // have no top card to match.
        MoveRequest? First(IReadOnlyList<Pile> piles, bool? requireEmpty = default, bool sameSuitOnly = false)
        {
            foreach (var candidate in piles)
            {
                // The source pile is never a target, even when it would otherwise match, since a
                // pile cannot move onto itself.
                if (candidate.Id == from)
                    continue;
                if (requireEmpty is { } wanted && candidate.IsEmpty != wanted)
                    continue;
                if (sameSuitOnly
                    && (candidate.Top?.Card.Suit is not { } suit || suit != moving.Suit))
                    continue;
                var request = new MoveRequest(from, candidate.Id, selection.Count);
                if (game.IsLegal(request))
                    return request;
            }
            return null;
        }
    }

    /// <summary>Tries the move; if the game refuses it, reports <paramref name="onRefused"/> with the game's reason.</summary>
    private static TapResult Play(
        Game game,
        MoveRequest attempt,
        TapOutcome onRefused)
    {
        // Every move goes through the game's own check, so the rules here only choose what to try.
        // They never allow a move the game refuses.
        var move = game.TryMove(attempt, out var reason);
        return move is not null
            ? new TapResult(TapOutcome.Moved, null, move)
            : new TapResult(onRefused, null, null, reason);
    }
}
