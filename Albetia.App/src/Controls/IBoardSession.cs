using Albetia.Engine.Play;

namespace Albetia.App.Controls;

/// <summary>
/// What the card table plays through: the game to draw, what is picked up, a tap on a pile and
/// letting go, and word of each change to the board.
/// </summary>
public interface IBoardSession
{
    Game Game { get; }

    Selection? Selection { get; }

    event EventHandler<BoardChange>? BoardChanged;

    void Tap(PileId pile, int position);

    void ClearSelection();
}

/// <summary>What changed on the board: only what is picked up, or cards that moved.</summary>
public enum BoardChangeKind
{
    Selection,
    Moved,
}

/// <summary>A change to the board, with the steps that moved cards when there are any.</summary>
public sealed record BoardChange(BoardChangeKind Kind, IReadOnlyList<Step>? Steps);
