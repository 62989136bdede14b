/*
 * Attendance screen view model: loads one day's staff attendance from the API for the chosen shop,
 * then rebuilds the shop picker and the visible rows. Changing the shop reloads from the server,
 * while changing the filter only refilters the loaded rows.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

public partial class AttendanceViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    public AttendanceViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // الجمعة عطلة: لا نبدأ منها.
        if (Day.DayOfWeek == DayOfWeek.Friday) Day = Day.AddDays(-1);
        LoadAsync();
    }

    [ObservableProperty] DateTime day = DateTime.Today;
    [ObservableProperty] StaffDay? data;
    [ObservableProperty] Guid? shopId;
    [ObservableProperty] string filter = "all";

    partial void OnShopIdChanged(Guid? value) => LoadAsync();
    partial void OnFilterChanged(string value) => Fill();

    public ObservableCollection<StaffDayRow> Rows { get; } = new();
    public ObservableCollection<ShopFilter> Shops { get; } = new();

    public string DayText => $"{Fmt.DayName(Day)} {Day:dd/MM/yyyy}";
    public bool IsToday => Day.Date == DateTime.Today;
    public string Rule => Data is null ? ""
        : $"التأخر بعد {Data.GraceMinutes} دقيقة من بداية الدوام، والساعات الإضافية بعد " +
          $"{Data.OvertimeAfterMinutes} دقيقة من نهايته";
    public string Present => Data is null ? "—" : $"{Data.Present}";
    public string StaffCount => Data is null ? "" : $"من {Data.Staff}";

    [RelayCommand] void PrevDay() { Day = Day.AddDays(-1); _ = LoadAsync(); }
    /// <summary>
    /// Stops at today, so the shown day never moves into the future.
    /// </summary>
    [RelayCommand] void NextDay() { if (!IsToday) { Day = Day.AddDays(1); _ = LoadAsync(); } }
    [RelayCommand] void SetFilter(string f) => Filter = f;
    [RelayCommand] void PickShop(ShopFilter s) => ShopId = s.Id;
    [RelayCommand] Task LoadAsync() => RunAsync(async () =>
    {
        Data = await shell.Api.GetAsync<StaffDay>(
            $"api/staff/day?{Num.Id("shopId", ShopId)}date={W.Iso(Day)}");
        Shops.Clear();
        // The first chip totals every shop, e.g. shops at 3/5 and 2/4 give 5/9, and is selected
        // when no shop is chosen.
        Shops.Add(new ShopFilter(null, "كل المحلات",
            Data!.Shops.Sum(s => s.Present), Data.Shops.Sum(s => s.Staff), ShopId is null));
        foreach (var s in Data.Shops)
            Shops.Add(new ShopFilter(s.ShopId, s.Name, s.Present, s.Staff, ShopId == s.ShopId));
        Fill();
    });

    private void Fill()
    {
        Rows.Clear();
        if (Data is null) return;
        foreach (var r in Data.Rows
            .Where(r => Filter == "all" || r.Status == Filter || (Filter == "present" && r.Status == "manual")))
            Rows.Add(r);
        // An empty property name signals that every property changed, refreshing computed texts
        // such as DayText, Rule and Present.
        OnPropertyChanged(string.Empty);
    }
}
