/*
 * Code-behind for a login control whose click handler toggles the view model's ShowServer flag.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace MelroLix.Desktop.Views;

public partial class LoginView : UserControl
{
    public LoginView() => InitializeComponent();

    private void ToggleServer(object? sender, RoutedEventArgs e)
    {
        // Does nothing when the DataContext is null or not a LoginViewModel.
        if (DataContext is MelroLix.Desktop.ViewModels.LoginViewModel vm)
            vm.ShowServer = !vm.ShowServer;
    }
}
