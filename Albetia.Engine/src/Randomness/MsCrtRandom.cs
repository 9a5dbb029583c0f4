namespace Albetia.Engine.Randomness;

/// <summary>
/// The linear congruential generator behind the Microsoft C runtime's <c>rand()</c>, seeded as
/// <c>srand()</c> would: multiplier 214013, increment 2531011, modulus 2 to the power 31, each
/// result being bits 16 to 30 of the state.
/// </summary>
public sealed class MsCrtRandom
{
    uint _state;

    public MsCrtRandom(uint seed)
    {
        _state = seed;
    }

    public int Next()
    {
        // uint arithmetic wraps, and the mask keeps 31 bits, which is the modulus 2 to the power
        // 31.
        _state = unchecked((_state * 214013) + 2531011) & 0x7FFFFFFF;
        // The state never exceeds 31 bits, so the shift leaves bits 16 to 30: a result from 0 to
        // 32767.
        return (int)_state >>> 16;
    }
}
