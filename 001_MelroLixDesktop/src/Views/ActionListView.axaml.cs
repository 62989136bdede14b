using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

/// <summary>The customers of one deduction action card (ActionListViewModel).</summary>
public partial class ActionListView : UserControl
{
    public ActionListView() => InitializeComponent();
}
