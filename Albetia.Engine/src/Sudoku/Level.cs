namespace Albetia.Engine.Sudoku;

using System.Collections.Immutable;

/// <summary>A level of difficulty: how the puzzles dealt for it are made.</summary>
public sealed class SudokuLevel
{
    /// <summary>The level's id, as written in saved games.</summary>
    public required string Id { get; init; }

    /// <summary>The level's name as shown to a player.</summary>
    public required string Name { get; init; }

    /// <summary>The random stream the level's puzzles are dealt from.</summary>
    public required ulong Stream { get; init; }

    /// <summary>The hardest technique the solver may use when givens are taken away.</summary>
    public required SudokuTechnique Hardest { get; init; }

    /// <summary>A technique that should fail to solve the puzzle for it to be dealt, or <c>null</c> for none.</summary>
    public SudokuTechnique? BeyondReachOf { get; init; }

    /// <summary>The fewest givens a puzzle may be left with; 0 also takes givens away one at a time after the mirrored pairs.</summary>
    public int MinGivens { get; init; }

    /// <summary>
    /// The id, not the name, so a level can be written straight into a saved line.
    /// </summary>
    public override string ToString() => Id;
}

/// <summary>
/// The four levels a player can choose from.
/// </summary>
public static class SudokuLevels
{
    /// <summary>Found by its id, ignoring case and with surrounding spaces taken off first; not one of ours, is <c>null</c>.</summary>
    public static SudokuLevel? Find(string? id)
    {
        // The first level whose id matches wins, so ids must stay distinct across All.
        foreach (SudokuLevel level in All)
        {
            // A null id trims to null, which no level's id equals, so null gives null.
            if (string.Equals(level.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return level;
            }
        }
        return null;
    }

    /// <summary>Solvable with singles alone, and at least 40 givens left.</summary>
    public static SudokuLevel Gentle { get; } = new() { Id = "sudoku-gentle", Name = "Sudoku (gentle)", Stream = 0x53554447, Hardest = SudokuTechnique.HiddenSingle, MinGivens = 40 };

    /// <summary>Solvable with singles alone, and at least 32 givens left.</summary>
    public static SudokuLevel Easy { get; } = new() { Id = "sudoku-easy", Name = "Sudoku (easy)", Stream = 0x53554445, Hardest = SudokuTechnique.HiddenSingle, MinGivens = 32 };

    /// <summary>Solvable with singles, but preferably not with naked singles alone; as few givens as that allows.</summary>
    public static SudokuLevel Medium { get; } = new() { Id = "sudoku-medium", Name = "Sudoku (medium)", Stream = 0x5355444D, Hardest = SudokuTechnique.HiddenSingle, BeyondReachOf = SudokuTechnique.NakedSingle };

    /// <summary>Solvable with techniques up to X-wings, but preferably not with singles alone; as few givens as that allows.</summary>
    public static SudokuLevel Hard { get; } = new() { Id = "sudoku-hard", Name = "Sudoku (hard)", Stream = 0x53554448, Hardest = SudokuTechnique.XWing, BeyondReachOf = SudokuTechnique.HiddenSingle };

    /// <summary>The levels, from the most generous with givens to the barest.</summary>
    public static IReadOnlyList<SudokuLevel> All { get; } = [Gentle, Easy, Medium, Hard];
}
