using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Fonts;

namespace Albetia.App.Startup;

/// <summary>
/// Registers the bundled fonts with Avalonia's font manager.
/// </summary>
public static class FontSetup
{
    /// <summary>
    /// Adds Atkinson Hyperlegible as the app's default font, looked up under
    /// the family name <c>fonts:Atkinson#Atkinson Hyperlegible</c>.
    /// </summary>
    public static AppBuilder WithAtkinsonHyperlegible(this AppBuilder builder) =>
        builder
            .ConfigureFonts(fontManager => fontManager.AddFontCollection(
                new EmbeddedFontCollection(
                    new Uri("fonts:Atkinson", UriKind.Absolute),
                    new Uri("avares://Albetia.App/Assets/Fonts", UriKind.Absolute))))
            .With(new FontManagerOptions
            {
                DefaultFamilyName = "fonts:Atkinson#Atkinson Hyperlegible",
            });
}
