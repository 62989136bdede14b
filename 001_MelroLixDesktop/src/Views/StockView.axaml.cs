/*
 * Code-behind for an Avalonia user control that only loads its markup layout.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace MelroLix.Desktop.Views;

public partial class StockView : UserControl
{
    public StockView()
    {
        // Builds the control tree from the paired AXAML file.
        InitializeComponent();
    }
}
