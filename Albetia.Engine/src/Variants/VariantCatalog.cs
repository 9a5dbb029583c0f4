/*
 * Lists the eleven solitaire variants in a fixed order, FreeCell first, and GameCatalog.All keeps
 * that order. Find trims the id, ignores case and returns null when nothing matches. Default is
 * the draw-one Klondike.
 */
using Albetia.Engine.Play;

namespace Albetia.Engine.Variants;

public static class VariantCatalog
{
    public static IReadOnlyList<Variant> All { get; } =
    [
        FreeCell.Standard,
        Klondike.DrawOne,
        Klondike.DrawThree,
        Spider.OneSuit,
        Spider.TwoSuits,
        Spider.FourSuits,
        Yukon.Standard,
        FortyThieves.Standard,
        BakersDozen.Standard,
        CellGames.SeahavenTowers,
        CellGames.EightOff,
    ];

    public static Variant Default => Klondike.DrawOne;

    public static Variant? Find(string id) =>
        All.FirstOrDefault(variant =>
            string.Equals(variant.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase));
}
