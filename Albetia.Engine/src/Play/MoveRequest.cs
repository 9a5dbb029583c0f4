namespace Albetia.Engine.Play;

/// <summary>
/// What the player asked for: the cards on <see cref="From"/>, taken from the top <see cref="Count"/>,
/// to go to <see cref="To"/>. Said this way and not as a card, so that moving a stack is the same act as
/// moving one card.
/// </summary>
public readonly record struct MoveRequest(PileId From, PileId To, int Count = 1)
{
    /// <summary>The request a click on the stock makes.</summary>
    public static MoveRequest ClickStock => new(PileId.Stock, PileId.Waste);

    public override string ToString() => Count == 1 ? $"{From}→{To}" : $"{From}→{To}×{Count}";

    public void Deconstruct(out PileId from, out PileId to, out int count) =>
        (from, to, count) = (From, To, Count);
}
