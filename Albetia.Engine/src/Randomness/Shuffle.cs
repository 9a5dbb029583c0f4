namespace Albetia.Engine.Randomness;

/// <summary>Shuffles that take their draws from a seedable source.</summary>
public static class Shuffle
{
    /// <summary>Shuffles <paramref name="items"/> in place, from the last place down, swapping
    /// each with one drawn from those not yet fixed; the same source gives the same order.</summary>
    public static void FisherYates<T>(Span<T> items, IRandomSource random)
    {
        ArgumentNullException.ThrowIfNull(random);
        for (int i = items.Length - 1; i > 0; i--)
        {
            int j = random.NextInt(i + 1);
            (items[i], items[j]) = (items[j], items[i]);
        }
    }
}
