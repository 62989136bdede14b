/*
 * Shows one page at a time of the customers behind a single deduction action for one month, and
 * exports the whole set to a CSV file. The constructor starts the first load, and every later load
 * goes through LoadAsync. LoadAsync replaces Items, stores the server's Total, then raises change
 * notices for PageText and CountText because both are computed from Page and Total. Next and Prev
 * change Page before reloading. Close and OpenCustomer hand control back to the owning
 * ReconcileViewModel, which also supplies the SaveFile callback that ExportAsync uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/* ============================================================ ActionListViewModel
   The flat, paged customer list behind one deduction action card for the selected month.
   PageText and CountText are refreshed after every page load. */
public partial class ActionListViewModel : ViewModelBase
{
    private readonly ShellViewModel _shell;
    private readonly ReconcileViewModel _owner;
    private readonly string _month;

    public DeductionActionDto A { get; }
    public ObservableCollection<DeductionActionItem> Items { get; } = new();

    [ObservableProperty] private int page = 1;
    [ObservableProperty] private int total;
    [ObservableProperty] private string? toast;

    public ActionListViewModel(ShellViewModel shell, ReconcileViewModel owner, string month, DeductionActionDto a)
    {
        _shell = shell; _owner = owner; _month = month; A = a;
        // The load is started without being awaited, so Items is empty and Total is zero until the
        // first response arrives.
        _ = LoadAsync();
    }

    public string Title => A.Title;
    public string Subtitle => A.Subtitle + " · " + Fmt.MonthLabel(_month);
    public string CountText => Fmt.Count(Total) + " عميلاً";
    /// <summary>
    /// Shows the item range on the current page. For example, Page 2 with Total 250 gives "101 –
    /// 200 من 250". When Total is 0 the range collapses to "0 – 0".
    /// </summary>
    public string PageText =>
        $"{(Total == 0 ? 0 : (Page - 1) * Size + 1)} – {Math.Min(Page * Size, Total)} من {Fmt.Count(Total)}";

    public IBrush Fg => Ded.B(Ded.Tone(A.Tone).Fg);
    public IBrush Bg => Ded.B(Ded.Tone(A.Tone).Bg);

    public string Icon => A.Key switch
    {
        "finished" => "octagon-x",
        "nodebt" => "user-x",
        "noorder" => "file-plus-2",
        _ => "circle-help",
    };

    /// <summary>
    /// Page size used for range and paging arithmetic; it must equal the server's page size for
    /// PageText and Next to line up with the data.
    /// </summary>
    private const int Size = 100;

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        // The request carries only the month, the action key and the page number, so Page has to
        // be updated before this runs.
        var p = await _shell.Api.GetAsync<PagedResult<DeductionActionItem>>($"api/deductions/month/{_month}/actions/{A.Key}?page={Page}")!;
        Items.Clear();
        foreach (var i in p.Items) Items.Add(i);
        Total = p.Total;
        // These are plain computed properties, so they have to be refreshed by hand once Total and
        // Page are settled.
        OnPropertyChanged(nameof(PageText));
        OnPropertyChanged(nameof(CountText));
    });

    [RelayCommand]
    private Task Next() { if (Page * Size >= Total) return Task.CompletedTask; Page++; return LoadAsync(); }

    [RelayCommand]
    private Task Prev() { if (Page <= 1) return Task.CompletedTask; Page--; return LoadAsync(); }

    [RelayCommand]
    private void Close() => _owner.ActionList = null;

    [RelayCommand]
    private void OpenCustomer(DeductionActionItem i) => _owner.OpenCustomer(i.CustomerAccountId);

    [RelayCommand]
    private Task ExportAsync() => RunAsync(async () =>
    {
        // Every page of the set.
        var all = new List<DeductionActionItem>();
        int p = 1;
        while (true)
        {
            var page = await _shell.Api.GetAsync<PagedResult<DeductionActionItem>>(
                $"api/deductions/month/{_month}/actions/{A.Key}?page={p}")!;
            all.AddRange(page.Items);
            // With Total 250 and pages of 100, 100 and 50, the loop stops after the third page. An
            // empty page also ends the loop, even if the reported Total is larger.
            if (page.Items.Count == 0 || all.Count >= page.Total) break;   // defends against a short page loop
            p++;
        }

        var rows = new List<string[]> { new[] { "الاسم", "رقم الحساب", "الحساب البريدي", "المرجع", "المبلغ", "ملاحظة" } };
        // Amounts use the invariant culture with at most two decimals, so 12.50 is written as
        // "12.5" and 100 as "100".
        rows.AddRange(all.Select(i => new[] { i.FullName, i.AccountNo, i.DeductionAccountNumber, i.Reference, i.Amount.ToString("0.##", CultureInfo.InvariantCulture), i.Note }));

        var name = $"{A.Key}-{_month}.csv";
        // If the owner supplies no save callback, or the save returns no path, the export ends
        // quietly with no toast.
        if (_owner.SaveFile is null) return;
        var path = await _owner.SaveFile(name, Csv.Build(rows));
        if (path is null) return;

        Toast = $"حُفظ الملف ({Fmt.Count(all.Count)} سطراً): {path}";
        Csv.Open(path);
    });
}
