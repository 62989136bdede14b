/*
 * Wires a map picker's controls: the locate button recenters the map, and search-box keys go to
 * commands on the view model held in DataContext.
 */
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class MapPickerView : UserControl
{
    public MapPickerView()
    {
        InitializeComponent();
        LocateButton.Click += (_, _) => Map.Recenter();
        SearchBox.KeyDown += OnSearchKeyDown;
    }

    private void OnSearchKeyDown(object? sender, KeyEventArgs e)
    {
        // Keys do nothing until the DataContext is a MapPickerViewModel.
        if (DataContext is not MapPickerViewModel vm)
            return;
        if (e.Key == Key.Return)
        {
            vm.SearchCommand.Execute(null);
            // Handled keys stop bubbling, while Escape with no hits stays unhandled and reaches
            // parent controls.
            e.Handled = true;
        }
        else if (e.Key == Key.Escape && vm.HasHits)
        {
            vm.CloseHitsCommand.Execute(null);
            e.Handled = true;
        }
    }
}
