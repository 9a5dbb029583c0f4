namespace Albetia.Engine.Cards;
/// <summary>A card's suit, numbered clubs zero through spades three, so a suit index
/// counts clubs, diamonds, hearts, spades.</summary>
public enum Suit : byte {
    /// <summary>Clubs.</summary>
    Clubs,

    /// <summary>Diamonds.</summary>
    Diamonds,

    /// <summary>Hearts.</summary>
    Hearts,

    /// <summary>Spades.</summary>
    Spades,
}
