/*
 * Lets the docs panel open the system file picker, reading the chosen PDF and image files into
 * memory as PickedFile pairs of name and bytes.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class CustomerDocsPanelView : UserControl
{
    public CustomerDocsPanelView()
    {
        InitializeComponent();
        // The panel's "add" buttons open the system file picker through this hook.
        DataContextChanged += (_, _) => { if (DataContext is CustomerDocsPanel p) p.PickFiles = PickAsync; };
    }

    private async Task<IReadOnlyList<PickedFile>> PickAsync()
    {
        // Several files may be picked, filtered to PDF and the listed image patterns; a cancelled
        // picker yields no files, so the list comes back empty.
        var files = await TopLevel.GetTopLevel(this)!.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            AllowMultiple = true,
            FileTypeFilter = [new FilePickerFileType("PDF / صور") { Patterns = ["*.pdf", "*.jpg", "*.jpeg", "*.png", "*.webp"] }],
        });
        var picked = new List<PickedFile>();
        foreach (var f in files)
        {
            // Each file is copied whole into memory, one after another, and its stream is closed
            // before the next file is opened.
            await using var s = await f.OpenReadAsync();
            using var ms = new MemoryStream();
            await s.CopyToAsync(ms);
            picked.Add(new PickedFile(f.Name, ms.ToArray()));
        }
        return picked;
    }
}
