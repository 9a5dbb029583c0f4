/*
 * Builds one main view model from the static launch options and attaches it to whichever Avalonia
 * lifetime the platform provides: a desktop window, an activity view factory or a single view.
 * Options and MainWindowIcon are read only when framework initialization completes, so they must
 * be set before then.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Albetia.App.Startup;
using Albetia.App.ViewModels;
using Albetia.App.Views;

namespace Albetia.App;

public partial class App : Application
{
    /// <summary>
    /// Read once, when the view model is built, so assigning it later leaves the running view model
    /// unchanged.
    /// </summary>
    public static LaunchOptions Options { get; set; } = LaunchOptions.Default;

    /// <summary>
    /// Invoked only for desktop lifetimes; when it is null, no icon is assigned here.
    /// </summary>
    public static Func<WindowIcon?>? MainWindowIcon { get; set; }

    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        // This single instance becomes the DataContext of whichever view is created below.
        MainViewModel viewModel = new(Options);

        if(ScreenReader.Available)
            ScreenReader.SayFocusedControls();

        if(ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
        {
            desktopLifetime.MainWindow = new MainWindow
            {
                DataContext = viewModel
            };

            if(MainWindowIcon is { } icon)
                desktopLifetime.MainWindow.Icon = icon();
        }
        else if(ApplicationLifetime is IActivityApplicationLifetime activityPlatform)
        {
            // Each call to this factory creates a new MainView, and all of them share the same
            // view model.
            activityPlatform.MainViewFactory = () => new MainView
            {
                DataContext = viewModel
            };
        }
        else if(ApplicationLifetime is ISingleViewApplicationLifetime singleViewPlatform)
        {
            singleViewPlatform.MainView = new MainView
            {
                DataContext = viewModel
            };
        }

        base.OnFrameworkInitializationCompleted();
    }
}
