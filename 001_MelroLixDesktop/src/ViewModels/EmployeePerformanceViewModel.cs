/*
 * Loads an employee's performance summary for the chosen period, then the employee's app
 * permission flags, then the activity list for one selected day filtered by group. Changing the
 * period reruns the whole load, while changing the group or day refetches only the activity list.
 * The two permission toggles save to the server whenever they change, except while loadingPerms is
 * set during a load, so reading stored values never triggers a save. The KPI strings and Bars all
 * derive from Data and are refreshed together by one blanket change notification. ActivityRow and
 * DayBar wrap single DTOs for display in the list and chart.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MelroLix.Desktop.ViewModels;

/// تقرير أداء الموظف: ترويسة بيانات الموظف، شريط فترة،
/// مفاتيح تطبيق (صور/أسعار) تُحفظ في صلاحيات الموظف، شبكة KPI (حضور/مهام/أصناف/أسعار)،
/// رسم أنشطة حسب اليوم، وقائمة أنشطة اليوم المختار مصفّاة حسب المجموعة.
public partial class EmployeePerformanceViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    private readonly Guid id;

    [ObservableProperty] private EmployeePerformance? data;
    [ObservableProperty] private string period;
    [ObservableProperty] private string group = "all";
    [ObservableProperty] private DateTime day = DateTime.Today;
    [ObservableProperty] private bool allowScreenshots;
    [ObservableProperty] private bool canViewPrices = true;
    [ObservableProperty] private string? toast;
    /// <summary>
    /// True only while LoadAsync copies stored flags into the toggles, so the change handlers skip
    /// SavePermsAsync.
    /// </summary>
    private bool loadingPerms;
    /// <summary>
    /// Matched record from the employee list; its WarehouseId is sent back with every permission
    /// save, or null if no match was found.
    /// </summary>
    private EmployeeDto? employee;

    public ObservableCollection<ActivityRow> Activity { get; } = new();

    public EmployeePerformanceViewModel(ShellViewModel shell, Guid id, string period)
    {
        this.shell = shell;
        this.id = id;
        this.period = period;
        // Started without awaiting, so the view model exists before data arrives and the computed
        // properties show empty or zero values until then.
        _ = LoadAsync();
    }

    /// <summary>
    /// Built fresh on each access from the current Period; its From and To bound the performance
    /// query.
    /// </summary>
    private PeriodSwitch P => new() { Period = Period };

    [RelayCommand] private void SetPeriod(string p) => Period = p;
    [RelayCommand] private void SetGroup(string g) => Group = g;
    [RelayCommand] private void PrevDay() => Day = Day.AddDays(-1);
    /// <summary>
    /// Stops at today so no future day can be selected; PrevDay has no lower bound.
    /// </summary>
    [RelayCommand] private void NextDay() { if (Day < DateTime.Today) Day = Day.AddDays(1); }

    public string Initials => Data?.Initials ?? "";
    public string Meta => Data is null ? "" : $"{Data.JobTitle} · {Data.ShopName} · الوردية {Data.Shift}";
    public string Attendance => $"{Data?.AttendanceRate ?? 0}%";
    public string LateNote => Data is null ? "" : Data.LateMinutes == 0 ? "دون تأخر" : $"تأخر {Data.LateMinutes} د";
    public string Tasks => $"{Data?.TasksDone ?? 0}/{Data?.TasksTotal ?? 0}";
    public string TasksNote => Data is null ? "" : Data.TasksLate == 0 ? "كلها في وقتها" : $"{Data.TasksLate} مهمة متأخرة";
    public string Items => $"{Data?.ItemsCounted ?? 0}";
    public string ItemsNote => $"في {Data?.CountTasks ?? 0} مهام جرد";
    /// <summary>
    /// CountAccuracy is nullable, and a missing value shows as a dash rather than 0%.
    /// </summary>
    public string Accuracy => Data?.CountAccuracy is { } a ? $"{a}%" : "—";
    public string Views => $"{Data?.PriceViews ?? 0}";
    public string ViewsNote => Data is null ? "" : $"{Data.ViewsPerSale:0.#} لكل بيع";
    public string ViewsStatus => Data?.PriceStatus == "watch" ? "يستحق المتابعة" : "طبيعي";
    /// <summary>
    /// Any PriceStatus other than "watch", including null, maps to "Matched".
    /// </summary>
    public string ViewsKind => Data?.PriceStatus == "watch" ? "Late" : "Matched";
    public string DayText => Day.Date == DateTime.Today
        ? $"اليوم · {Fmt.DayName(Day)} {Day:dd/MM/yyyy}"
        : $"{Fmt.DayName(Day)} {Day:dd/MM/yyyy}";
    public bool CanScreenshotPerm => shell.Api.Can("watch.prices");
    /// <summary>
    /// Stays false while busy so the empty state does not flash during a reload.
    /// </summary>
    public bool EmptyActivity => !IsBusy && Activity.Count == 0;

    /// مخطط الأنشطة حسب اليوم: أعمدة مكدّسة.
    public List<DayBar> Bars
    {
        get
        {
            var days = Data?.Days ?? new List<DayActivity>();
            // DefaultIfEmpty covers an empty list, and the outer Max keeps the divisor at least 1
            // when every day totals zero. Example: totals 3, 8 and 5 give max 8.
            int max = Math.Max(1, days.Select(d => d.Prices + d.Counts + d.Requests).DefaultIfEmpty(1).Max());
            return days.Select(d => new DayBar(d, max)).ToList();
        }
    }

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var p = P;
        Data = await shell.Api.GetAsync<EmployeePerformance>($"api/performance/{id}?from={p.From}&to={p.To}");
        // مفاتيح التطبيق: تُقرأ من بيانات الموظف دون إطلاق الحفظ
        try
        {
            var list = await shell.Api.GetAsync<List<EmployeeDto>>("api/employees");
            employee = list.FirstOrDefault(e => e.Id == id);
            // Set before the assignments below so their change handlers skip saving; the finally
            // block clears it even if the request fails. With no match, the toggles default to
            // screenshots off and prices visible.
            loadingPerms = true;
            AllowScreenshots = employee?.AllowScreenshots ?? false;
            CanViewPrices = employee?.CanViewPrices ?? true;
        }
        catch { }
        finally { loadingPerms = false; }
        // An empty property name tells bindings that every property changed, refreshing the KPI
        // strings and Bars, which depend on Data.
        OnPropertyChanged(string.Empty);
        // Runs only after the summary and permissions, so a period change also reloads the current
        // day's activity.
        await LoadActivityAsync();
    });

    private async Task LoadActivityAsync()
    {
        await RunAsync(async () =>
        {
            // The same ISO date is used as both bounds, limiting the query to the single selected
            // day.
            string d = W.Iso(Day);
            var acts = await shell.Api.GetAsync<List<ActivityDto>>($"api/activity?employeeId={id}&from={d}&to={d}&group={Group}");
            Activity.Clear();
            // Rows are rebuilt from scratch in ascending time order.
            foreach (var a in acts.OrderBy(a => a.At)) Activity.Add(new ActivityRow(a));
            OnPropertyChanged(nameof(DayText));
            OnPropertyChanged(nameof(EmptyActivity));
        });
    }

    private async Task SavePermsAsync()
    {
        await RunAsync(async () =>
        {
            var r = await shell.Api.PutAsync<EmployeeDto>($"api/employees/{id}/app-settings",
                new EmployeeAppSettingsRequest { AllowScreenshots = AllowScreenshots, CanViewPrices = CanViewPrices, WarehouseId = employee?.WarehouseId });
            Toast = $"حُفظت صلاحيات تطبيق {r.FullName}";
        });
    }

    /// <summary>
    /// These handlers start loads without awaiting them.
    /// </summary>
    partial void OnPeriodChanged(string value) => LoadAsync();
    partial void OnGroupChanged(string value) => LoadActivityAsync();
    partial void OnDayChanged(DateTime value) => LoadActivityAsync();
    /// <summary>
    /// Each save sends both flags together, not only the toggle that changed.
    /// </summary>
    partial void OnAllowScreenshotsChanged(bool value) { if (!loadingPerms) SavePermsAsync(); }
    partial void OnCanViewPricesChanged(bool value) { if (!loadingPerms) SavePermsAsync(); }

    [RelayCommand] private void Back() => shell.Back();
}

/// سطر نشاط: أيقونة حسب النوع بنبرة مجموعته + وقت + عنوان + تفاصيل.
public class ActivityRow
{
    public ActivityRow(ActivityDto a) => A = a;
    public ActivityDto A { get; }
    public string Time => W.Local(A.At, "HH:mm");
    /// أيقونة Lucide حسب نوع النشاط.
    public string Icon => A.Type switch
    {
        "check_in" => "log-in",
        "check_out" => "log-out",
        "left_area" => "map-pin",
        "mission" => "briefcase",
        "returned" => "arrow-left",
        "price_view" => "tags",
        "price_denied" => "lock",
        "count" => "clipboard-list",
        "count_report" => "scan-line",
        "request" => "send",
        "screenshot" => "camera-off",
        "mock_location" => "triangle-alert",
        "check_rejected" => "circle-x",
        _ => "activity"
    };
    /// <summary>
    /// An alert overrides the group colour, so alert rows are always red whatever their group.
    /// </summary>
    public IBrush IconFg => W.B(A.Alert ? "#CF3A2C" : A.Group switch
    {
        "attendance" => "#15803D",
        "prices" => "#2A5FA8",
        "counts" => "#7C3AED",
        "requests" => "#14417E",
        _ => "#B8740B"
    });
    public IBrush IconBg => W.B(A.Alert ? "#FCEAE7" : A.Group switch
    {
        "attendance" => "#E5F4EA",
        "prices" => "#E7EDF8",
        "counts" => "#F0E9FE",
        "requests" => "#E7EDF8",
        _ => "#FBF1DE"
    });
    public IBrush RowBg => W.B(A.Alert ? "#FDF4F3" : "#FFFFFF");
    public IBrush TitleFg => W.B(A.Alert ? "#CF3A2C" : "#0E1A2E");
    /// <summary>
    /// A null Inside gives an empty string and hides the place; true shows inside with an optional
    /// distance; false shows out of range.
    /// </summary>
    public string Place => A.Inside is null ? "" : A.Inside == true
        ? (A.DistanceMeters is { } m ? $"داخل المحل · {m} م" : "داخل المحل")
        : "خارج النطاق";
    public bool HasPlace => A.Inside is not null;
}

/// عمود مخطط اليوم (ارتفاع نسبي إلى أعلى يوم).
public class DayBar
{
    private readonly DayActivity d;
    private readonly int max;
    private const double H = 110;
    public DayBar(DayActivity d, int max) { this.d = d; this.max = max; }
    public string Label => d.Label;
    /// <summary>
    /// Heights scale to the busiest day. Example: with max 8 and Prices 4, the segment height is
    /// 110 * 4 / 8 = 55.
    /// </summary>
    public double Prices => H * d.Prices / max;
    public double Counts => H * d.Counts / max;
    public double Requests => H * d.Requests / max;
}
