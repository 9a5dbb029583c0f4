using Avalonia;
using Avalonia.Styling;
using Albetia.Engine.Presentation;

namespace Albetia.App.ViewModels;

/// <summary>
/// Turns the appearance settings into what the whole application draws with.
/// </summary>
public static class AppearanceService
{
    /// <summary>
    /// Sets the text size for the given print size and the light or dark theme.
    /// </summary>
    public static void Apply(PrintLevel printSize, bool darkMode)
    {
        // Null while no Avalonia application is running, such as under tests; the settings then
        // change nothing.
        Application? current = Application.Current;
        if (current is null)
        {
            return; // nothing to style
        }

        // The app's own resources reach every control without a value of its own.
        current.Resources["ControlContentThemeFontSize"] =
            PrintLevelSpec.For(printSize).UiFontSize;

        // Setting the variant itself is enough for Avalonia: the theme resources follow.
        current.RequestedThemeVariant = darkMode ? ThemeVariant.Dark : ThemeVariant.Light;
    }
}
