/*
 * Loads a paged stock overview from the API, filtered by warehouse, search text, category and a
 * low-level flag, and fills Items with the result. Warehouses and Categories are filled once, from
 * the first response that is applied. Filter changes reset the pager and reload: search text waits
 * 250 ms, while warehouse, category and low-level changes do nothing until the first load is
 * applied. A sequence number drops responses from loads that a newer one has overtaken. Picking an
 * item fetches its units, minus sold and lost ones.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// Picking pool — every physical unit of stock, not a single balance. Items
/// are paginated and categorised, and one item can be opened at a time.
/// </summary>
public partial class StockViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    [ObservableProperty] private StockOverview? data;
    [ObservableProperty] private WarehouseDto? warehouse;
    [ObservableProperty] private string query = "";
    [ObservableProperty] private string category = "";
    [ObservableProperty] private bool lowOnly;
    [ObservableProperty] private StockItemDto? selected;

    /// <summary>
    /// Each query change cancels the previous token, so only the last keystroke within 250 ms
    /// starts a load.
    /// </summary>
    private CancellationTokenSource? debounce;
    /// <summary>
    /// Stays false until the first response is applied; it gates the warehouse, category and
    /// low-level handlers and the one-time list fill.
    /// </summary>
    private bool loaded;
    /// <summary>
    /// Incremented by every load; only the response whose number still matches is applied.
    /// </summary>
    private int loadSeq;

    public PagerVm Pager { get; }

    public ObservableCollection<StockItemDto> Items { get; } = new();
    public ObservableCollection<WarehouseDto> Warehouses { get; } = new();
    public ObservableCollection<string> Categories { get; } = new();
    public ObservableCollection<StockUnitDto> Units { get; } = new();

    public StockViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // Each page change in the pager reloads with 20 items per page.
        Pager = new PagerVm(20, () => _ = LoadAsync());
        _ = LoadAsync();
    }

    public string TotalUnits => Data is null ? "—" : Fmt.Count(Data.TotalUnits);
    public string TotalValue => Data is null ? "—" : Fmt.Millions(Data.TotalValue);
    public bool HasSelected => Selected is not null;

    [RelayCommand] private void SetCategory(string c) => Category = c;

    partial void OnWarehouseChanged(WarehouseDto? value)
    {
        if (loaded) { Pager.Reset(); _ = LoadAsync(); }
    }

    partial void OnQueryChanged(string value)
    {
        Pager.Reset();
        debounce?.Cancel();
        debounce = new CancellationTokenSource();
        var token = debounce.Token;
        // A cancelled delay does not run LoadAsync, because of OnlyOnRanToCompletion, and the
        // current synchronization context makes it run on the calling thread.
        _ = Task.Delay(250, token).ContinueWith(_ => LoadAsync(), token,
            TaskContinuationOptions.OnlyOnRanToCompletion,
            TaskScheduler.FromCurrentSynchronizationContext());
    }

    partial void OnCategoryChanged(string value)
    {
        if (loaded) { Pager.Reset(); _ = LoadAsync(); }
    }

    partial void OnLowOnlyChanged(bool value)
    {
        if (loaded) { Pager.Reset(); _ = LoadAsync(); }
    }

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var seq = ++loadSeq;
        var resp = await shell.Api.GetAsync<StockOverview>(
            $"api/stock?{Num.Id("warehouseId", Warehouse?.Id)}q={Num.Q(Query)}&category={Num.Q(Category)}" +
            $"&level={(LowOnly ? "low" : "")}&page={Pager.Page}&pageSize={Pager.PageSize}");
        // For example, if load 3 returns after load 4 has started, 3 differs from 4 and the
        // response is dropped.
        if (seq != loadSeq) return;     // a newer load superseded this one
        Data = resp;
        Pager.Set(resp.Page, resp.TotalItems);

        Items.Clear();
        foreach (var i in Data.Items) Items.Add(i);
        if (!loaded)
        {
            foreach (var w in Data.Warehouses) Warehouses.Add(w);
            foreach (var c in Data.Categories) Categories.Add(c);
            loaded = true;
        }
        // An empty name signals that every property changed, which refreshes TotalUnits,
        // TotalValue and HasSelected.
        OnPropertyChanged(string.Empty);
    });

    [RelayCommand]
    private Task PickAsync(StockItemDto item) => RunAsync(async () =>
    {
        // Set before the fetch, so the previous item's units stay in Units until the response
        // arrives.
        Selected = item;
        var units = await shell.Api.GetAsync<List<StockUnitDto>>(
            $"api/stock/units?itemId={item.ItemId}&{Num.Id("warehouseId", Warehouse?.Id)}");
        Units.Clear();
        // Sold and lost units are no longer part of the pool a specific piece can be picked from.
        foreach (var u in units.Where(u => u.Status != "Sold" && u.Status != "Lost")) Units.Add(u);
        OnPropertyChanged(nameof(HasSelected));
    });

    [RelayCommand]
    private void CloseItem()
    {
        Selected = null;
        OnPropertyChanged(nameof(HasSelected));
    }
}
