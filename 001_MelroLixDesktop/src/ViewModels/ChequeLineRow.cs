/*
 * Presents one agreement-cheque allocation line as a table row, deriving its text and colours from
 * the line. When the user toggles Included, the row reports the change to the owning
 * AgreementChequeViewModel through SetIncluded. The display properties read Line.Included rather
 * than the row's own included field.
 */
using System.Linq;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>An agreement-cheque allocation line with its own render values.</summary>
public partial class ChequeLineRow : ObservableObject
{
    public ChequeAllocationLine Line { get; }
    readonly AgreementChequeViewModel owner;

    public ChequeLineRow(ChequeAllocationLine line, AgreementChequeViewModel owner)
    {
        Line = line;
        this.owner = owner;
        // Setting the backing field directly seeds the value without calling OnIncludedChanged, so
        // building a row does not notify the owner.
        included = line.Included;
    }

    /// <summary>The render rule, exposed so a line can be classified without
    /// building a row for it.</summary>
    public static bool Looks(ChequeAllocationLine l) =>
        !l.Included || l.Allocated != l.Expected || !string.IsNullOrEmpty(l.Note);

    /// <summary>در انتظار — a line worth looking at: off, shorted, or noted.</summary>
    public bool NeedsLook => Looks(Line);

    [ObservableProperty] bool included;

    partial void OnIncludedChanged(bool value) => owner.SetIncluded(this, value);

    /// <summary>
    /// Months appear only for included lines with a nonzero allocation, and they are sorted. " فقط"
    /// is appended when fewer months than owner.RangeMonths were covered, for example 2 of 3.
    /// </summary>
    public string Months => Line.Included && Line.Allocated != 0
        ? string.Join(" · ", Line.Months.OrderBy(m => m).Select(AgreementText.Month))
          + (Line.Months.Count < owner.RangeMonths ? " فقط" : "")
        : "—";

    public string Expected => Fmt.Money(Line.Expected);
    public string Allocated => Fmt.Money(Line.Allocated);
    public string Note => string.IsNullOrEmpty(Line.Note) ? "—" : Line.Note;

    bool Over => Line.Included && Line.Allocated > Line.Expected;
    /// <summary>
    /// An excluded line always counts as Short, whatever its amounts.
    /// </summary>
    bool Short => !Line.Included || Line.Allocated < Line.Expected;

    /// <summary>
    /// Over is checked before Short, so it takes the green tint. A line that is neither gets a
    /// fully transparent brush.
    /// </summary>
    public Avalonia.Media.IBrush RowBg =>
        Avalonia.Media.Brush.Parse(Over ? "#F3FAF5" : Short ? "#FFFBF2" : "#00FFFFFF");

    public Avalonia.Media.IBrush AllocatedFg => Avalonia.Media.Brush.Parse(
        Over ? "#15803D" : Line.Allocated == 0 ? "#97A1B3" : "#0E1A2E");

    public Avalonia.Media.IBrush NoteFg => Avalonia.Media.Brush.Parse(
        Over ? "#15803D"
        : Short || !string.IsNullOrEmpty(Line.Note) ? "#B8740B" : "#97A1B3");
}
