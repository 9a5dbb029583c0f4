using System.Diagnostics;
using Albetia.App.Startup;
using Albetia.Engine;
using Albetia.Engine.Mahjong;
using Albetia.Engine.Play;
using Albetia.Engine.Sudoku;
using Albetia.Engine.Variants;

namespace Albetia.App.ViewModels;

/// <summary>
/// What the window needs to hear from whatever is being played — a card game, a Sudoku or a
/// Mahjong board. Each one knows its own rules; the shell asks no more of them than this.
/// </summary>
public abstract class GameSession
{
    /// <summary>
    /// The number is the deal or puzzle number that Start dealt from and that appears on the title
    /// line.
    /// </summary>
    protected GameSession(GameInfo game, int number)
    {
        Info = game;
        Number = number;
    }

    /// <summary>The game being played, for the title line and the menu's name.</summary>
    public GameInfo Info { get; }

    /// <summary>The number of the deal or the puzzle being played.</summary>
    public int Number { get; }

    /// <summary>Something was said — an announcement, and the state to repaint.</summary>
    public event EventHandler<SessionChange>? Changed;

    /// <summary>
    /// Whether there is anything to lose or save.
    /// </summary>
    public abstract bool HasProgress { get; }

    public abstract bool CanUndo { get; }

    public abstract bool CanRedo { get; }

    /// <summary>Whether the game is won.</summary>
    public abstract bool IsWon { get; }

    /// <summary>What to say once won, on the game's own terms.</summary>
    public abstract string WonText { get; }

    /// <summary>The game's own introduction.</summary>
    public abstract string HowToPlay { get; }

    /// <summary>
    /// That introduction as a keyboard player meets it.
    /// </summary>
    public abstract string HowToPlayWithKeys { get; }

    /// <summary>
    /// The hint shown when there is nothing more particular to say.
    /// </summary>
    public abstract string DefaultHint { get; }

    /// <summary>
    /// Sessions override this when they have something more particular to say than the default
    /// hint.
    /// </summary>
    public virtual string Hint => DefaultHint;

    /// <summary>
    /// The name of the game's finishing command, or null when that game has no such command.
    /// </summary>
    public virtual string? ActionLabel => null;

    /// <summary>
    /// Only meaningful for sessions whose ActionLabel is not null.
    /// </summary>
    public virtual bool CanAct => false;

    /// <summary>Step the stored state back one move.</summary>
    public abstract bool Undo();

    /// <summary>
    /// Returns false when there is nothing to redo, as Undo does.
    /// </summary>
    public abstract bool Redo();

    /// <summary>Runs the game's finishing command, if it has one.</summary>
    public virtual void Act()
    {
    }

    /// <summary>Stops a finishing run in its tracks.</summary>
    public virtual void Stop()
    {
    }

    /// <summary>
    /// The game as a record that <see cref="GameSessions.Restore"/> can read back.
    /// </summary>
    public abstract string Write();

    /// <summary>
    /// A null announcement still tells the window to repaint; only Quiet marks a redraw with
    /// nothing of its own to say.
    /// </summary>
    protected void RaiseChanged(string? announcement) =>
        Changed?.Invoke(this, new SessionChange(announcement));

    /// <summary>
    /// Tells the window to redraw, with nothing to announce of its own.
    /// </summary>
    protected void RaiseRefreshed() => Changed?.Invoke(this, new SessionChange(null, Quiet: true));
}

/// <summary>What <c>GameSession.Changed</c> carries — see <see cref="SessionChange.Quiet"/>.</summary>
public sealed record SessionChange(string? Message, bool Quiet = false);

/// <summary>
/// Starts and restores game sessions.
/// </summary>
public static class GameSessions
{
    /// <summary>
    /// Every family that is neither Sudoku nor Mahjong is dealt as a card game from the variant
    /// catalogue.
    /// </summary>
    public static GameSession Start(GameInfo game, int number)
    {
        Stopwatch timer = Stopwatch.StartNew();

        // Each family deals from its own catalogue.
        GameSession result = game.Family switch
        {
            GameFamily.Sudoku => new SudokuSession(game, SudokuGame.Deal(SudokuLevels.Find(game.Id), number)),
            GameFamily.Mahjong => new MahjongSession(game, MahjongGame.Deal(MahjongLayouts.Find(game.Id), number)),
            _ => new CardSession(game, Game.Deal(VariantCatalog.Find(game.Id), number)),
        };
        // The dealing time is sent as invariant JSON so the number does not pick up a local
        // decimal comma.
        StartupProbe.Report(
            "game-dealt", FormattableString.Invariant($"{{\"game\":\"{game.Id}\",\"number\":{number},\"ms\":{timer.Elapsed.TotalMilliseconds:F1}}}"));
        return result;
    }

    public static GameSession? Restore(string? record)
    {
        // At most three parts are split off, so a record must hold at least two words before the
        // rest; the second word names the game.
        string[]? head = record?.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        // An empty or null record, or one naming no known game, restores nothing rather than
        // throwing.
        if (head is not { Length: >= 2 } || GameCatalog.Find(head[1]) is not { } game)
        {
            return null;
        }

        // Each family reads the whole record again, and a record it cannot read gives null rather
        // than an error.
        return game.Family switch
        {
            GameFamily.Sudoku => SudokuRecord.Read(record!) is { } puzzle ? new SudokuSession(game, puzzle) : null,
            GameFamily.Mahjong => MahjongRecord.Read(record!) is { } board ? new MahjongSession(game, board) : null,
            _ => GameRecord.Read(record!) is { } dealt ? new CardSession(game, dealt) : null,
        };
    }

    /// <summary>A new game's number; standard FreeCell keeps to its classic 32,000 deals.</summary>
    public static int RandomNumber(GameInfo game) => game.Id == FreeCell.Standard.Id
        ? Random.Shared.Next(1, 32_001)
        : Random.Shared.Next(1, 1_000_001);
}
