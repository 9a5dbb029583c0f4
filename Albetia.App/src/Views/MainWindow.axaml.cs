using Avalonia.Controls;

namespace Albetia.App.Views;

/// <summary>The app's only window, holding the main view.</summary>
public partial class MainWindow : Window
{
    public MainWindow()
    {
        // Loads the markup that sets the title binding, the size limits and the hosted main view.
        InitializeComponent();
    }
}
