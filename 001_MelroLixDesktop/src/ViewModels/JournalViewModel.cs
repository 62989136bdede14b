/*
 * View model for a monthly accounting journal. It fetches one page of entries, the trial balance,
 * the accounts and the period list for the chosen month and source, copies them into observable
 * collections, and lets the user lock or reopen that month or compose a balanced manual entry.
 * Changing Month or Source resets Page to 1 and reloads. Paging, locking, reopening and saving
 * each end with a reload so the derived text properties refresh. EntryRow and LineRowJ turn the
 * returned DTOs into display strings.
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
/// الجورنال: قفل الشهر، القيود اليدوية، ميزان المراجعة.
/// </summary>
public partial class JournalViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    public JournalViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // The first fetch is started without being awaited, so the constructor returns before any
        // data arrives.
        _ = LoadAsync();
    }

    public ObservableCollection<EntryRow> Entries { get; } = new();
    public ObservableCollection<PeriodChip> Periods { get; } = new();
    public ObservableCollection<TrialRow> Trial { get; } = new();

    /// <summary>
    /// Summed again from Trial on each read; the UI only sees new totals through the all-properties
    /// notification at the end of LoadAsync.
    /// </summary>
    public string TrialDebit => Fmt.Money(Trial.Sum(t => t.Debit));
    public string TrialCredit => Fmt.Money(Trial.Sum(t => t.Credit));
    public ObservableCollection<DraftLine> Draft { get; } = new();
    public ObservableCollection<LedgerAccountDto> Accounts { get; } = new();

    public bool CanClose => shell.Api.Can("periods.close");

    [ObservableProperty] private JournalPage? data;
    [ObservableProperty] private string month = DateTime.Today.ToString("yyyy-MM", CultureInfo.InvariantCulture);

    /// <summary>
    /// Page is set before the reload so the request asks for page 1; setting Page has no change
    /// handler, so it does not load by itself.
    /// </summary>
    partial void OnMonthChanged(string value) { Page = 1; _ = LoadAsync(); }
    [ObservableProperty] private string source = "";

    partial void OnSourceChanged(string value) { Page = 1; _ = LoadAsync(); }
    [ObservableProperty] private int page = 1;
    [ObservableProperty] private string? toast;
    [ObservableProperty] private bool adding;
    [ObservableProperty] private string newDescription = "";
    [ObservableProperty] private bool reopening;
    [ObservableProperty] private string reopenReason = "";

    /// <summary>
    /// Null until data arrives or when the selected month has no period record, which makes
    /// IsLocked false and LockText show the open state.
    /// </summary>
    private PeriodDto? Current =>
        Data?.Periods.FirstOrDefault(p => p.Month == Month);

    public bool IsLocked => Current?.Locked ?? false;
    public string MonthTitle => Fmt.MonthLabel(Month);
    public string LockText =>
        Current is { Locked: true } c
            ? "مقفل · " + c.By + (c.Reason is { } r ? " · " + r : "")
            : "مفتوح للتسجيل";

    /// <summary>
    /// Uses a page size of 30, the same as Next. Example: Page 2 and Total 45 give "31 – 45"; Total
    /// 0 gives "0 – 0".
    /// </summary>
    public string PageText =>
        Data is { } d
            ? $"{(d.Total == 0 ? 0 : (Page - 1) * 30 + 1)} – {Math.Min(Page * 30, d.Total)} من {Fmt.Count(d.Total)}"
            : "";

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        Data = await shell.Api.GetAsync<JournalPage>(
            $"api/finance/journal?month={Month}&source={Source}&page={Page}");
        Entries.Clear();
        foreach (var e in Data.Entries) Entries.Add(new EntryRow(e));
        Trial.Clear();
        foreach (var t in Data.Trial) Trial.Add(t);
        // Accounts are filled only on the first load, and account lists in later responses are
        // ignored.
        if (Accounts.Count == 0)
            foreach (var a in Data.Accounts) Accounts.Add(a);
        Periods.Clear();
        // The chip whose month equals the selected Month is flagged as selected.
        foreach (var p in Data.Periods) Periods.Add(new PeriodChip(p, p.Month == Month));
        // An empty property name raises change for every property, refreshing derived values such
        // as IsLocked, PageText and the trial totals.
        OnPropertyChanged(string.Empty);
    });

    [RelayCommand]
    private void PickMonth(PeriodChip p) => Month = p.P.Month;

    [RelayCommand]
    private void SetSource(string s) => Source = s;

    [RelayCommand]
    private Task Next()
    {
        // Stays put once the current page reaches the total. Example: Page 2 with Total 60 gives
        // 60 >= 60, so there is no move.
        if (Data is null || Page * 30 >= Data.Total) return Task.CompletedTask;
        Page++;
        return LoadAsync();
    }

    [RelayCommand]
    private Task Prev()
    {
        if (Page <= 1) return Task.CompletedTask;
        Page--;
        return LoadAsync();
    }

    [RelayCommand]
    private Task LockAsync() => RunAsync(async () =>
    {
        await shell.Api.PostAsync<object?>("api/finance/periods", new PeriodRequest
        {
            Month = Month,
            Lock = true,
        });
        Toast = $"أُقفل شهر {MonthTitle}. لا يُسجَّل فيه شيء بعد الآن إلا بعد إعادة فتحه.";
        await LoadAsync();
    });

    /// <summary>
    /// Toggles the reopen-reason form; ReopenAsync sends the reason and closes it.
    /// </summary>
    [RelayCommand]
    private void AskReopen() => Reopening = !Reopening;

    [RelayCommand]
    private Task ReopenAsync() => RunAsync(async () =>
    {
        await shell.Api.PostAsync<object?>("api/finance/periods", new PeriodRequest
        {
            Month = Month,
            Lock = false,
            Reason = ReopenReason,
        });
        Reopening = false;
        ReopenReason = "";
        Toast = $"أُعيد فتح شهر {MonthTitle}، وسُجّل السبب.";
        await LoadAsync();
    });

    // ===== القيد اليدوي =====

    [RelayCommand]
    private void StartAdd()
    {
        // A new draft starts with two empty lines, one for each side of the entry.
        Draft.Clear();
        AddLine();
        AddLine();
        Adding = true;
    }

    [RelayCommand]
    private void CancelAdd() => Adding = false;

    [RelayCommand]
    private void AddLine()
    {
        var l = new DraftLine(this);
        Draft.Add(l);
        DraftChanged();
    }

    public void RemoveLine(DraftLine l)
    {
        Draft.Remove(l);
        DraftChanged();
    }

    /// <summary>
    /// Draft totals are computed on read, so any change to lines or amounts must call this to
    /// refresh the balance text and the save flag.
    /// </summary>
    public void DraftChanged()
    {
        OnPropertyChanged(nameof(DraftBalance));
        OnPropertyChanged(nameof(DraftOk));
    }

    /// <summary>
    /// A null parse result counts as zero, so blank amounts add nothing.
    /// </summary>
    public decimal DraftDebit => Draft.Sum(d => Num.Parse(d.Debit) ?? 0m);
    public decimal DraftCredit => Draft.Sum(d => Num.Parse(d.Credit) ?? 0m);

    public string DraftBalance =>
        DraftDebit == DraftCredit && DraftDebit > 0
            ? "متوازن"
            : "الفرق " + Fmt.Money(Math.Abs(DraftDebit - DraftCredit));

    /// <summary>
    /// Example: debit 100 and credit 100 pass; a draft where both sides are 0 fails.
    /// </summary>
    public bool DraftOk => DraftDebit == DraftCredit && DraftDebit > 0;

    [RelayCommand]
    private Task SaveEntryAsync() => RunAsync(async () =>
    {
        // A line with an amount but no account blocks the save. Lines with neither are simply
        // dropped by the filter below.
        if (Draft.Any(d => d.Account is null && ((Num.Parse(d.Debit) ?? 0m) != 0 || (Num.Parse(d.Credit) ?? 0m) != 0)))
        {
            Error = "اختر حسابًا لكل سطر فيه مبلغ.";
            return;
        }
        await shell.Api.PostAsync<object?>("api/finance/journal", new CreateJournalRequest
        {
            Description = NewDescription,
            Lines = Draft
                .Where(d => d.Account is not null)
                .Select(d => new JournalLineDto
                {
                    AccountCode = d.Account!.Code,
                    Debit = Num.Parse(d.Debit) ?? 0m,
                    Credit = Num.Parse(d.Credit) ?? 0m,
                })
                .ToList(),
        });
        Adding = false;
        NewDescription = "";
        Toast = "سُجّل القيد اليدوي.";
        // Moves the view back to the current month before the reload.
        Month = DateTime.Today.ToString("yyyy-MM", CultureInfo.InvariantCulture);
        await LoadAsync();
    });
}

/// <summary>
/// Lines builds new row objects on every read.
/// </summary>
public class EntryRow(JournalEntryDto e)
{
    public JournalEntryDto E { get; } = e;
    public string Date => Fmt.Date(E.Date);
    public string Total => Fmt.Money(E.Total);
    public string Meta => E.SourceLabel + " · " + E.CreatedBy;
    /// <summary>
    /// Cancellation is detected by an exact match on the status string.
    /// </summary>
    public bool Cancelled => E.Status == "Cancelled";
    public List<LineRowJ> Lines =>
        E.Lines.Select(l => new LineRowJ(l)).ToList();
}

public class LineRowJ(JournalLineDto l)
{
    public string Account => l.AccountCode + " · " + l.AccountName;
    public string Debit => l.Debit == 0 ? "" : Fmt.Money(l.Debit);
    public string Credit => l.Credit == 0 ? "" : Fmt.Money(l.Credit);
    /// <summary>
    /// True only when the credit amount is positive.
    /// </summary>
    public bool IsCredit => l.Credit > 0;
}
