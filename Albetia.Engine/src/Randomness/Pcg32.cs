namespace Albetia.Engine.Randomness;

/// <summary>
/// The PCG32 generator (XSH RR output on a 64-bit linear congruential state): the seed picks the
/// starting state and the stream picks which of the 2 to the power 63 sequences it walks, so one
/// seed gives unrelated draws on different streams.
/// </summary>
public sealed class Pcg32 : IRandomSource
{
    const ulong Multiplier = 6364136223846793005;

    ulong _state;
    readonly ulong _increment;

    public Pcg32(ulong seed, ulong stream)
    {
        // The increment must be odd; the seed is mixed in between two steps, as the reference
        // seeding does.
        _increment = (stream << 1) | 1;
        NextUInt();
        _state += seed;
        NextUInt();
    }

    /// <summary>The next 32 random bits.</summary>
    public uint NextUInt()
    {
        ulong old = _state;
        _state = unchecked(old * Multiplier + _increment);
        uint xorShifted = (uint)(((old >> 18) ^ old) >> 27);
        int rotation = (int)(old >> 59);
        return (xorShifted >> rotation) | (xorShifted << (-rotation & 31));
    }

    /// <summary>A draw from 0 to <paramref name="upperBound"/> - 1, each equally likely: draws
    /// below 2 to the power 32 modulo the bound are thrown away, so no value is favoured.</summary>
    public int NextInt(int upperBound)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(upperBound);
        uint bound = (uint)upperBound;
        uint threshold = unchecked(0u - bound) % bound;
        while (true)
        {
            uint draw = NextUInt();
            if (draw >= threshold)
            {
                return (int)(draw % bound);
            }
        }
    }
}
