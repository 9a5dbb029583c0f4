using Albetia.Engine.Cards;

namespace Albetia.Engine.Play;

/// <summary>A pile that cards can live in.</summary>
/// <remarks>
/// <para>
/// Why not just use the <see cref="Pile"/> object itself? Because a move needs to remember "this card went
/// <i>from</i> here", and at that point the game has already changed. An id remembers which pile you meant, and
/// resolves it against whatever the game looks like at the time.
/// </para>
/// <para>It also means a game can be copied without everything pointing at the wrong copy.</para>
/// </remarks>
public readonly record struct PileId(PileKind Kind, int Index = 0)
{
    /// <summary>
    /// Each pile kind has its own numbering, so Index only tells piles of the same kind apart; the
    /// single piles use the default 0.
    /// </summary>
    public static PileId Stock => new(PileKind.Stock);
    public static PileId Waste => new(PileKind.Waste);
    public static PileId Foundation(int index) => new(PileKind.Foundation, index);
    public static PileId Tableau(int index) => new(PileKind.Tableau, index);
    public static PileId Cell(int index) => new(PileKind.Cell, index);

    public override string ToString() => Kind switch
    {
        PileKind.Stock => "S",
        PileKind.Waste => "W",
        PileKind.Foundation => $"F{Index + 1}",   // numbers are 1-based, where everything in the code is 0-based
        PileKind.Tableau => $"T{Index + 1}",
        PileKind.Cell => $"C{Index + 1}",
        _ => throw new InvalidOperationException($"Unknown pile kind {Kind}."),
    };
}

/// <summary>One small part of a move that is easy to undo and to replay.</summary>
public abstract record Step
{
    /// <summary>The step that undoes this one.</summary>
    public abstract Step Inverse();

    /// <summary>Changes <paramref name="state"/>, however many piles that needs.</summary>
    internal abstract void Apply(GameState state);
}

/// <summary>Takes the top <see cref="Count"/> cards off one pile and puts them, in order, on another.</summary>
/// <remarks>
/// That one shape covers the card moves of an ordinary game: stock→waste, waste→tableau,
/// tableau→foundation, tableau→tableau, waste→stock.
/// </remarks>
public sealed record MoveCardsStep(PileId From, PileId To, int Count) : Step
{
    /// <summary>
    /// Undoing puts the same Count cards back. This holds only if the step ran, since it records no
    /// cards, just how many moved from the top.
    /// </summary>
    public override Step Inverse() => new MoveCardsStep(To, From, Count);

    internal override void Apply(GameState state)
    {
        if (From == To)
            throw new InvalidOperationException("A pile cannot move cards onto itself.");
        // The taken cards keep their order, so a run T1→T2×3 goes down on T2 in the same order it
        // was in on T1.
        var moving = state[From].TakeTop(Count);
        state[To].AddRange(moving);
    }

    public override string ToString() => $"{From}→{To}×{Count}";
}

/// <summary>Turns the top card of a pile face up (<c>true</c>) or face down (<c>false</c>).</summary>
public sealed record FlipStep(PileId Pile, bool FaceUp) : Step
{
    public override Step Inverse() => new FlipStep(Pile, !FaceUp);

    internal override void Apply(GameState state)
    {
        var pile = state[Pile];
        // The step refuses a pile already in the wanted state, so applying it twice fails rather
        // than being ignored. That keeps Inverse exact: flipping back always meets the card in the
        // state this step left it.
        if (pile.Top is not { } top || top.FaceUp == FaceUp)
            throw new InvalidOperationException(
                $"Expected a {(FaceUp ? "face-down" : "face-up")} card on top of {Pile}.");
        pile.SetTopFaceUp(FaceUp);
    }

    public override string ToString() => $"flip {Pile} {(FaceUp ? "up" : "down")}";
}

/// <summary>Adds <see cref="Delta"/> (which may be negative) to a counter.</summary>
public sealed record CounterStep(GameCounter Counter, int Delta) : Step
{
    public override Step Inverse() => new CounterStep(Counter, -Delta);

    /// <summary>
    /// Nothing here stops a counter going below zero; a step and its inverse just cancel out.
    /// </summary>
    internal override void Apply(GameState state) => state[Counter] += Delta;

    /// <summary>
    /// The format always shows a sign, so a delta of 3 reads "+3" and -1 reads "-1".
    /// </summary>
    public override string ToString() => $"{Counter}{Delta:+0;-0}";
}
