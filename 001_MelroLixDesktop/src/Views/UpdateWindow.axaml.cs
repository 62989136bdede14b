/*
 * Code-behind for an update window: dragging the header moves the window, Escape invokes the view
 * model's Later command, and the view model's CloseRequested event closes it.
 */
using Avalonia.Controls;
using Avalonia.Input;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class UpdateWindow : Window
{
    public UpdateWindow()
    {
        InitializeComponent();
        Header.PointerPressed += (_, e) =>
        {
            // Only left-button presses start a drag; other buttons on the header leave the window
            // in place.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
                BeginMoveDrag(e);
        };
        KeyDown += (_, e) =>
        {
            // Escape does nothing when DataContext is not an UpdateViewModel.
            if (e.Key == Key.Escape)
                (DataContext as UpdateViewModel)?.LaterCommand.Execute(null);
        };
    }

    protected override void OnDataContextChanged(System.EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is UpdateViewModel vm)
            vm.CloseRequested += Close;
    }
}
