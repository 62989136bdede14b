/*
 * Drives the form for creating a cash voucher: a receipt, a payment, or a transfer between cash
 * boxes. Load must run first; it fills the boxes and the kind-prefixed category list from a cash
 * summary, then picks the default box and categories. Changing the kind, box, category or method
 * re-raises the computed flags that decide which inputs the view shows. Customer search runs as
 * the query text changes, and the supplier list loads the first time a supplier payment is chosen.
 * SaveAsync validates, posts one request, clears the per-voucher inputs and hands the created
 * voucher to the owning list.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// نموذج سند جديد — قبض أو صرف أو تحويل.
/// </summary>
public partial class VoucherFormViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    /// <summary>
    /// Receives each saved voucher through CreatedAsync once the post succeeds.
    /// </summary>
    private readonly VouchersViewModel owner;

    [ObservableProperty] private string kind = "Receipt";   // Receipt | Payment | Transfer
    [ObservableProperty] private CashBoxDto? box;
    [ObservableProperty] private CashBoxDto? toBox;
    [ObservableProperty] private string amount = "";
    [ObservableProperty] private string rate = "";
    [ObservableProperty] private string toAmount = "";
    [ObservableProperty] private string? category;
    [ObservableProperty] private string method = "Cash";
    [ObservableProperty] private string chequeNo = "";
    [ObservableProperty] private string? party = "";
    [ObservableProperty] private string description = "";

    // بحث عن عميل لقبض الأقساط، وبإزاء مورد لتسديد المشتريات
    [ObservableProperty] private string customerQuery = "";
    [ObservableProperty] private CustomerListItem? customer;
    [ObservableProperty] private SupplierDto? supplier;
    /// <summary>
    /// Entries are stored as "Kind:Name", for example "Payment:Rent". OnKindChanged filters these
    /// into Categories for the current kind.
    /// </summary>
    private List<string> allCategories = [];

    private readonly Typing typing = new(200);

    public VoucherFormViewModel(ShellViewModel shell, VouchersViewModel owner)
    {
        this.shell = shell;
        this.owner = owner;
    }

    public ObservableCollection<SupplierDto> Suppliers { get; } = new();

    /// <summary>
    /// نتائج البحث والصناديق والفئات — مجموعات تُعاد تعبئتها.
    /// </summary>
    public ObservableCollection<CashBoxDto> AllBoxes { get; } = new();
    public ObservableCollection<string> Categories { get; } = new();
    public ObservableCollection<CustomerListItem> CustomerResults { get; } = new();

    /// <summary>
    /// يعبئ الصناديق والفئات من ملخص الخزينة، ويختار صندوق فرع المستخدم افتراضياً.
    /// </summary>
    public void Load(CashSummary s)
    {
        AllBoxes.Clear();
        foreach (var b in s.Boxes) AllBoxes.Add(b);
        // The list is kept whole so that every later kind change can filter it again without
        // reloading.
        allCategories = s.Categories;
        // صندوق فرعه أولاً، وإلا أول صندوق نقدي
        Box = AllBoxes.FirstOrDefault(b => b.ShopName != null && b.ShopName == shell.User.ShopName)
            ?? AllBoxes.FirstOrDefault(b => b.Kind == "Cash");
        // OnKindChanged يعبئ الفئات لنوع السند الحالي — يُستدعى بعد اختيار الصندوق
        OnKindChanged(Kind);
    }

    public bool IsTransfer => Kind == "Transfer";
    public bool IsReceipt => Kind == "Receipt";

    /// <summary>
    /// يظهر سعر الصرف إن كان الصندوق بعملة غير الدينار.
    /// </summary>
    public bool NeedsRate => Box != null && Box.Currency != "DZD";
    public bool NeedsToAmount
        => IsTransfer && Box != null && ToBox != null && ToBox.Currency != Box.Currency;
    public bool IsCheque => Method == "Cheque";

    /// <summary>
    /// يظهر خانة العميل إن كان السند يخص عميلاً — التحصيل أو إرجاع السحب الزائد.
    /// </summary>
    public bool ForCustomer =>
        (IsReceipt && Category == "تحصيل قسط")
        || (Kind == "Payment" && Category == "إرجاع سحب زائد");

    /// <summary>
    /// خانة المورد تخص التسديد — وتفتح لمن يملك صلاحية إدارة المشتريات فقط،
    /// لأن قائمة الموردين نفسها تتطلب تلك الصلاحية.
    /// </summary>
    public bool ForSupplier => Kind == "Payment" && Category == "تسديد مورد" && shell.Api.Can("purchases.manage");
    public bool ForParty => !ForCustomer && !ForSupplier;
    /// <summary>
    /// Falls back to the dinar code while no box is chosen, so bindings never receive null.
    /// </summary>
    public string Currency => Box?.Currency ?? "DZD";
    public string BoxBalance => Box != null ? "الرصيد " + Fmt.Money(Box.Balance, Box.Currency) : "";

    public string Title => Kind switch
    {
        "Receipt" => "سند قبض جديد",
        "Payment" => "طلب سند صرف",
        _ => "تحويل بين الصناديق",
    };

    public string Hint => Kind switch
    {
        "Receipt" => "يُسجَّل فوراً. وإن كان تحصيل قسط يُوزَّع على أقساط العميل الأقدم استحقاقاً.",
        "Payment" => "يُرسل للمدير المالي للاعتماد، ولا يخرج المال من الصندوق قبل ذلك.",
        _ => "يُرسل للاعتماد. وبين عملتين أدخل المبلغ الواصل بعملة الصندوق الآخر.",
    };

    public string SaveText => Kind == "Receipt" ? "تسجيل السند" : "إرسال للاعتماد";

    private async Task LoadSuppliersAsync()
    {
        try
        {
            // Appends to Suppliers without clearing it. The caller only starts the load while the
            // list is empty.
            foreach (var s in await shell.Api.GetAsync<List<SupplierDto>>("api/suppliers")) Suppliers.Add(s);
        }
        catch (ApiException ex) { Error = ex.Message; }
    }

    [RelayCommand]
    private void SetMethod(string m) => Method = m;

    [RelayCommand]
    private void SetKind(string k) => Kind = k;

    // ----- بحث العميل -----

    private async Task SearchAsync(Typing.Ticket ticket)
    {
        // Queries shorter than two characters, once trimmed, clear the results and make no
        // request.
        if (CustomerQuery.Trim().Length < 2) { CustomerResults.Clear(); return; }
        try
        {
            var page = await shell.Api.GetAsync<PagedResult<CustomerListItem>>(
                "api/customers?pageSize=5&q=" + Num.Q(CustomerQuery));
            // A newer keystroke may have started another search while this one waited. Stale
            // results are dropped so they cannot overwrite fresher ones.
            if (!ticket.Current) return;
            CustomerResults.Clear();
            foreach (var c in page.Items) CustomerResults.Add(c);
        }
        catch (ApiException ex) { Error = ex.Message; }
    }

    [RelayCommand]
    private void PickCustomer(CustomerListItem c)
    {
        Customer = c;
        CustomerResults.Clear();
        CustomerQuery = "";
        // المتأخر جاهز كمبلغ السند
        if (string.IsNullOrEmpty(Amount) && c.Overdue > 0) Amount = c.Overdue.ToString("0", System.Globalization.CultureInfo.InvariantCulture);
    }

    [RelayCommand]
    private void ClearCustomer() => Customer = null;

    // ----- حفظ -----

    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        if (Box == null) { Error = "اختر الصندوق."; return; }
        var a = Num.Parse(Amount);
        // Also catches a null result from unparsable text, as well as zero and negative amounts.
        if (a is not > 0) { Error = "أدخل المبلغ."; return; }
        if (ForCustomer && Customer == null) { Error = "اختر العميل."; return; }
        if (ForSupplier && Supplier == null) { Error = "اختر المورد."; return; }

        // نُرسل الأسماء الإنكليزية للأنواع، والعربية للفئات
        var v = await shell.Api.PostAsync<VoucherDto>("api/finance/vouchers", new CreateVoucherRequest
        {
            Kind = Kind,
            CashBoxId = Box.Id,
            ToCashBoxId = IsTransfer ? ToBox?.Id : null,
            Amount = a.Value,
            Rate = NeedsRate ? Num.Parse(Rate) : null,
            ToAmount = NeedsToAmount ? Num.Parse(ToAmount) : null,
            Category = Category ?? "",
            Method = Method,
            ChequeNo = IsCheque ? ChequeNo : null,
            CustomerAccountId = ForCustomer ? Customer?.Id : null,
            SupplierId = ForSupplier ? Supplier?.Id : null,
            Party = string.IsNullOrWhiteSpace(Party) ? null : Party,
            Description = Description,
        });
        // Only the per-voucher inputs are cleared. Kind, box, category, method and the chosen
        // supplier stay, so the next voucher of the same type is quicker to enter.
        Party = Description = ChequeNo = ToAmount = Rate = Amount = "";
        Customer = null;
        await owner.CreatedAsync(v);
    });

    // عند تغيير النوع يلزم تحديث الفئات المتاحة وإظهار ما يخصّ النوع الجديد
    partial void OnKindChanged(string value)
    {
        Categories.Clear();
        // With value "Payment", the entry "Payment:Rent" passes the prefix test and is cut after 8
        // characters to "Rent".
        foreach (var c in allCategories
            .Where(c => c.StartsWith(value + ":"))
            .Select(c => c[(value.Length + 1)..]))
            Categories.Add(c);
        // Picks the first category for the new kind, or null if the kind has none. This also
        // re-runs the category handler.
        Category = Categories.FirstOrDefault();
        // The empty name tells bindings that every property changed, which refreshes Title, Hint,
        // SaveText and all the visibility flags at once.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// NeedsRate, Currency, BoxBalance and NeedsToAmount all depend on the box, so every binding is
    /// refreshed.
    /// </summary>
    partial void OnBoxChanged(CashBoxDto? value) => OnPropertyChanged(string.Empty);
    partial void OnToBoxChanged(CashBoxDto? value) => OnPropertyChanged(nameof(NeedsToAmount));
    partial void OnCategoryChanged(string? value)
    {
        OnPropertyChanged(nameof(ForCustomer));
        OnPropertyChanged(nameof(ForSupplier));
        OnPropertyChanged(nameof(ForParty));
        // قائمة الموردين تُحمّل كسولاً عند أول اختيار للتسديد
        if (ForSupplier && Suppliers.Count == 0) _ = LoadSuppliersAsync();
    }
    partial void OnMethodChanged(string value) => OnPropertyChanged(nameof(IsCheque));
    /// <summary>
    /// Each change hands SearchAsync to typing, which supplies the ticket SearchAsync uses to
    /// detect that a newer search has replaced it.
    /// </summary>
    partial void OnCustomerQueryChanged(string value) => typing.Run(SearchAsync, false);
}
