/*
 * Links the purchases list to its view model by loading the next page when scrolling nears the
 * bottom, turning dropped local files into a quick request, and releasing view-model images on
 * unload; each handler acts only when the DataContext is a PurchasesViewModel.
 */
using MelroLix.Desktop.ViewModels;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using System.Linq;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    public PurchasesView()
    {
        InitializeComponent();
        AddHandler(DragDrop.DragOverEvent, OnDragOver);
        AddHandler(DragDrop.DropEvent, OnDrop);
        // Found by the markup name; if that name changes, scroll-to-load stops without error.
        var sp = this.FindControl<ScrollViewer>("PurchasesScroll");
        if (sp != null) sp.ScrollChanged += OnScrolled;
    }

    protected override void OnUnloaded(Avalonia.Interactivity.RoutedEventArgs e)
    {
        base.OnUnloaded(e);
        if (DataContext is PurchasesViewModel vm) vm.DisposeImages();
    }

    private void OnScrolled(object? sender, ScrollChangedEventArgs e)
    {
        if (DataContext is not PurchasesViewModel vm) return;
        var sv = this.FindControl<ScrollViewer>("PurchasesScroll");
        if (sv == null) return;
        // Fires within 120 pixels of the bottom, e.g. offset 880 plus viewport 500 meets extent
        // 1500 minus 120, so repeated scroll events may post several loads.
        if (sv.Offset.Y + sv.Viewport.Height >= sv.Extent.Height - 120)
            Dispatcher.UIThread.Post(() => _ = vm.LoadNextPageAsync());
    }

    private void OnDragOver(object? sender, DragEventArgs e)
    {
        e.DragEffects = e.Data.Contains(DataFormats.Files) ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
    }

    private void OnDrop(object? sender, DragEventArgs e)
    {
        if (DataContext is not PurchasesViewModel vm) return;
        // Files without a local path are skipped.
        var files = e.Data.GetFiles()?.OfType<IStorageFile>()
            .Select(f => f.TryGetLocalPath())
            .Where(p => !string.IsNullOrEmpty(p))
            .Select(p => p!).ToList();
        if (files == null || files.Count == 0) return;
        _ = vm.QuickCreateFromEmailFilesAsync(files);
        e.Handled = true;
    }
}
