namespace Albetia.App.Startup;

/// <summary>
/// Keeps saved entries between runs, supplied by the platform. The
/// application wires these in; until then nothing is read or written.
/// </summary>
public static class GameStore
{
    /// <summary>Reads an entry; null when it has never been written or the
    /// platform cannot be reached.</summary>
    public static Func<string, string?>? Load { get; set; }

    /// <summary>Writes an entry; quietly does nothing when the platform
    /// cannot be reached.</summary>
    public static Action<string, string>? Save { get; set; }

    /// <summary>Reads an entry, treating a platform failure as nothing
    /// saved.</summary>
    public static string? Get(string key)
    {
        try
        {
            // With no loader wired in, this yields null, the same as an entry never written.
            return Load?.Invoke(key);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Writes an entry, dropping a platform failure.</summary>
    public static void Set(string key, string value)
    {
        try
        {
            // With no saver wired in, the write is silently skipped.
            Save?.Invoke(key, value);
        }
        catch (Exception)
        {
            // Into the void; the game goes on.
        }
    }
}
