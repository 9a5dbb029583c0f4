/*
 * Builds one list of every game, tagged with its family: solitaire variants first, then sudoku
 * levels, then mahjong layouts. It also looks games up by id. Every lookup goes through All, so
 * Default and DefaultOf only work for ids that the three source lists contain, and the ! asserts
 * that they do.
 */
using Albetia.Engine.Mahjong;
using Albetia.Engine.Play;
using Albetia.Engine.Sudoku;
using Albetia.Engine.Variants;

namespace Albetia.Engine;

public sealed record GameInfo(string Id, string Name, GameFamily Family);

public static class GameCatalog
{
    private static List<GameInfo> Build()
    {
        List<GameInfo> games = [];
        foreach (Variant variant in VariantCatalog.All)
            games.Add(new GameInfo(variant.Id, variant.Name, GameFamily.Solitaire));
        foreach (SudokuLevel level in SudokuLevels.All)
            games.Add(new GameInfo(level.Id, level.Name, GameFamily.Sudoku));
        foreach (MahjongLayout layout in MahjongLayouts.All)
            games.Add(new GameInfo(layout.Id, layout.Name, GameFamily.Mahjong));
        return games;
    }

    /// <summary>Every game of every family, solitaire first.</summary>
    public static IReadOnlyList<GameInfo> All { get; } = Build();

    /// <summary>
    /// Spaces around the id and letter case are ignored, so " Klondike " finds the entry with id
    /// "klondike". When nothing matches, the result is null.
    /// </summary>
    public static GameInfo? Find(string id) =>
        All.FirstOrDefault(game => string.Equals(game.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase));

    public static GameFamily? FindFamily(string id) => id?.Trim().ToLowerInvariant() switch
    {
        "solitaire" => GameFamily.Solitaire,
        "sudoku" => GameFamily.Sudoku,
        "mahjong" => GameFamily.Mahjong,
        _ => null,
    };

    /// <summary>The default deal of a family. Mahjong has two flavours of default.</summary>
    public static GameInfo DefaultOf(GameFamily family, bool desert = false) => family switch
    {
        GameFamily.Sudoku => Find(SudokuLevels.Easy.Id)!,
        GameFamily.Mahjong => Find(desert ? MahjongLayouts.Pyramid.Id : MahjongLayouts.Turtle.Id)!,
        _ => Default,
    };

    /// <summary>
    /// This is declared after All because static initializers run in textual order, and Find reads
    /// All.
    /// </summary>
    public static GameInfo Default { get; } =
        Find(VariantCatalog.Default.Id)!;
}
