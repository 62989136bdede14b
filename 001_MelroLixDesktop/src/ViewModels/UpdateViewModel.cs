/*
 * Drives the update window from an UpdateManifest. The constructor picks which releases to list.
 * DownloadAsync moves Stage from Ready to Downloading and then to Downloaded, Failed or back to
 * Ready. Install passes the downloaded file to Updater.StartInstaller and then shuts the desktop
 * app down. The cancellation source and the downloaded path are kept in fields between commands,
 * so Install does nothing until a download has stored a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>نافذة التحديث: تعرض الإصدارات الجديدة وتُنزّل ثم تثبّت.</summary>
public partial class UpdateViewModel : ObservableObject
{
    private readonly string server;
    private readonly UpdateManifest manifest;
    private CancellationTokenSource? cts;
    private string? file;                  // المسار المحلي بعد التنزيل

    /// <summary>يطلبها الحاضن لإغلاق النافذة.</summary>
    public event Action? CloseRequested;

    public UpdateViewModel(string server, UpdateManifest manifest, bool justUpdated = false)
    {
        this.server = server;
        this.manifest = manifest;
        // With justUpdated the window opens in Done and lists only the release whose version
        // matches the running one.
        Stage = justUpdated ? UpdateStage.Done : UpdateStage.Ready;

        var list = justUpdated
            ? manifest.Releases.Where(r => r.Version == Updater.CurrentText).ToList()
            : Updater.NewReleases(manifest);
        // When no newer release is found, the first manifest release is shown instead; this
        // happens only outside the just-updated case.
        if (list.Count == 0 && !justUpdated) list = manifest.Releases.Take(1).ToList();

        Releases = list.Select(
            r => new ReleaseView("الإصدار " + r.Version, FmtDate(r.Date), r.Notes)).ToList();
    }

    // ----- الحالة ------------------------------------------------------
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsReady), nameof(IsDownloading),
        nameof(IsDownloaded), nameof(IsFailed), nameof(IsDone), nameof(Title), nameof(Subtitle))]
    private UpdateStage stage;

    [ObservableProperty] private double progress;        // 0..100
    [ObservableProperty] private string progressText = "";
    [ObservableProperty] private string? error;

    public bool IsReady => Stage == UpdateStage.Ready;
    public bool IsDownloading => Stage == UpdateStage.Downloading;
    public bool IsDownloaded => Stage == UpdateStage.Downloaded;
    public bool IsFailed => Stage == UpdateStage.Failed;
    public bool IsDone => Stage == UpdateStage.Done;

    public string Title => Stage == UpdateStage.Done ? "تمّ تحديث البرنامج"
        : Stage == UpdateStage.Downloaded ? "التحديث جاهز للتثبيت"
        : "يتوفّر إصدار جديد";

    public string Subtitle => Stage == UpdateStage.Done
        ? "أنت الآن على الإصدار " + Updater.CurrentText
        : "الإصدار " + manifest.Version + " متاح · لديك الإصدار " + Updater.CurrentText;

    // ----- البيانات ----------------------------------------------------
    public string NewVersion => manifest.Version;
    public string SizeText => Mb(manifest.Size);
    public string DateText => FmtDate(manifest.Date);
    public List<ReleaseView> Releases { get; }
    public bool CanInstall => Updater.CanInstall;

    /// <summary>
    /// Uses 1048576 bytes per megabyte with one decimal, so 5242880 bytes gives "5.0".
    /// </summary>
    private static string Mb(long bytes) =>
        (bytes / 1048576.0).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " ميغابايت";

    private static string FmtDate(string iso) => Fmt.Date(iso);

    // ----- أوامر -------------------------------------------------------
    [RelayCommand]
    private async Task DownloadAsync()
    {
        Error = null;
        Stage = UpdateStage.Downloading;
        Progress = 0;
        ProgressText = "جارٍ بدء التنزيل…";
        // Each attempt gets a fresh source, so cancelling an earlier attempt does not stop a
        // retry.
        cts = new CancellationTokenSource();

        // Progress<T> captures the caller's synchronization context, so the bound properties are
        // updated there. For example, 5 MB done of 20 MB gives Progress 25.
        var dlProgress = new Progress<(long Done, long Total)>(p =>
        {
            // An unknown total of 0 keeps the bar at 0 instead of producing infinity or NaN.
            Progress = p.Total > 0 ? 100.0 * p.Done / p.Total : 0;
            ProgressText = $"{Progress:0}%  ·  {Mb(p.Done)} من {Mb(p.Total)}";
        });

        try
        {
            file = await Updater.DownloadAsync(server, manifest, dlProgress, cts.Token);
            Stage = UpdateStage.Downloaded;
        }
        catch (OperationCanceledException)
        {
            // Cancelling goes back to Ready with no error, so the download can be started again.
            Stage = UpdateStage.Ready;
        }
        catch (Exception ex)
        {
            // An InvalidOperationException's message is shown as it is; any other failure gets the
            // generic connection message.
            Error = ex is InvalidOperationException ? ex.Message : "تعذّر تنزيل التحديث. تأكّد من الاتصال بالإنترنت ثم أعد المحاولة.";
            Stage = UpdateStage.Failed;
        }
    }

    [RelayCommand]
    private void CancelDownload() => cts?.Cancel();

    [RelayCommand]
    private void Install()
    {
        if (file is null) return;
        if (!Updater.CanInstall)
        {
            Error = "التثبيت متاح على ويندوز فقط.";
            return;
        }
        // A failed start keeps the app open with an error, and only a successful start reaches the
        // shutdown below.
        try
        {
            Updater.StartInstaller(file);
        }
        catch (Exception)
        {
            Error = "لم يبدأ التثبيت. أعد المحاولة.";
            return;
        }
        // يُغلق البرنامج ليُكمل المثبّت التحديث.
        (Avalonia.Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)
            ?.Shutdown();
    }

    [RelayCommand]
    private void Later()
    {
        // Closing also cancels a running download, whose cancel branch then resets Stage to Ready.
        cts?.Cancel();
        CloseRequested?.Invoke();
    }
}
