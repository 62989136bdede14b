/*
 * Loads team performance for a chosen period from the API and exposes summary figures, attention
 * alerts and one PerfRow per employee. The constructor starts the first load without awaiting it.
 * Each later change of Period through SetPeriod reloads. Every load replaces Data, rebuilds Rows
 * and then raises a change for all properties so the computed summary cards refresh. Rows and
 * alerts both call Open, which pushes an employee detail view onto the shell carrying the current
 * period.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using MelroLix.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// أداء الفريق: ملخص الفترة وسطر لكل موظف يُفتح منه تفصيله.
/// </summary>
public partial class TeamPerformanceViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    [ObservableProperty] private TeamPerformance? data;

    [ObservableProperty]
    private string period = "week";

    public ObservableCollection<PerfRow> Rows { get; } = [];

    public TeamPerformanceViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // Not awaited, so construction returns at once and the first load uses the default "week"
        // period.
        _ = LoadAsync();
    }

    /// <summary>
    /// The toolkit calls this only when the value actually differs, so choosing the current period
    /// again does not reload.
    /// </summary>
    partial void OnPeriodChanged(string value) => _ = LoadAsync();

    [RelayCommand]
    private void SetPeriod(string p) => Period = p;

    /// <summary>
    /// Builds a new PeriodSwitch on every read. LoadAsync reads it once so that From and To come
    /// from the same instance.
    /// </summary>
    private PeriodSwitch P => new() { Period = Period };

    // ——— ملخص الفريق ———

    public string Attendance => $"{Data?.AttendanceRate ?? 0}%";
    public string OnTime => $"{Data?.TasksOnTimeRate ?? 0}%";
    public string Counts => $"{Data?.CountsDone ?? 0}/{Data?.CountsTotal ?? 0}";
    /// <summary>
    /// Shows the team accuracy only when at least one row has its own accuracy. Otherwise, and also
    /// before any data loads, it shows a dash.
    /// </summary>
    public string Accuracy => Data?.Rows.Any(r => r.CountAccuracy.HasValue) == true
        ? $"{Data!.CountAccuracy}%" : "—";

    /// <summary>شارات الانتباه المعلّقة.</summary>
    public List<PriceWatchAlert> Attention => Data?.Attention ?? [];
    /// <summary>
    /// Stays false while Data is null, so the "no attention" state does not show before the first
    /// load finishes.
    /// </summary>
    public bool NoAttention => Data != null && Data.Attention.Count == 0;

    /// <summary>
    /// تظهر المشاهدات لمن يملك صلاحية مراقبة الأسعار فقط.
    /// </summary>
    public bool ShowViews => shell.Api.Can("watch.prices");

    [RelayCommand]
    private async Task LoadAsync()
    {
        await RunAsync(async () =>
        {
            var switched = P;
            Data = await shell.Api.GetAsync<TeamPerformance>(
                $"api/performance/team?from={switched.From}&to={switched.To}");
            // Clearing first keeps rows from an earlier period out of the new list.
            Rows.Clear();
            foreach (var e in Data.Rows) Rows.Add(new PerfRow(e, this));
            // بطاقات الملخص تقرأ من مرجع الفريق ولم تسمع تغيّره.
            OnPropertyChanged(string.Empty);
        });
    }

    /// <summary>
    /// Passing Period opens the detail view on the same period the team view shows.
    /// </summary>
    public void Open(Guid id) => shell.Push(new EmployeePerformanceViewModel(shell, id, Period));

    [RelayCommand]
    private void OpenAttention(PriceWatchAlert a) => Open(a.EmployeeId);
}

public partial class PerfRow : ObservableObject
{
    private readonly TeamPerformanceViewModel owner;
    public PerfRow(EmployeePerformance p, TeamPerformanceViewModel owner)
    {
        this.owner = owner;
        P = p;
    }

    public EmployeePerformance P { get; }

    /// <summary>
    /// Joins only the non-empty parts. A job title with an empty shop name gives just the title,
    /// with no separator.
    /// </summary>
    public string Who =>
        string.Join(" · ", new[] { P.JobTitle, P.ShopName }.Where(x => !string.IsNullOrEmpty(x)));

    public string Attendance => $"{P.AttendanceRate}%";

    public string Late => P.LateMinutes == 0 ? "—" : $"{P.LateMinutes} د";

    /// <summary>
    /// Lateness over 60 minutes gets the alert brush; exactly 60 does not.
    /// </summary>
    public IBrush LateColor => W.B(P.LateMinutes > 60 ? "#CF3A2C" : "#3A465B");

    public string Tasks => $"{P.TasksDone}/{P.TasksTotal}";

    public string Accuracy => P.CountAccuracy is { } a ? $"{a}%" : "—";

    /// <summary>
    /// عدسة السعر: المشاهدات لكل بيع. بلا مبيعات ولا مشاهدات تظهر شرطة، إذ
    /// الناتج يظهر صفراً وهو غير الحقيقة.
    /// </summary>
    public string PerSale => P.Sales == 0 && P.PriceViews == 0
        ? "—" : P.ViewsPerSale.ToString("0.#", W.Inv);

    public IBrush PerSaleColor => W.B(P.PriceStatus == "watch" ? "#CF3A2C" : "#3A465B");

    // ——— عمود النتيجة: شريط + رقم ———
    public double ScoreBar => P.Score;
    /// <summary>
    /// Bands are 85 and above, 70–84, 55–69 and below 55. For example, a score of 72 gets the
    /// second brush.
    /// </summary>
    public IBrush ScoreColor => W.B(P.Score >= 85 ? "#15803D" : P.Score >= 70 ? "#2A5FA8"
                                    : P.Score >= 55 ? "#B8740B" : "#CF3A2C");

    /// <summary>
    /// The row tint uses its own cut-off of 60. A score of 58 is tinted even though it sits in the
    /// 55–69 colour band.
    /// </summary>
    public IBrush RowBg => W.B(P.Score < 60 ? "#FDF7F6" : "#FFFFFF");

    [RelayCommand]
    private void Open() => owner.Open(P.EmployeeId);
}
