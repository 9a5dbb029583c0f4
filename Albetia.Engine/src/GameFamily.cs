namespace Albetia.Engine;
/// <summary>The kind of game.</summary>
public enum GameFamily {
    /// <summary>Card solitaire.</summary>
    Solitaire,

    /// <summary>Sudoku.</summary>
    Sudoku,

    /// <summary>Mahjong solitaire.</summary>
    Mahjong,
}
