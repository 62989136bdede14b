/*
 * Drives a screen for reviewing one employee's price look-ups over a date range. The page is
 * loaded from the API and shown as a filtered list of ViewItem rows. Requesting recordings opens a
 * case on the server. While that case has clips that are neither ready nor failed, a background
 * loop reloads the page every 15 seconds on the UI thread and rebuilds the list. Marking posts a
 * verdict for the selected row, updates it in place and advances to the next row. Closing posts an
 * outcome, stops polling and reloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// متابعة موظف: اطلاعاته على الأسعار داخل المحل وخارجه، تُطلب لها مقاطع من جهاز تسجيل المحل
/// وتُعلَّم واحداً واحداً، ثم تُغلق المتابعة فتُحذف مقاطعها إلا المحفوظة.
/// </summary>
public partial class WatchEmployeeViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    private readonly Guid employeeId;
    /// <summary>
    /// Raw range strings placed in the query of every page load; the fetch request instead sends
    /// the From and To values returned in Data.
    /// </summary>
    private readonly string from;
    private readonly string to;

    /// <summary>
    /// Filter key: "outside" and "unmarked" narrow the list, and any other value shows every
    /// look-up. Changing it rebuilds the list through OnFilterChanged.
    /// </summary>
    [ObservableProperty] private string filter = "all";
    [ObservableProperty] private WatchEmployeePage? data;
    [ObservableProperty] private ViewItem? selected;
    /// <summary>
    /// Minutes of footage around each look-up. They are sent as seconds and restored from an
    /// existing case by integer division, so 90 seconds comes back as 1 minute.
    /// </summary>
    [ObservableProperty] private int beforeMinutes = 1;
    [ObservableProperty] private int afterMinutes = 2;
    [ObservableProperty] private string note = "";
    [ObservableProperty] private string? toast;
    /// <summary>
    /// True while the close-case form is shown; a successful close resets it.
    /// </summary>
    [ObservableProperty] private bool closing;
    [ObservableProperty] private string outcome = "sound";
    [ObservableProperty] private string outcomeNote = "";
    /// <summary>
    /// Set while a polling loop runs; StartPolling returns early when it is set, so repeated
    /// fetches or loads do not start a second loop.
    /// </summary>
    private CancellationTokenSource? poll;

    public ObservableCollection<ViewItem> Views { get; } = new();
    public List<int> BeforeOptions { get; } = new() { 0, 1, 2, 3, 5 };
    public List<int> AfterOptions { get; } = new() { 1, 2, 3, 5 };

    public WatchEmployeeViewModel(ShellViewModel shell, Guid employeeId, string from, string to)
    {
        this.shell = shell;
        this.employeeId = employeeId;
        this.from = from;
        this.to = to;
        // Fire-and-forget, so the constructor returns before data arrives and every display
        // property must cope with Data being null.
        _ = LoadAsync();
    }

    // ── عرض ──
    public string Initials => Data is null ? "" : Fmt.Initials(Data.FullName);
    public string Header => Data is null ? "" : $"متابعة: {Data.FullName}";
    public string Ratio => Data is null
        ? ""
        : $"{Data.PerSale:0} اطلاعاً لكل بيع · زملاؤه {Data.PeersPerSale:0}";

    public string Meta => Data is null
        ? ""
        : $"{Data.JobTitle} · محل {Data.ShopName} · {Fmt.Date(Data.From)} – {Fmt.Date(Data.To)} · {Data.Views} اطلاعاً · {Data.Sales} مبيعات";

    public string OutsideText => Data is null || Data.Outside == 0 ? "" : $"{Data.Outside} محاولات من خارج المحل";
    public bool HasCase => Data?.Case is not null;
    public bool NoCase => Data is not null && Data.Case is null;
    public string Cameras => $"كل كاميرات المحل ({Data?.CameraCount ?? 0})";

    public double Progress
    {
        get
        {
            var c = Data?.Case;
            // Percent of wanted clips that are settled, counting failures as settled: 6 ready and
            // 2 failed of 10 gives 80. A case wanting zero clips shows 0 instead of dividing by
            // zero.
            return c is { ClipsWanted: > 0 } ? 100.0 * (c.ClipsReady + c.ClipsFailed) / c.ClipsWanted : 0;
        }
    }

    public string ProgressText
    {
        get
        {
            var c = Data?.Case;
            if (c is null) return "";
            var s = $"جُلب {c.ClipsReady} من {c.ClipsWanted} مقطعاً";
            if (c.ClipsFailed > 0) s += $" · تعذّر {c.ClipsFailed}";
            return s + " من جهاز تسجيل المحل";
        }
    }

    /// <summary>
    /// Uses 14 days when there is no data; with 14, the earliest date that can be fetched is today
    /// minus 14 days, shown as day/month.
    /// </summary>
    public string Retention =>
        $"جهاز التسجيل يحتفظ {Data?.DvrRetentionDays ?? 14} يوماً — لا يمكن جلب ما قبل {DateTime.Today.AddDays(-(Data?.DvrRetentionDays ?? 14)):dd/MM}";

    public bool HasSelected => Selected is not null;
    public bool SelectedInside => Selected?.HasCameras == true;
    public bool SelectedOutside => Selected is not null && !Selected.HasCameras;

    partial void OnSelectedChanged(ViewItem? value)
    {
        // Keeps each row's own IsSelected flag in step with Selected, by reference, so at most one
        // row carries it.
        foreach (var v in Views) v.IsSelected = ReferenceEquals(v, value);
        // Replaces the editor text with the new row's saved note; Fill restores typed text
        // afterwards when the same row stays selected.
        Note = value?.V.VerdictNote ?? "";
        foreach (var p in new[] { nameof(HasSelected), nameof(SelectedInside), nameof(SelectedOutside) })
            OnPropertyChanged(p);
    }

    partial void OnFilterChanged(string value) => Fill();

    // ── تحميل ──
    [RelayCommand]
    private void SetFilter(string f) => Filter = f;

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        Data = await shell.Api.GetAsync<WatchEmployeePage>($"api/watch/employee/{employeeId}?from={from}&to={to}");
        if (Data.Case is { } c) { BeforeMinutes = c.BeforeSeconds / 60; AfterMinutes = c.AfterSeconds / 60; }
        Fill();
        // An empty property name tells bindings that every property changed, refreshing all
        // computed text at once.
        OnPropertyChanged(string.Empty);
        // Polls only while ready plus failed clips are fewer than the wanted count.
        if (Data.Case is { } cc && cc.ClipsReady + cc.ClipsFailed < cc.ClipsWanted)
            StartPolling();
    });

    /// <summary>
    /// يعيد تحميل الصفحة كل 15 ثانية حتى تصل المقاطع المطلوبة كلها أو يتعذّر جلبها.
    /// </summary>
    private void StartPolling()
    {
        if (poll is not null) return;
        poll = new CancellationTokenSource();
        var token = poll.Token;
        // The wait loop runs on the thread pool, but each reload is posted to the UI thread
        // because it replaces Data and the bound Views collection.
        _ = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(15000);
                // Checked again after the wait so that a loop cancelled during the delay does not
                // post one more reload.
                if (token.IsCancellationRequested) break;
                Dispatcher.UIThread.Post(async () =>
                {
                    try
                    {
                        Data = await shell.Api.GetAsync<WatchEmployeePage>($"api/watch/employee/{employeeId}?from={from}&to={to}");
                        Fill();
                        OnPropertyChanged(string.Empty);
                        // Stops when there is no case or every clip is settled, for example 8
                        // ready plus 2 failed of 10.
                        if (Data.Case is null || Data.Case.ClipsReady + Data.Case.ClipsFailed >= Data.Case.ClipsWanted)
                        { poll?.Cancel(); poll = null; }
                    }
                    catch { /* الشاشة أولى من تحديث فاشل */ }
                });
            }
        });
    }

    private void Fill()
    {
        // The selected id is captured before clearing. It reselects the same look-up, otherwise
        // the first with cameras, otherwise the first. An empty list leaves nothing selected. A note
        // typed for the look-up that stays selected survives the refresh.
        var keep = Selected?.V.Id;
        var typed = Note;
        Views.Clear();
        if (Data is null) return;
        // "outside" keeps look-ups that were not allowed or not made inside the shop; "unmarked"
        // keeps only allowed look-ups without a verdict, so disallowed ones never count as
        // unmarked.
        var items = Data.Items.Where(v => Filter switch
        {
            "outside" => !v.Allowed || !v.Inside,
            "unmarked" => v.Allowed && v.Verdict is null,
            _ => true,
        }).ToList();
        foreach (var v in items) Views.Add(new ViewItem(v, this));
        Selected = Views.FirstOrDefault(v => v.V.Id == keep) ??
                   Views.FirstOrDefault(v => v.HasCameras) ??
                   Views.FirstOrDefault();
        if (keep is not null && Selected?.V.Id == keep) Note = typed;
    }

    /// <summary>
    /// Position of a row in the current filtered list, or -1 when the row is not in it.
    /// </summary>
    public int IndexOf(ViewItem v) => Views.IndexOf(v);

    /// <summary>يفتح متابعة للفترة ويطلب مقاطعها من جهاز تسجيل المحل.</summary>
    [RelayCommand]
    private Task FetchAsync() => RunAsync(async () =>
    {
        if (Data is null) return;
        // Converts the chosen minutes to seconds, so 1 and 2 minutes become 60 and 120.
        var page = await shell.Api.PostAsync<WatchEmployeePage>("api/watch/cases",
            new OpenWatchRequest
            {
                EmployeeId = employeeId, From = Data.From, To = Data.To,
                BeforeSeconds = BeforeMinutes * 60, AfterSeconds = AfterMinutes * 60,
            });
        // The response is the refreshed page, so the list is rebuilt from it without a separate
        // load.
        Data = page;
        Toast = "طُلبت التسجيلات من جهاز المحل. تصل تباعاً حين يكون برنامج المحل مفتوحاً.";
        Fill();
        OnPropertyChanged(string.Empty);
        StartPolling();
    });

    /// <summary>
    /// With nothing selected, i is -1, so Next picks the first row; on the last row it does
    /// nothing.
    /// </summary>
    [RelayCommand] private void Next() { var i = Selected is null ? -1 : Views.IndexOf(Selected); if (i + 1 < Views.Count) Selected = Views[i + 1]; }
    /// <summary>
    /// With nothing selected, i is 0, so Prev does nothing.
    /// </summary>
    [RelayCommand] private void Prev() { var i = Selected is null ? 0 : Views.IndexOf(Selected); if (i > 0) Selected = Views[i - 1]; }

    [RelayCommand] private Task MarkSoundAsync() => MarkAsync("sound");
    [RelayCommand] private Task MarkSuspiciousAsync() => MarkAsync("suspicious");

    private Task MarkAsync(string verdict) => RunAsync(async () =>
    {
        // A verdict needs both a selected row and an open case; otherwise the error text is set
        // and nothing is sent.
        if (Selected is not { } cur || Data?.Case is not { } c) { Error = "اجلب التسجيلات أولاً لفتح المتابعة."; return; }
        // A blank or whitespace-only note is sent as null and any other note is sent trimmed,
        // while the local row keeps the untrimmed text.
        await shell.Api.PostAsync<object>($"api/watch/cases/{c.Id}/marks",
            new WatchMarkRequest { PriceViewId = cur.V.Id, Verdict = verdict, Note = Note.Trim().Length == 0 ? null : Note.Trim() });
        // Updates the row only after the server call returns, then advances so that rows can be
        // marked one after another.
        cur.V.Verdict = verdict;
        cur.V.VerdictNote = Note;
        cur.Refresh();
        Next();
    });

    [RelayCommand]
    private Task PlayAllAsync() => RunAsync(async () =>
    {
        if (Selected is not { } cur) return;
        // Downloads and opens only the ready clips, one at a time, each download finishing before
        // the next one starts.
        foreach (var t in cur.Clips.Where(c => c.IsReady))
        {
            var path = await ClipFiles.FetchAsync(shell.Api, t.C, false);
            ClipFiles.Open(path);
        }
    });

    public Task PlayAsync(ClipTile t) => RunAsync(async () =>
    {
        var path = await ClipFiles.FetchAsync(shell.Api, t.C, false);
        ClipFiles.Open(path);
    });

    /// <summary>يبدّل حفظ المقطع: المحفوظ لا يُحذف عند إغلاق المتابعة.</summary>
    public Task KeepAsync(ClipTile t) => RunAsync(async () =>
    {
        // Sends the opposite of the current keep flag. The local flag flips only after the call
        // returns, so a call that throws leaves the tile as it was.
        await shell.Api.PostAsync<object>($"api/videos/{t.C.Id}/keep?keep={(!t.C.Keep).ToString().ToLowerInvariant()}", null);
        t.C.Keep = !t.C.Keep;
        t.Refresh();
        Toast = t.C.Keep ? "حُفظ المقطع: لن يُحذف عند إغلاق المتابعة" : "أُلغي حفظ المقطع";
    });

    [RelayCommand] private void StartClose() => Closing = true;
    [RelayCommand] private void CancelClose() => Closing = false;
    [RelayCommand] private void SetOutcome(string o) => Outcome = o;

    [RelayCommand]
    private Task CloseCaseAsync() => RunAsync(async () =>
    {
        // Does nothing when no case is open.
        if (Data?.Case is not { } c) return;
        await shell.Api.PostAsync<object>($"api/watch/cases/{c.Id}/close",
            new CloseWatchRequest { Outcome = Outcome, Note = OutcomeNote.Trim().Length == 0 ? null : OutcomeNote.Trim() });
        Closing = false;
        // Polling stops before the reload, and the reload starts it again only if the reloaded
        // case still has unsettled clips.
        poll?.Cancel();
        poll = null;
        Toast = "أُغلقت المتابعة وحُذفت مقاطعها إلا المحفوظة";
        await LoadAsync();
    });

    /// <summary>
    /// Cancels any poll loop before leaving, so the loop ends at its next check.
    /// </summary>
    [RelayCommand] private void Back() { poll?.Cancel(); shell.Back(); }
}
