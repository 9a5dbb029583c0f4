// A stand-in for the page's five globals (albetiaMark, albetiaNavigate, albetiaStoreGet,
// albetiaStoreSet and albetiaAnnounce), which only a browser page has: the bodies of
// BrowserInterop's partial methods, doing the page's work on this machine. The store keeps each
// entry in its own file in the folder that ALBETIA_STORE names, by default one under the user's
// local application data; the rest is written to standard output.
internal static partial class BrowserInterop
{
    private static string StoreFolder =>
        Environment.GetEnvironmentVariable("ALBETIA_STORE") is { Length: > 0 } folder
            ? folder
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Albetia", "store");

    private static string StorePath(string key) => Path.Combine(StoreFolder, Uri.EscapeDataString(key));

    internal static partial void Mark(string milestone, string json) => Console.WriteLine($"mark: {milestone} {json}");

    internal static partial void Navigate(string path) => Console.WriteLine($"navigate: {path}");

    /// <summary>Null for a key never written, as the page's local storage gives.</summary>
    internal static partial string StoreGet(string key) =>
        File.Exists(StorePath(key)) ? File.ReadAllText(StorePath(key)) : null!;

    internal static partial void StoreSet(string key, string value)
    {
        Directory.CreateDirectory(StoreFolder);
        File.WriteAllText(StorePath(key), value);
    }

    internal static partial void Announce(string text) => Console.WriteLine($"announce: {text}");
}
