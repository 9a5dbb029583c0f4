namespace Albetia.Engine.Randomness;
/// <summary>A source of seedable pseudorandom draws. Every shuffle and deal takes one of
/// these rather than a global random source, so a game can carry its own seed.</summary>
public interface IRandomSource {
    /// <summary>A pseudorandom draw bounded by <paramref name="upperBound"/>.</summary>
    int NextInt(int upperBound);
}
