/*
 * View model for periodic stock counts with two tabs. The tasks tab loads count tasks filtered by
 * status, plus the optional weekly schedule, and opens a review page per task. The desk tab lazily
 * hosts a CountsViewModel. The same class also builds and sends a count order: branches,
 * categories and workers are fetched once into Pick lists, checked, then posted. It also edits the
 * weekly schedule through a separate set of draft fields that are copied back only on save.
 * Computed display properties are refreshed by explicit OnPropertyChanged calls, not by bindings
 * tracking the collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// الجرد الدوري — محطة المحاسب/المدير لمهام الجرد: المهام حسب حالتها،
/// ومراجعة كل مهمة، وتبويب المكتب للجدول الأسبوعي وإرسال أمر الجرد إلى العمال.
/// </summary>
public partial class CountTasksViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    public ObservableCollection<CountTaskItem> Tasks { get; } = [];
    public ObservableCollection<Pick> Branches { get; } = [];
    public ObservableCollection<Pick> Categories { get; } = [];
    public ObservableCollection<Pick> Workers { get; } = [];
    /// <summary>
    /// Copy of DayNames so views can bind a list. Schedule.Day and SchedDay index into it, so they
    /// must stay within 0–6, with 0 being Sunday.
    /// </summary>
    public List<string> Days { get; } = [.. DayNames];

    public CountTasksViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // Starts the first load from the constructor without awaiting it, so the view shows before
        // the data arrives.
        LoadAsync();
    }

    [ObservableProperty] private string tab = "tasks"; // tasks | desk
    [ObservableProperty] private string status = "open";

    public bool TabTasks => Tab == "tasks";
    public bool TabDesk => Tab == "desk";
    partial void OnTabChanged(string value)
    {
        OnPropertyChanged(nameof(TabTasks));
        OnPropertyChanged(nameof(TabDesk));
        // The desk view model is created on the first switch to the desk tab and then kept, so
        // switching back and forth keeps its state.
        if (value == "desk") Desk ??= new CountsViewModel(shell);
    }

    /// <summary>تبويب المكتب — صفحة الجرد (جدول + إرسال أمر).</summary>
    [ObservableProperty] private CountsViewModel? desk;
    /// <summary>
    /// Changing the status filter reloads the task list from the server immediately.
    /// </summary>
    partial void OnStatusChanged(string value) => LoadAsync();

    /// <summary>
    /// Only users holding the all-shops scope can change the weekly schedule.
    /// </summary>
    public bool CanSchedule => shell.Api.Can("scope.all_shops");

    /// <summary>الجدول الأسبوعي الحالي — null قبل التحميل.</summary>
    [ObservableProperty] private CountScheduleDto? schedule;
    [ObservableProperty] private string? toast;

    public string ScheduleTitle => Schedule is { Enabled: true }
        ? "الجرد الأسبوعي التلقائي"
        : "الجرد الأسبوعي التلقائي (متوقف)";

    public string ScheduleText => Schedule is null ? ""
        : $"كل {DayNames[Schedule.Day]} {Schedule.Start} · ينتهي {Schedule.Deadline} · {Schedule.Branches} فروع · كل الأصناف";

    /// <summary>
    /// NextRun is split by position: the first ten characters go to Fmt.Date, and everything after
    /// index 11 is shown as the time. The value must therefore be at least eleven characters long.
    /// </summary>
    public string NextRun => Schedule?.NextRun is null
        ? "متوقف"
        : $"القادم: {Fmt.Date(Schedule.NextRun.Substring(0, 10))} {Schedule.NextRun.Substring(11)}";

    public bool IsEmpty => !IsBusy && Tasks.Count == 0;
    /// <summary>
    /// Counts tasks that are still Open but already have counted items, i.e. those waiting for
    /// review.
    /// </summary>
    public int ReviewCount => Tasks.Count(t => t.T.Status == "Open" && t.T.Counted > 0);

    // ── إرسال أمر الجرد ───────────────────────────────────────────
    [ObservableProperty] private bool ordering;
    [ObservableProperty] private bool allItems = true;
    [ObservableProperty] private bool allWorkers = true;
    /// <summary>بالشكل dd/MM/yyyy HH:mm؛ فارغ = مفتوح.</summary>
    [ObservableProperty] private string deadline = "";
    [ObservableProperty] private string orderNote = "";

    /// <summary>
    /// Counts are read on each get, so this must be re-raised whenever a Pick's On flag or the All
    /// toggles change.
    /// </summary>
    public string OrderSummary =>
        $"{Branches.Count(b => b.On)} فروع · {(AllItems ? "كل الأصناف" : $"{Categories.Count(c => c.On)} فئات")} · {(AllWorkers ? "كل العمال" : $"{Workers.Count(w => w.On)} عمال")}";

    /// <summary>
    /// SomeItems and SomeWorkers are inverse views of AllItems and AllWorkers, so radio-style
    /// controls can bind either side. Setting one flips the stored flag.
    /// </summary>
    public bool SomeItems
    {
        get => !AllItems;
        set => AllItems = !value;
    }

    public bool SomeWorkers
    {
        get => !AllWorkers;
        set => AllWorkers = !value;
    }

    partial void OnAllItemsChanged(bool value)
    {
        OnPropertyChanged(nameof(OrderSummary));
        OnPropertyChanged(nameof(SomeItems));
    }

    partial void OnAllWorkersChanged(bool value)
    {
        OnPropertyChanged(nameof(OrderSummary));
        OnPropertyChanged(nameof(SomeWorkers));
    }

    [RelayCommand] private void SetTab(string t) => Tab = t;
    [RelayCommand] private void SetStatus(string s) => Status = s;

    /// <summary>
    /// Re-raises OrderSummary for callers outside this class, since toggling a Pick does not notify
    /// through the collection.
    /// </summary>
    public void Changed() => OnPropertyChanged(nameof(OrderSummary));

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var rows = await shell.Api.GetAsync<List<CountTaskDto>>("api/counts/tasks?status=" + Status);
        Tasks.Clear();
        foreach (var r in rows) Tasks.Add(new CountTaskItem(r, this));
        // إن لم يُكوَّن الجدول يظل null وتظهر «متوقف» — لا خطأ.
        try { Schedule = await shell.Api.GetAsync<CountScheduleDto>("api/counts/schedule"); }
        catch { /* الجدول اختياري */ }
        // An empty property name signals that every property changed, which refreshes IsEmpty,
        // ReviewCount and the schedule texts together.
        OnPropertyChanged(string.Empty);
    });

    public void OpenReview(CountTaskDto t) => shell.Push(new CountReviewViewModel(shell, t.Id));

    [RelayCommand]
    private async Task StartOrder()
    {
        Ordering = true;
        // Pre-fills the deadline as tomorrow at 16:00 in the same dd/MM/yyyy HH:mm format that
        // SendOrderAsync parses.
        Deadline = DateTime.Today.AddDays(1).ToString("dd/MM/yyyy", W.Inv) + " 16:00";
        OrderNote = "";
        // Pick lists are fetched only the first time an order is started. Later orders reuse them,
        // keeping the earlier checked state.
        if (Branches.Count == 0)
            await RunAsync(async () =>
            {
                var ov = await shell.Api.GetAsync<StockOverview>("api/stock?page=1&pageSize=0");
                foreach (var w in ov.Warehouses)
                    Branches.Add(new Pick(w.Id, w.Name.Length > 0 && w.Name != w.ShopName ? w.Name : $"محل {w.ShopName}", false, this, w.ShopName));
                foreach (var c in ov.Categories)
                    Categories.Add(new Pick(Guid.Empty, c, false, this, null));
                foreach (var e in await shell.Api.GetAsync<List<EmployeeDto>>("api/employees"))
                    Workers.Add(new Pick(e.Id, e.FullName, false, this, e.ShopName));
            });
        OnPropertyChanged(nameof(OrderSummary));
    }

    [RelayCommand] private void CancelOrder() => Ordering = false;

    /// <summary>يرسل أمر الجرد إلى الفروع المختارة.</summary>
    [RelayCommand]
    private Task SendOrderAsync() => RunAsync(async () =>
    {
        List<Guid> branchIds = [.. Branches.Where(b => b.On).Select(b => b.Id)];
        // Validation failures set Error and return before any request is made.
        if (branchIds.Count == 0) { Error = "اختر فرعاً واحداً على الأقل."; return; }
        if (!AllItems && !Categories.Any(c => c.On))
        { Error = "اختر فئة واحدة على الأقل، أو «كل الأصناف»."; return; }
        DateTimeOffset? due = null;
        if (Deadline.Trim().Length > 0)
        {
            if (!DateTime.TryParseExact(Deadline.Trim(), ["dd/MM/yyyy HH:mm", "dd/MM/yyyy"], W.Inv, DateTimeStyles.None, out var dt))
            { Error = "اكتب الموعد بالشكل 26/11/2026 16:00"; return; }
            // The parsed local time gets a fixed +1 hour offset. A date-only entry becomes
            // midnight of that day.
            due = new DateTimeOffset(dt, TimeSpan.FromHours(1));
        }
        var made = await shell.Api.PostAsync<List<CountTaskDto>>("api/counts/orders", new CreateCountOrderRequest
        {
            WarehouseIds = branchIds,
            Categories = AllItems ? [] : [.. Categories.Where(c => c.On).Select(c => c.Name)],
            EmployeeIds = AllWorkers ? [] : [.. Workers.Where(w => w.On).Select(w => w.Id)],
            Deadline = due,
            Note = OrderNote.Trim().Length == 0 ? null : OrderNote.Trim(),
        });
        Ordering = false;
        Toast = $"أُرسل أمر الجرد إلى {made.Count} فروع. يصل إشعاراً إلى هواتف العمال الآن.";
        // Setting Status to "open" already triggers a reload through OnStatusChanged when it was
        // different. The explicit await then loads again.
        Status = "open";
        await LoadAsync();
    });

    // ── جدول الجرد الأسبوعي التلقائي ─────────────────────────────
    [ObservableProperty] private bool editingSchedule;
    [ObservableProperty] private bool schedEnabled;
    [ObservableProperty] private int schedDay = 6;
    [ObservableProperty] private string schedStart = "08:00";
    [ObservableProperty] private string schedDeadline = "12:00";

    [RelayCommand]
    private void EditSchedule()
    {
        // Editing needs a loaded schedule. Without one the command does nothing.
        if (Schedule is null) return;
        SchedEnabled = Schedule.Enabled;
        SchedDay = Schedule.Day;
        SchedStart = Schedule.Start;
        SchedDeadline = Schedule.Deadline;
        EditingSchedule = true;
    }

    [RelayCommand] private void CancelSchedule() => EditingSchedule = false;

    [RelayCommand]
    private Task SaveScheduleAsync() => RunAsync(async () =>
    {
        Schedule = await shell.Api.PutAsync<CountScheduleDto>("api/counts/schedule", new CountScheduleDto
        {
            Enabled = SchedEnabled, Day = SchedDay,
            Start = SchedStart.Trim(), Deadline = SchedDeadline.Trim(),
            WarehouseIds = Schedule?.WarehouseIds ?? [],
        });
        EditingSchedule = false;
        Toast = Schedule.Enabled
            ? $"الجرد الأسبوعي: كل {DayNames[Schedule.Day]} {Schedule.Start}"
            : "أُوقف الجرد الأسبوعي التلقائي";
        // Refreshes ScheduleTitle, ScheduleText and NextRun from the schedule the server returned.
        OnPropertyChanged(string.Empty);
    });

    public static readonly string[] DayNames = ["الأحد", "الإثنين", "الثلاثاء", "الأربعاء", "الخميس", "الجمعة", "السبت"];
}
