/*
 * Gives each print level its fixed sizing row and turns loosely written user text into a level.
 * For throws on any value other than the three defined levels, while TryParse falls back to
 * Standard.
 */
using System.Diagnostics.CodeAnalysis;

namespace Albetia.Engine.Presentation;

/// <summary>The sizes that go with one print size level.</summary>
public readonly record struct PrintLevelSpec(
    PrintLevel Level,
    string DisplayName,
    double IndexFontRatio,
    double TargetIndexFontPx,
    double UiFontSize)
{
    /// <summary>The level's catalog row.</summary>
    public static PrintLevelSpec For(PrintLevel level) => level switch
    {
        PrintLevel.Standard => new PrintLevelSpec(level, DisplayName: "Standard", IndexFontRatio: 0.17, TargetIndexFontPx: 18, UiFontSize: 15),
        PrintLevel.Large => new PrintLevelSpec(level, DisplayName: "Large", IndexFontRatio: 0.30, TargetIndexFontPx: 24, UiFontSize: 20),
        PrintLevel.ExtraLarge => new PrintLevelSpec(level, DisplayName: "Extra large", IndexFontRatio: 0.40, TargetIndexFontPx: 32, UiFontSize: 26),
        _ => throw new ArgumentOutOfRangeException(nameof(level), level, null),
    };

    /// <summary>Forgiving parse of a level token; unknown text yields the standard level and false.</summary>
    public static bool TryParse(string? text, out PrintLevel level)
    {
        // Trimming and lowercasing lets inputs such as " XL " match; null text goes to the default
        // branch.
        switch (text?.Trim().ToLowerInvariant())
        {
            case "standard" or "normal" or "s":
                level = PrintLevel.Standard; return true;
            case "large" or "l":
                level = PrintLevel.Large; return true;
            case "xl" or "extralarge" or "extra-large" or "x":
                level = PrintLevel.ExtraLarge; return true;
            default:
                // Standard is assigned even on failure, so callers can use the level without
                // checking the result.
                level = PrintLevel.Standard; return false;
        }
    }
}
