/*
 * Wraps one approval item as a dashboard list row. It builds display text and an icon from the
 * item, and hands approve or reject to the owning dashboard view model as a true or false
 * decision.
 */
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class ApprovalRow : ObservableObject
{
    private readonly DashboardViewModel _owner;
    private readonly ApprovalItem _item;

    public ApprovalRow(ApprovalItem item, DashboardViewModel owner)
    {
        _owner = owner;
        _item = item;
    }

    public ApprovalItem Item => _item;
    public string Title => _item.Amount is { } a ? $"{_item.Title} · {Fmt.Money(a)}" : _item.Title;
    /// <summary>
    /// Null or empty parts are dropped, so a row without a shop name shows only its subtitle, with
    /// no stray separator.
    /// </summary>
    public string Subtitle => string.Join(" · ", new[] { _item.ShopName, _item.Subtitle }.Where(s => !string.IsNullOrEmpty(s)));
    /// <summary>
    /// Any kind other than order or device gets the fingerprint icon.
    /// </summary>
    public string Icon => _item.Kind switch { "order" => "file-text", "device" => "monitor", _ => "fingerprint" };

    [RelayCommand] private Task Approve() => _owner.DecideAsync(this, true);
    [RelayCommand] private Task Reject() => _owner.DecideAsync(this, false);
}
