namespace Albetia.Engine.Sudoku;

/// <summary>
/// What the player asked for. It says nothing about what changes.
/// </summary>
public readonly record struct SudokuRequest(
    SudokuAction Action,
    int Square,
    int Digit = 0)
{
    /// <summary>
    /// A clear request carries no digit, so none is shown.
    /// </summary>
    public override string ToString() =>
        Action == SudokuAction.Clear
            ? $"clear {Square}"
            : $"{Action} {Digit} at {Square}";
}

/// <summary>
/// One square's change inside a move. Its inverse undoes it.
/// </summary>
public sealed record SudokuStep(
    int Square,
    int OldDigit,
    int NewDigit,
    int OldNotes,
    int NewNotes)
{
    /// <summary>
    /// Old and new are swapped, so applying a step and then its inverse restores the square's digit
    /// and notes.
    /// </summary>
    public SudokuStep Inverse() => new(Square, NewDigit, OldDigit, NewNotes, OldNotes);
}

/// <summary>
/// A move with its effects worked out as steps. The inverse steps, taken in
/// reverse order, undo it.
/// </summary>
public sealed class SudokuMove(
    SudokuRequest request,
    IReadOnlyList<SudokuStep> steps)
{
    public SudokuRequest Request { get; } = request;

    public IReadOnlyList<SudokuStep> Steps { get; } = steps;

    /// <summary>
    /// Reversed so that when a move changes the same square more than once, the last change is
    /// undone first. A new array is built on every read.
    /// </summary>
    public IReadOnlyList<SudokuStep> InverseSteps =>
        Steps.Reverse().Select(step => step.Inverse()).ToArray();
}
