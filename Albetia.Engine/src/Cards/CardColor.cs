namespace Albetia.Engine.Cards;
/// <summary>A card's colour.</summary>
public enum CardColor : byte {
    /// <summary>Clubs and spades.</summary>
    Black,

    /// <summary>Hearts and diamonds.</summary>
    Red,
}
