/*
 * Shows one clip in the camera test list and drives its pull from the recorder to the server. Five
 * step strings each push their value into the matching StepChip, which turns it into colors.
 * FromStatus rebuilds the steps from a saved clip's status and error text. PullAsync updates them
 * live while it checks the recorder, pulls with FFmpeg, uploads through the owner and reports
 * failures to it. Both paths end in Refresh, because the computed properties don't notify on their
 * own.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Data.Converters;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>صف مقطع في تجربة الكاميرا: يعرض خطوات سحبه من جهاز التسجيل ورفعه إلى الخادم.</summary>
public partial class TestClipRow : ObservableObject
{
    /// <summary>
    /// Holds the API calls and the retry, open and delete actions that this row hands off.
    /// </summary>
    private readonly CamTestViewModel owner;
    public VideoClipDto C { get; private set; }
    /// <summary>
    /// Busy raises no change notification itself, so ShowProgress only updates when Refresh runs.
    /// </summary>
    public bool Busy { get; private set; }
    /// <summary>
    /// Order matters here. The OnXChanged hooks write to Steps by index 0 to 4, so reordering these
    /// labels would show one step's state on another chip.
    /// </summary>
    public List<StepChip> Steps { get; } = new[] { "الاتصال", "التسجيل", "السحب", "الرفع", "الحفظ" }
        .Select(t => new StepChip(t)).ToList();

    // حالة كل خطوة من الخطوات الخمس.
    [ObservableProperty] private string connect = "";
    [ObservableProperty] private string record = "";
    [ObservableProperty] private string pull = "";
    [ObservableProperty] private string upload = "";
    [ObservableProperty] private string save = "";
    [ObservableProperty] private double progress;
    [ObservableProperty] private string? message;
    [ObservableProperty] private string meta = "";

    partial void OnConnectChanged(string v) => Steps[0].State = v;
    partial void OnRecordChanged(string v) => Steps[1].State = v;
    partial void OnPullChanged(string v) => Steps[2].State = v;
    partial void OnUploadChanged(string v) => Steps[3].State = v;
    partial void OnSaveChanged(string v) => Steps[4].State = v;
    partial void OnMessageChanged(string? v) => OnPropertyChanged(nameof(HasMessage));

    public TestClipRow(CamTestViewModel owner, VideoClipDto c)
    { this.owner = owner; C = c; FromStatus(); }

    public string Title => $"{C.CameraName} · {Day} من {W.Local(C.StartAt, "HH:mm")} إلى {W.Local(C.EndAt, "HH:mm")}";
    private string Day => W.Local(C.StartAt, "dd/MM") == RecorderPull.AlgeriaNow().ToString("dd/MM", CultureInfo.InvariantCulture) ? "اليوم" : W.Local(C.StartAt, "dd/MM");
    /// <summary>
    /// Shows whole minutes and zero-padded seconds of the clip span. For example, 3725 seconds
    /// gives 62:05, because minutes are not split into hours.
    /// </summary>
    public string Duration => string.Format("{0}:{1:00}", (int)(C.EndAt - C.StartAt).TotalMinutes, (C.EndAt - C.StartAt).Seconds);
    public bool IsReady => C.Status == "Ready";
    public bool IsFailed => C.Status is "Failed" or "Unavailable";
    /// <summary>
    /// The or pattern binds inside is, so this reads as not Direct and a status of Waiting or
    /// Pulling.
    /// </summary>
    public bool IsQueued => !C.Direct && C.Status is "Waiting" or "Pulling";
    public bool HasMessage => !string.IsNullOrEmpty(Message);
    /// <summary>المقطع الجاهز المرتبط بعميل فقط يُفتح منه سجلّ العميل.</summary>
    public bool CanOpen => IsReady && C.CustomerAccountId.HasValue;
    public bool ShowProgress => Busy;
    public string ThumbIcon => IsFailed ? "video-off" : IsReady ? "play" : "clock";

    /// <summary>
    /// Checks bad first, then ok, then now, and otherwise returns empty. For example, State(true,
    /// bad: true) gives bad.
    /// </summary>
    private static string State(bool done, bool now = false, bool bad = false) =>
        bad ? "bad" : done ? "ok" : now ? "now" : "";

    /// <summary>حالة الصف من حالة المقطع المحفوظة ورسالة خطئه.</summary>
    private void FromStatus()
    {
        bool ready = C.Status == "Ready";
        bool failed = C.Status is "Failed" or "Unavailable";
        string err = C.Error ?? "";
        // The failure is classified only by searching the stored error text for fixed phrases. If
        // those messages change, a different step turns red.
        bool auth = err.Contains("كلمة مرور"), conn = err.Contains("لا يرد") || err.Contains("يرفض");
        // A connection error gives Connect bad and leaves the later steps empty. A password error
        // gives Connect ok and Record bad, and Unavailable without a connection error does the
        // same. Any other failure gives Connect ok, Record ok and Pull bad.
        Connect = State(ready || (failed && !conn), bad: failed && conn);
        Record = State(ready || (failed && !conn && !auth && C.Status != "Unavailable"),
                       bad: failed && (auth || C.Status == "Unavailable"));
        Pull = State(ready, bad: failed && !conn && !auth && C.Status != "Unavailable");
        Upload = State(ready);
        Save = State(ready);
        Message = failed ? C.Error : null;
        Meta = ready ? "محفوظ · " + W.Size(C.SizeBytes) + " · " + C.Quality + (C.CustomerAccountId == null ? " · في قائمة التجربة فقط" : "")
             : IsQueued ? (C.Status == "Waiting"
                    ? "محاكاة طباعة · بانتظار انتهاء المدة ثم يسحبه برنامج المحل"
                    : "محاكاة طباعة · يُسحب من جهاز التسجيل")
             : failed ? "لم يُسحب" : "ينتظر دوره";
        Refresh();
    }

    private void Refresh()
    {
        foreach (var p in new[] { nameof(IsReady), nameof(IsFailed), nameof(IsQueued), nameof(HasMessage), nameof(CanOpen), nameof(ShowProgress), nameof(ThumbIcon), nameof(Title) })
            OnPropertyChanged(p);
    }

    /// <summary>
    /// Queues the action on the Avalonia UI thread, so progress callbacks set bound properties
    /// there.
    /// </summary>
    private static void Ui(Action a) => Dispatcher.UIThread.Post(a);

    /// <summary>يسحب من جهاز التسجيل: يتصل، يسحب بـ FFmpeg، ثم يرفع إلى الخادم.</summary>
    public async Task PullAsync(string ffmpeg, DvrConfig cfg, ClipJob job, CancellationToken ct)
    {
        Busy = true; Connect = "now"; Record = Pull = Upload = Save = "";
        Message = null; Progress = 0; Meta = "يتصل بجهاز التسجيل…"; Refresh();
        string output = Path.Combine(Path.GetTempPath(), $"melrolix-test-{job.Id:N}.mp4");
        try
        {
            if (!await RecorderPull.CanReachAsync(cfg.Host, cfg.Port))
            {
                string why = $"جهاز التسجيل {cfg.Host} لا يرد على المنفذ {cfg.Port}. تأكد أن هذا الكمبيوتر على شبكة المحل.";
                Connect = "bad"; Message = why; Meta = "لم يُسحب";
                // Reporting the failure is best-effort. An exception from the owner is swallowed
                // so the local message stays on screen.
                try { await owner.ApiFail(job.Id, why, false); } catch { }
                return;
            }
            Connect = "ok"; Record = "now"; Meta = "يطلب التسجيل من الجهاز…";
            // Worked example: a 150-second job at fraction 0.4 gives done = 60 seconds, and Meta
            // shows 1:00 / 2:30.
            double total = (job.EndAt - job.StartAt).TotalSeconds;
            var r = await RecorderPull.PullAsync(ffmpeg, cfg, job.Channel, job.StartAt, job.EndAt,
                job.Audio, job.Quality, output, p => Ui(() =>
                {
                    // The first progress report counts as the recording being found, so Record
                    // becomes ok and Pull starts.
                    if (Record != "ok") { Record = "ok"; Pull = "now"; }
                    Progress = p * 100;
                    var done = TimeSpan.FromSeconds(p * total);
                    Meta = string.Format("يُسحب من جهاز التسجيل · {0}:{1:00} / {2}:{3:00}",
                        (int)done.TotalMinutes, done.Seconds, (int)(total / 60), (int)(total % 60));
                }), ct);
            if (!r.Ok)
            {
                // The kinds auth, notfound and empty mark the recording step as failed. Any other
                // kind means the recorder answered but the transfer failed. r.Gone is passed on to
                // the owner.
                if (r.Kind == "auth") Record = "bad";
                else if (r.Kind is "notfound" or "empty") Record = "bad";
                else { Record = "ok"; Pull = "bad"; }
                Message = r.Message; Meta = "لم يُسحب";
                try { await owner.ApiFail(job.Id, r.Message, r.Gone); } catch { }
                return;
            }
            Record = "ok"; Pull = "ok"; Upload = "now"; Progress = 100;
            Meta = "يُرفع إلى الخادم · " + W.Size(r.Bytes);
            // Reads the whole file into memory. Only ApiException is handled here; any other
            // exception leaves the method after the finally block runs.
            try { await owner.ApiUpload(job.Id, File.ReadAllBytes(output)); }
            catch (ApiException e) { Upload = "bad"; Message = "تعذّر الرفع إلى الخادم: " + e.Message; Meta = "لم يُرفع";
                try { await owner.ApiFail(job.Id, Message, false); } catch { } return; }
            Upload = "ok"; Save = "ok"; Meta = "محفوظ · " + W.Size(r.Bytes) + " · " + job.Quality;
            // Marks the clip Ready, so the Refresh in finally reports IsReady and the play icon.
            C.Status = "Ready";
        }
        finally { Busy = false; try { File.Delete(output); } catch { } Refresh(); }
    }

    [RelayCommand] private Task Retry() => owner.RetryAsync(this);
    [RelayCommand] private void Open() => owner.OpenCustomer(this);
    [RelayCommand] private Task Delete() => owner.DeleteAsync(this);
}

public partial class StepChip : ObservableObject
{
    public StepChip(string label) { Label = label; state = ""; }
    public string Label { get; }
    [ObservableProperty] private string state;
    public IBrush Bg => W.B(State switch { "ok" => "#E5F4EA", "now" => "#E7EDF8", "bad" => "#FCEAE7", _ => "#EEF1F6" });
    public IBrush Fg => W.B(State switch { "ok" => "#15803D", "now" => "#14417E", "bad" => "#CF3A2C", _ => "#97A1B3" });
    /// <summary>
    /// Bg and Fg derive from State, so both are re-announced whenever it changes. An unknown state,
    /// including the initial empty one, gets the neutral pair.
    /// </summary>
    partial void OnStateChanged(string value) { OnPropertyChanged(nameof(Bg)); OnPropertyChanged(nameof(Fg)); }
}
