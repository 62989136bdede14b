/*
 * Row models for the sale screen. A CartLine prices its item by the owner's payment mode, cash or
 * a number of months, and calls the owner's LineChanged whenever its quantity or serial changes,
 * so the totals can be recomputed. A StatementFile wraps either a document already uploaded to the
 * server or a file picked locally that waits for Save. Its open and remove actions are handed to
 * the owner. ItemHit and DurationChip are display records whose prices are already resolved.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

using MelroLix.Contracts;
using MelroLix.Desktop.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A cart row. Quantity/serial changes recompute the totals.</summary>
public partial class CartLine : ObservableObject
{
    private readonly SaleViewModel _owner;

    public CartLine(ItemDto item, SaleViewModel owner)
    {
        _owner = owner;
        Item = item;
        _quantity = 1;
        _serial = "";
    }

    public ItemDto Item { get; }

    public string Icon => Item.Category switch
    {
        "تبريد" => "refrigerator",
        "مطبخ" => "microwave",
        "تلفاز" => "monitor",
        "هواتف" => "phone",
        "حواسيب" => "monitor",
        _ => "package",
    };

    public string Meta => Item.Code + (Item.TracksSerial ? " · يتطلب رقماً تسلسلياً" : "");

    /// <summary>
    /// Cash uses CashPrice only when it is positive. Installment takes the price row whose Months
    /// equals the owner's Months. Either way, null means no price, which shows as the no-price text
    /// and a dash total.
    /// </summary>
    private decimal? Unit => _owner.IsCash
        ? (Item.CashPrice > 0 ? Item.CashPrice : null)
        : Item.Prices.FirstOrDefault(p => p.Months == _owner.Months)?.Price;

    public string UnitPrice => Unit is { } u ? Fmt.Money(u) : "لا سعر";
    /// <summary>
    /// For example, a unit price of 250 with Quantity 3 formats 750.
    /// </summary>
    public string LineTotal => Unit is { } u ? Fmt.Money(u * Quantity) : "—";

    /// <summary>Clamps to >= 1.</summary>
    [ObservableProperty]
    private int _quantity;
    [ObservableProperty]
    private string _serial;

    /// <summary>
    /// The price texts depend on the owner's cash and months state, not on this row's own fields,
    /// so they are raised by hand here.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(UnitPrice));
        OnPropertyChanged(nameof(LineTotal));
    }

    [RelayCommand] private void Inc() => Quantity++;
    [RelayCommand] private void Dec() => Quantity--;
    [RelayCommand] private void Remove() => _owner.RemoveLine(this);

    partial void OnQuantityChanged(int value)
    {
        // Setting 1 runs this handler again with 1, which does LineChanged and Refresh. The return
        // stops them from running a second time.
        if (value < 1) { Quantity = 1; return; }
        _owner.LineChanged();
        Refresh();
    }

    partial void OnSerialChanged(string value) => _owner.LineChanged();
}

/// <summary>A bank statement the salesperson is attaching. Live ones open and can
/// be removed on the server; pending ones are uploaded on Save.</summary>
public partial class StatementFile : ObservableObject
{
    private readonly SaleViewModel _owner;
    public StatementFile(SaleViewModel owner, CustomerDocDto? doc, PickedFile? pending)
    {
        _owner = owner; Doc = doc; Pending = pending;
    }

    public CustomerDocDto? Doc { get; }
    public PickedFile? Pending { get; }
    /// <summary>
    /// Doc wins when both are set. Otherwise Pending must be non-null.
    /// </summary>
    public string Name => Doc?.FileName ?? Pending!.Name;
    public string Icon => Name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) ? "file-text" : "eye";
    public string Meta => Doc is { } d
        ? $"{Size(d.Size)} · {d.UploadedAt.ToLocalTime():dd/MM/yyyy}" + (d.UploadedBy is { } u ? $" · {u}" : "")
        : $"{Size(Pending!.Content.Length)} · يُرفع عند الحفظ";
    public bool IsPending => Pending is not null;

    /// <summary>
    /// Below 1 MiB it shows whole KB with a minimum of 1, so 300 bytes shows 1. Above that it shows
    /// MB with one decimal, so 1572864 shows 1.5.
    /// </summary>
    private static string Size(long b) => b < 1 << 20 ? $"{Math.Max(1, b / 1024)} ك.ب" : (b / 1048576.0).ToString("0.0", CultureInfo.InvariantCulture) + " م.ب";

    /// <summary>
    /// Both commands pass this row to the owner, which does the work.
    /// </summary>
    [RelayCommand] private Task OpenAsync() => _owner.OpenStatementAsync(this);
    [RelayCommand] private Task RemoveAsync() => _owner.RemoveStatementAsync(this);
}

/// <summary>A catalog search result with its display price.</summary>
public record ItemHit(ItemDto Item, string Price);

/// <summary>An installment-duration chip with its price already resolved.</summary>
public record DurationChip(int Months, string Price, bool Selected)
{
    /// <summary>Arabic plural rules for the count unit: 3–10 take `أشهر`,
    /// every other count takes `شهراً`.</summary>
    public string Unit => Months is >= 3 and <= 10 ? "أشهر" : "شهراً";
}
