/*
 * Code-behind for the sale screen. Whenever its data context becomes a SaleViewModel, it gives
 * that view model its file-picking delegate, and it routes keys and taps from the search box and
 * result list to the view model's selection and add actions. The picker accepts several images or
 * PDFs and reads each one fully into memory as a name-and-bytes PickedFile.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class SaleView : UserControl
{
    public SaleView()
    {
        InitializeComponent();

        DataContextChanged += (_, _) =>
        {
            // A new view model receives the picker each time the data context changes.
            if (DataContext is SaleViewModel vm) vm.PickFiles = PickAsync;
        };

        // Arrow/Enter handled here (tunneling) so they work while the text box keeps focus.
        ItemSearch.AddHandler(KeyDownEvent, OnSearchKey, RoutingStrategies.Tunnel);
        // A double click raises Tapped for its first click only, then DoubleTapped, so adding on
        // Tapped alone adds the clicked item once.
        ItemList.Tapped += (_, _) => (DataContext as SaleViewModel)?.AddSelected();
    }

    private void OnSearchKey(object? sender, KeyEventArgs e)
    {
        if (DataContext is not SaleViewModel vm) return;
        switch (e.Key)
        {
            // Scrolling after each move keeps the newly selected item visible, and marking the key
            // handled stops the text box from also acting on it.
            case Key.Down: vm.MoveSelection(1); ItemList.ScrollIntoView(vm.SelectedItem); e.Handled = true; break;
            case Key.Up: vm.MoveSelection(-1); ItemList.ScrollIntoView(vm.SelectedItem); e.Handled = true; break;
            case Key.Enter: vm.AddSelected(); e.Handled = true; break;
            case Key.Escape: vm.CloseResults(); e.Handled = true; break;
        }
    }

    private async Task<IReadOnlyList<PickedFile>> PickAsync()
    {
        var top = TopLevel.GetTopLevel(this);
        // With no top-level window there is no storage provider, so the view model gets an empty
        // list.
        if (top is null) return System.Array.Empty<PickedFile>();
        var result = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "اختر كشف الحساب البريدي (PDF أو صور الأشهر الثلاثة)",
            AllowMultiple = true,
            FileTypeFilter = new[]
            {
                new FilePickerFileType("صور أو PDF")
                {
                    Patterns = new[] { "*.jpg", "*.jpeg", "*.png", "*.webp", "*.pdf" }
                }
            }
        });

        var list = new List<PickedFile>();
        foreach (var f in result)
        {
            // Each file is copied whole into memory, and both streams are disposed at the end of
            // every loop pass.
            using var stream = await f.OpenReadAsync();
            using var ms = new MemoryStream();
            await stream.CopyToAsync(ms);
            // ToArray copies the buffered bytes, so they remain usable after the MemoryStream is
            // disposed.
            list.Add(new PickedFile(f.Name, ms.ToArray()));
        }
        return list;
    }
}
