using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

/// <summary>The desk stocktake tab of the counts screen.</summary>
public partial class CountsView : UserControl
{
    public CountsView() => InitializeComponent();
}
