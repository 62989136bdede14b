/*
 * Holds one open purchase invoice draft as a bindable view model. Header fields and line view
 * models feed the totals, the supplier balance preview, missing-serial warnings, tab display and
 * save-status text, all computed on read. Each header edit, and each line added or removed through
 * Add or Remove, goes through Touch: it counts the edit in Version, sets the save state, raises
 * change notifications for the derived properties and calls OnChange. From rebuilds a stored
 * purchase with Touch suppressed, then marks it saved. Request turns the current fields into the
 * save payload.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Media;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// مسودة فاتورة شراء واحدة مفتوحة.
/// التعديل يُحسب مباشرة (الرصيد بعد الحفظ، ما ينقص من الأرقام) دون انتظار الخادم.
/// </summary>
public partial class PurchaseDraft : ObservableObject
{
    /// <summary>
    /// A null Id makes StatusText show the "new" label instead of "draft". From copies the stored
    /// id.
    /// </summary>
    public Guid? Id { get; set; }                  // null = لم تُحفظ على الخادم بعد
    [ObservableProperty] private string? no;       // يصدره الخادم بعد أول حفظ

    [ObservableProperty] private SupplierDto? supplier;
    [ObservableProperty] private string supplierRef = "";
    [ObservableProperty] private DateTime? date = DateTime.Today;
    [ObservableProperty] private WarehouseDto? warehouse;
    [ObservableProperty] private string transport = "";
    [ObservableProperty] private string note = "";
    [ObservableProperty] private bool isCurrent;
    /// <summary>
    /// While set, Touch returns at once, so filling fields in From does not count edits or mark the
    /// draft dirty.
    /// </summary>
    private bool loading;

    public ObservableCollection<PurchaseLineVm> Lines { get; } = new();

    [ObservableProperty] private string state = ""; // "" مسودة محلية · dirty · saving · saved · error
    [ObservableProperty] private string? saveError;
    public bool Saving { get; set; }
    public bool Again { get; set; }                 // تغيّر أثناء الحفظ فيُعاد
    /// <summary>
    /// Only Touch raises this, by one for each edit not made during loading.
    /// </summary>
    public int Version { get; private set; }         // لتفادي فوات تعديل أثناء الحفظ (تسلسل الحالات)
    public DateTime? SavedAt { get; set; }
    public Typing Autosave { get; } = new(1500);
    public Action<PurchaseDraft>? OnChange { get; set; }

    /// <summary>تغيّر في المسودة (لا أثناء التحميل) — يعلّمها للحفظ.</summary>
    public void Touch()
    {
        if (loading) return;
        Version++;
        // A save in progress keeps "saving" so its status is not overwritten. Otherwise a draft
        // that passes MissingForSave becomes "dirty", and one that fails drops to "", where
        // SavedText shows the missing reason.
        if (State != "saving") State = CanSave ? "dirty" : "";
        Notify();
        OnChange?.Invoke(this);
    }

    partial void OnSupplierChanged(SupplierDto? value) => Touch();
    partial void OnSupplierRefChanged(string value) => Touch();
    partial void OnDateChanged(DateTime? value) => Touch();
    partial void OnWarehouseChanged(WarehouseDto? value) => Touch();
    partial void OnTransportChanged(string value) => Touch();
    partial void OnNoteChanged(string value) => Touch();
    /// <summary>
    /// Refreshes SavedText, SavedFg and TabDot whenever the state changes, including changes made
    /// outside Touch.
    /// </summary>
    partial void OnStateChanged(string value) => Notify();

    public void Notify()
    {
        // Renumbers lines from 1 so a removal closes the gap; removing the second of three lines
        // leaves indices 1 and 2.
        for (int i = 0; i < Lines.Count; i++) Lines[i].Index = i + 1;
        // Derived properties have no setters, so the UI refreshes them only if they are named
        // here. A new computed property must be added to this list.
        foreach (var p in new[] { nameof(GoodsText), nameof(TransportText), nameof(TotalAmount),
            nameof(ItemsText), nameof(PiecesText), nameof(BalanceAfterText), nameof(HasMissing),
            nameof(MissingText), nameof(TabTitle), nameof(TabSub), nameof(TabDot),
            nameof(SavedText), nameof(SavedFg), nameof(HasLines), nameof(IsEmpty),
            nameof(SupplierBalanceText), nameof(HasSupplier), nameof(StatusText) })
            OnPropertyChanged(p);
    }

    public bool CanSave => MissingForSave == null;

    // ---------- الحسابات ----------
    public decimal TransportValue => Num.Parse(Transport) ?? 0;
    /// <summary>
    /// Goods 1000 with transport "50" gives a Total of 1050. Transport text that Num.Parse rejects
    /// counts as 0.
    /// </summary>
    public decimal GoodsTotal => Lines.Sum(l => l.Value);
    public decimal Total => GoodsTotal + TransportValue;

    public string GoodsText => Fmt.Money(GoodsTotal);
    public string TransportText => Fmt.Money(TransportValue);
    public string TotalAmount => Fmt.Amount(Total);
    public string ItemsText => PWords.Items(Lines.Count);
    public string PiecesText => PWords.Pieces(Lines.Sum(l => l.Qty));
    /// <summary>الرصيد على المورد بعد إضافة هذه الفاتورة — يُحسب مباشرة (رصيد المورد + إجمالي الفاتورة).</summary>
    public string BalanceAfterText => Fmt.Money((Supplier?.Balance ?? 0) + Total);
    public bool HasSupplier => Supplier != null;
    /// <summary>
    /// The 0.001 threshold hides zero, negative and rounding-sized balances.
    /// </summary>
    public string SupplierBalanceText => Supplier is { Balance: > 0.001m } s ? $"عليك {Fmt.Money(s.Balance)}" : "";
    public bool HasLines => Lines.Count > 0;
    public bool IsEmpty => Lines.Count == 0;
    public string StatusText => Id != null ? "مسودة" : "جديدة";

    /// <summary>الأصناف التي ينقص سيريالها — لا تُستلم البضاعة حتى تكتمل.</summary>
    public bool HasMissing => Lines.Any(l => l.Missing > 0);
    public string MissingText
    {
        get
        {
            // Only the first incomplete line is named and the rest are counted. With three short
            // lines, where the first has 3 of 5 serials, the text reports 2 missing numbers, "(3
            // من 5)", and 2 other items.
            var bad = Lines.Where(l => l.Missing > 0).ToList();
            if (bad.Count == 0) return "";
            var first = bad[0];
            var rest = bad.Count > 1 ? $" وأرقام {bad.Count - 1} أصناف أخرى" : "";
            return $"ينقص {(first.Missing == 1 ? "رقم تسلسلي واحد" : $"{first.Missing} أرقام تسلسلية")} لـ«{first.Name}» " +
                $"({first.Serials.Count} من {first.Qty}){rest}. لا تُستلم البضاعة قبل اكتمال الأرقام.";
        }
    }

    // ---------- الشريط ----------
    public string TabTitle => Supplier?.Name ?? "بلا مورد بعد";
    public string TabSub => Lines.Count == 0 ? "فارغة" : PWords.Items(Lines.Count);
    /// <summary>
    /// The ok colour shows for a saved draft or an untouched blank one (no state, lines or
    /// supplier). Anything else gets the partial colour.
    /// </summary>
    public IBrush TabDot => State == "saved" ? PWords.OkBrush
        : State == "" && Lines.Count == 0 && Supplier == null ? PWords.OkBrush
        : PWords.PartBrush;

    // ---------- الحفظ التلقائي (الصامت) ----------
    /// <summary>سبب عدم الجاهزية للحفظ — تُشرح حالة الحفظ بالنص لا باللون.</summary>
    public string? MissingForSave
    {
        get
        {
            // Checks run in order (supplier, warehouse, lines, then the first line with cost ≤ 0),
            // and the first failure is reported. Null means saveable, which is what CanSave tests.
            if (Supplier == null) return "اختر المورد لتُحفظ الفاتورة تلقائياً.";
            if (Warehouse == null) return "اختر المخزن الذي يستلم.";
            if (Lines.Count == 0) return "أضف صنفاً لتُحفظ الفاتورة تلقائياً.";
            var noCost = Lines.FirstOrDefault(l => l.CostValue <= 0);
            return noCost != null ? $"أدخل سعر شراء «{noCost.Name}» لتُحفظ الفاتورة." : null;
        }
    }
    /// <summary>
    /// For the "" state this falls back to the reason from MissingForSave, or empty once it is
    /// saveable.
    /// </summary>
    public string SavedText => State switch
    {
        "saving" => "جارٍ الحفظ…",
        "saved" => $"حُفظت تلقائياً · {SavedAt:HH:mm}",
        "dirty" => "تغييرات لم تُحفظ بعد…",
        "error" => SaveError ?? "تعذّر الحفظ",
        _ => MissingForSave ?? ""
    };
    public IBrush SavedFg => State switch
    {
        "saved" => PWords.OkBrush, "error" => PWords.LateBrush, _ => PWords.MutedBrush
    };

    /// <summary>حمولة الحفظ — مسودة طالما لم يُختر «حفظ واستلام».</summary>
    public SavePurchaseRequest Request(bool receive) => new()
    {
        SupplierId = Supplier?.Id ?? Guid.Empty, SupplierRef = SupplierRef,
        Date = (Date ?? DateTime.Today).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
        WarehouseId = Warehouse?.Id ?? Guid.Empty, TransportCost = TransportValue, Note = Note,
        Receive = receive,
        Lines = Lines.Select(l => new PurchaseLineDto
        {
            ItemId = l.ItemId, Quantity = l.Qty, UnitCost = l.CostValue,
            Serials = l.Serials.ToList()
        }).ToList()
    };

    /// <summary>فتح مسودة محفوظة من السجل.</summary>
    public static PurchaseDraft From(PurchaseDto p, SupplierDto? supplier, WarehouseDto? warehouse)
    {
        // Set in the initializer, before any setter runs, so the generated change handlers reach
        // Touch and return without effect.
        var d = new PurchaseDraft { loading = true };
        d.Id = p.Id; d.No = p.No; d.Supplier = supplier;
        d.SupplierRef = p.SupplierRef ?? "";
        // A date string that does not match yyyy-MM-dd falls back to today.
        d.Date = DateTime.TryParseExact(p.Date, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var pd) ? pd : DateTime.Today;
        d.Warehouse = warehouse;
        // A transport cost of zero or less leaves the field empty.
        d.Transport = p.TransportCost > 0 ? PWords.Plain(p.TransportCost) : "";
        d.Note = p.Note ?? "";
        foreach (var l in p.Lines)
        {
            var line = new PurchaseLineVm(d, l.ItemId, l.ItemName, "", l.TracksSerial)
            { Qty = l.Quantity, Cost = PWords.Plain(l.UnitCost) };
            foreach (var s in l.Serials) line.Serials.Add(s);
            d.Lines.Add(line);
        }
        // Touch was suppressed during loading, so State, SavedAt and the Notify call must be set
        // here explicitly for the indices and derived values to be current.
        d.loading = false;
        d.State = "saved"; d.SavedAt = DateTime.Now;
        d.Notify();
        return d;
    }

    /// <summary>
    /// Lines is not observed by this class, so line changes must come through these methods to
    /// reach Touch.
    /// </summary>
    public void Add(PurchaseLineVm line) { Lines.Add(line); Touch(); }
    public void Remove(PurchaseLineVm line) { Lines.Remove(line); Touch(); }
}
