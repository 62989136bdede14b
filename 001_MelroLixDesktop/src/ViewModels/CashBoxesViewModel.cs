/*
 * Loads a cash-box summary from the finance API, wraps each box in a BoxCard and lists the voucher
 * movements of one selected box. LoadAsync refills Boxes, refreshes every computed label, then
 * selects the first Bank box, or else the first box. PickAsync marks one card as selected and
 * reloads Movements for it. Both loads run through RunAsync.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class CashBoxesViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    [ObservableProperty] private CashSummary? data;
    public ObservableCollection<BoxCard> Boxes { get; } = new();
    [ObservableProperty] private BoxCard? selected;
    public ObservableCollection<VoucherRow> Movements { get; } = new();

    public CashBoxesViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // This call is not awaited, so the constructor returns before any data arrives and the
        // labels show their placeholders until then.
        LoadAsync();
    }

    public string Total       => Data is null ? "—" : Fmt.Money(Data.TotalDzd);
    public string ReceiptsMonth => Data is null ? "—" : Fmt.Money(Data.ReceiptsMonth);
    public string PaymentsMonth => Data is null ? "—" : Fmt.Money(Data.PaymentsMonth);
    public string Pending     => Data is null ? "" : $"{Data.PendingApproval} سندات · {Fmt.Money(Data.PendingAmount)}";
    public bool HasSelection  => Selected is not null;
    public string SelectedTitle => Selected is null ? "" : "حركة " + Selected.Box.Name;

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        Data = await shell.Api.GetAsync<CashSummary>("api/finance/boxes");
        Boxes.Clear();
        foreach (var b in Data.Boxes) Boxes.Add(new BoxCard(b));
        // An empty name means every property changed. This is how Total, ReceiptsMonth,
        // PaymentsMonth and Pending, which are computed from Data and raise no change of their
        // own, get refreshed.
        OnPropertyChanged(string.Empty);
        // When there are no boxes, the pick receives null and returns at once, so Movements keeps
        // its earlier rows.
        await PickAsync(Boxes.FirstOrDefault(b => b.Box.Kind == "Bank") ?? Boxes.FirstOrDefault());
    });

    [RelayCommand]
    private async Task PickAsync(BoxCard? card)
    {
        if (card is null) return;
        // Cards are compared by reference, so only the passed card is flagged even if two cards
        // wrap equal data.
        foreach (var b in Boxes) b.IsSelected = ReferenceEquals(b, card);
        Selected = card;
        // HasSelection and SelectedTitle are derived from Selected, so their change notices are
        // raised here by hand.
        OnPropertyChanged(nameof(HasSelection));
        OnPropertyChanged(nameof(SelectedTitle));
        await RunAsync(async () =>
        {
            var r = await shell.Api.GetAsync<PagedResult<VoucherDto>>(
                $"api/finance/vouchers?boxId={card.Box.Id}");
            Movements.Clear();
            foreach (var v in r.Items)
                Movements.Add(new VoucherRow(v, null, card.Box.Id));
        });
    }

    [RelayCommand]
    private void NewVoucher() => shell.Navigate("vch");
}

public partial class BoxCard : ObservableObject
{
    public BoxCard(CashBoxDto box) => Box = box;

    public CashBoxDto Box { get; }
    [ObservableProperty] private bool isSelected;

    /// <summary>
    /// A box that is neither Bank nor Postal gets its icon from its currency: a DZD box gets the
    /// wallet, any other gets hand-coins.
    /// </summary>
    public string Icon => Box.Kind switch { "Bank" => "landmark", "Postal" => "banknote",
        _ => Box.Currency == "DZD" ? "wallet" : "hand-coins" };
    public string Balance => Fmt.Money(Box.Balance, Box.Currency);
    public bool Foreign => Box.Currency != "DZD";
    /// <summary>
    /// Only foreign-currency boxes show an approximate DZD value, and DZD boxes get an empty
    /// string.
    /// </summary>
    public string Dzd => Foreign ? "≈ " + Fmt.Money(Box.BalanceDzd) : "";
    public string Sub => Box.ShopName ?? Box.KindLabel;
    public string Today => Box.InToday == 0 && Box.OutToday == 0
        ? "لا حركة اليوم" : $"اليوم: داخل {Fmt.Short(Box.InToday)} · خارج {Fmt.Short(Box.OutToday)}";
    public bool HasPending => Box.PendingCount > 0;
}
