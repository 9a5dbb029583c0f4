using Albetia.Engine.Cards;

namespace Albetia.Engine.Play;

/// <summary>
/// One pile of cards, bottom to top. Order matters everywhere and never changes silently:
/// cards only ever leave the top of a pile or go onto it.
/// </summary>
public sealed class Pile
{
    private readonly List<PlacedCard> _cards = [];

    internal Pile(PileId id) => Id = id;

    public PileId Id { get; }

    public int Count => _cards.Count;

    public bool IsEmpty => _cards.Count == 0;

    /// <summary>The cards from the bottom up.</summary>
    public PlacedCard this[int index] => _cards[index];

    /// <summary>The card on the top, or null if there is none.</summary>
    public PlacedCard? Top => _cards.Count == 0 ? null : _cards[^1];

    /// <summary>How many of the cards on top are face up, which is how far down a run of them reaches.</summary>
    public int FaceUpCount
    {
        get
        {
            int count = 0;
            int i = _cards.Count - 1;
            // Counting stops at the first face-down card, so face-up cards below it do not count.
            while (i >= 0 && _cards[i].FaceUp)
            {
                count++;
                i--;
            }

            return count;
        }
    }

    internal void Add(Card card, bool faceUp) => _cards.Add(new PlacedCard(card, faceUp));

    internal void AddRange(IEnumerable<PlacedCard> cards) => _cards.AddRange(cards);

    /// <summary>Takes the top <paramref name="count"/> cards off, returning them in order.</summary>
    internal List<PlacedCard> TakeTop(int count)
    {
        // Taking none or more than there are throws; the rules are expected to refuse such moves
        // first.
        if (count < 1 || count > _cards.Count)
        {
            throw new InvalidOperationException($"Cannot take {count} card(s) from {Id}, which holds {_cards.Count}.");
        }

        int from = _cards.Count - count;
        // The cards are taken in their order, bottom to top, so adding them elsewhere keeps the
        // run the right way up.
        List<PlacedCard> taken = _cards.GetRange(from, count);
        _cards.RemoveRange(from, count);
        return taken;
    }

    internal void SetTopFaceUp(bool faceUp)
    {
        if (_cards.Count == 0)
        {
            throw new InvalidOperationException($"Cannot turn over the top card of {Id}: it is empty.");
        }

        _cards[^1] = _cards[^1] with { FaceUp = faceUp };
    }

    public override string ToString() => $"{Id}: {string.Join(' ', _cards)}";
}
