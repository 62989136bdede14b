/*
 * Wraps one after-sale record for a list, deriving its icon, title, metadata line and amount text
 * from the record. Approve, reject, open-customer and print commands are forwarded to the owning
 * view model, which also supplies the approval permission.
 */
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>صف مستند بعد البيع: خصم · غرامة شهر · تسوية متعثر · إعدام · إلغاء إعدام · جدولة.</summary>
public partial class AfterSaleRow : ObservableObject
{
    private readonly AfterSaleViewModel owner;

    public AfterSaleRow(AfterSaleDto o, AfterSaleViewModel owner)
    {
        this.owner = owner;
        O = o;
    }

    public AfterSaleDto O { get; }

    /// <summary>
    /// Any kind not listed falls back to the "package" icon.
    /// </summary>
    public string Icon => O.Kind switch
    {
        "Discount" => "tags",
        "Fee" => "landmark",
        "WriteOff" => "triangle-alert",
        "WriteOffExit" => "refresh-cw",
        "Reschedule" => "calendar-days",
        _ => "package",
    };

    public string Title => O.KindLabel + " · " + O.CustomerName;

    /// <summary>
    /// Null or empty parts are dropped before joining. The "طلبه" part is always kept because its
    /// prefix makes it non-empty.
    /// </summary>
    public string Meta => string.Join(" · ",
        new[] { O.No, O.AccountNo, O.InvoiceNo, O.ItemName, "طلبه " + O.CreatedBy, O.DecidedBy != null ? "قرّر " + O.DecidedBy : null }
        .Where(x => !string.IsNullOrEmpty(x)));

    /// <summary>
    /// A reschedule shows the amount split over months, e.g. Fmt.Money(1200) followed by " ÷ 12".
    /// </summary>
    public string AmountText => O.Kind == "Reschedule"
        ? Fmt.Money(O.Amount) + " ÷ " + O.Months
        : Fmt.Money(O.Amount);

    /// <summary>
    /// Needs both a pending status and the owner's permission. It is computed on read and raises no
    /// change notification itself.
    /// </summary>
    public bool CanDecide => O.Status == "Pending" && owner.CanApprove;

    /// <summary>
    /// Approve and Reject pass this row and a true or false decision to the owner.
    /// </summary>
    [RelayCommand] private Task Approve() => owner.DecideAsync(this, true);
    [RelayCommand] private Task Reject() => owner.DecideAsync(this, false);
    [RelayCommand] private void OpenCustomer() => owner.OpenCustomer(O.CustomerAccountId);
    [RelayCommand] private Task Print() => owner.PrintAsync(O.Id);
}
