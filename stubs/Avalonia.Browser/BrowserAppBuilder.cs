// A stand-in for the Avalonia.Browser package, which the registries here don't serve, with no
// browser to host it: the app the browser start hands over is shown in a desktop window instead
// of the page's element, with the classic desktop lifetime.
namespace Avalonia.Browser;

public static class BrowserAppBuilder
{
    /// <summary>Runs the app in a desktop window until it closes; <paramref name="mainDivId"/>,
    /// the page element the browser would fill, has no counterpart here.</summary>
    public static Task StartBrowserAppAsync(this AppBuilder builder, string mainDivId)
    {
        builder.UsePlatformDetect().StartWithClassicDesktopLifetime([]);
        return Task.CompletedTask;
    }
}
