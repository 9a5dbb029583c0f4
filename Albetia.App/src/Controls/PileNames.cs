using Albetia.Engine.Play;

namespace Albetia.App.Controls;

/// <summary>The spoken names of the piles, numbered from one as a player counts them.</summary>
public static class PileNames
{
    /// <summary>A pile's name, starting with a capital: "The deck", "Column 3", "Foundation 1".</summary>
    public static string Describe(PileId pile) => pile.Kind switch
    {
        PileKind.Stock => "The deck",
        PileKind.Waste => "The turned-over cards",
        PileKind.Foundation => $"Foundation {pile.Index + 1}",
        PileKind.Tableau => $"Column {pile.Index + 1}",
        _ => $"Free cell {pile.Index + 1}",
    };
}
