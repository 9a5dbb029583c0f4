using CommunityToolkit.Mvvm.ComponentModel;
using Albetia.Engine;

namespace Albetia.App.ViewModels;

/// <summary>
/// One game as it appears in the game list.
/// </summary>
public sealed class GameChoice : ObservableObject
{
    private readonly MainViewModel _owner;

    public GameChoice(MainViewModel owner, GameInfo game, string blurb, string? heading)
    {
        _owner = owner;
        Game = game;
        Blurb = blurb;
        Heading = heading;
    }

    /// <summary>Words that head the group this game begins. Null for all but
    /// the first game in a group.</summary>
    public string? Heading { get; }

    public bool HasHeading => Heading is not null;

    /// <summary>The game itself.</summary>
    public GameInfo Game { get; }

    /// <summary>The game's name.</summary>
    public string Name => Game.Name;

    /// <summary>What a player should do in this game.</summary>
    public string Blurb { get; }

    /// <summary>True while this is the game being played. Choosing it starts
    /// a new game.</summary>
    public bool IsSelected
    {
        // Reads the session fresh on every get, so the list only learns of a change when Refresh
        // raises the notice for it.
        get => _owner.Session.Info == Game;
        set
        {
            // Only a true value does anything: unticking the chosen game leaves it playing, and
            // ChooseGame is what moves the selection.
            if (value)
            {
                _owner.ChooseGame(Game);
            }
        }
    }

    /// <summary>Tells the list which game is now the chosen one.</summary>
    internal void Refresh() => OnPropertyChanged(nameof(IsSelected));
}
