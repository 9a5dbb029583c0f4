/*
 * Builds the main view model from a page address and width through Ui.Open, then checks what it
 * chose to show. The first test reads the game, the deal and three display settings from one query
 * string. The second shows a family name standing for its default game, with a different default
 * on a narrow screen. The third opens an empty address and checks it resumes the last game played.
 * Each test keeps a Host alive, so saving and loading go through the Host's in-memory store.
 */
using Albetia.Engine.Presentation;

namespace Albetia.Tests;

/// <summary>Starting the program from the page's address and width.</summary>
public class StartTests
{
    [Fact]
    public void TheGameDealAndDisplaySettingsInTheAddressAreTheOnesShown() => Ui.Run(() =>
    {
        using var host = new Host();
        var model = Ui.Open("?game=spider-2&deal=42&print=xl&fourcolor=1&contrast=high");
        Assert.Equal("Spider (two suits) · game 42", model.GameTitle);
        Assert.True(model.IsCards);
        Assert.Equal(PrintLevel.ExtraLarge, model.PrintLevel);
        Assert.True(model.FourColor);
        Assert.True(model.HighContrast);
    });

    [Fact]
    public void AFamilyNameOpensThatFamilysDefaultAndPyramidOnANarrowScreen() => Ui.Run(() =>
    {
        using var host = new Host();
        Assert.Equal("mahjong-turtle", Ui.Open("?game=mahjong&deal=3").Session.Info.Id);
        // Ui.Open marks the screen narrow when the width is below 600, so at 412.5 the same
        // address picks the pyramid layout instead of the turtle.
        Assert.Equal("mahjong-pyramid", Ui.Open("?game=mahjong&deal=3", width: 412.5).Session.Info.Id);
        Assert.Equal("sudoku-easy", Ui.Open("?game=sudoku&deal=3").Session.Info.Id);
    });

    [Fact]
    public void AnAddressWithNoGameResumesTheLastGamePlayedWithAWelcomeBack() => Ui.Run(() =>
    {
        using var host = new Host();
        var first = Ui.Open("?game=klondike-3&deal=12");
        // One tap on the stock adds a single move to the history, so the resumed state can be told
        // apart from a fresh deal.
        first.CardSession.Tap(Albetia.Engine.Play.PileId.Stock, -1);
        Assert.Single(first.CardSession.Game.History);

        // The empty query names no game, so the game shown has to come from what the first session
        // left in this Host's store.
        var again = Ui.Open("");
        Assert.Equal("Klondike (draw three) · game 12", again.GameTitle);
        Assert.Equal(first.CardSession.Game.State.Describe(), again.CardSession.Game.State.Describe());
        Assert.Equal("Welcome back. Your game is just as you left it.", again.StatusText);
    });
}
