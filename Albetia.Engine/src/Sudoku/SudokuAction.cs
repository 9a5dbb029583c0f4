namespace Albetia.Engine.Sudoku;
/// <summary>What a move does.</summary>
public enum SudokuAction : byte {
    /// <summary>Enter the candidate's digit as the cell's answer.</summary>
    Place,

    /// <summary>Empty the cell: its digit, or its notes when it holds none.</summary>
    Clear,

    /// <summary>Toggle one note.</summary>
    Note,
}
