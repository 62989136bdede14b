/*
 * Code-behind for a user control whose visual tree comes from its XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Input;

namespace MelroLix.Desktop.Views;

public partial class PurchaseDetailView : UserControl
{
    public PurchaseDetailView()
    {
        // Builds the controls from the markup, so it must run before they are used.
        InitializeComponent();
    }
}
