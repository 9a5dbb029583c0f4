namespace Albetia.Engine.Cards;
/// <summary>A card's rank, aces low.</summary>
public enum Rank : byte {
    /// <summary>The ace.</summary>
    Ace = 1,

    /// <summary>The 2.</summary>
    Two,

    /// <summary>The 3.</summary>
    Three,

    /// <summary>The 4.</summary>
    Four,

    /// <summary>The 5.</summary>
    Five,

    /// <summary>The 6.</summary>
    Six,

    /// <summary>The 7.</summary>
    Seven,

    /// <summary>The 8.</summary>
    Eight,

    /// <summary>The 9.</summary>
    Nine,

    /// <summary>The 10.</summary>
    Ten,

    /// <summary>The jack.</summary>
    Jack,

    /// <summary>The queen.</summary>
    Queen,

    /// <summary>The king.</summary>
    King,
}
