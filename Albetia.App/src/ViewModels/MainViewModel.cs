using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Albetia.App.Startup;
using Albetia.Engine;
using Albetia.Engine.Presentation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Albetia.App.ViewModels;

/// <summary>
/// The whole app's brain. It holds <see cref="Session"/>, the game currently on
/// screen, along with the settings and commands around it.
/// </summary>
public partial class MainViewModel : ObservableObject
{
    private const int MaximumDeal = 1000000;

    private GameSession _session;

    /// <summary>
    /// The game to return to when a quick new game is undone.
    /// </summary>
    private GameSession _previousSession;

    private readonly bool _settingsLoaded;
    private string _spokenStatus;

    /// <summary>
    /// A short description of each game, by its id, shown in the game menu.
    /// </summary>
    private static readonly Dictionary<string, string> Blurbs = new()
    {
        ["freecell"] = "Every card is face up. Use the four free cells to move cards around.",
        ["klondike"] = "Classic Solitaire. Turn over one card at a time from the deck.",
        ["klondike-3"] = "Classic Solitaire, turning over three cards at a time. Harder.",
        ["spider-1"] = "Two decks, all spades. Build runs from king down to ace. The gentlest Spider.",
        ["spider-2"] = "Two decks in spades and hearts. A middling challenge.",
        ["spider-4"] = "Two decks in all four suits. The hardest.",
        ["yukon"] = "Like Klondike with no deck. Move any face-up card, with everything on top of it.",
        ["forty-thieves"] = "Two decks, ten columns, one card at a time, and only one pass through the deck. Hard.",
        ["bakers-dozen"] = "Thirteen columns, every card face up. Empty columns stay empty, so plan ahead.",
        ["seahaven"] = "Like FreeCell, but build in suit and only kings go into empty columns.",
        ["eight-off"] = "Eight free cells, four already full. Build in suit; kings into empty columns.",
        ["sudoku-gentle"] = "Fill the grid so each row, column and box has 1 to 9. Lots of numbers to start with.",
        ["sudoku-easy"] = "Fewer numbers to start with, but every one can be found by looking along a line or box.",
        ["sudoku-medium"] = "As few numbers as it takes. Still no guessing, but you will need to look harder.",
        ["sudoku-hard"] = "Needs notes and some cleverer reasoning. For when you know Sudoku well.",
        ["mahjong-turtle"] =
            "The classic: 144 tiles in five layers. Take away matching pairs. Best on a computer or tablet.",
        ["mahjong-pyramid"] =
            "A smaller game of 80 tiles that fits a phone held upright."
    };

    public MainViewModel(LaunchOptions options)
    {
        // Saved settings are laid over the launch options, so print size, four-colour and contrast
        // come from the store when it holds them.
        options = options.WithSavedSettings(GameStore.Get("settings"));
        Brand = options.Brand;
        // With no version given this stays null, and ShowVersion hides it.
        VersionText = options.Version is { } version ? BrandName + " " + version : null;
        PrintLevel = options.PrintLevel;
        FourColor = options.FourColor;
        HighContrast = options.HighContrast;

        _session = FirstGame(options);
        _session.Changed += OnSessionChanged;
        if (_session.HasProgress) Message = "Welcome back. Your game is just as you left it.";
        DealText = _session.Number.ToString(CultureInfo.InvariantCulture);
        // A heading goes on the first entry and wherever the family differs from the entry before.
        // A family that appears in two separate runs in the catalog gets a heading for each run.
        Games = GameCatalog.All.Select((game, index) => new GameChoice(this, game, Blurbs.GetValueOrDefault(game.Id, string.Empty), index == 0 || GameCatalog.All[index - 1].Family != game.Family ? FamilyHeading(game.Family) : null)).ToArray();

        // Apply the appearance straight away, so the window does not wait for the user
        AppearanceService.Apply(PrintLevel, HighContrast);
        // Set only after the settings properties are assigned above. Their change handlers call
        // SaveSettings, which writes nothing until this is true, so loading does not write the
        // same settings straight back.
        _settingsLoaded = true;
    }

    /// <summary>Which brand this app is shown as - <see cref="LaunchOptions.Brand"/>.</summary>
    public Brand Brand { get; }

    /// <summary>
    /// Any brand other than WelriVel shows the second name.
    /// </summary>
    public string BrandName => Brand == Brand.WelriVel ? "Large Print Games" : "Do Not Disturb Me Games";

    /// <summary>
    /// Every game in the menu, with a heading before the first of each family.
    /// </summary>
    public IReadOnlyList<GameChoice> Games { get; }

    #region The game currently on screen

    public GameSession Session => _session;

    public CardSession CardSession => _session as CardSession;
    public SudokuSession SudokuSession => _session as SudokuSession;
    public MahjongSession MahjongSession => _session as MahjongSession;
    public bool IsCards => _session is CardSession;
    public bool IsSudoku => _session is SudokuSession;
    public bool IsMahjong => _session is MahjongSession;
    /// <summary>
    /// For example, deal 42 gives "&lt;game name&gt; · game 42". The invariant culture keeps the
    /// number free of local digit grouping.
    /// </summary>
    public string GameTitle => string.Create(CultureInfo.InvariantCulture, $"{_session.Info.Name} · game {_session.Number}");

    public bool ShowSiteLinks => SiteLinks.Available;

    /// <summary>It changes when the game does, like the rest here. See <see cref="SiteLinks.FamilyName"/>.</summary>
    public string RulesLinkText => SiteLinks.FamilyName(_session.Info.Name) + " rules";
    public string HomeLinkText => BrandName + " home page";

    /// <summary>Depends on <see cref="SiteLinks.OpensInBrowser"/>.</summary>
    public string SiteLinksNote => SiteLinks.OpensInBrowser
        ? "These open in your web browser. Your game stays here."
        : "Opening a page leaves this game.";

    public string VersionText { get; }

    public bool ShowVersion => VersionText is not null;

    public string HowToPlay => _session.HowToPlay;
    public string HowToPlayWithKeys => _session.HowToPlayWithKeys;
    /// <summary>
    /// This is also true when a quick new game can be taken back, even if the game itself has no
    /// moves to undo.
    /// </summary>
    public bool CanUndo => _session.CanUndo || _previousSession is not null;
    public bool CanRedo => _session.CanRedo;
    public bool IsWon => _session.IsWon;
    public string ActionLabel => _session.ActionLabel ?? string.Empty;
    public bool CanAct => _session.CanAct;

    /// <summary>The won text once won, otherwise the message, or the session's hint when there is none.</summary>
    public string StatusText => IsWon ? _session.WonText : string.IsNullOrEmpty(Message) ? _session.Hint : Message;

    /// <summary>
    /// The shorter label is used in compact layouts to save width.
    /// </summary>
    public string NewGameLabel => IsCompact ? "New" : "New game";

    /// <summary>Gets or sets the value of the <see cref="Message"/> property.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(StatusText))] private string _message;

    /// <summary>Gets or sets the value of the <see cref="DealText"/> property.</summary>
    [ObservableProperty] private string _dealText = "1";

    #endregion

    #region Layout

    /// <summary>Gets or sets the value of the <see cref="IsMenuOpen"/> property.</summary>
    [ObservableProperty] private bool _isMenuOpen;

    /// <summary>
    /// When set, shorter words are used - see <see cref="NewGameLabel"/>.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(NewGameLabel))] private bool _isCompact;

    /// <summary>Gets or sets the value of the <see cref="ShowBrand"/> property.</summary>
    [ObservableProperty] private bool _showBrand = true;

    #endregion

    #region Settings

    [ObservableProperty] private PrintLevel _printLevel;

    partial void OnPrintLevelChanged(PrintLevel value)
    {
        OnPropertyChanged(nameof(IsStandardPrint));
        OnPropertyChanged(nameof(IsLargePrint));
        OnPropertyChanged(nameof(IsExtraLargePrint));
        AppearanceService.Apply(value, HighContrast);
        // Each size change is stored, apart from the one made while loading.
        SaveSettings();
    }

    /// <summary>Gets or sets the value of the <see cref="FourColor"/> property.</summary>
    [ObservableProperty] private bool _fourColor;

    partial void OnFourColorChanged(bool value) => SaveSettings();

    /// <summary>Gets or sets the value of the <see cref="HighContrast"/> property.</summary>
    [ObservableProperty] private bool _highContrast;

    partial void OnHighContrastChanged(bool value)
    {
        // Appearance is rebuilt from both print size and contrast, so changing either one keeps
        // the other.
        AppearanceService.Apply(PrintLevel, value);
        SaveSettings();
    }

    /// <summary>
    /// The print sizes as radio buttons over <see cref="PrintLevel"/>: setting one
    /// to true picks that size, and setting it to false does nothing.
    /// </summary>
    public bool IsStandardPrint
    {
        get => PrintLevel is PrintLevel.Standard;
        // Writes of false are ignored, so unticking one radio button never leaves no size chosen.
        set { if (value) PrintLevel = PrintLevel.Standard; }
    }

    /// <inheritdoc cref="IsStandardPrint"/>
    public bool IsLargePrint
    {
        get => PrintLevel is PrintLevel.Large;
        set { if (value) PrintLevel = PrintLevel.Large; }
    }

    /// <inheritdoc cref="IsStandardPrint"/>
    public bool IsExtraLargePrint
    {
        get => PrintLevel is PrintLevel.ExtraLarge;
        set { if (value) PrintLevel = PrintLevel.ExtraLarge; }
    }

    #endregion

    private static string FamilyHeading(GameFamily family) => family switch
    {
        GameFamily.Sudoku => "Sudoku",
        GameFamily.Mahjong => "Mahjong solitaire",
        _ => "Card games"
    };

    /// <summary>
    /// Opens a game from the menu, and picks a game up where it was left rather than deal afresh.
    /// </summary>
    public void ChooseGame(GameInfo game)
    {
        IsMenuOpen = false;
        // Picking the game already on screen only closes the menu. Use Restart or New to deal
        // again.
        if (game == _session.Info) return;

        var saved = Saved(game);
        // A saved game with progress is resumed. Anything else, including a won or untouched save,
        // gets a fresh random deal.
        if (saved is { HasProgress: true }) SwitchTo(saved, "Here is the " + game.Name + " game you left.");
        else StartGame(game, GameSessions.RandomNumber(game));
    }

    /// <summary>
    /// Undo also takes back a quick new game, to what was being played before it.
    /// Only the most recent swap is remembered, so a second step back does nothing.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo()
    {
        _session.Stop();
        // The game's own undo history comes first. Only when it has nothing left does Undo go back
        // to the game left for a quick new one.
        if (_session.Undo()) return;
        var previous = _previousSession;
        if (previous is null) return;
        // This is cleared before Show, so a second Undo cannot return here again. Show is used
        // rather than SwitchTo so the game being left is not stored as a new Undo target and the
        // game name is not read out.
        _previousSession = null;
        Show(previous, "Back to the game you were playing.");
    }

    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo()
    {
        _session.Stop();
        _session.Redo();
    }

    [RelayCommand]
    private void NewGame() => StartGame(_session.Info, GameSessions.RandomNumber(_session.Info));

    [RelayCommand]
    private void Restart()
    {
        IsMenuOpen = false;
        StartGame(_session.Info, _session.Number, "Started this game again from the beginning.");
    }

    [RelayCommand]
    private void ApplyDeal()
    {
        // Deals run from 1 to MaximumDeal. Text such as "0", "abc" or "1000001" is rejected, the
        // box is put back to the current game's number, and the reason is shown and read aloud.
        if (int.TryParse(DealText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var deal)
            && deal is >= 1 and <= MaximumDeal)
        {
            IsMenuOpen = false;
            StartGame(_session.Info, deal);
        }
        else
        {
            DealText = _session.Number.ToString(CultureInfo.InvariantCulture);
            // With the invariant culture and N0 this reads "Game numbers go from 1 to 1,000,000."
            Message = string.Create(CultureInfo.InvariantCulture, $"Game numbers go from 1 to {MaximumDeal:N0}.");
            ScreenReader.Say(Message);
        }
    }

    [RelayCommand(CanExecute = nameof(CanAct))]
    private void Act() => _session.Act();

    [RelayCommand] private void ToggleMenu() => IsMenuOpen = !IsMenuOpen;

    [RelayCommand]
    private void OpenRules()
    {
        // When no navigation is set up, nothing happens.
        SiteLinks.Navigate?.Invoke(SiteLinks.RulesPath(_session.Info.Name));
    }

    [RelayCommand]
    private void OpenHome()
    {
        if (SiteLinks.Navigate is not null) SiteLinks.Navigate("/");
    }

    /// <param name="message">The message to show, or null for the usual one.</param>
    private void StartGame(GameInfo info, int deal, string message = null)
    {
        // Say that Undo leads back only when an unfinished game is being left.
        var leavingUnfinished = _session.HasProgress && !_session.IsWon;
        // An explicit message, as from Restart, replaces the Undo hint.
        SwitchTo(GameSessions.Start(info, deal), message ?? (leavingUnfinished ? "New game dealt. Undo takes you back to the game you left." : null));
    }

    private void SwitchTo(GameSession session, string message)
    {
        // The outgoing game is stopped before it is kept as the Undo target or replaced.
        _session.Stop();

        // An unfinished game switched away from can be got back with Undo.
        if (_session.HasProgress && !_session.IsWon) _previousSession = _session;

        // The game name is read before Show reads the status, so a screen-reader user hears which
        // game opened first.
        ScreenReader.Say(string.Create(CultureInfo.InvariantCulture, $"{session.Info.Name}, game {session.Number}."));
        Show(session, message);
    }

    private void Show(GameSession session, string message)
    {
        // The old session is unhooked before the swap, so its later Changed events can no longer
        // rewrite Message or save over the game now shown.
        _session.Changed -= OnSessionChanged;
        _session = session;
        _session.Changed += OnSessionChanged;

        DealText = session.Number.ToString(CultureInfo.InvariantCulture);
        Message = message;

        OnPropertyChanged(nameof(Session));
        OnPropertyChanged(nameof(CardSession));
        OnPropertyChanged(nameof(SudokuSession));
        OnPropertyChanged(nameof(MahjongSession));
        OnPropertyChanged(nameof(IsCards));
        OnPropertyChanged(nameof(IsSudoku));
        OnPropertyChanged(nameof(IsMahjong));
        OnPropertyChanged(nameof(HowToPlay));
        OnPropertyChanged(nameof(HowToPlayWithKeys));
        OnPropertyChanged(nameof(ActionLabel));
        Refresh();
        SayStatus();
    }

    private void OnSessionChanged(object sender, SessionChange change)
    {
        // A quiet change keeps the current message and reads nothing, but it still saves and
        // refreshes.
        if (!change.Quiet) Message = change.Message;
        Refresh();
        if (!change.Quiet) SayStatus();
    }

    private static GameSession FirstGame(LaunchOptions options)
    {
        // A variant given at launch wins over the last game stored. With nothing stored, the
        // launch default is used.
        var variant = options.HasVariant ? options.Variant
            : GameStore.Get("last-game") ?? options.Variant;

        var info = GameCatalog.Find(variant);
        if (info is null)
        {
            // A family name rather than a full game id.
            var family = GameCatalog.FindFamily(variant);
            // A family name opens the last game played in that family. If there is none, it opens
            // that family's default, which may differ on a narrow screen. A name that is neither a
            // game nor a family opens the catalog default.
            info = family is { } f
                ? GameCatalog.Find(GameStore.Get(LastOfFamilyKey(f))) ?? GameCatalog.DefaultOf(f, options.NarrowScreen)
                : GameCatalog.Default;
        }

        var saved = Saved(info);
        // The saved game is resumed unless a deal number was asked for that differs from the saved
        // one. In that case the asked-for deal is started.
        return saved is not null && (!options.HasDeal || saved.Number == options.Deal)
            ? saved
            : GameSessions.Start(info, options.HasDeal ? options.Deal : GameSessions.RandomNumber(info));
    }

    /// <summary>
    /// The saved, unfinished game of exactly this kind, or null if there is none.
    /// </summary>
    private static GameSession Saved(GameInfo info)
    {
        var session = GameSessions.Restore(GameStore.Get(GameKey(info)));
        // Won games, and stored data that restores as a different game, count as no save.
        return session is not null && !session.IsWon && session.Info == info ? session : null;
    }

    private static string GameKey(GameInfo info) => "game:" + info.Id;

    private static string LastOfFamilyKey(GameFamily family) => "last-game:" + family.ToString().ToLowerInvariant();

    private void SaveGame()
    {
        GameStore.Set(GameKey(_session.Info), _session.Write());
        GameStore.Set("last-game", _session.Info.Id);
        GameStore.Set(LastOfFamilyKey(_session.Info.Family), _session.Info.Id);
    }

    private void SaveSettings()
    {
        if (_settingsLoaded)
            GameStore.Set("settings", LaunchOptions.SettingsQuery(PrintLevel, FourColor, HighContrast));
    }

    /// <summary>
    /// Reads the status out, unless it is the default hint or was just read. A message
    /// that is set again is read again, even when its text is the same as before.
    /// </summary>
    private void SayStatus()
    {
        var status = StatusText;
        // The status is read unless it is the game's default hint. It is also read when it is new,
        // or when it is the current Message, so repeating a message reads it again. For example,
        // showing the same hint twice is read once, but setting the same message twice is read
        // both times.
        if (status != _session.DefaultHint && (status != _spokenStatus || status == Message))
            ScreenReader.Say(status);
        // This is recorded even when nothing was read, so the next comparison is against what is
        // on screen.
        _spokenStatus = status;
    }

    /// <summary>
    /// Saves the game and tells the view about everything that may have changed with it.
    /// </summary>
    private void Refresh()
    {
        // Every change, quiet ones included, is saved straight away, along with the last game
        // played overall and the last of its family.
        SaveGame();
        OnPropertyChanged(nameof(GameTitle));
        OnPropertyChanged(nameof(RulesLinkText));
        OnPropertyChanged(nameof(CanUndo));
        OnPropertyChanged(nameof(CanRedo));
        OnPropertyChanged(nameof(IsWon));
        OnPropertyChanged(nameof(CanAct));
        OnPropertyChanged(nameof(StatusText));
        UndoCommand.NotifyCanExecuteChanged();
        RedoCommand.NotifyCanExecuteChanged();
        ActCommand.NotifyCanExecuteChanged();
        foreach (var choice in Games) choice.Refresh();
    }
}
