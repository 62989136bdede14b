using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MelroLix.Desktop.Views;

public partial class WatchEmployeeView : UserControl
{
    public WatchEmployeeView()
    {
        // Loads the layout from WatchEmployeeView.axaml; named controls are null before this.
        InitializeComponent();
    }
}
