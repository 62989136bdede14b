using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;

namespace MelroLix.Desktop.Services;

/// <summary>The system "save as" dialog over the main window, writing the given bytes.</summary>
public static class SaveDialog
{
    /// <summary>The chosen path, or null when the user cancels or no window is open.</summary>
    public static async Task<string?> SaveAsync(string name, byte[] bytes)
    {
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime { MainWindow: { } owner })
            return null;
        var file = await owner.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            SuggestedFileName = name,
            DefaultExtension = Path.GetExtension(name).TrimStart('.'),
        });
        if (file is null) return null;
        await using (var s = await file.OpenWriteAsync()) await s.WriteAsync(bytes);
        return file.TryGetLocalPath() ?? file.Name;
    }
}
