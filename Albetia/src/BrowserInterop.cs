using System.Runtime.InteropServices.JavaScript;

/// <summary>
/// JSImport bindings to page-side globals. Each binding is resolved on its
/// first call, so the methods only work on the browser target.
/// </summary>
internal static partial class BrowserInterop
{
    /// <summary>
    /// The second argument carries the milestone details as a JSON string; callers serialize before
    /// calling, since only strings cross this boundary.
    /// </summary>
    [JSImport("globalThis.albetiaMark")]
    internal static partial void Mark(string milestone, string json);

    [JSImport("globalThis.albetiaNavigate")]
    internal static partial void Navigate(string path);

    /// <summary>
    /// The returned string comes from the page-side function; its value for a missing key depends
    /// on that script.
    /// </summary>
    [JSImport("globalThis.albetiaStoreGet")]
    internal static partial string StoreGet(string key);

    [JSImport("globalThis.albetiaStoreSet")]
    internal static partial void StoreSet(string key, string value);

    [JSImport("globalThis.albetiaAnnounce")]
    internal static partial void Announce(string text);
}
