/*
 * Moves stock units between warehouses: it lists transfers by status, shows one in detail, builds
 * a new transfer from units picked in the sending warehouse, and receives a sent transfer by
 * matching scanned serials against its lines. Loading, sending, receiving and cancelling call
 * shell.Api, then reload the list and reopen the affected transfer so the detail shows server
 * state. Each PickUnit holds its own picked flag and calls back Changed, so the picked count
 * refreshes. AddScan fills the scanned list, ReceiveAsync sends it, and OpenAsync and ReceiveAsync
 * clear it.
 */
using System.Collections.ObjectModel;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

// التحويلات بين المخازن: إرسال قطع مختارة (ويُسمح بالاستلام الناقص)
// واستلام بمسح الأرقام التسلسلية. القطع تبقى «في الطريق» قبل أن تصل.
public partial class TransfersViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    public ObservableCollection<TransferDto> Items { get; } = [];
    public ObservableCollection<WarehouseDto> Warehouses { get; } = [];
    public ObservableCollection<PickUnit> Available { get; } = [];

    /// <summary>
    /// Sent as the status query; "All" sends an empty status, and any change reloads through
    /// OnFilterChanged.
    /// </summary>
    [ObservableProperty] private string filter = "Sent";
    [ObservableProperty] private TransferDto? detail;
    [ObservableProperty] private string? toast;

    // إنشاء تحويل
    [ObservableProperty] private bool creating;
    [ObservableProperty] private WarehouseDto? from;
    [ObservableProperty] private WarehouseDto? to;
    [ObservableProperty] private string unitQuery = "";
    [ObservableProperty] private string note = "";

    // استلام: الأرقام الممسوحة
    [ObservableProperty] private string scan = "";
    /// <summary>
    /// Serials accepted by AddScan for the open transfer; ReceiveAsync posts them as they are.
    /// </summary>
    private readonly List<string> scanned = [];

    public TransfersViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // The constructor can't await, so loading starts unawaited; warehouses are fetched before
        // the first transfer list.
        _ = InitAsync();
    }

    private async Task InitAsync()
    {
        // المخازن لاختيار المرسل والمستلم
        await RunAsync(async () =>
        {
            // Only the Warehouses part of this overview is used, to fill the sender and receiver
            // choices.
            var s = await shell.Api.GetAsync<StockOverview>("api/stock?page=1&pageSize=0");
            foreach (var w in s.Warehouses) Warehouses.Add(w);
        });
        await LoadAsync();
    }

    [RelayCommand] private void SetFilter(string f) => Filter = f;

    /// <summary>
    /// SetFilter and SendAsync both reload through here whenever the value actually changes.
    /// </summary>
    partial void OnFilterChanged(string value) => _ = LoadAsync();

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var rows = await shell.Api.GetAsync<List<TransferDto>>("api/stock/transfers?status="
            + (Filter == "All" ? "" : Filter));
        Items.Clear();
        foreach (var t in rows) Items.Add(t);
        // Opens the first row only when nothing is open, so a reload after cancel, which clears
        // Detail, still shows a transfer.
        if (Detail == null && Items.Count > 0) await OpenAsync(Items[0]);
        OnPropertyChanged(nameof(IsEmpty));
    });

    [RelayCommand]
    private async Task OpenAsync(TransferDto t)
    {
        Creating = false;
        scanned.Clear();
        Detail = await shell.Api.GetAsync<TransferDto>($"api/stock/transfers/{t.Id}");
        // An empty name raises a change for every property, so derived values such as CanReceive
        // and ScanText refresh together.
        OnPropertyChanged(string.Empty);
    }

    public bool HasDetail => Detail != null;
    public bool CanReceive => Detail?.Status == "Sent";
    /// <summary>
    /// Cancelling is offered only while the transfer is still Sent and none of its units has been
    /// received.
    /// </summary>
    public bool CanCancel => Detail?.Status == "Sent" && Detail.ReceivedUnits == 0;
    public int PickedCount => Available.Count(a => a.Picked);
    public string PickedText => $"{PickedCount} قطعة مختارة";
    public bool IsEmpty => !IsBusy && Items.Count == 0;
    public string ScanText => scanned.Count == 0
        ? "امسح الرقم التسلسلي أو اكتبه ثم Enter، أو استلم الكل"
        : $"مُسح {scanned.Count} من {Detail?.Units - Detail?.ReceivedUnits}";

    // ---------------------------------------------------------- إرسال

    [RelayCommand]
    private void StartCreate()
    {
        Creating = true;
        Detail = null;
        // Defaults to the first warehouse as sender and the second as receiver; with one warehouse
        // To stays null and SendAsync reports the error.
        From ??= Warehouses.FirstOrDefault();
        To ??= Warehouses.Skip(1).FirstOrDefault();
        _ = LoadUnitsAsync();
        OnPropertyChanged(string.Empty);
    }

    [RelayCommand]
    private void CancelCreate()
    {
        Creating = false;
        OnPropertyChanged(string.Empty);
    }

    partial void OnFromChanged(WarehouseDto? value) => _ = LoadUnitsAsync();

    // جلب القطع المتاحة أثناء الكتابة؛ كل طلب يحمل تذكرة، ولا تُعرض النتيجة
    // إلا إن كانت التذكرة ما زالت الأحدث.
    private readonly Typing unitTyping = new(200);
    partial void OnUnitQueryChanged(string value) => unitTyping.Run(LoadUnitsAsync);
    private Task LoadUnitsAsync() => LoadUnitsAsync(unitTyping.Now());

    /// <summary>يتجاهل نتيجة طلب قديم تجاوزته كتابة أحدث.</summary>
    private async Task LoadUnitsAsync(Typing.Ticket ticket)
    {
        if (From == null) return;
        try
        {
            var units = await shell.Api.GetAsync<List<StockUnitDto>>(
                $"api/stock/units?warehouseId={From.Id}&status=InStock&serial={Num.Q(UnitQuery)}");
            // A newer request has been issued since this one started, so its result is dropped.
            if (!ticket.Current) return;
            // Picks survive a reload only for units the new result still returns: if unit 7 was
            // picked and comes back, it stays picked; otherwise it is dropped.
            var keep = Available.Where(a => a.Picked).Select(a => a.U.Id).ToHashSet();
            Available.Clear();
            foreach (var u in units.OrderBy(u => u.ItemName))
                Available.Add(new PickUnit(u, this) { Picked = keep.Contains(u.Id) });
            Changed();
        }
        catch (ApiException ex) { Error = ex.Message; }
    }

    public void Changed()
    {
        OnPropertyChanged(nameof(PickedCount));
        OnPropertyChanged(nameof(PickedText));
    }

    [RelayCommand]
    private Task SendAsync() => RunAsync(async () =>
    {
        if (From == null || To == null) { Error = "اختر المخزنين."; return; }
        // Whatever is picked is posted, even an empty list; no count check happens on this side.
        var ids = Available.Where(a => a.Picked).Select(a => a.U.Id).ToList();
        var t = await shell.Api.PostAsync<TransferDto>("api/stock/transfers",
            new CreateTransferRequest { FromWarehouseId = From.Id, ToWarehouseId = To.Id, Note = Note, UnitIds = ids });
        Toast = $"أُرسل التحويل {t.No}: {t.Units} قطعة من {t.From} إلى {t.To}. القطع الآن «في الطريق».";
        Creating = false; Note = "";
        Available.Clear();
        // Switching to Sent makes the new transfer appear in the reloaded list before it is
        // opened.
        Filter = "Sent";
        await LoadAsync();
        await OpenAsync(t);
    });

    // ---------------------------------------------------------- استلام

    [RelayCommand]
    private void AddScan()
    {
        var s = Scan.Trim();
        if (s.Length == 0 || Detail == null) return;
        // الرقم يجب أن يكون ضمن قطع هذا التحويل
        if (!Detail.Lines.Any(l => string.Equals(l.Serial, s, StringComparison.OrdinalIgnoreCase)))
        {
            Error = $"الرقم {s} ليس ضمن هذا التحويل.";
            return;
        }
        // A serial already in the list with the same spelling is not added twice.
        if (!scanned.Contains(s)) scanned.Add(s);
        Error = null;
        Scan = "";
        OnPropertyChanged(nameof(ScanText));
    }

    [RelayCommand]
    private Task ReceiveAsync() => RunAsync(async () =>
    {
        var t = await shell.Api.PostAsync<TransferDto>(
            $"api/stock/transfers/{Detail!.Id}/receive",
            new ReceiveTransferRequest { Serials = scanned.ToList() });
        // Status "Received" means every unit arrived; otherwise the toast reports the partial
        // count.
        Toast = t.Status == "Received"
            ? $"استُلم التحويل {t.No} كاملاً ({t.Units} قطعة)."
            : $"استُلمت {t.ReceivedUnits} من {t.Units} قطعة. الباقي ما زال في الطريق.";
        scanned.Clear();
        Detail = null;
        await LoadAsync();
        await OpenAsync(t);
    });

    [RelayCommand]
    private Task CancelTransferAsync() => RunAsync(async () =>
    {
        await shell.Api.PostAsync<object>($"api/stock/transfers/{Detail!.Id}/cancel", null);
        // Detail is read before it is cleared below, so the toast names the right transfer and
        // sender.
        Toast = $"أُلغي التحويل {Detail.No} وعادت القطع إلى {Detail.From}.";
        Detail = null;
        await LoadAsync();
    });
}

/// <summary>قطعة يمكن اختيارها للتحويل.</summary>
public partial class PickUnit(StockUnitDto u, TransfersViewModel owner) : ObservableObject
{
    public StockUnitDto U { get; } = u;
    [ObservableProperty] private bool picked;
    /// <summary>
    /// Each toggle tells the owner, so PickedCount and PickedText update.
    /// </summary>
    partial void OnPickedChanged(bool value) => owner.Changed();
}
