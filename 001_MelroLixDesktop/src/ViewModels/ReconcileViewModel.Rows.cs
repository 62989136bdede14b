/*
 * Holds the per-item view models that the reconcile screen binds to: month chips, PDF line rows
 * and action cards. Each one wraps a DTO or a few values, works out its display text, brushes and
 * flags from them, and keeps a ReconcileViewModel so its command can pass the item back.
 * MonthChip's Pick runs the owner's PickMonthCommand with the chip itself. LineRow's Act calls
 * owner.Act, and ActionCard's Open calls owner.OpenAction. Only MonthChip has state that changes
 * after construction (Selected), and it notifies every brush and flag that depends on it.
 */
using System.Globalization;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Collections;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

// ============================================================ MonthChip
// Still-awaited months get a dashed border, muted colour and a grey dot;
// otherwise the dot colour follows `_status`.
public partial class MonthChip : ObservableObject
{
    private readonly string _status;
    private readonly ReconcileViewModel _owner;

    public MonthChip(string month, string label, string status, bool awaited, bool selected, ReconcileViewModel owner)
    {
        _status = status; _owner = owner;
        Month = month;
        // An awaited month gets a fixed suffix added to its label.
        Label = awaited ? label + " · لم يصل الملف" : label;
        // Takes the first four characters as the year, so a month string shorter than four
        // characters makes the range throw.
        Year = month[..4];
        Awaited = awaited;
        // Sets the backing field directly, so no change notifications are raised during
        // construction.
        this.selected = selected;
    }

    public string Month { get; }
    public string Label { get; }
    public string Year { get; }
    public bool Awaited { get; }

    /// <summary>The year sub-label under the month name; shown only under the selected chip.</summary>
    public bool ShowYear => Selected && !Awaited;

    /// <summary>
    /// Changing Selected raises notices for all six dependent properties, because each of them
    /// reads Selected.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Bg), nameof(Fg), nameof(Stroke), nameof(Dash), nameof(Dot), nameof(ShowYear))]
    private bool selected;

    public IBrush Bg => Ded.B(Selected ? "#14417E" : "#FFFFFF");
    public IBrush Fg => Ded.B(Selected ? "#FFFFFF" : Awaited ? "#7A8498" : "#3A465B");
    public IBrush Stroke => Ded.B(Selected ? "#14417E" : Awaited ? "#C3CAD6" : "#E3E7EF");
    /// <summary>
    /// Only unselected awaited chips are dashed. Selecting an awaited chip removes the dash.
    /// </summary>
    public AvaloniaList<double>? Dash => Awaited && !Selected ? Ded.Dashed : null;
    /// <summary>
    /// Awaited overrides the status. Otherwise a status of "Review" picks one pair of colours, and
    /// any other status picks the second pair, with the selected variant in each case.
    /// </summary>
    public IBrush Dot => Ded.B(Awaited ? "#97A1B3" : _status == "Review"
        ? (Selected ? "#F3D27A" : "#E2B13C")
        : (Selected ? "#8FE0A8" : "#15803D"));

    [RelayCommand]
    private Task Pick() => _owner.PickMonthCommand.ExecuteAsync(this);
}

// ============================================================ LineRow
// One PDF line + (if unmatched) the suggestion + action the UI box shows for it.
// Suggestion/ActionText are derived here — the view only binds.
public partial class LineRow : ObservableObject
{
    private readonly ReconcileViewModel _owner;

    public LineRow(DeductionLineDto l, ReconcileViewModel owner)
    {
        _owner = owner;
        Line = l;
    }

    public DeductionLineDto Line { get; }

    /// <summary>
    /// The row number is zero-padded to four digits, so 7 becomes "#0007".
    /// </summary>
    public string Row => "#" + Line.RowNo.ToString("0000", CultureInfo.InvariantCulture);
    public string Amount => Fmt.Money(Line.Amount);
    public string Reference => string.IsNullOrEmpty(Line.Reference) ? "—" : Line.Reference;

    public string OutcomeStatus => Line.Outcome switch
    {
        "collected" => "collected",
        "rejected" => "rejected",
        _ => "other",
    };
    /// <summary>
    /// A non-empty OutcomeLabel wins. Otherwise only "collected" gets the collected text, and every
    /// other outcome, including null, shows the rejected text.
    /// </summary>
    public string OutcomeText => Line.OutcomeLabel is { Length: > 0 } label
        ? label
        : (Line.Outcome == "collected" ? "اقتُطع" : "رُفض");

    public bool HasIssue => !string.IsNullOrEmpty(Line.Issue);

    /// <summary>
    /// Keyed on Action, not on Issue. Any action other than "refund" or "find", including null,
    /// maps to "Ambiguous".
    /// </summary>
    public string IssueStatus => Line.Action switch
    {
        "refund" => "Unknown",
        "find" => "grey",
        _ => "Ambiguous",
    };

    public bool ShowMatch => !HasIssue;
    /// <summary>
    /// Name "X", invoice "A1" and installment 3 give "X · A1 · القسط 3". A missing invoice or
    /// installment is left out, and a missing name shows "—".
    /// </summary>
    public string MatchText => Line.CustomerName is { Length: > 0 } n
        ? $"{n}{(Line.InvoiceNo is { Length: > 0 } inv ? " · " + inv : "")}{(Line.InstallmentSeq is int seq ? $" · القسط {seq}" : "")}"
        : "—";

    /// <summary>
    /// Filled only for lines that have both an issue and a customer name. The prefix depends on
    /// whether MatchStatus is "Suggested" or "Ambiguous", and it is followed by the name and
    /// account number.
    /// </summary>
    public string Suggestion => Line.CustomerName is { Length: > 0 } && HasIssue
        ? (Line.MatchStatus is "Suggested" or "Ambiguous" ? "اقتراح" : "العميل")
          + ": " + Line.CustomerName + " · " + Line.CustomerAccountNo
        : "";
    public bool HasSuggestion => Suggestion.Length > 0;

    public bool HasAction => !string.IsNullOrEmpty(Line.Action);
    /// <summary>
    /// Every unlisted action falls to the last label, including null, so views should check
    /// HasAction before showing this text.
    /// </summary>
    public string ActionText => Line.Action switch
    {
        "refund" => "ردّ",
        "find" => "بحث",
        "pick" => "اختيار",
        _ => "ربط",
    };

    [RelayCommand]
    private void Act() => _owner.Act(this);
}

// ============================================================ ActionCard
// One operational decision card; Icon/ButtonIcon are keyed off A.Key.
public partial class ActionCard : ObservableObject
{
    private readonly ReconcileViewModel _owner;

    public ActionCard(DeductionActionDto a, ReconcileViewModel owner)
    {
        _owner = owner;
        A = a;
    }

    public DeductionActionDto A { get; }

    public string Count => Fmt.Count(A.Count);
    public string Icon => A.Key switch
    {
        "finished" => "octagon-x",
        "nodebt" => "user-x",
        "noorder" => "file-plus-2",
        _ => "circle-help",
    };
    public string ButtonIcon => A.Key switch
    {
        "finished" => "file-output",
        "nodebt" => "list-checks",
        "noorder" => "send",
        _ => "message-circle-question",
    };
    public IBrush Fg => Ded.B(Ded.Tone(A.Tone).Fg);
    public IBrush Bg => Ded.B(Ded.Tone(A.Tone).Bg);
    /// <summary>
    /// Only the tone "late" counts as urgent. Normal is its exact complement, so exactly one of the
    /// two is true.
    /// </summary>
    public bool Urgent => A.Tone == "late";
    public bool Normal => !Urgent;

    [RelayCommand]
    private void Open() => _owner.OpenAction(this);
}
