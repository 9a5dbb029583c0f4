using Albetia.App.Startup;
using Albetia.Engine.Cards;
using Albetia.Engine.Play;
using Avalonia;
using Avalonia.Headless;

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

    public Host()
    {
        GameStore.Load = key => Store.GetValueOrDefault(key);
        GameStore.Save = (key, value) => Store[key] = value;
        ScreenReader.Announce = Said.Add;
        SiteLinks.Navigate = Opened.Add;
    }

    public void Dispose()
    {
        GameStore.Load = null;
        GameStore.Save = null;
        ScreenReader.Announce = null;
        SiteLinks.Navigate = null;
    }
}

/// <summary>One headless Avalonia app for every test that drives a control.</summary>
static class Ui
{
    static readonly HeadlessUnitTestSession Session = HeadlessUnitTestSession.StartNew(typeof(Ui));

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<Albetia.App.App>()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = true });

    public static void Run(Action test) => Session.Dispatch(test, CancellationToken.None).GetAwaiter().GetResult();
}
