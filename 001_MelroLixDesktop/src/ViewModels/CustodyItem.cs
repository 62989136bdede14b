/*
 * Wraps one custody row for display, deriving initials, a formatted value and date, and a state
 * label and status tag from the row's state string. Confirmation is handed to the owning view
 * model with the row itself.
 */
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// ‫عنصر عهدة في شاشة العهد، والمحاسب يؤكّد الإرجاع بلمسة واحدة.
/// </summary>
public partial class CustodyItem : ObservableObject
{
    private readonly AdvancesViewModel _owner;

    public CustodyItem(CustodyRow c, AdvancesViewModel owner)
    {
        _owner = owner;
        C = c;
    }

    public CustodyRow C { get; }
    public string Initials => Fmt.Initials(C.FullName);
    /// <summary>
    /// A missing value shows a dash instead of an amount.
    /// </summary>
    public string Value => C.Value is { } v ? Fmt.Money(v) : "—";
    public string Received => Fmt.Date(C.ReceivedOn);

    public string StateText => C.State switch
    {
        "return_pending" => "طلب إرجاع بانتظار التأكيد",
        "returned" => "أُرجعت",
        _ => "عنده"
    };

    /// <summary>
    /// Any unmatched state, null included, falls to "blue", matching the default label.
    /// </summary>
    public string StateStatus => C.State switch
    {
        "return_pending" => "Pending",
        "returned" => "grey",
        _ => "blue"
    };

    public bool CanConfirm => C.State == "return_pending";

    /// <summary>
    /// Only meaningful while CanConfirm is true; the generated ConfirmCommand is not gated by it
    /// here.
    /// </summary>
    [RelayCommand]
    private Task Confirm() => _owner.ConfirmAsync(C);
}
