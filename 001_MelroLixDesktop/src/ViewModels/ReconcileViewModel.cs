/*
 * Drives reconcile mode. It loads the list of deduction months from the API, builds a strip of
 * month chips plus an overflow list, then loads the chosen month's record, its files, its action
 * cards and a paged, tab-filtered, searchable list of its deduction lines. Almost every computed
 * property reads the single Month field, so each time Month is replaced the code raises a change
 * for all properties with OnPropertyChanged(string.Empty). Uploading, approving, importing and
 * manual linking all write through shell.Api, then reload either the whole strip (InitAsync) or
 * only the selected month (RefreshMonthAsync). A sequence counter and a cancellable delay keep
 * stale line loads and fast typing from overwriting newer results.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>Reconcile mode: a deduction month is the unit. Its file(s), its card, the
/// deductions grid and the approve gate sit in one surface. The newest month is the landing
/// default, and the month after it stays visible and empty until its file is uploaded.</summary>
public partial class ReconcileViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    public ReconcileViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        Import = new ImportViewModel(shell, this);
        // CanApprove and NoLines read IsBusy but are plain computed properties. Without this
        // relay, the approve button and the empty-lines message would not update when a busy
        // operation starts or ends.
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(IsBusy)) return;
            OnPropertyChanged(nameof(CanApprove));
            OnPropertyChanged(nameof(NoLines));
        };
        // The first load is started and not awaited, so the constructor returns before Months and
        // Month are filled.
        _ = InitAsync();
    }

    public ObservableCollection<MonthChip> Months { get; } = new();
    public ObservableCollection<MonthChip> Older { get; } = new();
    /// <summary>
    /// HasOlder is not observable by itself. InitAsync raises its change after refilling Older.
    /// </summary>
    public bool HasOlder => Older.Count > 0;
    /// <summary>
    /// Setting this from the overflow list runs OnOlderPickChanged, which rebuilds the strip around
    /// the picked month.
    /// </summary>
    [ObservableProperty] private MonthChip? olderPick;

    public ImportViewModel Import { get; }

    /// <summary>The file picker and the save dialog, set by the view that owns the dialog
    /// surface.</summary>
    public Func<Task<IReadOnlyList<PickedFile>?>>? PickTxt { get; set; }
    /// <summary>
    /// Takes a suggested file name and the file bytes and returns the saved path. ReportAsync stops
    /// quietly when the path is null or when no delegate has been set.
    /// </summary>
    public Func<string, byte[], Task<string?>>? SaveFile { get; set; }

    [ObservableProperty] private DeductionMonthDto? month;
    public bool HasMonth => Month is not null;
    public string MonthName => Month?.Label ?? "";
    public bool IsEmptyMonth => Month?.Status == "Empty";
    public bool HasLines => Month is { TotalLines: > 0 };
    /// <summary>
    /// Approval is allowed only from "Review". ShowApprove also covers "Approved", so an approved
    /// month still shows its label in the button but cannot be approved again.
    /// </summary>
    public bool CanApprove => Month?.Status == "Review" && !IsBusy;
    public bool ShowApprove => Month is not null && Month.Status != "Empty";
    public string ApproveText => Month is not null
        ? (Month.Status == "Approved" ? Month.Label + " معتمد" : "اعتماد " + Month.Label) : "";
    public string FilesTitle => Month is not null ? "ملفات " + Month.Label : "";

    /// <summary>Latest batch on the month — the file strip's "أحدث ملف".</summary>
    private DeductionFileDto? LastFile => Month?.Files.OrderByDescending(x => x.UploadedAt).FirstOrDefault();
    /// <summary>
    /// LastFile is the month's file with the greatest UploadedAt. With no files, both the time and
    /// the uploader text fall back to empty strings.
    /// </summary>
    public bool HasLastUpload => LastFile is not null;
    /// <summary>
    /// Converted to local time and formatted day/month/year hours:minutes with the invariant
    /// culture, so the digits do not depend on the machine's locale.
    /// </summary>
    public string LastUploadAt => LastFile?.UploadedAt.ToLocalTime().ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture) ?? "";
    /// <summary>
    /// A null or empty uploader gives an empty string; otherwise the name gets a leading dot
    /// separator.
    /// </summary>
    public string LastUploadBy => LastFile?.UploadedBy is { Length: > 0 } who ? "· " + who : "";

    /// <summary>
    /// Amount texts show a dash when no month is loaded, while the note texts fall back to an empty
    /// string.
    /// </summary>
    public string ExpectedAmount => Month is not null ? Fmt.Short(Month.Expected.Amount) : "—";
    public string ExpectedNote => Month is not null ? Fmt.Count(Month.Expected.Count) + " قسطاً" : "";
    public string CollectedAmount => Month is not null ? Fmt.Short(Month.Collected.Amount) : "—";
    /// <summary>
    /// The trailing separator appears only when Expected.Amount &gt; 0, which is exactly when
    /// CollectedPct is non-empty. For example, collected 690 of expected 1000 gives 100*690/1000 =
    /// 69, shown as "69%", rounded by the "0" format.
    /// </summary>
    public string CollectedNote => Month is not null
        ? Fmt.Count(Month.Collected.Count) + " أمراً" + (Month.Expected.Amount > 0 ? " ·" : "") : "";

    /// <summary>The web's "69%" rides next to the collected count; with nothing owed there is
    /// no ratio to show.</summary>
    public string CollectedPct => Month is { Expected.Amount: > 0 } m
        ? (100m * m.Collected.Amount / m.Expected.Amount).ToString("0", CultureInfo.InvariantCulture) + "%" : "";
    public string RejectedAmount => Month is not null ? Fmt.Short(Month.Rejected.Amount) : "—";
    public string RejectedNote => Month is not null ? Fmt.Count(Month.Rejected.Count) + " أمراً" : "";
    public string OtherAmount => Month is not null ? Fmt.Short(Month.OtherCode.Amount) : "—";
    public string OtherNote => Month is not null ? Fmt.Count(Month.OtherCode.Count) + " أمراً" : "";
    public string NoOrderAmount => Month is not null ? Fmt.Short(Month.NoOrder.Amount) : "—";
    public string NoOrderNote => Month is not null ? Fmt.Count(Month.NoOrder.Count) + " قسطاً مستحقاً" : "";

    /// <summary>The card's split bar — the web's proportions strip: التحصيل over (الرفض +
    /// رمز آخر) with بلا أمر as the quiet remainder of the expected amount.</summary>
    public IReadOnlyList<(double Amount, string Color)> Proportion => Month is not null
        ? new (double, string)[]
        {
            ((double)Month.Collected.Amount, "#15803D"),
            ((double)Month.Rejected.Amount, "#CF3A2C"),
            ((double)Month.OtherCode.Amount, "#7C3AED"),
            ((double)Month.NoOrder.Amount, "#E2B13C"),
        }
        : Array.Empty<(double, string)>();

    /// <summary>
    /// With no month loaded, every tab count shows zero.
    /// </summary>
    public string AllCount => Fmt.Count(Month?.TotalLines ?? 0);
    public string CollectedCount => Fmt.Count(Month?.CollectedLines ?? 0);
    public string RejectedCount => Fmt.Count(Month?.RejectedLines ?? 0);
    public string ReviewCount => Fmt.Count(Month?.ReviewLines ?? 0);
    /// <summary>
    /// The four tab values "all", "collected", "rejected" and "review" are sent as the tab query
    /// parameter by LoadLinesAsync.
    /// </summary>
    [ObservableProperty] private string tab = "all";
    [ObservableProperty] private string query = "";
    /// <summary>
    /// Pages are 1-based. Changing the tab or the search resets the page to 1.
    /// </summary>
    [ObservableProperty] private int page = 1;
    public bool TabAll => Tab == "all";
    public bool TabCollected => Tab == "collected";
    public bool TabRejected => Tab == "rejected";
    public bool TabReview => Tab == "review";
    public ObservableCollection<DeductionFileDto> Files { get; } = new();
    public ObservableCollection<LineRow> Lines { get; } = new();
    [ObservableProperty] private int total;
    /// <summary>
    /// The same size is used for the request, for Next's last-page test and for PageText's range.
    /// </summary>
    private const int PageSize = 50;
    /// <summary>
    /// Incremented once per line load so that LoadLinesAsync can recognise an overtaken answer.
    /// </summary>
    private int linesSeq;

    /// <summary>
    /// True only when the month has lines but the current tab or search returned none and nothing
    /// is loading. A month with zero lines shows no such message.
    /// </summary>
    public bool NoLines => !IsBusy && Lines.Count == 0 && HasLines;
    public string NoLinesText => Tab == "review" ? "لا شيء يحتاج مراجعة في هذا الشهر." : "لا توجد أسطر بهذا البحث.";
    /// <summary>
    /// For example, Page 2 with Total 120 gives (2-1)*50+1 = 51 and min(100, 120) = 100, so the
    /// text reads "51 – 100". A Total of 0 gives "0 – 0".
    /// </summary>
    public string PageText => $"{(Total == 0 ? 0 : (Page - 1) * PageSize + 1)} – {Math.Min(Page * PageSize, Total)} من {Fmt.Count(Total)}";

    /// <summary>§7.4.7 ملاحظة: the card says in one line what approval writes, and names the
    /// matched total.</summary>
    public string AutoNote => Month is not null
        ? Month.Status == "Approved"
            ? $"طابقت تلقائياً {Fmt.Count(Month.AutoMatched)} اقتطاعاً وُزِّع كلٌّ منها على قسطه بالرقم والمرجع، واعتُمد الشهر: سُجِّلت الدفعات، ونتيجة كل أمر محفوظة في ملف العميل (تبويب «الاقتطاع البريدي»)."
            : $"بقية الأسطر طابقت تلقائياً: {Fmt.Count(Month.AutoMatched)} اقتطاعاً وُزِّع على قسطه بالرقم والمرجع. عند الاعتماد تُسجَّل الدفعات، وتُحفظ نتيجة كل أمر في ملف العميل (تبويب «الاقتطاع البريدي»)."
        : "";

    /// <summary>
    /// The link search runs through linkTyping. The Ticket it passes lets SearchLinkAsync tell
    /// whether its answer is still current.
    /// </summary>
    private readonly Services.Typing linkTyping = new(200);
    /// <summary>
    /// Cancelled and replaced on every Query change, so only the last keystroke's delay reaches
    /// LoadLinesAsync.
    /// </summary>
    private System.Threading.CancellationTokenSource? debounce;
    [ObservableProperty] private LineRow? linking;
    public ObservableCollection<CustomerListItem> LinkResults { get; } = new();
    public ObservableCollection<InvoiceSummary> LinkInvoices { get; } = new();
    [ObservableProperty] private string linkQuery = "";
    public bool HasLinkInvoices => LinkInvoices.Count > 0;
    /// <summary>
    /// A suggestion can be confirmed only when the line is "Suggested" and already carries a
    /// customer account id.
    /// </summary>
    public bool CanConfirmSuggestion => Linking?.Line is { MatchStatus: "Suggested" } l && l.CustomerAccountId.HasValue;
    /// <summary>
    /// Set while ShowMonthAsync picks the tab itself, so that OnTabChanged does not start a second
    /// line load.
    /// </summary>
    private bool quietTab;

    // §7.4.4 card actions: the opened action (list + reconciled count), styled like Ar.actions.
    [ObservableProperty] private ActionListViewModel? actionList;
    public bool HasActions => Actions.Count > 0;
    public ObservableCollection<ActionCard> Actions { get; } = new();
    public string ActionsFrom => Month is not null ? "من ملف " + Month.Label : "";

    // ------------------------------------------------------------------ loading
    private const int StripMonths = 8;

    /// <summary>
    /// select, when given, chooses the month to show. Otherwise the first item of the API list is
    /// taken as the newest month. next is the month after the newest one, or the current month when
    /// the list is empty.
    /// </summary>
    private async Task InitAsync(string? select = null)
    {
        await RunAsync(async () =>
        {
            var all = await shell.Api.GetAsync<List<DeductionMonthItem>>("api/deductions/months");
            var newest = all.FirstOrDefault()?.Month;
            var next = newest == null ? DateTime.Today.ToString("yyyy-MM", CultureInfo.InvariantCulture)
                : Ded.NextMonth(newest);
            // Precedence: explicit selection, then the newest month, then the coming month.
            var target = select ?? newest ?? next;

            // The strip keeps the newest eight months that exist; a target further back moves
            // the strip so that it starts at the target.
            Months.Clear();
            Older.Clear();
            var shown = all.Take(StripMonths).Select(m => m.Month).ToList();
            // For example, if the target is the tenth month in the list, the strip becomes that
            // month and up to seven months after it in list order. A target absent from the list,
            // such as the empty coming month, leaves the first eight in place.
            if (!shown.Contains(target) && all.Any(m => m.Month == target))
                shown = all.SkipWhile(m => m.Month != target).Take(StripMonths).Select(m => m.Month).ToList();
            // Reversed so that chips are added in the opposite order to the API list.
            foreach (var m in all.Where(m => shown.Contains(m.Month)).Reverse())
                Months.Add(new MonthChip(m.Month, m.Label, m.Status, false, m.Month == target, this));
            foreach (var m in all.Where(m => !shown.Contains(m.Month)))
                Older.Add(new MonthChip(m.Month, m.Label + " " + m.Month.Substring(0, 4), m.Status, false, false, this));
            OnPropertyChanged(nameof(HasOlder));

            // The coming month is shown empty as the last chip until a file exists for it.
            if (all.All(m => m.Month != next))
                Months.Add(new MonthChip(next, Fmt.MonthName(int.Parse(next.Substring(5, 2), CultureInfo.InvariantCulture)),
                    "Empty", true, next == target, this));

            // Runs inside the same RunAsync call, so the month record and its first page load as
            // part of this busy period.
            await ShowMonthAsync(target);
        });
    }

    /// <summary>Merge-back pick from «أشهر سابقة»: reload with that month selected.</summary>
    partial void OnOlderPickChanged(MonthChip? value) { if (value is not null) _ = InitAsync(value.Month); }

    /// <summary>
    /// Shows another month without rebuilding the strip.
    /// </summary>
    [RelayCommand]
    private Task PickMonth(MonthChip c) => RunAsync(() => ShowMonthAsync(c.Month));

    [RelayCommand]
    private void SetTab(string t) => Tab = t;

    /// <summary>
    /// Marks the matching chip and replaces Month. It then resets files, actions, the link panel,
    /// the action list, the search and the page before the single line load at the end.
    /// </summary>
    public async Task ShowMonthAsync(string m)
    {
        foreach (var chip in Months) chip.Selected = chip.Month == m;
        Month = await shell.Api.GetAsync<DeductionMonthDto>("api/deductions/month/" + m);
        Files.Clear();
        foreach (var f in Month.Files) Files.Add(f);
        Actions.Clear();
        // Actions with a zero count get no card.
        foreach (var a in Month.Actions.Where(a => a.Count > 0)) Actions.Add(new ActionCard(a, this));
        Linking = null;
        ActionList = null;
        // Setting Query to empty still runs OnQueryChanged, which schedules its own debounced
        // reload of page 1.
        Query = "";
        // With quietTab set, OnTabChanged only refreshes the tab flags. The month opens on
        // "review" whenever any line needs review.
        quietTab = true; Tab = Month.ReviewLines > 0 ? "review" : "all";
        quietTab = false;
        Page = 1;
        // Replacing Month affects nearly every computed property, so all bindings are refreshed at
        // once.
        OnPropertyChanged(string.Empty);
        await LoadLinesAsync();
    }

    /// <summary>
    /// The tab flags and the empty text are computed from Tab, so they are raised on every change,
    /// even a quiet one.
    /// </summary>
    partial void OnTabChanged(string value)
    {
        foreach (var p in new[] { nameof(TabAll), nameof(TabCollected), nameof(TabRejected), nameof(TabReview), nameof(NoLinesText) })
            OnPropertyChanged(p);
        if (quietTab) return;
        Page = 1;
        _ = LoadLinesAsync();
    }

    partial void OnQueryChanged(string value)
    {
        // Each change cancels the previous delay. The continuation runs only if the 300 ms delay
        // finished uncancelled, and it runs on the synchronization context captured here, so Page
        // and Lines are changed on that context.
        debounce?.Cancel();
        debounce = new CancellationTokenSource();
        var t = debounce.Token;
        _ = Task.Delay(300, t).ContinueWith(_ => { Page = 1; return LoadLinesAsync(); },
            t, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
    }

    partial void OnLinkingChanged(LineRow? value)
    {
        OnPropertyChanged(nameof(CanConfirmSuggestion));
        OnPropertyChanged(nameof(HasLinkInvoices));
    }

    /// <summary>
    /// Each keystroke goes to linkTyping rather than straight to the API.
    /// </summary>
    partial void OnLinkQueryChanged(string value) => linkTyping.Run(SearchLinkAsync, false);

    // The sequence number drops the answer of a load that a newer one has overtaken.
    private async Task LoadLinesAsync()
    {
        // A month with no lines skips the request and clears the grid directly.
        if (Month is null || Month.TotalLines == 0) { Lines.Clear(); Total = 0; OnPropertyChanged(nameof(NoLines)); return; }
        await RunAsync(async () =>
        {
            // Captured before the await. A newer load that has started since then has a higher
            // number.
            var seq = ++linesSeq;
            var page = await shell.Api.GetAsync<PagedResult<DeductionLineDto>>(
                $"api/deductions/month/{Month.Month}/lines?tab={Tab}&q={Num.Q(Query)}&page={Page}&pageSize={PageSize}");
            // Drops this answer when a newer load overtook it, so an older, slower page cannot
            // replace a newer one.
            if (seq != linesSeq) return;
            Lines.Clear();
            foreach (var l in page.Items) Lines.Add(new LineRow(l, this));
            Total = page.Total;
            OnPropertyChanged(nameof(PageText));
            OnPropertyChanged(nameof(NoLines));
        });
    }

    /// <summary>Re-read the selected month's own record, its actions and its lines — the month
    /// list and the files stay as they are.</summary>
    private async Task RefreshMonthAsync()
    {
        // Unlike ShowMonthAsync, this keeps Files, the strip, the tab, the search and the page as
        // they are.
        if (Month is null) return;
        Month = await shell.Api.GetAsync<DeductionMonthDto>("api/deductions/month/" + Month.Month);
        Actions.Clear();
        foreach (var a in Month.Actions.Where(a => a.Count > 0)) Actions.Add(new ActionCard(a, this));
        OnPropertyChanged(string.Empty);
        await LoadLinesAsync();
    }

    /// <summary>
    /// For example, Page 2 with Total 100 gives 2*50 &gt;= 100, so there is no next page. Page 2
    /// with Total 101 moves on to page 3.
    /// </summary>
    [RelayCommand] private Task Next() { if (Page * PageSize >= Total) return Task.CompletedTask; Page++; return LoadLinesAsync(); }
    [RelayCommand] private Task Prev() { if (Page <= 1) return Task.CompletedTask; Page--; return LoadLinesAsync(); }

    // ------------------------------------------------------------------ header actions
    [RelayCommand]
    private Task ApproveAsync() => RunAsync(async () =>
    {
        // Only a month in "Review" is sent for approval.
        if (Month is not { Status: "Review" }) return;
        Month = await shell.Api.PostAsync<DeductionMonthDto>("api/deductions/month/" + Month.Month + "/approve");
        Toast = Month.ReviewLines > 0
            ? $"اعتُمد {Month.Label}: سُجِّلت الدفعات المطابقة · بقي {Fmt.Count(Month.ReviewLines)} سطراً للمراجعة"
            : $"اعتُمد {Month.Label}: سُجِّلت الدفعات على الأقساط";
        // The whole strip is rebuilt because the month's status changed. keep holds the approved
        // month so it stays selected.
        var keep = Month.Month;
        await InitAsync(keep);
    });

    [RelayCommand]
    private Task ReportAsync() => RunAsync(async () =>
    {
        var m = Month;
        // Nothing is exported for an empty month or when no save dialog is set. m is taken first
        // so that a month switch during the awaits does not change the name or the toast.
        if (m is null or { Status: "Empty" } || SaveFile is null) return;
        var bytes = await shell.Api.GetBytesAsync("api/deductions/month/" + m.Month + "/report");
        var path = await SaveFile("تقرير الاقتطاع " + m.Month + ".xlsx", bytes);
        if (path is null) return;
        Toast = "حُفظ تقرير " + m.Label + ": " + path;
        Csv.Open(path);
    });

    [RelayCommand]
    private async Task ChooseFilesAsync()
    {
        // A cancelled picker or an empty selection uploads nothing.
        var picked = PickTxt is null ? null : await PickTxt();
        if (picked is { Count: > 0 }) await UploadAsync(picked);
    }

    // ------------------------------------------------------------------ import
    [RelayCommand]
    private async Task UploadAsync(IReadOnlyList<PickedFile> files)
    {
        // IsBusy stays off while uploading: the upload has its own indicator.
        Uploading = true;
        // Errors and toasts from earlier actions are cleared before the first file goes out.
        Error = null;
        Toast = null;
        var done = new System.Collections.Generic.List<DeductionBatchDto>();
        var problems = new System.Collections.Generic.List<string>();
        // Holds the first file the server refuses as not a post file. It is handed to the import
        // panel after the loop.
        PickedFile? other = null;
        foreach (var f in files)
        {
            try
            {
                var batches = await shell.Api.PostFormAsync<List<DeductionBatchDto>>(
                    "api/deductions/import-post", () =>
                    {
                        var form = new MultipartFormDataContent();
                        var file = new ByteArrayContent(f.Content);
                        file.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
                        form.Add(file, "file", f.Name);
                        return form;
                    });
                done.AddRange(batches);
            }
            catch (ApiException ex) when (ex.Code == "not_post_file")
            {
                // Only the first such file is kept for import. Any later one is reported as a
                // problem instead.
                other ??= f;
                if (other != f) problems.Add(f.Name + ": " + ex.Message);
            }
            catch (ApiException ex) { problems.Add(f.Name + ": " + ex.Message); }
        }
        // Each file is posted on its own, so one failure does not stop the others.
        Uploading = false;
        if (problems.Count > 0) Error = string.Join("\n", problems);
        if (done.Count > 0)
        {
            Toast = "تم رفع " + Fmt.Count(done.Count) + " " + (done.Count == 1 ? "ملف" : "ملفات")
                + " · " + Fmt.Count(done.Sum(b => b.LineCount)) + " سطراً"
                + " · مطابق آلياً " + Fmt.Count(done.Sum(b => b.Matched + b.Excess));
            // Error is saved before the reload and restored after it, so the per-file problems
            // stay visible whatever the reload does to Error.
            var err = Error;
            // The reload selects the month of the first batch returned.
            await InitAsync(done[0].Month);
            Error = err;
        }
        if (other is not null)
        {
            // The import panel opens on the selected month, or on the current month when none is
            // loaded.
            Import.Month = Month?.Month ?? DateTime.Today.ToString("yyyy-MM", CultureInfo.InvariantCulture);
            Importing = true;   // open the import panel for the file that is not a post file
            await Import.UseFileAsync(other.Name, other.Content);
        }
    }

    [ObservableProperty] private bool importing;
    [ObservableProperty] private bool uploading;
    [ObservableProperty] private string? toast;

    [RelayCommand]
    private void StartImport() { Import.Month = Month?.Month ?? DateTime.Today.ToString("yyyy-MM", CultureInfo.InvariantCulture); Importing = true; }

    [RelayCommand]
    private void CancelImport() => Importing = false;

    /// <summary>ImportViewModel reports a finished import back here.</summary>
    public async Task ImportedAsync(DeductionBatchDto b)
    {
        // The panel closes first, then the strip is rebuilt around the imported batch's month.
        Importing = false;
        Toast = $"تم استيراد {Fmt.Count(b.LineCount)} سطراً · مطابق آلياً {b.Matched + b.Excess}";
        await InitAsync(b.Month);
    }

    // ------------------------------------------------------------------ linking
    [RelayCommand] private void CancelLink() { Linking = null; LinkResults.Clear(); LinkInvoices.Clear(); }

    private async Task SearchLinkAsync(Services.Typing.Ticket ticket)
    {
        // A query shorter than two characters after trimming clears the results without calling
        // the API.
        if (LinkQuery.Trim().Length < 2) { LinkResults.Clear(); return; }
        try
        {
            var page = await shell.Api.GetAsync<PagedResult<CustomerListItem>>(
                "api/customers?pageSize=6&q=" + Uri.EscapeDataString(LinkQuery.Trim()));
            // The answer is dropped when a newer keystroke has taken over the ticket.
            if (!ticket.Current) return;
            LinkResults.Clear();
            foreach (var c in page.Items) LinkResults.Add(c);
        }
        catch (ApiException ex) { Error = ex.Message; }
    }

    private Task MatchAsync(Guid customerId, Guid? invoiceId) => RunAsync(async () =>
    {
        // The open row is read from Linking before the write, because the row is still needed for
        // the toast after Linking is cleared.
        var row = Linking!;
        await OnLineAsync(row, b => shell.Api.PostAsync<DeductionLineDto>(
            $"api/deductions/{b}/lines/{row.Line.Id}/match",
            new MatchLineRequest { CustomerAccountId = customerId, InvoiceId = invoiceId }));
        Linking = null; LinkResults.Clear(); LinkInvoices.Clear();
        Toast = "رُبط السطر " + row.Row + " يدوياً";
        // Only the selected month is re-read, so the counts and lines reflect the new link.
        await RefreshMonthAsync();
    });

    private async Task StartLinkAsync(LineRow row)
    {
        Linking = row; LinkInvoices.Clear(); LinkResults.Clear();
        // A "find" line is searched by name. Other lines are searched by account number, and by
        // name when the account number is null.
        LinkQuery = row.Line.Action == "find" ? row.Line.Name ?? "" : row.Line.AccountNumber ?? row.Line.Name ?? "";
        // For a "pick" line that already has a customer, the customer's invoices are loaded,
        // keeping only those not Completed or Cancelled that still have an amount remaining.
        if (row.Line.Action == "pick" && row.Line.CustomerAccountId is { } cid)
            await RunAsync(async () =>
            {
                foreach (var inv in (await shell.Api.GetAsync<CustomerFile>($"api/customers/{cid}")).Invoices
                    .Where(i => i.Status is not ("Completed" or "Cancelled") && i.Remaining > 0))
                    LinkInvoices.Add(inv);
            });
        OnPropertyChanged(nameof(HasLinkInvoices));
    }

    /// <summary>
    /// Links the line to the chosen customer without naming an invoice.
    /// </summary>
    [RelayCommand] private Task LinkTo(CustomerListItem c) => MatchAsync(c.Id, null);
    [RelayCommand] private Task PickInvoice(InvoiceSummary inv)
        => Linking?.Line.CustomerAccountId is { } cid ? MatchAsync(cid, inv.Id) : Task.CompletedTask;
    [RelayCommand] private Task LinkWithoutInvoice()
        => Linking?.Line.CustomerAccountId is { } cid ? MatchAsync(cid, null) : Task.CompletedTask;
    [RelayCommand] private Task ConfirmSuggestionAsync() => RunAsync(async () =>
    {
        var row = Linking!;
        await OnLineAsync(row, b => shell.Api.PostAsync<DeductionLineDto>($"api/deductions/{b}/lines/{row.Line.Id}/confirm"));
        Linking = null;
        Toast = "أُكِّد اقتراح السطر " + row.Row;
        await RefreshMonthAsync();
    });

    /// <summary>Same as the web's onLine(): the write goes to the line's own batch, which may
    /// belong to a month that is not selected.</summary>
    private Task<DeductionLineDto> OnLineAsync(LineRow row, Func<Guid, Task<DeductionLineDto>> call)
        => call(row.Line.BatchId);

    /// <summary>A row's action: a refund opens the customer's file, anything else opens the
    /// link panel for the row.</summary>
    public void Act(LineRow row)
    {
        // A refund row opens the customer's file only when the line has a customer id; otherwise
        // the click does nothing.
        if (row.Line.Action == "refund")
        {
            if (row.Line.CustomerAccountId is { } id) shell.OpenCustomer(id);
            return;
        }
        _ = StartLinkAsync(row);
    }

    /// <summary>One action of the selected month: opens its filtered list
    /// (ActionListViewModel).</summary>
    public void OpenAction(ActionCard card)
    {
        // The action list is built for the selected month's key and the card's action.
        ActionList = new ActionListViewModel(shell, this, Month!.Month, card.A);
    }

    /// <summary>Open a customer's file from an action row, closing the action list first.</summary>
    public void OpenCustomer(Guid id)
    {
        // The action list is closed before the customer's file opens.
        ActionList = null;
        shell.OpenCustomer(id);
    }
}
