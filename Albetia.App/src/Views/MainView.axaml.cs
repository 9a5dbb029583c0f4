using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Albetia.App.Controls;
using Albetia.App.ViewModels;
using Albetia.Engine.Presentation;

namespace Albetia.App.Views;

public partial class MainView : UserControl
{
    public MainView()
    {
        InitializeComponent();

        // Any toolbar button (other than a settings/menu toggle) hands keyboard
        // control back to the play area.
        ToolButtons.AddHandler(Button.ClickEvent, (_, e) =>
        {
            // A ToggleButton is skipped so the Menu button keeps focus and the opened menu can
            // take keys.
            if (e.Source is not ToggleButton) FocusBoard();
        });

        // Pressing Escape anywhere on the settings menu closes it.
        AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            if (e.Key == Key.Escape && DataContext is MainViewModel { IsMenuOpen: true } v)
            {
                v.IsMenuOpen = false;
                FocusBoard();
                e.Handled = true;
            }
        }, RoutingStrategies.Tunnel);
    }

    // Keep keyboard control on the play area once the view is shown.
    protected override void OnLoaded(RoutedEventArgs a)
    {
        base.OnLoaded(a);
        FocusBoard();
        // The smoke test: the shell closes one frame after it first appears.
        if (App.Options.ExitAfterFirstFrame)
            TopLevel.GetTopLevel(this)?.RequestAnimationFrame(_ => TopLevel.GetTopLevel(this)?.RequestAnimationFrame(_ =>
                (Application.Current?.ApplicationLifetime as IControlledApplicationLifetime)?.Shutdown()));
    }

    /// <summary>Put keyboard control on the play area: the arrow keys move the cursor there.</summary>
    private void FocusBoard()
    {
        // Only one board is visible at a time, so focus goes to whichever one matches the current
        // game type.
        if (DataContext is MainViewModel { IsSudoku: true }) Sudoku.Focus();
        else if (DataContext is MainViewModel { IsMahjong: true }) Mahjong.Focus();
        else Board.Focus();
    }

    // Collapse the top bar once the window gets too narrow for it.
    protected override void OnSizeChanged(SizeChangedEventArgs a)
    {
        base.OnSizeChanged(a);
        UpdateToolbarMode();
    }

    protected override void OnDataContextChanged(EventArgs a)
    {
        base.OnDataContextChanged(a);
        if (DataContext is MainViewModel vm)
        {
            // The handler is never removed, so a view model that is set again gets a second
            // handler.
            vm.PropertyChanged += (_, args) =>
            {
                // The reading size changed: the top bar's collapse threshold follows it.
                if (args.PropertyName == nameof(MainViewModel.PrintLevel)) UpdateToolbarMode();
                // A new game was dealt: the newly shown board should take the arrow keys.
                else if (args.PropertyName == nameof(MainViewModel.Session)
                         && IsKeyboardFocusWithin
                         && !vm.IsMenuOpen)
                {
                    // Posted so the focus change runs after the new session is bound and the
                    // matching board is visible.
                    Dispatcher.UIThread.Post(FocusBoard);
                }
            };
        }
        // A new view model may carry a different print level, so the bar is measured again here.
        UpdateToolbarMode();
    }

    /// <summary>Switch the top bar to compact mode when the window is too narrow, and drop the "Albetia" name before that.</summary>
    private void UpdateToolbarMode()
    {
        // Before the first layout pass Bounds.Width is 0, which would force compact mode and hide
        // the name; skip until the control has a real width.
        if (DataContext is not MainViewModel vm || Bounds.Width <= 0) return;
        // Thresholds scale with the UI font, e.g. at font 14 the bar goes compact below 504 and
        // shows the name from 784.
        var font = PrintLevelSpec.For(vm.PrintLevel).UiFontSize;
        // Go compact once the tools no longer have room beside the summary.
        vm.IsCompact = Bounds.Width < 36 * font;
        // The "Albetia" name goes once it would leave less than a button's space for the tools.
        vm.ShowBrand = Bounds.Width >= 56 * font;
    }
}
