namespace Albetia.Engine.Play;

/// <summary>
/// Everything that changes while a game is played, and only that. The layout a game is
/// drawn in is <see cref="Variant"/>'s business and never appears here, so a player who
/// tidies the screen has not changed the game.
/// </summary>
public sealed class GameState
{
    private readonly Pile[] _foundations;
    private readonly Pile[] _tableau;
    private readonly Pile[] _cells;
    /// <summary>
    /// One slot for each GameCounter value, indexed by the value cast to int, so the enum values
    /// must run 0, 1, 2 and so on.
    /// </summary>
    private readonly int[] _counters = new int[Enum.GetValues<GameCounter>().Length];

    /// <summary>Makes the piles. A game may have none of any kind.</summary>
    public GameState(int foundations, int tableau, int cells, bool hasStock, bool hasWaste)
    {
        // Zero piles of a kind is allowed; only negative counts are refused.
        ArgumentOutOfRangeException.ThrowIfNegative(foundations);
        ArgumentOutOfRangeException.ThrowIfNegative(tableau);
        ArgumentOutOfRangeException.ThrowIfNegative(cells);

        Stock = hasStock ? new Pile(PileId.Stock) : null;
        Waste = hasWaste ? new Pile(PileId.Waste) : null;
        _foundations = Make(PileKind.Foundation, foundations);
        _tableau = Make(PileKind.Tableau, tableau);
        _cells = Make(PileKind.Cell, cells);
    }

    public Pile? Stock { get; }
    public Pile? Waste { get; }
    public IReadOnlyList<Pile> Foundations => _foundations;
    public IReadOnlyList<Pile> Tableau => _tableau;
    public IReadOnlyList<Pile> Cells => _cells;

    /// <summary>Every pile there is: stock, waste, foundations, tableau, then cells.</summary>
    public IEnumerable<Pile> AllPiles
    {
        get
        {
            if (Stock is not null)
            {
                yield return Stock;
            }

            if (Waste is not null)
            {
                yield return Waste;
            }

            foreach (Pile foundation in _foundations)
            {
                yield return foundation;
            }

            foreach (Pile column in _tableau)
            {
                yield return column;
            }

            foreach (Pile cell in _cells)
            {
                yield return cell;
            }
        }
    }

    public bool Has(PileId id) => TryGet(id) is not null;

    /// <exception cref="ArgumentOutOfRangeException">There is no such pile in this game.</exception>
    public Pile this[PileId id] =>
        TryGet(id) ?? throw new ArgumentOutOfRangeException(nameof(id), id, "This game has no such pile.");

    public int this[GameCounter counter]
    {
        get => _counters[(int)counter];
        // Only engine code sets counters, through steps, so each change can be undone.
        internal set => _counters[(int)counter] = value;
    }

    /// <summary>The position, one pile per line, followed by the counters.</summary>
    public string Describe()
    {
        System.Text.StringBuilder written = new();
        foreach (Pile pile in AllPiles)
        {
            written.Append(pile).Append('\n');
        }

        foreach (GameCounter counter in Enum.GetValues<GameCounter>())
        {
            written.Append(counter).Append(": ").Append(this[counter]).Append('\n');
        }

        return written.ToString();
    }

    public override string ToString() => Describe();

    private Pile? TryGet(PileId id) => id.Kind switch
    {
        PileKind.Stock when id.Index == 0 => Stock,
        PileKind.Waste when id.Index == 0 => Waste,
        PileKind.Foundation => At(_foundations, id.Index),
        PileKind.Tableau => At(_tableau, id.Index),
        PileKind.Cell => At(_cells, id.Index),
        _ => null,
    };

    /// <summary>
    /// The uint cast turns a negative index into a large one, so one comparison refuses both ends.
    /// </summary>
    private static Pile? At(Pile[] piles, int index) => (uint)index < (uint)piles.Length ? piles[index] : null;

    private static Pile[] Make(PileKind kind, int count)
    {
        Pile[] piles = new Pile[count];
        for (int i = 0; i < count; i++)
        {
            piles[i] = new Pile(new PileId(kind, i));
        }

        return piles;
    }
}
