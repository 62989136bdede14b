/*
 * Wraps purchase list rows and purchase return records so lists can bind to ready-made text, badge
 * keys and brushes. Each property reads the wrapped record on demand. Legacy records take priority
 * over status in every text and badge that checks them.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Linq;

namespace MelroLix.Desktop.ViewModels;

public class PurchaseRowVm
{
    public PurchaseRowVm(PurchaseRow r) => Row = r;
    public PurchaseRow Row { get; }
    public bool IsDraft => Row.Status == "Draft";
    /// <summary>
    /// A draft shows a label instead of its number.
    /// </summary>
    public string NoText => IsDraft ? "مسودة" : Row.No;
    public string RefText => Row.Legacy ? "يمن سوفت" : (string.IsNullOrEmpty(Row.SupplierRef) ? "—" : Row.SupplierRef);
    /// <summary>
    /// Legacy rows are checked first. Drafts show the item count plus the last edit time when there
    /// is one. Other rows show the item count plus a note when anything was returned.
    /// </summary>
    public string SubText => Row.Legacy ? "منقولة من يمن سوفت"
        : IsDraft ? PWords.Items(Row.Items) + (Row.Changed != null ? " · آخر تعديل " + Row.Changed : "")
        : PWords.Items(Row.Items) + (Row.Returned > 0 ? " · فيها مردود" : "");
    public string DateText => Fmt.Date(Row.Date);
    public string TotalText => Fmt.Money(Row.Total);
    public string UnitsText => Fmt.Count(Row.Units);
    /// <summary>
    /// Legacy rows use the badge key "blue", and all other rows pass their raw status, such as
    /// "Approved".
    /// </summary>
    public string BadgeStatus => Row.Legacy ? "blue" : Row.Status;
    public string BadgeText => Row.Legacy ? "أرشيف" : Row.Status switch { "Draft" => "مسودة", "Approved" => "مستلمة", "Cancelled" => "ملغاة", _ => Row.Status };
    public bool PartReturned => Row.Returned > 0;
    public IBrush RowBg => IsDraft ? Brush.Parse("#FFFBF2") : Brushes.Transparent;
}

public class ReturnRowVm
{
    public ReturnRowVm(PurchaseReturnDto r) => R = r;
    public PurchaseReturnDto R { get; }
    public string DateText => Fmt.Date(R.Date);
    public string TotalText => Fmt.Money(R.Total);
    public string FromText => R.Legacy ? "منقول من يمن سوفت" : R.PurchaseNo is null ? "—" : "من الفاتورة " + R.PurchaseNo;
    /// <summary>
    /// Reason takes precedence over Note, and the text is empty when both are null.
    /// </summary>
    public string ReasonText => R.Reason ?? R.Note ?? "";
    /// <summary>
    /// Sums the quantities across all lines, so lines of 2 and 3 give the pieces text for 5.
    /// </summary>
    public string PiecesText => PWords.Pieces(R.Lines.Sum(l => l.Quantity));
    public string BadgeStatus => R.Legacy ? "blue" : R.Status;
    public string BadgeText => R.Legacy ? "أرشيف" : R.Status switch { "Draft" => "مسودة", "Approved" => "معتمد", "Cancelled" => "ملغى", _ => R.Status };
}
