/*
 * Handles button clicks in an Avalonia view by passing the clicked button's employee view model to
 * this view's SelectCardCommand.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class WatchEmployeeView : UserControl
{
    public WatchEmployeeView() => InitializeComponent();

    private void OnCardClick(object? sender, RoutedEventArgs e)
    {
        // Clicks are ignored unless both data contexts have these types, so Execute only ever
        // receives a non-null EmployeeViewModel.
        if (sender is Button b && b.DataContext is EmployeeViewModel vm
            && DataContext is WatchEmployeesViewModel wvm)
            wvm.SelectCardCommand.Execute(vm);
    }
}
