/*
 * Checks that each game family deals the same game for the same number: FreeCell's first game
 * against a fixed layout, every card variant's full deck, Sudoku puzzles solvable with their
 * level's hardest technique, and Mahjong deals cleared in the order the dealer records. It also
 * pins the first outputs of Pcg32 for one pair of constructor arguments and checks that its
 * bounded draws stay in range and come out roughly even. Finally it checks that a random Sudoku
 * solution is a valid grid that depends only on its generator.
 */
using Albetia.Engine.Cards;
using Albetia.Engine.Mahjong;
using Albetia.Engine.Play;
using Albetia.Engine.Randomness;
using Albetia.Engine.Sudoku;
using Albetia.Engine.Variants;

namespace Albetia.Tests;

/// <summary>Dealing each family by number, as the app deals it.</summary>
public class DealTests
{
    [Fact]
    public void FreeCellGameOneIsTheClassicGameOne()
    {
        // Each string is one row across the deal, and column c takes the c-th card of every row.
        // The last row has only four cards, so columns 0 to 3 hold seven cards and columns 4 to 7
        // hold six.
        string[] rows =
        [
            "JD 2D 9H JC 5D 7H 7C 5H", "KD KC 9S 5S AD QC KH 3H", "2S KS 9D QD JS AS AH 3C",
            "4C 5C TS QH 4H AC 4D 7S", "3S TD 4S TH 8H 2C JH 7D", "6D 8S 8D QS 6C 3D 8C TC", "6S 9C 2H 6H",
        ];
        var game = Game.Deal(FreeCell.Standard, 1);
        for (var column = 0; column < 8; column++)
        {
            // Rows too short for the column are skipped. For column 5 the expected list is 7H, QC,
            // AS, AC, 2C, 3D, compared with the pile from index 0 upward.
            var expected = rows.Select(row => row.Split(' ')).Where(row => column < row.Length).Select(row => row[column]);
            var pile = game.State.Tableau[column];
            Assert.Equal(expected, Enumerable.Range(0, pile.Count).Select(i => pile[i].Card.ShortName));
        }
    }

    [Fact]
    public void EveryCardGameDealsTheSameWholeDeckForTheSameNumber()
    {
        foreach (var variant in VariantCatalog.All)
        {
            var first = Game.Deal(variant, 77);
            // The same number gives the same described state, and the neighbouring number 78 gives
            // a different one.
            Assert.Equal(first.State.Describe(), Game.Deal(variant, 77).State.Describe());
            Assert.NotEqual(first.State.Describe(), Game.Deal(variant, 78).State.Describe());
            var cards = first.State.AllPiles.SelectMany(pile => Enumerable.Range(0, pile.Count).Select(i => pile[i].Card)).ToList();
            // The total is 52 cards per deck, e.g. 104 for a two-deck variant; each rank then
            // appears 4 times per deck, so 8 times for two decks.
            Assert.Equal(52 * variant.Decks, cards.Count);
            // Spider folds suits, so only the ranks are counted there.
            Assert.All(cards.GroupBy(card => card.Rank), rank => Assert.Equal(4 * variant.Decks, rank.Count()));
        }
    }

    [Fact]
    public void EverySudokuLevelDealsAPuzzleItsOwnTechniquesSolve()
    {
        foreach (var level in SudokuLevels.All)
        {
            var game = SudokuGame.Deal(level, 5);
            // A second deal of number 5 must print the same puzzle, so each level's dealing can be
            // repeated.
            Assert.Equal(game.Puzzle.ToString(), SudokuGame.Deal(level, 5).Puzzle.ToString());
            Assert.True(game.Puzzle.Givens.Count(given => given != 0) >= level.MinGivens, level.Id);
            // The givens must be solvable using only the level's Hardest technique, so no puzzle
            // needs a technique beyond its own level.
            Assert.True(SudokuSolver.Solve(game.Puzzle.Givens.ToArray(), level.Hardest).Solved, level.Id);
        }
    }

    [Fact]
    public void EveryMahjongLayoutDealsAGameThatCanBeCleared()
    {
        foreach (var layout in MahjongLayouts.All)
        {
            List<(int PlaceA, int PlaceB)> order = [];
            // The dealer is given an empty list and fills it with place pairs. Replaying those
            // pairs must clear the board, and its tiles must equal those that MahjongGame.Deal
            // places for the same layout and number.
            var tiles = MahjongDealer.Deal(layout, 9, order);
            var game = MahjongGame.Deal(layout, 9);
            // The tiles are cast to MahjongTile? so they compare with the game's indexer, which
            // yields that nullable type.
            Assert.Equal(tiles.Select(tile => (MahjongTile?)tile), Enumerable.Range(0, layout.Count).Select(place => game[place]));
            foreach (var (a, b) in order)
                Assert.NotNull(game.TryPlay(new MahjongRequest(MahjongAction.Remove, a, b)));
            Assert.True(game.IsWon, layout.Id);
        }
    }

    [Fact]
    public void Pcg32GivesTheReferenceSequenceAndBoundedDrawsInRange()
    {
        var random = new Pcg32(42, 54);
        // The first six NextUInt values for arguments 42 and 54 are pinned, so any change to how
        // the generator steps shows up here.
        Assert.Equal([0xa15c02b7u, 0x7b47f409u, 0xba1d3330u, 0x83d2f293u, 0xbfa4784bu, 0xcbed606eu],
            Enumerable.Range(0, 6).Select(_ => random.NextUInt()));
        var draws = Enumerable.Range(0, 3000).Select(_ => random.NextInt(3)).ToList();
        Assert.All(draws, draw => Assert.InRange(draw, 0, 2));
        // 3000 draws over three values average 1000 each, and each count must fall between 900 and
        // 1100.
        Assert.All(draws.GroupBy(draw => draw), value => Assert.InRange(value.Count(), 900, 1100));
    }

    [Fact]
    public void ARandomSolutionIsACompleteValidGridDrawnFromTheSource()
    {
        var grid = SudokuSolver.RandomSolution(new Pcg32(3, 1));
        // Every unit must hold 1 through 9 exactly once, which is checked by sorting the digits of
        // its squares.
        Assert.All(SudokuGrid.Units, unit => Assert.Equal(Enumerable.Range(1, 9), unit.Select(square => grid[square]).Order()));
        // The same arguments give the same grid, and changing the first argument from 3 to 4 gives
        // a different one.
        Assert.Equal(grid, SudokuSolver.RandomSolution(new Pcg32(3, 1)));
        Assert.NotEqual(grid, SudokuSolver.RandomSolution(new Pcg32(4, 1)));
    }
}
