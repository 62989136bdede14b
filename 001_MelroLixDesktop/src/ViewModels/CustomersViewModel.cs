/*
 * Lists customers from the API in pages of 30, filtered by a search query. Editing the query
 * reloads page one after a 250 ms pause, and the paging commands change Page and reload. Each load
 * takes a sequence number, so only the newest response fills Items and Total. Summary and PageText
 * are then raised by hand, since both derive from Total.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace MelroLix.Desktop.ViewModels;

public partial class CustomersViewModel : ViewModelBase
{
    private readonly ShellViewModel _shell;
    [ObservableProperty] private string query;
    [ObservableProperty] private int page = 1;
    [ObservableProperty] private int total;

    public ObservableCollection<CustomerListItem> Items { get; } = new();

    public CustomersViewModel(ShellViewModel shell, string q = "") { _shell = shell; query = q ?? ""; _ = LoadAsync(); }

    public string Summary => $"{Fmt.Count(Total)} عميل" + (string.IsNullOrWhiteSpace(Query) ? "" : $" يطابق «{Query}»");
    /// <summary>
    /// Page 2 with Total 45 gives "31 – 45 من 45". Total 0 gives "0 – 0".
    /// </summary>
    public string PageText => $"{(Total == 0 ? 0 : (Page - 1) * 30 + 1)} – {Math.Min(Page * 30, Total)} من {Fmt.Count(Total)}";
    public bool CanCreate => _shell.Api.Can("customers.edit");

    private int _loadSeq;  // guards against out-of-order responses from the debounced query

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var seq = ++_loadSeq;
        var r = await _shell.Api.GetAsync<PagedResult<CustomerListItem>>(
            $"api/customers?page={Page}&pageSize=30&q={Uri.EscapeDataString(Query ?? "")}");
        if (seq != _loadSeq) return;   // a newer query superseded this one
        Items.Clear(); foreach (var c in r.Items) Items.Add(c);
        Total = r.Total; OnPropertyChanged(nameof(Summary)); OnPropertyChanged(nameof(PageText));
    });

    partial void OnQueryChanged(string value)
    {
        // Cancelling the previous source abandons its pending delay, so only the last edit within
        // 250 ms triggers a load.
        _debounce?.Cancel(); _debounce = new();
        var token = _debounce.Token;
        // A cancelled delay skips the continuation, and the continuation runs on the UI context
        // because it touches Page and Items.
        _ = Task.Delay(250, token).ContinueWith(_ => { Page = 1; return LoadAsync(); },
            token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
    }
    private CancellationTokenSource? _debounce;

    /// <summary>
    /// Page 2 with Total 60 stays put, since 60 is not below 60.
    /// </summary>
    [RelayCommand] private Task Next() { if (Page * 30 < Total) { Page++; return LoadAsync(); } return Task.CompletedTask; }
    [RelayCommand] private Task Prev() { if (Page > 1) { Page--; return LoadAsync(); } return Task.CompletedTask; }
    [RelayCommand] private void Open(CustomerListItem c) => _shell.OpenCustomer(c.Id);
    [RelayCommand] private void NewCustomer() => _shell.NewCustomer();
}
