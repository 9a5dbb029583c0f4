namespace Albetia.Engine.Mahjong;
/// <summary>Where a tile sits, in half-tile steps across and down, with level 0
/// lowest.</summary>
public readonly struct TilePosition(int x, int y, int z) : IEquatable<TilePosition> {
    /// <summary>The horizontal position in half-tile steps.</summary>
    public int X { get; } = x;

    /// <summary>The vertical position in half-tile steps.</summary>
    public int Y { get; } = y;

    /// <summary>The level, 0 being the lowest.</summary>
    public int Z { get; } = z;

    /// <summary>Whether another tile's footprint overlaps this one's, whatever the levels.</summary>
    public bool Overlaps(TilePosition other) =>
        Math.Abs(X - other.X) < 2 && Math.Abs(Y - other.Y) < 2;

    /// <inheritdoc />
    public override string ToString() =>
        FormattableString.Invariant($"({X},{Y},{Z})");

    /// <inheritdoc />
    public bool Equals(TilePosition other) => X == other.X && Y == other.Y && Z == other.Z;

    /// <inheritdoc />
    public override bool Equals(object? obj) => obj is TilePosition other && Equals(other);

    /// <inheritdoc />
    public override int GetHashCode() => unchecked((X * -1521134295 + Y) * -1521134295 + Z);

    /// <inheritdoc />
    public static bool operator ==(TilePosition left, TilePosition right) => left.Equals(right);

    /// <inheritdoc />
    public static bool operator !=(TilePosition left, TilePosition right) => !left.Equals(right);
}
