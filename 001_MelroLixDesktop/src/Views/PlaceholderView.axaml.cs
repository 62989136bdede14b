using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

/// <summary>A screen not shipped yet: its title and "soon".</summary>
public partial class PlaceholderView : UserControl
{
    public PlaceholderView() => InitializeComponent();
}
