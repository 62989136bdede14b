/*
 * Code-behind for a user control whose constructor only loads its markup.
 */
using Avalonia.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        // Builds the controls declared in the paired XAML file.
        InitializeComponent();
    }
}
