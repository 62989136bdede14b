/*
 * Avalonia user control whose constructor only loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MelroLix.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView() { InitializeComponent(); }
}
