using System;
using System.Linq;

namespace Albetia.Engine.Play;

/// <summary>
/// One patience variant: what the parts are, how a deal is built, and how the
/// parts may be built on.
/// </summary>
public sealed class Variant
{
    /// <summary>Stable id. Records store this, never the index.</summary>
    public required string Id { get; init; }
    public required string Name { get; init; }

    /// <summary>How many complete decks the game plays with.</summary>
    public int Decks { get; init; } = 1;

    public int FoundationCount { get; init; } = 4;

    /// <summary>
    /// Required because it has no sensible default, unlike the four foundations of one deck.
    /// </summary>
    public required int TableauCount { get; init; }

    /// <summary>How many cell piles the game has. 0 means there are none.</summary>
    public int CellCount { get; init; }

    /// <summary>Whether the game has a stock pile to deal from.</summary>
    public bool HasStock { get; init; }

    /// <summary>Whether the game has a waste pile.</summary>
    public bool HasWaste { get; init; }

    /// <summary>
    /// Governs how many cards may be lifted together; MaxRunLength, when set, can cap it further
    /// per state.
    /// </summary>
    public RunPickup RunPickup { get; init; } = RunPickup.FollowsBuild;

    public TableauBuild TableauBuild { get; init; }

    public EmptyTableau EmptyTableau { get; init; }

    public StockDeal StockDeal { get; init; }

    /// <summary>
    /// Whether every tableau column must be filled before a deal.
    /// </summary>
    public bool DealNeedsEveryColumnFilled { get; init; }

    /// <summary>
    /// Cards shown at once from the stock.
    /// </summary>
    public int DrawCount { get; init; } = 1;

    /// <summary>Null = no limit.</summary>
    public int? MaxStockRecycles { get; init; }

    /// <summary>
    /// How cards are built up on the foundations, alongside TableauBuild for the columns.
    /// </summary>
    public FoundationBuild FoundationBuild { get; init; }

    /// <summary>
    /// Whether cards already on a foundation may be played back down to the
    /// tableau.
    /// </summary>
    public bool FoundationCardsCanMoveBack { get; init; }

    /// <summary>
    /// Whether a tableau card that is left on top is turned face up.
    /// </summary>
    public bool FlipExposedTableauCards { get; init; }

    /// <summary>
    /// Builds the deal for a game number.
    /// </summary>
    public required Func<Variant, int, GameState> Deal { get; init; }

    /// <summary>
    /// How many cards the mover can take up at once in the given state, if the
    /// variant limits it.
    /// </summary>
    public Func<GameState, MoveRequest, int>? MaxRunLength { get; init; }

    /// <summary>
    /// A fresh, empty table sized for this variant.
    /// </summary>
    public GameState CreateEmptyState() =>
        new(FoundationCount, TableauCount, CellCount, HasStock, HasWaste);

    /// <summary>
    /// Id rather than Name, matching the stable key records keep.
    /// </summary>
    public override string ToString() => Id;
}
