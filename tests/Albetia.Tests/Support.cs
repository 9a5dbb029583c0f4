using Albetia.App.Startup;
using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Albetia.App.ViewModels;
using Albetia.App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Threading;

// The app's hooks (store, screen reader, links) are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Albetia.Tests;

/// <summary>Cards written as codes ("KH", "TS"; "#" before one lies face down) put into a dealt game's piles.</summary>
static class Table
{
    public static Card Card(string code) => new(
        (Rank)("A23456789TJQK".IndexOf(code[^2]) + 1), (Suit)"CDHS".IndexOf(code[^1]));

    public static void Set(GameState state, PileId id, params string[] codes)
    {
        var pile = state[id];
        if (pile.Count > 0)
            pile.TakeTop(pile.Count);
        foreach (var code in codes)
            pile.Add(Card(code), faceUp: !code.StartsWith('#'));
    }

    /// <summary>Empties every pile.</summary>
    public static void Clear(GameState state)
    {
        foreach (var pile in state.AllPiles)
            if (pile.Count > 0)
                pile.TakeTop(pile.Count);
    }

    /// <summary>Builds a foundation up in one suit from the ace to <paramref name="upTo"/>.</summary>
    public static void FillFoundation(GameState state, int foundation, Suit suit, Rank upTo)
    {
        for (var rank = Rank.Ace; rank <= upTo; rank++)
            state[PileId.Foundation(foundation)].Add(new Card(rank, suit), faceUp: true);
    }
}

/// <summary>The page's store, screen reader and links, kept in memory for a test.</summary>
sealed class Host : IDisposable
{
    public Dictionary<string, string> Store { get; } = new();
    public List<string> Said { get; } = new();
    public List<string> Opened { get; } = new();
    public List<string> Marks { get; } = new();

    public Host()
    {
        GameStore.Load = key => Store.GetValueOrDefault(key);
        GameStore.Save = (key, value) => Store[key] = value;
        ScreenReader.Announce = Said.Add;
        SiteLinks.Navigate = Opened.Add;
        StartupProbe.Sink = (milestone, _) => Marks.Add(milestone);
    }

    public void Dispose()
    {
        GameStore.Load = null;
        GameStore.Save = null;
        ScreenReader.Announce = null;
        SiteLinks.Navigate = null;
        StartupProbe.Sink = null;
    }
}

/// <summary>One headless Avalonia app for every test that drives a control.</summary>
static class Ui
{
    static readonly HeadlessUnitTestSession Session = Start();

    /// <summary>Starts the app as the browser start does, with focus announcements on as App turns them on for a listening reader.</summary>
    static HeadlessUnitTestSession Start()
    {
        var session = HeadlessUnitTestSession.StartNew(typeof(Ui), AvaloniaTestIsolationLevel.PerAssembly);
        session.Dispatch(ScreenReader.SayFocusedControls, CancellationToken.None).GetAwaiter().GetResult();
        return session;
    }

    /// <summary>The view model for an address and a page width, joined as Program joins them.</summary>
    public static MainViewModel Open(string query, double width = 1280) =>
        new(LaunchOptions.FromUrl("https://albetia.example/" + query) with { NarrowScreen = width < 600 });

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Albetia.App.App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
        .WithAtkinsonHyperlegible();

    static readonly List<Window> Shown = new();

    public static void Run(Action test) => Run(() => { test(); return Task.CompletedTask; });

    /// <summary>Runs a test on the UI thread, closing the windows it showed when it ends.</summary>
    public static void Run(Func<Task> test) => Session.Dispatch(async () =>
    {
        try
        {
            await test();
        }
        finally
        {
            Shown.ForEach(window => window.Close());
            Shown.Clear();
        }
        return 0;
    }, CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>The main view in a window, as the desktop lifetime shows it, laid out and focused on its board.</summary>
    public static Window Show(MainViewModel model)
    {
        var window = new Window { Width = 1000, Height = 800, Content = new MainView(), DataContext = model };
        window.Show();
        Shown.Add(window);
        Settle();
        return window;
    }

    public static void Settle()
    {
        Dispatcher.UIThread.RunJobs();
        AvaloniaHeadlessPlatform.ForceRenderTimerTick();
        Dispatcher.UIThread.RunJobs();
    }

    /// <summary>Settles frame after frame, for at most a second, until <paramref name="done"/> holds: a first frame is reported on the frame after it.</summary>
    public static void SettleUntil(Func<bool> done)
    {
        for (var tries = 0; tries < 50 && !done(); tries++)
        {
            Thread.Sleep(20);
            Settle();
        }
    }

    public static T Find<T>(this Window window, string name) where T : Control =>
        ((MainView)window.Content!).FindControl<T>(name)!;

    /// <summary>A tap at a point of <paramref name="control"/>: a press and a release of the left button.</summary>
    public static void Tap(this Window window, Control control, Point point)
    {
        var at = control.TranslatePoint(point, window)!.Value;
        window.MouseDown(at, MouseButton.Left);
        window.MouseUp(at, MouseButton.Left);
        Settle();
    }

    public static void Press(this Window window, Key key)
    {
        window.KeyPress(key, RawInputModifiers.None, PhysicalKey.None, null);
        window.KeyRelease(key, RawInputModifiers.None, PhysicalKey.None, null);
        Settle();
    }
}
