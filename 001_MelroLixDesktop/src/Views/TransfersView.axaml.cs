using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MelroLix.Desktop.Views;

/// <summary>
/// Code-behind for the Transfers (حوالات) view.
/// </summary>
public partial class TransfersView : UserControl
{
    /// <summary>
    /// Initializes the view and loads the TransfersView.axaml XAML definition.
    /// </summary>
    public TransfersView()
    {
        // Keep this first, because the layout's controls do not exist until it runs.
        InitializeComponent();
    }
}
