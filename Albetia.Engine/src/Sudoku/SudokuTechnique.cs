namespace Albetia.Engine.Sudoku;
/// <summary>The strategies a hint can teach, least to most involved.</summary>
public enum SudokuTechnique {
    /// <summary>A cell whose notes leave one digit.</summary>
    NakedSingle,

    /// <summary>A row, column or box where one digit fits one cell.</summary>
    HiddenSingle,

    /// <summary>Candidates in a row or column confined to one box, or vice versa.</summary>
    LockedCandidates,

    /// <summary>Two cells in one unit whose notes are the same pair of digits.</summary>
    NakedPair,

    /// <summary>Two digits that fit only two cells of a unit, the cells then narrowed to exactly them.</summary>
    HiddenPair,

    /// <summary>Three cells in one unit whose notes use only three digits among them.</summary>
    NakedTriple,

    /// <summary>Three digits that fit only three cells of one unit.</summary>
    HiddenTriple,

    /// <summary>A digit confined to two rows whose cells line up in two columns (and the
    /// transpose), which eliminates the digit from those columns (rows) elsewhere.</summary>
    XWing,
}
