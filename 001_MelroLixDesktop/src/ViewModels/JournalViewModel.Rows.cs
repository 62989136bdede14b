using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// A month chip in the period strip — the month itself plus its entry count
/// and whether it is locked.
/// </summary>
public class PeriodChip
{
    public PeriodChip(PeriodDto p, bool selected)
    {
        P = p;
        Selected = selected;
    }

    public PeriodDto P { get; }
    public bool Selected { get; }
    public string Label => Fmt.MonthLabel(P.Month);

    /// <summary>
    /// Zero entries gets its own label rather than a "0" count.
    /// </summary>
    public string Sub => P.Entries != 0 ? $"{P.Entries} قيد" : "لا قيود";

    public string Icon => P.Locked ? "lock" : "pencil";
}

/// <summary>
/// One editable line of the journal draft. Stored as strings so half-typed
/// numbers survive editing.
/// </summary>
public partial class DraftLine : ObservableObject
{
    private readonly JournalViewModel _owner;
    [ObservableProperty] private LedgerAccountDto? account;
    [ObservableProperty] private string debit;
    [ObservableProperty] private string credit;

    public DraftLine(JournalViewModel owner)
    {
        _owner = owner;
        // Start empty rather than null so bindings and parsing always see a string.
        debit = "";
        credit = "";
    }

    [RelayCommand] private void Remove() => _owner.RemoveLine(this);

    /// <summary>
    /// Every edit notifies the owner, so it can react to half-typed values as well as finished
    /// ones.
    /// </summary>
    partial void OnDebitChanged(string value) => _owner.DraftChanged();
    partial void OnCreditChanged(string value) => _owner.DraftChanged();
}
