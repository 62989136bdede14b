/*
 * Loads the advances page from the shell's API, keeps its custody rows in an observable
 * collection, and turns the loaded totals and advance rows into display strings. Loading starts
 * from the constructor and can be repeated through the load command. Each load rebuilds the
 * custody list, giving every row a back-reference to this view model, and then raises a change for
 * every property at once. ConfirmAsync confirms a custody return on the server and then reloads
 * the page. AdvanceLine formats a single advance row for the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

public partial class AdvancesViewModel : ViewModelBase
{
    private readonly ShellViewModel _shell;

    [ObservableProperty] private AdvancesPage? data;
    [ObservableProperty] private string? toast;
    public ObservableCollection<CustodyItem> Custody { get; } = new();

    // Data is null until the page has loaded.
    public string Open => Fmt.Money(Data?.OpenAdvances ?? 0);
    public string DeductMonth => Data is null ? "" : "يُخصم من راتب " + Fmt.MonthLabel(Data.DeductMonth);
    public string Deduct      => Fmt.Money(Data?.DeductThisMonth ?? 0);
    public string CustodyValue => Fmt.Money(Data?.CustodyValue ?? 0);
    /// <summary>
    /// A new list of wrappers is built on every read; before loading it is an empty list.
    /// </summary>
    public List<AdvanceLine> Advances => Data?.Advances.Select(a => new AdvanceLine(a)).ToList() ?? new();
    /// <summary>
    /// This stays false while Data is null, so the empty-state only shows once a loaded page really
    /// has no advances.
    /// </summary>
    public bool NoAdvances => Data is not null && Data.Advances.Count == 0;

    /// <summary>
    /// The load is started without being awaited, so construction returns at once and the derived
    /// properties show their zero or empty defaults until the request completes.
    /// </summary>
    public AdvancesViewModel(ShellViewModel shell) { _shell = shell; _ = LoadAsync(); }

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        Data = await _shell.Api.GetAsync<AdvancesPage>("api/requests/advances");
        Custody.Clear();
        foreach (var c in Data.Custody) Custody.Add(new CustodyItem(c, this));
        // An empty property name tells bindings that every property changed. This is needed
        // because Open, Deduct, Advances and the others are computed from Data and have no change
        // notifications of their own.
        OnPropertyChanged(string.Empty);
    });

    public Task ConfirmAsync(CustodyRow c) => RunAsync(async () =>
    {
        await _shell.Api.PostAsync<EmployeeRequestDto>($"api/requests/{c.RequestId}/return/confirm", null);
        Toast = "أُكّد استلام عهدة " + c.FullName;
        // Reloading after the confirmation brings the totals and the custody list back in line
        // with the server.
        await LoadAsync();
    });

    [RelayCommand] private void Back() => _shell.Navigate("req");
}

public class AdvanceLine
{
    public AdvanceLine(AdvanceRow a) { A = a; }
    public AdvanceRow A { get; }
    public string Initials => Fmt.Initials(A.FullName);
    public string Amount => Fmt.Money(A.Amount);
    public string Deducted => Fmt.Money(A.Deducted);
    public string Remaining => Fmt.Money(A.Remaining);
    public string Monthly => Fmt.Money(A.Monthly);
    /// <summary>
    /// Exactly one month gets a fixed singular label; every other count goes through Fmt.Months.
    /// </summary>
    public string Left => A.MonthsLeft == 1 ? "شهر واحد" : Fmt.Months(A.MonthsLeft);
    /// <summary>نسبة مئوية.</summary>
    public double Progress => A.Amount == 0 ? 0 : (double)(A.Deducted / A.Amount) * 100;
    public string Since => Fmt.Date(A.ApprovedOn);
}
