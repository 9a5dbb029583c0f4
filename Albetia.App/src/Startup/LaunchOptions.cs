using Albetia.Engine;
using Albetia.Engine.Presentation;

namespace Albetia.App.Startup;

/// <summary>
/// The game a window is playing and how a deal is shown: the variant,
/// the deal number, and the look of the cards.
/// </summary>
/// <remarks>
/// These come from the page's address
/// (<c>?game=klondike&amp;deal=42&amp;print=large</c>) or from saved display
/// settings. A value left out keeps the defaults.
/// </remarks>
public sealed record LaunchOptions
{
    public static LaunchOptions Default { get; } = new();

    /// <summary><see cref="GameCatalog"/> identifier, for example <c>klondike</c>.</summary>
    public string Variant { get; init; } = GameCatalog.Default.Id;

    /// <summary>Deal number between 1 and 1000000.</summary>
    public int Deal { get; init; } = 1;

    /// <summary>How large the card detail is drawn.</summary>
    public PrintLevel PrintLevel { get; init; } = PrintLevel.Large;

    /// <summary>True to distinguish the two red suits by shape.</summary>
    public bool FourColor { get; init; }

    /// <summary>True to switch the board to stark black on white.</summary>
    public bool HighContrast { get; init; }

    /// <summary>Which site's chrome to use.</summary>
    public Brand Brand { get; init; }

    /// <summary>True for the smoke test: close one frame after the shell appears.</summary>
    public bool ExitAfterFirstFrame { get; init; }

    /// <summary>Whether the address gave a game, so the last one played need
    /// not be used instead.</summary>
    public bool HasVariant { get; init; }

    /// <summary>Whether the address gave a deal, so the last one played need
    /// not be used instead.</summary>
    public bool HasDeal { get; init; }

    /// <summary>Whether the address gave the display settings, so the last
    /// ones used need not be used instead.</summary>
    public bool HasDisplaySettings { get; init; }

    /// <summary>True while the window has been told it is narrow.</summary>
    public bool NarrowScreen { get; init; }

    public string? Version { get; }

    /// <summary>The display settings in the shape of the links that carry
    /// them: <c>print=standard&amp;fourcolor=0&amp;contrast=normal</c>.</summary>
    public static string SettingsQuery(PrintLevel printLevel, bool fourColor, bool highContrast) =>
        $"print={printLevel switch
        {
            PrintLevel.Large => "large",
            PrintLevel.ExtraLarge => "xl",
            _ => "standard",
        }}"
        + $"&fourcolor={(fourColor ? "1" : "0")}"
        + $"&contrast={(highContrast ? "high" : "normal")}";

    /// <summary>
    /// Takes on any display settings the store holds. The address beats the
    /// store, and one link each: a settings link replaces those three rather
    /// than mixing with the last of them.
    /// </summary>
    public LaunchOptions WithSavedSettings(string? query)
    {
        // Settings from the address win, so the store is read only when the address gave none.
        if (HasDisplaySettings || string.IsNullOrWhiteSpace(query))
        {
            return this;
        }
        var settings = new List<KeyValuePair<string, string?>>();
        foreach (var entry in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = entry.IndexOf('=');
            var name = equals < 0 ? entry : entry[..equals];
            // Only the three display keys are taken from the store; a stored game, deal or brand
            // never reaches Apply.
            if (name is "print" or "fourcolor" or "contrast")
            {
                settings.Add(new KeyValuePair<string, string?>(
                    name, equals < 0 ? null : entry[(equals + 1)..]));
            }
        }
        return Apply(this, settings);
    }

    /// <summary>
    /// The address the window was opened with on the web, for example
    /// <c>?game=klondike&amp;deal=42&amp;print=large&amp;fourcolor=1&amp;contrast=high</c>.
    /// The values are <c>deal</c>, <c>game</c> (or <c>variant</c>),
    /// <c>print</c> (<c>standard</c>, <c>large</c> or <c>xl</c>),
    /// <c>fourcolor</c> and <c>contrast</c> (<c>1</c>/<c>0</c> or
    /// <c>high</c>/<c>normal</c>), and <c>brand</c>. The path is never used.
    /// </summary>
    /// <returns>The defaults when the address is absent or not one;
    /// unrecognised and unusable values falling back one by one.</returns>
    public static LaunchOptions FromUrl(string? url)
    {
        // A relative or malformed address yields every default, including the brand.
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return Default;
        }
        var options = Default;
        // The site's own hostname picks its chrome.
        if (uri.Host.Contains("welrivel", StringComparison.OrdinalIgnoreCase))
        {
            options = options with { Brand = Brand.WelriVel };
        }
        var query = new List<KeyValuePair<string, string?>>();
        foreach (var entry in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = entry.IndexOf('=');
            var name = Uri.UnescapeDataString(equals < 0 ? entry : entry[..equals]);
            // A plus is turned to a space before unescaping, as in form encoding; an escaped %2B
            // still comes out as a plus.
            var value = equals < 0 ? null : Uri.UnescapeDataString(entry[(equals + 1)..].Replace('+', ' '));
            query.Add(new KeyValuePair<string, string?>(name, value));
        }
        return Apply(options, query);
    }

    private static LaunchOptions Apply(LaunchOptions options, IEnumerable<KeyValuePair<string, string?>> query)
    {
        foreach (var (rawName, raw) in query)
        {
            var name = rawName.Trim().ToLowerInvariant();
            switch (name)
            {
                // The three names share one value space: a number is taken as a deal, anything
                // else as a game name.
                case "deal" or "game" or "variant":
                    // A deal number, or the exact game a window is playing.
                    if (int.TryParse(raw, System.Globalization.NumberStyles.Integer,
                        System.Globalization.CultureInfo.InvariantCulture, out var deal))
                    {
                        // An out-of-range number is dropped and not tried as a game name, so
                        // game=0 changes nothing.
                        if (deal is >= 1 and <= 1000000)
                        {
                            options = options with { Deal = deal, HasDeal = true };
                        }
                        break;
                    }
                    var exact = GameCatalog.Find(raw);
                    if (exact is not null)
                    {
                        options = options with { Variant = exact.Id, HasVariant = true };
                        break;
                    }
                    // A family name with no exact variant is kept as given, trimmed and
                    // lower-cased, and the deal is left alone.
                    if (GameCatalog.FindFamily(raw).HasValue)
                    {
                        // A variant still being built: keep the name. The deal
                        // stays as it was.
                        options = options with { Variant = raw!.Trim().ToLowerInvariant(), HasVariant = true };
                    }
                    break;
                case "print":
                    // An unreadable print value changes nothing and does not mark the display
                    // settings as given.
                    if (PrintLevelSpec.TryParse(raw, out var level))
                    {
                        options = options with { PrintLevel = level, HasDisplaySettings = true };
                    }
                    break;
                case "fourcolor" or "four-color" or "fourcolour" or "four-colour":
                    // A key with no value counts as true, so a bare fourcolor turns it on.
                    options = options with { FourColor = IsTrue(raw), HasDisplaySettings = true };
                    break;
                case "contrast":
                    options = options with
                    {
                        // Anything but "high" leaves the contrast normal.
                        HighContrast = string.Equals(raw, "high", StringComparison.OrdinalIgnoreCase),
                        HasDisplaySettings = true,
                    };
                    break;
                case "high-contrast":
                    options = options with { HighContrast = IsTrue(raw), HasDisplaySettings = true };
                    break;
                case "brand":
                    // Any brand value but the two listed picks Albetia, overriding a brand taken
                    // from the hostname.
                    options = options with
                    {
                        Brand = raw?.ToLowerInvariant() is "lpg" or "welrivel"
                            ? Brand.WelriVel
                            : Brand.Albetia,
                    };
                    break;
                case "exit-after-first-frame":
                    options = options with { ExitAfterFirstFrame = IsTrue(raw) };
                    break;
            }
        }
        return options;
    }

    /// <summary>
    /// Null stands for a key given with no equals sign, which is read as switching the option on.
    /// </summary>
    private static bool IsTrue(string? value) =>
        value is null || value.ToLowerInvariant() is "1" or "true" or "yes" or "on";
}
