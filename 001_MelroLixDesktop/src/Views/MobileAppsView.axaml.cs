/*
 * Lets buttons whose Tag holds a URL either copy it to the clipboard or open it through the OS
 * shell, giving feedback in Status.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics;

namespace MelroLix.Desktop.Views;

/// <summary>تطبيق الهاتف.</summary>
public partial class MobileAppsView : UserControl
{
    public MobileAppsView() => InitializeComponent();

    private async void Copy(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string url }) return;
        // Without a top-level window there is no clipboard, so nothing is copied or reported.
        var cb = TopLevel.GetTopLevel(this)?.Clipboard;
        if (cb is null) return;
        await cb.SetTextAsync(url);
        Status.Text = "تم نسخ الرابط: " + url;
    }
    private void Open(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string url }) return;
        // UseShellExecute hands the URL to the OS handler registered for it. Any launch failure
        // shows a hint to copy the link instead.
        try { Process.Start(new ProcessStartInfo(url) { UseShellExecute = true }); }
        catch { Status.Text = "تعذّر فتح المتصفح. انسخ الرابط وافتحه يدوياً."; }
    }
}
