using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MelroLix.Desktop.Views;

/// <summary>
/// Code-behind for the Transfers (حوالات) view.
/// </summary>
public partial class TransfersView : UserControl
{
    /// <summary>
    /// Initializes the view and builds its layout in code (TransfersView.Layout.cs).
    /// </summary>
    public TransfersView()
    {
        // Keep this first, because the layout's controls do not exist until it runs.
        BuildLayout();
    }
}
