using Albetia.Engine.Cards;

namespace Albetia.Engine.Play;

/// <summary>
/// A card on a pile and whether anyone can see what it is. Which way round a card lies
/// is part of the state of the game, not something the screen decides.
/// </summary>
public readonly record struct PlacedCard(Card Card, bool FaceUp)
{
    /// <summary>
    /// A face-down card is written in brackets so the position can still be read in full.
    /// </summary>
    public override string ToString() => FaceUp ? Card.ShortName : $"({Card.ShortName})";
}
