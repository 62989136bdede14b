/*
 * Drives a price-watch dashboard by loading a page of view statistics for the chosen period from
 * the shell's API and exposing formatted totals, an alert summary, per-employee rows and an hour
 * heat grid for binding. Changing Period starts a reload. Each load replaces Data, rebuilds Rows
 * scaled to the largest view count, and notifies every property so the computed ones re-read Data.
 * Rows and the alert open an employee detail view through the shell with the same period bounds.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class PriceWatchViewModel : ViewModelBase
{
    readonly ShellViewModel shell;
    /// <summary>
    /// The constructor starts the first load without awaiting it.
    /// </summary>
    public PriceWatchViewModel(ShellViewModel shell) { this.shell = shell; _ = LoadAsync(); }

    [ObservableProperty] PriceWatchPage? data;
    [ObservableProperty] string period = "week";
    /// <summary>
    /// Setting Period, whether through SetPeriod or directly, reloads the page.
    /// </summary>
    partial void OnPeriodChanged(string value) => _ = LoadAsync();
    [RelayCommand] void SetPeriod(string p) => Period = p;

    public ObservableCollection<WatchRowItem> Rows { get; } = new();

    /// <summary>
    /// A new PeriodSwitch is built from Period on each read, and its From and To feed both the
    /// query and the detail view.
    /// </summary>
    PeriodSwitch P => new() { Period = Period };
    public PriceWatchAlert? Alert => Data?.Alerts.FirstOrDefault();
    public bool HasAlert => Alert != null;
    public string AlertMore => (Data?.Alerts is { Count: > 1 } a) ? $"و{a.Count - 1} تنبيهات أخرى" : "";

    public string Total => Fmt.Count(Data?.TotalViews ?? 0);
    public string TotalChange
    {
        get
        {
            // The placeholder also avoids dividing by zero. For example, 150 views now against 120
            // before gives 100 * 30 / 120 = 25, shown as "+25%".
            if (Data == null || Data.TotalViewsPrev == 0) return "لا مقارنة بعد";
            decimal v = 100m * (Data.TotalViews - Data.TotalViewsPrev) / Data.TotalViewsPrev;
            return (v >= 0 ? "+" : "−") + Math.Abs(v).ToString("0", W.Inv) + "% عن المدة السابقة";
        }
    }
    public string Average => (Data?.AverageViews ?? 0).ToString("0", W.Inv);
    public string AverageNote => $"على {Data?.Employees ?? 0} موظفاً لديهم ميزة الأسعار";
    public string Outside => (Data?.OutsideAttempts ?? 0).ToString();
    public string OutsideNote => $"كلها رُفضت · {Data?.OutsideAttemptEmployees ?? 0} موظفين";
    public string OffHours => (Data?.OffHours ?? 0).ToString();
    /// <summary>
    /// Shows 3 when no ratio value is available.
    /// </summary>
    public string Ratio => $"{Data?.AlertRatio ?? 3:0.#} أضعاف زملائه";

    // ----- شبكة الساعات -----
    public List<string> HourLabels { get; } = Enumerable.Range(8, 14).Select(h => h.ToString()).ToList();
    public List<HeatRow> Heat => Data?.Hours.Select(h => new HeatRow(h)).ToList() ?? new();

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var q = P;
        Data = await shell.Api.GetAsync<PriceWatchPage>($"api/watch/?from={q.From}&to={q.To}");
        Rows.Clear();
        // DefaultIfEmpty(1) keeps Max from throwing when there are no rows, and the busiest row
        // becomes the 100% bar.
        int max = Data.Rows.Select(r => r.Views).DefaultIfEmpty(1).Max();
        foreach (var r in Data.Rows) Rows.Add(new WatchRowItem(r, max, this));
        // An empty property name raises a change for every property, so all derived texts refresh
        // at once.
        OnPropertyChanged(string.Empty);
    });

    [RelayCommand]
    void OpenAlert() { if (Alert != null) Open(Alert.EmployeeId); }

    public void Open(Guid employeeId) => shell.Push(new WatchEmployeeViewModel(shell, employeeId, P.From, P.To));
}

public partial class WatchRowItem : ObservableObject
{
    readonly int maxViews;
    readonly PriceWatchViewModel owner;
    public WatchRowItem(PriceWatchRow r, int max, PriceWatchViewModel owner) { maxViews = max; this.owner = owner; R = r; }

    public PriceWatchRow R { get; }
    public string Initials => Fmt.Initials(R.FullName);
    public string Who => string.Join(" · ", new[] { R.JobTitle, R.ShopName }.Where(x => !string.IsNullOrEmpty(x)));
    /// <summary>
    /// This is the bar width as a percentage of the busiest row, so 40 views against a maximum of
    /// 80 gives 50.
    /// </summary>
    public double Bar => maxViews == 0 ? 0 : 100.0 * R.Views / maxViews;
    public IBrush BarColor => W.B(R.Status == "watch" ? "#CF3A2C" : "#2A5FA8");
    public string PerSale => R.PerSale.ToString("0.#", W.Inv);
    /// <summary>
    /// Watch rows are red. Other rows turn amber when VsPeers is at least 1.3.
    /// </summary>
    public IBrush PerSaleColor => W.B(R.Status == "watch" ? "#CF3A2C" : R.VsPeers >= 1.3 ? "#B8740B" : "#3A465B");
    public string StatusText => R.Status switch { "watch" => "يستحق المتابعة", "outside" => "محاولات خارجية", _ => "طبيعي" };
    public string StatusKind => R.Status switch { "watch" => "Late", "outside" => "Pending", _ => "Matched" };
    public IBrush RowBg => W.B(R.Status == "watch" ? "#FDF4F3" : "#FFFFFF");
    public string Outside => R.Outside.ToString();
    public IBrush OutsideColor => W.B(R.Outside > 0 ? "#CF3A2C" : "#7A8498");
    public string OffHours => R.OffHours.ToString();

    [RelayCommand]
    void Open() => owner.Open(R.EmployeeId);
}

public class HeatRow
{
    readonly HourRow h;
    public HeatRow(HourRow h) => this.h = h;
    /// <summary>
    /// Only the first space-separated word of the full name is shown.
    /// </summary>
    public string Name => h.FullName.Split(' ')[0];
    /// <summary>
    /// The bands are zero, below 3, below 8, below 15, and 15 or more, so a count of 5 gets the
    /// third shade.
    /// </summary>
    public List<IBrush> Cells => h.Counts.Select(c => (IBrush)W.B(c == 0 ? "#F1F4F8"
        : c < 3 ? "#DCE5F3" : c < 8 ? "#AFC3E4" : c < 15 ? "#2A5FA8" : "#CF3A2C")).ToList();
}
