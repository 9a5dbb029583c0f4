/*
 * Boots the browser app: builds launch options from the first argument and a screen width from the
 * second, points static hooks at browser interop, then starts Avalonia.
 */
using Avalonia;
using Avalonia.Browser;
using Albetia.App;
using Albetia.App.Startup;
using System.Globalization;
using System.Threading.Tasks;

internal sealed class Program
{
    static Task Main(string[] args)
    {
        // NarrowScreen is true only if a second argument parses, in invariant culture, to below
        // 600; for example "599.5" counts, but a missing or unparsable width does not.
        App.Options = LaunchOptions.FromUrl(
            args.Length > 0 ? args[0] : null) with
        {
            NarrowScreen = args.Length > 1
                && double.TryParse(args[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var width)
                && width < 600
        };
        StartupProbe.Sink = BrowserInterop.Mark;

        SiteLinks.Navigate = BrowserInterop.Navigate;
        GameStore.Load = BrowserInterop.StoreGet;
        GameStore.Save = BrowserInterop.StoreSet;

        ScreenReader.Announce = BrowserInterop.Announce;
        return BrowserAppBuilder.StartBrowserAppAsync(BuildAvaloniaApp(), "out");
    }

    public static AppBuilder BuildAvaloniaApp()
    {
        return FontSetup.WithAtkinsonHyperlegible(AppBuilder.Configure<App>());
    }
}
