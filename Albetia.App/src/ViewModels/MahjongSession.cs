/*
 * Connects a MahjongGame to the screen. The first tap picks a free tile and the second asks the
 * game to remove the pair, while Shuffle, Undo and Redo go to the same game object. Selected holds
 * the first tile of a pair between taps and is cleared by every successful move, shuffle, undo or
 * redo. Each change ends in Raise, which refreshes the cached _hasMove flag, fires BoardChanged
 * with any tiles taken away, then calls the base change notification with a status message. Screen
 * reader lines are spoken before Raise runs.
 */
using System.Globalization;
using Albetia.App.Startup;
using Albetia.Engine;
using Albetia.Engine.Mahjong;

namespace Albetia.App.ViewModels;

/// <summary>
/// A mahjong table: tiles stacked together, and you take them away in matching
/// pairs until the table is clear.
/// </summary>
public sealed class MahjongSession : GameSession
{
    public MahjongSession(GameInfo info, MahjongGame game) : base(info, game.Number)
    {
        Game = game;
        // Cached so Hint and CanAct can read it cheaply. Raise refreshes it after every change.
        _hasMove = game.HasMove;
    }

    /// <summary>(position, tile) pairs to remove from the displayed table.</summary>
    public event EventHandler<MahjongChange>? BoardChanged;

    public MahjongGame Game { get; }

    /// <summary>The tile waiting to be paired.</summary>
    public int? Selected { get; private set; }

    // ---- Status ----

    public override bool HasProgress => Game.History.Count > 0;
    public override bool CanUndo => Game.CanUndo;
    public override bool CanRedo => Game.CanRedo;
    public override bool IsWon => Game.IsWon;

    public override string DefaultHint => "Tap two matching tiles that are free to take them away.";

    public override string Hint =>
        _hasMove
            ? "Tap two matching tiles that are free to take them away."
            : "No free pairs are left. Tap Shuffle to mix up the tiles, or Undo to try another way.";

    public override string WonText => "You cleared the table! Well done. Tap New game to play another.";

    public override string HowToPlay =>
        "Take the tiles away in matching pairs. A tile can be taken when nothing lies on top of it and its left or right side is open; those tiles have the brightest faces. Tap a tile, then a matching one. The matches you can take are outlined in blue. If no pair is left, Shuffle mixes up the tiles. Undo takes back any move.";

    public override string HowToPlayWithKeys =>
        "With a keyboard: the arrow keys move between tiles, Enter picks a tile and then its match, Escape lets go, Ctrl+Z undoes and F2 deals a new game.";

    // ---- Actions ----

    public override string ActionLabel => "Shuffle";

    /// <summary>
    /// Shuffle is offered only when no free pair is left and the table is not yet cleared.
    /// </summary>
    public override bool CanAct => !_hasMove && !Game.IsWon;

    /// <summary>Press a tile, then its match.</summary>
    public void Tap(int index)
    {
        // A tap on a position with no tile does nothing. The ! on the next line relies on this
        // check.
        if (!Game.IsPresent(index))
        {
            return;
        }

        MahjongTile tile = Game[index]!.Value;
        int? chosen = Selected;

        if (chosen is not { } first)
        {
            // WhyNotFree returns null for a tile that can be taken, or otherwise a message saying
            // why it can't.
            string? trapped = Game.WhyNotFree(index);
            if (trapped is not null)
            {
                // A tile you can't take yet is not picked: pressing it
                // says why it is stuck and waits for a tile that is free.
                Raise(trapped);
                return;
            }

            Pick(index, null);
            return;
        }

        // Tapping the picked tile a second time lets it go.
        if (first == index)
        {
            ClearSelection();
            return;
        }

        // The game checks whether the pair is free and matching. When it refuses, it returns null
        // and gives the reason in refused.
        MahjongMove? move = Game.TryPlay(new MahjongRequest(MahjongAction.Remove, first, index), out string? refused);
        if (move is not null)
        {
            Selected = null;
            ScreenReader.Say(string.Create(CultureInfo.InvariantCulture,
                $"Pair of {Plural(tile)} taken. {Game.TilesLeft} {(Game.TilesLeft == 1 ? "tile" : "tiles")} left."));
            Raise(null, Removed(move.Steps));
        }
        else if (refused == "Those two tiles don't match.")
        {
            // The tile you pressed instead is picked up rather than making
            // you start over.
            Pick(index, "Those two don't match, so the " + tile.AccessibleName.ToLowerInvariant() + " is picked instead.");
        }
        else
        {
            // Any other refusal is shown as it is, and the first tile stays picked.
            Raise(refused);
        }
    }

    public void ClearSelection()
    {
        if (Selected is null)
        {
            return;
        }
        Selected = null;
        Raise(null);
    }

    /// <summary>
    /// Undo passes putBack so no removed tiles are reported, because the tiles come back to the
    /// table. Redo reports the tiles its steps take away.
    /// </summary>
    public override bool Undo() => Replay(Game.Undo(), "Move undone.", putBack: true);

    public override bool Redo() => Replay(Game.Redo(), "Move redone.", putBack: false);

    public override void Act()
    {
        // The pick is dropped even when the shuffle is refused.
        Selected = null;
        MahjongMove? move = Game.TryPlay(MahjongRequest.Shuffle, out string? refused);
        if (move is null)
        {
            Raise(refused);
            return;
        }
        ScreenReader.Say("The tiles are shuffled.");
        Raise("The tiles are shuffled. Undo puts them back as they were.");
    }

    public override string Write() => MahjongRecord.Write(Game);

    /// <summary>What a position holds and how open it is, for screen readers.</summary>
    public string Describe(int index)
    {
        if (Game[index] is not { } tile)
        {
            return "No tile";
        }
        // Free is checked first. Otherwise IsExposed separates a tile that is uncovered but
        // blocked on both sides from one that lies under another.
        string open = Game.IsFree(index) ? "free" : Game.IsExposed(index) ? "blocked on both sides" : "covered";
        // Z starts at zero but is read out from one, so Z = 2 is spoken as "layer 3". The bottom
        // layer is not mentioned.
        int layer = Game.Layout.Positions[index].Z;
        return tile.AccessibleName + ", " + open + (layer > 0 ? ", layer " + (layer + 1).ToString(CultureInfo.InvariantCulture) : "")
            + (Selected == index ? ", picked" : "");
    }

    // ---- Feedback ----

    private bool _hasMove;

    private void Pick(int index, string? announce)
    {
        Selected = index;
        MahjongTile tile = Game[index]!.Value;
        // The number of free matches decides which of the two messages below is shown when no
        // announcement is passed in.
        int matches = Game.FreeMatches(index).Count();
        ScreenReader.Say(tile.AccessibleName + ", picked.");
        Raise(announce ?? (matches == 0
            ? "The " + tile.AccessibleName.ToLowerInvariant() + " has no free match right now. Tap it again to let it go."
            : "You picked the " + tile.AccessibleName.ToLowerInvariant() + ". Tap a matching tile; the ones you can take are outlined."));
    }

    private bool Replay(MahjongMove? move, string label, bool putBack)
    {
        if (move is null)
        {
            return false;
        }
        Selected = null;
        ScreenReader.Say(label);
        Raise(null, putBack ? null : Removed(move.Steps));
        return true;
    }

    private void Raise(string? info, IReadOnlyList<(int, MahjongTile)>? removed = null)
    {
        // Refreshed before any listener runs, so Hint and CanAct are already current when they are
        // read.
        _hasMove = Game.HasMove;
        BoardChanged?.Invoke(this, new MahjongChange(removed ?? Array.Empty<(int, MahjongTile)>()));
        RaiseChanged(info);
    }

    /// <summary>
    /// A step counts as a removal only when a tile was at Place before and nothing is there after.
    /// Steps where After is set are left out.
    /// </summary>
    private static List<(int, MahjongTile)> Removed(IReadOnlyList<MahjongStep> steps) =>
        steps.Where(s => s.Before is not null && s.After is null).Select(s => (s.Place, s.Before!.Value)).ToList();

    /// <summary>
    /// Flowers and seasons use fixed words. Bamboo adds "s" to the end. Any other name gains "s"
    /// before " of ", so "x of y" becomes "xs of y".
    /// </summary>
    private static string Plural(MahjongTile tile) => tile.Suit switch
    {
        TileSuit.Bamboo => tile.AccessibleName.ToLowerInvariant() + "s",
        TileSuit.Flower => "flowers",
        TileSuit.Season => "seasons",
        _ => tile.AccessibleName.ToLowerInvariant().Replace(" of ", "s of ", StringComparison.Ordinal),
    };
}
