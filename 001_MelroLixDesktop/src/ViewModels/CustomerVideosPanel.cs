/*
 * Shows the sale clips the server holds for one customer and acts on the chosen one. LoadAsync
 * fetches the list on first open and again after each change, and wraps each VideoClipDto in a
 * VideoClipItem that reads its texts straight from the DTO. Each item points back at the panel, so
 * its Select command sets Selected, and OnSelectedChanged mirrors that choice into every item's
 * IsSelected. The commands act on Selected through RunAsync, post to or delete from the api/videos
 * endpoints, and then reload with the same clip chosen, or the first one when that clip is gone. A
 * storage query after each load sets the near-full warning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A clip in the customer's videos tab.</summary>
public sealed partial class VideoClipItem : ObservableObject
{
    /// <summary>
    /// The panel that owns this item; Select writes into its Selected property.
    /// </summary>
    private readonly CustomerVideosPanel owner;

    public VideoClipItem(VideoClipDto clip, CustomerVideosPanel owner)
    {
        Clip = clip;
        this.owner = owner;
    }

    public VideoClipDto Clip { get; }
    [ObservableProperty] private bool isSelected;

    /// <summary>
    /// With no invoice number only the title shows, or "مقطع" when the title is null too; otherwise
    /// both are joined, e.g. "Title · INV-12".
    /// </summary>
    public string Title => string.IsNullOrEmpty(Clip.InvoiceNo) ? Clip.Title ?? "مقطع" : $"{Clip.Title} · {Clip.InvoiceNo}";
    public string Subtitle => $"{Clip.MomentAt.ToLocalTime():dd/MM/yyyy HH:mm} · {Clip.ShopName} · {Clip.CameraName}";
    public bool IsDemo => Clip.IsTest;
    public bool IsAvailable => Clip.Status == "Ready";
    /// <summary>
    /// Only failed or unavailable clips can be requested again; StatusText appends the server's
    /// error to the label only in these two states, and only when there is an error.
    /// </summary>
    public bool CanRetry => Clip.Status is "Failed" or "Unavailable";
    public string StatusText => Clip.Status is "Failed" or "Unavailable" && !string.IsNullOrEmpty(Clip.Error) ? $"{Clip.StatusLabel}: {Clip.Error}" : Clip.StatusLabel;
    /// <summary>
    /// One brush for Ready, one for Failed or Unavailable, and a third for every other status.
    /// </summary>
    public IBrush StatusBrush => Brush.Parse(Clip.Status switch { "Ready" => "#15803D", "Failed" or "Unavailable" => "#CF3A2C", _ => "#B8740B" });
    public string KeepText => Clip.Keep ? "إلغاء الحفظ" : "حفظ دائم";
    public string TimestampText => Clip.StartAt.ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    public string RecordingLabel => string.IsNullOrEmpty(Clip.UserName) ? Clip.CameraName : Clip.UserName;
    public bool HasPrintMark => Clip.Kind == "Sale";
    public string BadgeText => IsDemo ? "مقطع تجربة" : "لحظة الطباعة";
    public string PrintTimeText => Clip.MomentAt.ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    public string StartText => Clip.StartAt.ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    public string EndText => Clip.EndAt.ToLocalTime().ToString("HH:mm:ss", CultureInfo.InvariantCulture);
    /// <summary>Where the print moment falls in the clip, 0..1.</summary>
    public double PrintPosition => Clip.DurationSeconds <= 0 ? 0 : (Clip.MomentAt - Clip.StartAt).TotalSeconds / Clip.DurationSeconds;
    public string DateLabel => "التاريخ";
    public string DateText => Clip.MomentAt.ToLocalTime().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    public string DurationLabel => "المدة";
    /// <summary>
    /// The clip length as minutes and seconds, e.g. 75 seconds gives "1:15".
    /// </summary>
    public string DurationText => TimeSpan.FromSeconds(Clip.DurationSeconds).ToString(@"m\:ss", CultureInfo.InvariantCulture);
    /// <summary>
    /// Bytes become megabytes with one decimal, e.g. 5242880 gives "5.0 MB · " followed by the
    /// quality; a size of zero or less shows the quality alone.
    /// </summary>
    public string SizeText => Clip.SizeBytes > 0 ? $"{Clip.SizeBytes / 1048576.0:0.0} MB · {Clip.Quality}" : Clip.Quality;

    /// <summary>
    /// Selection goes through the panel, so OnSelectedChanged updates the highlight on every item.
    /// </summary>
    [RelayCommand] private void Select() => owner.Selected = this;
}

/// <summary>
/// The customer file's videos tab: the sale clips recorded for this customer. Opening a clip's
/// invoice calls back with its id.
/// </summary>
public partial class CustomerVideosPanel : ViewModelBase
{
    private readonly ShellViewModel shell;
    private readonly Guid customerId;
    private readonly Action<Guid?> openInvoice;
    /// <summary>
    /// Set once the clip list has arrived; EnsureLoadedAsync and IsEmpty both read it.
    /// </summary>
    private bool loaded;

    public CustomerVideosPanel(ShellViewModel shell, Guid customerId, Action<Guid?> openInvoice)
    {
        this.shell = shell;
        this.customerId = customerId;
        this.openInvoice = openInvoice;
    }

    public ObservableCollection<VideoClipItem> Clips { get; } = new();
    [ObservableProperty] private VideoClipItem? selected;
    [ObservableProperty] private string? notice;
    [ObservableProperty] private string? storageWarning;

    /// <summary>
    /// Also depends on loaded, so the empty message stays hidden while the first fetch is still
    /// running.
    /// </summary>
    public bool IsEmpty => loaded && Clips.Count == 0;
    public bool HasClips => Clips.Count > 0;
    public string CountText => $"{Clips.Count} مقطع";
    public bool HasStorageWarning => StorageWarning != null;

    /// <summary>
    /// Leaves at most one item flagged, the chosen one; a null value clears every flag.
    /// </summary>
    partial void OnSelectedChanged(VideoClipItem? value)
    {
        foreach (var c in Clips) c.IsSelected = c == value;
    }

    /// <summary>Loads the clips the first time the tab is opened.</summary>
    public Task EnsureLoadedAsync() => loaded ? Task.CompletedTask : LoadAsync();

    /// <summary>
    /// keep is the clip id to select again after the list is rebuilt; Retry and ToggleKeep pass the
    /// id they just acted on.
    /// </summary>
    private Task LoadAsync(Guid? keep = null) => RunAsync(async () =>
    {
        var rows = await shell.Api.GetAsync<List<VideoClipDto>>($"api/videos?customerId={customerId}");
        // Marked loaded only after the clip fetch returns, so if that call throws, a later
        // EnsureLoadedAsync tries again.
        loaded = true;
        // Read before Clips.Clear, so a plain reload keeps the current choice.
        keep ??= Selected?.Clip.Id;
        Clips.Clear();
        foreach (var r in rows) Clips.Add(new VideoClipItem(r, this));
        // Falls back to the first clip when the kept id is no longer listed, and to null when the
        // list is empty.
        Selected = Clips.FirstOrDefault(c => c.Clip.Id == keep) ?? Clips.FirstOrDefault();
        try
        {
            // A failed storage query only drops the warning; the clips already loaded stay shown.
            var s = await shell.Api.GetAsync<VideoStorageDto>("api/videos/storage");
            // The warning starts at 90% of the quota: with a quota of 1000 the threshold is 900,
            // so 950 used shows 95%. A quota of zero or less gives no warning and is never used as
            // a divisor.
            StorageWarning = s.QuotaBytes > 0 && s.UsedBytes >= s.QuotaBytes * 9 / 10
                ? $"تخزين المقاطع شبه ممتلئ ({s.UsedBytes * 100 / s.QuotaBytes}%): المقاطع غير المحفوظة تُحذف أولاً." : null;
        }
        catch (ApiException) { StorageWarning = null; }
        // These are computed from Clips and loaded, so they are raised by hand once the list has
        // been rebuilt.
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(HasClips));
        OnPropertyChanged(nameof(CountText));
        OnPropertyChanged(nameof(HasStorageWarning));
    });

    /// <summary>
    /// Passes the chosen clip's invoice id to the constructor's callback, or null when nothing is
    /// chosen or the clip has no invoice.
    /// </summary>
    [RelayCommand] private void OpenInvoice() => openInvoice(Selected?.Clip.InvoiceId);

    [RelayCommand]
    private Task Download() => RunAsync(async () =>
    {
        // Only clips in the Ready state are fetched; for any other clip the command does nothing.
        if (Selected is not { IsAvailable: true } s) return;
        // This is the same fetch as Play but with true, and the returned path is shown in Notice
        // before the file opens.
        var path = await ClipFiles.FetchAsync(shell.Api, s.Clip, true);
        Notice = "حُفظ المقطع في " + path;
        ClipFiles.Open(path);
    });

    [RelayCommand]
    private Task Play() => RunAsync(async () =>
    {
        if (Selected is not { IsAvailable: true } s) return;
        ClipFiles.Open(await ClipFiles.FetchAsync(shell.Api, s.Clip, false));
    });

    [RelayCommand]
    private Task Retry() => RunAsync(async () =>
    {
        if (Selected is not { CanRetry: true } s) return;
        await shell.Api.PostAsync<object>($"api/videos/{s.Clip.Id}/retry", null);
        Notice = "أُعيد طلب المقطع من جهاز التسجيل";
        // Reloads with this clip's id, so it stays selected in the rebuilt list.
        await LoadAsync(s.Clip.Id);
    });

    [RelayCommand]
    private Task ToggleKeep() => RunAsync(async () =>
    {
        if (Selected is not { } s) return;
        // Sends the opposite of the current flag as lowercase "true" or "false".
        await shell.Api.PostAsync<object>($"api/videos/{s.Clip.Id}/keep?keep={(!s.Clip.Keep).ToString().ToLowerInvariant()}", null);
        // s still holds the clip as it was before the change, so the message follows the old
        // state.
        Notice = s.Clip.Keep ? "لم يعد المقطع محفوظاً دائماً" : "حُفظ المقطع فلا يُحذف عند امتلاء التخزين";
        await LoadAsync(s.Clip.Id);
    });

    [RelayCommand]
    private Task DeleteDemo() => RunAsync(async () =>
    {
        if (Selected is not { } s) return;
        await shell.Api.DeleteAsync<object>($"api/videos/{s.Clip.Id}");
        Notice = "حُذف المقطع";
        // Cleared so LoadAsync has no id to keep and selects the first remaining clip.
        Selected = null;
        await LoadAsync();
    });
}
