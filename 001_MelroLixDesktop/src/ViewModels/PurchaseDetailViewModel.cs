/*
 * Loads one purchase invoice and its returns from the API when constructed, then exposes display
 * text and navigation commands for the detail screen. The constructor runs both requests one after
 * the other inside RunAsync, fills Returns, and then raises a single change notification for all
 * computed properties. Every command passes the stored id to the shell so it can go back, print,
 * or open a new or existing return.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelroLix.Desktop.ViewModels;

public partial class PurchaseDetailViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    private readonly System.Guid id;

    /// <summary>
    /// P stays null until the first request completes, so every computed property checks for null
    /// and falls back to empty text or the generic title.
    /// </summary>
    [ObservableProperty] private PurchaseDto? p;
    public ObservableCollection<ReturnRowVm> Returns { get; } = new();

    public PurchaseDetailViewModel(ShellViewModel shell, System.Guid id)
    {
        this.shell = shell; this.id = id;
        RunAsync(async () =>
        {
            P = await shell.Api.GetAsync<PurchaseDto>($"api/purchases/{id}");
            var ret = await shell.Api.GetAsync<PagedResult<PurchaseReturnDto>>($"api/purchase-returns?purchaseId={id}");
            foreach (var r in ret.Items) Returns.Add(new ReturnRowVm(r));
            // An empty property name tells bindings that all properties changed. This is needed
            // because Title, Info, HasReturns and the others are computed and raise no
            // notifications of their own.
            OnPropertyChanged(string.Empty);
        });
    }

    public string Title => P is null ? "فاتورة شراء" : "فاتورة شراء " + P.No;
    public string DateText => Fmt.Date(P?.Date);
    public string BadgeText => P?.Status switch { "Draft" => "مسودة", "Approved" => "مستلمة", "Cancelled" => "ملغاة", _ => "" };

    /// <summary>
    /// Null parts are filtered out before joining, so no stray separator appears. For example, a
    /// purchase with no supplier reference joins only the supplier, the date and the warehouse.
    /// </summary>
    public string Info => P is null ? "" : string.Join("  ·  ", new[]
    {
        P.SupplierName, string.IsNullOrEmpty(P.SupplierRef) ? null : "فاتورة المورد " + P.SupplierRef,
        Fmt.Date(P.Date), P.Warehouse
    }.Where(s => s != null));

    public string Who => P is null ? "" :
        $"أدخلها {P.CreatedBy}" + (P.ReceivedBy != null ? $"  ·  استلمها {P.ReceivedBy}" : "")
        + (string.IsNullOrEmpty(P.Note) ? "" : "  ·  " + P.Note);

    /// <summary>
    /// A return can be started only against an approved purchase.
    /// </summary>
    public bool CanReturn => P?.Status == "Approved";
    public bool HasReturns => Returns.Count > 0;
    public string ItemsText => P is null ? "" : PWords.Items(P.Lines.Count);
    public string PiecesText => P is null ? "" : PWords.Pieces(P.Units);

    [RelayCommand] private void Back() => shell.Back();
    [RelayCommand] private System.Threading.Tasks.Task Print() => shell.PrintAsync("purchase", id);
    [RelayCommand] private void Return() => shell.Push(new PurchaseReturnViewModel(shell, purchaseId: id));
    /// <summary>
    /// Passing returnId opens an existing return, while Return passes only the purchase id to start
    /// a new one.
    /// </summary>
    [RelayCommand] private void OpenReturn(ReturnRowVm r) => shell.Push(new PurchaseReturnViewModel(shell, purchaseId: id, returnId: r.R.Id));
}
