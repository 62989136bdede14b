/*
 * Wraps supplier records and supplier account movements for list display. SupplierRowVm adds an
 * observable selection flag and formatted balances to a supplier. MoveRowVm maps a movement's
 * kind, status and amounts to badges, signed amount text and colours. Header and ShowHeader are
 * set from outside to group the rows.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class SupplierRowVm : ObservableObject
{
    public SupplierRowVm(SupplierDto s) => S = s;
    public SupplierDto S { get; }
    /// <summary>
    /// The generated IsSelected property raises change notifications so the list can reflect the
    /// selection.
    /// </summary>
    [ObservableProperty] private bool isSelected;
    public string SubText => S.LastPurchase is not null ? S.Code + " · آخر شراء " + Fmt.Date(S.LastPurchase) : S.Code;
    public string PhoneText => string.IsNullOrWhiteSpace(S.Phone) ? "—" : S.Phone;
    public string LastText => S.LastPurchase is null ? "—" : Fmt.Date(S.LastPurchase);
    public string YearText => Fmt.Money(S.PurchasedYear);
    public string PaidText => Fmt.Money(S.PaidYear);
    public string BalanceText => Fmt.Money(S.Balance);
    /// <summary>
    /// Only a balance above 0.005 uses the late brush. A balance of 0.005 or less, including a
    /// negative one, uses the ink brush.
    /// </summary>
    public Avalonia.Media.IBrush BalanceFg => S.Balance > 0.005m ? PWords.LateBrush : PWords.InkBrush;
}

public class MoveRowVm
{
    public MoveRowVm(SupplierMove m) => M = m;
    public SupplierMove M { get; }
    public string DateText => Fmt.Date(M.Date);
    public string Header { get; set; }
    public bool ShowHeader { get; set; }
    /// <summary>
    /// Legacy overrides kind. A pending payment uses the key "Pending", and any other payment uses
    /// "Approved".
    /// </summary>
    public string BadgeStatus => M.Legacy ? "grey" : M.Kind switch { "Purchase" => "blue", "Payment" => M.Status == "Pending" ? "Pending" : "Approved", "Return" => "gold", _ => "grey" };
    public string BadgeText   => M.Legacy ? "يمن سوفت" : M.Kind switch
        { "Purchase" => "شراء", "Payment" => M.Status == "Pending" ? "تسديد معلّق" : "تسديد", "Return" => "مردود", "Opening" => "رصيد سابق", _ => "قيد" };
    /// <summary>
    /// Credit is checked before debit. When both are zero, the text shows an awaiting-approval
    /// label and AmountFg uses PartBrush.
    /// </summary>
    public string AmountText  => M.Credit > 0 ? "+ " + Fmt.Money(M.Credit) : M.Debit > 0 ? "− " + Fmt.Money(M.Debit) : "ينتظر الاعتماد";
    public IBrush AmountFg    => M.Credit > 0 ? PWords.InkBrush : M.Debit > 0 ? PWords.OkBrush : PWords.PartBrush;
    public string BalanceText => Fmt.Money(M.Balance);
    /// <summary>
    /// Only movements that carry a document id can be opened.
    /// </summary>
    public bool CanOpen       => M.DocId != null;
}
