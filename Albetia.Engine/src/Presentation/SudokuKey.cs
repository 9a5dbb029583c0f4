namespace Albetia.Engine.Presentation;
/// <summary>One Sudoku keypad key.</summary>
public enum SudokuKey {
    /// <summary>The digit 1.</summary>
    One = 1,

    /// <summary>The digit 2.</summary>
    Two,

    /// <summary>The digit 3.</summary>
    Three,

    /// <summary>The digit 4.</summary>
    Four,

    /// <summary>The digit 5.</summary>
    Five,

    /// <summary>The digit 6.</summary>
    Six,

    /// <summary>The digit 7.</summary>
    Seven,

    /// <summary>The digit 8.</summary>
    Eight,

    /// <summary>The digit 9.</summary>
    Nine,

    /// <summary>Clears the cursor's cell.</summary>
    Clear,

    /// <summary>Toggles note mode.</summary>
    Notes,
}
