/*
 * View model for a stocktake screen: it loads warehouses, then the stocktake list, then opens one
 * stocktake and turns its lines into editable CountLine rows. Detail holds the open stocktake and
 * Lines holds the rows built from it by Fill. Each row calls Changed when its count text changes,
 * so the totals refresh. Saving and approving send only the numeric counts of the rows in Lines,
 * then reload Detail from the server's reply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
namespace MelroLix.Desktop.ViewModels;

public partial class CountsViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    public ObservableCollection<StocktakeDto> Items { get; } = new();
    public ObservableCollection<WarehouseDto> Warehouses { get; } = new();
    public ObservableCollection<CountLine> Lines { get; } = new();
    /// <summary>
    /// Loading starts without being awaited, so the collections stay empty until the calls finish.
    /// </summary>
    public CountsViewModel(ShellViewModel shell) { this.shell = shell; _ = InitAsync(); }

    [ObservableProperty] private StocktakeDto? detail;
    [ObservableProperty] private WarehouseDto? newWarehouse;
    [ObservableProperty] private string? toast;
    [ObservableProperty] private bool onlyDiff;
    public bool HasDetail => Detail != null;
    public bool IsOpen => Detail?.Status == "Open";
    /// <summary>
    /// Approval needs an open stocktake and a user whose role is not "Storekeeper".
    /// </summary>
    public bool CanApprove => IsOpen && shell.User.Role != "Storekeeper";
    /// <summary>
    /// Any non-empty text counts as counted, even if it is not a number.
    /// </summary>
    public string Progress => Detail is null ? "" : $"عُدّ {Lines.Count(l => l.Counted.Length > 0)} من {Lines.Count} صنفاً";
    /// <summary>
    /// Only shortfalls are added here: diffs of -2, 3 and -1 give Missing 3, and Extra gives 3.
    /// </summary>
    public string Missing => Detail is null ? "0" : Lines.Sum(l => Math.Max(0, -l.Diff)).ToString();
    public string Extra => Detail is null ? "0" : Lines.Sum(l => Math.Max(0, l.Diff)).ToString();

    private async Task InitAsync()
    {
        await RunAsync(async () =>
        {
            // The warehouse list is the only part of this reply that is used.
            var overview = await shell.Api.GetAsync<StockOverview>("api/stock?page=1&pageSize=0");
            foreach (var w in overview.Warehouses) Warehouses.Add(w);
            NewWarehouse = Warehouses.FirstOrDefault();
        });
        await LoadAsync();
    }

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var list = await shell.Api.GetAsync<List<StocktakeDto>>("api/stock/counts");
        Items.Clear();
        foreach (var x in list) Items.Add(x);
        // A stocktake opens automatically only when none is shown: the first "Open" one, or else
        // the first in the list.
        if (Detail == null && Items.Count > 0)
            await OpenAsync(Items.FirstOrDefault(i => i.Status == "Open") ?? Items[0]);
    });

    [RelayCommand]
    private async Task OpenAsync(StocktakeDto? s)
    {
        // Fetches the full stocktake with its lines; the argument must not be null.
        Detail = await shell.Api.GetAsync<StocktakeDto>($"api/stock/counts/{s!.Id}");
        Fill();
    }

    private void Fill()
    {
        Lines.Clear();
        if (Detail is null) return;
        // Lines with nothing expected and nothing counted are skipped. With OnlyDiff set, rows
        // whose Diff is zero are hidden, and that includes blank or non-numeric counts.
        foreach (var l in Detail.Lines.Where(l => l.Expected > 0 || (l.Counted ?? 0) > 0).Select(l => new CountLine(l, this)))
            if (!OnlyDiff || l.Diff != 0) Lines.Add(l);
        // An empty name raises a change for every property, so HasDetail, IsOpen, CanApprove and
        // the totals refresh.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// The rows are rebuilt from Detail, so counts typed but not yet saved go back to the stored
    /// values.
    /// </summary>
    partial void OnOnlyDiffChanged(bool value) => Fill();

    /// <summary>
    /// Each CountLine calls this after its count changes.
    /// </summary>
    public void Changed()
    {
        OnPropertyChanged(nameof(Progress));
        OnPropertyChanged(nameof(Missing));
        OnPropertyChanged(nameof(Extra));
    }

    [RelayCommand]
    private Task CreateAsync() => RunAsync(async () =>
    {
        if (NewWarehouse is null) return;
        var s = await shell.Api.PostAsync<StocktakeDto>("api/stock/counts", new CreateCountRequest { WarehouseId = NewWarehouse.Id });
        Toast = "بدأ الجرد " + s.No + " في " + s.Warehouse + ". أدخل العدد الفعلي لكل صنف ثم احفظ.";
        Detail = null;
        await LoadAsync();
        await OpenAsync(s);
    });

    /// <summary>
    /// Only text that parses as an int is sent. Blank rows, and rows hidden by OnlyDiff, are left
    /// out.
    /// </summary>
    private SaveCountRequest Request() => new()
    {
        Lines = Lines.Where(l => int.TryParse(l.Counted, out _))
            .Select(l => new CountLineRequest { LineId = l.L.Id, Counted = int.Parse(l.Counted) }).ToList()
    };

    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        // The server's reply replaces Detail, and the rows are rebuilt from the saved counts.
        Detail = await shell.Api.PutAsync<StocktakeDto>($"api/stock/counts/{Detail!.Id}", Request());
        Toast = "حُفظ العدّ.";
        Fill();
    });

    [RelayCommand]
    private Task ApproveAsync() => RunAsync(async () =>
    {
        // يحفظ العدّ أولاً ثم يعتمد.
        await shell.Api.PutAsync<StocktakeDto>($"api/stock/counts/{Detail!.Id}", Request());
        // Detail was not replaced by the save, so its Id still names this stocktake.
        var done = await shell.Api.PostAsync<StocktakeDto>($"api/stock/counts/{Detail.Id}/approve", null);
        Toast = "اعتُمد الجرد " + done.No + ". سُوّي المخزون: نقص " + done.Missing + " قطعة، وزيادة " + done.Extra + ".";
        // Clearing Detail lets LoadAsync reopen a stocktake before the approved one is opened.
        Detail = null;
        await LoadAsync();
        await OpenAsync(done);
    });
}

public partial class CountLine : ObservableObject
{
    private readonly CountsViewModel owner;
    /// <summary>
    /// The text starts as the stored count, or empty when none was stored.
    /// </summary>
    public CountLine(StocktakeLineDto l, CountsViewModel owner) { this.owner = owner; L = l; counted = l.Counted?.ToString() ?? ""; }
    public StocktakeLineDto L { get; }
    /// <summary>
    /// Empty or non-numeric text gives 0. For example, Expected 10 and Counted "7" give -3, shown
    /// as "نقص 3" with status "Late".
    /// </summary>
    public int Diff => int.TryParse(Counted, out var n) ? n - L.Expected : 0;
    public string DiffText => Counted.Length == 0 ? "—" : Diff == 0 ? "مطابق" : Diff < 0 ? "نقص " + (-Diff) : "زيادة " + Diff;
    public string DiffStatus => Counted.Length == 0 ? "grey" : Diff == 0 ? "Matched" : Diff < 0 ? "Late" : "blue";
    [ObservableProperty] private string counted;
    /// <summary>
    /// Refreshes the derived row properties, then the owner's totals.
    /// </summary>
    partial void OnCountedChanged(string value)
    {
        OnPropertyChanged(nameof(Diff));
        OnPropertyChanged(nameof(DiffText));
        OnPropertyChanged(nameof(DiffStatus));
        owner.Changed();
    }
}
