/*
 * Drives the sale-order page. It loads setup data (shops, agreements, durations), lets the user
 * pick a customer and items into a cart, and asks the server for a priced preview whenever the
 * cart, shop, plan, down payment or duration changes. Edits mark the order dirty and, after a
 * short debounce, auto-save it as a draft, uploading any pending statement files after the order
 * itself. Auto-save, submit and discard all pass through a one-slot semaphore, so only one of them
 * talks to the server at a time. The computed properties derive their text and flags from Preview,
 * Plan and the cart, and Refresh raises a change for all of them at once.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Net.Http;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

public partial class SaleViewModel : ViewModelBase, ILeaveGuard
{
    private readonly ShellViewModel shell;
    /// <summary>
    /// Null until InitAsync fetches api/setup. FillAgreements and BuildDurations return early while
    /// it is null, and PlanTag then falls back to deduction day 30.
    /// </summary>
    private SetupBundle? setup;
    /// <summary>
    /// Replaced on every SchedulePreview call. Cancelling the previous source drops its pending
    /// preview, so only the last change inside the delay reaches the server.
    /// </summary>
    private CancellationTokenSource? previewDebounce;
    /// <summary>
    /// Also set when a draft is reopened. While it has a value, SaveDraftCoreAsync updates with PUT
    /// instead of creating with POST, and LoadOpenSalesAsync leaves this order out of the strip.
    /// </summary>
    private Guid? orderId;                       // set once the order is saved as a draft
    private string? orderNo;
    /// <summary>
    /// Also chooses Crumb and Title, stops AskOnLeave, and makes DiscardNowAsync return to the
    /// orders page.
    /// </summary>
    private readonly bool reopened;              // opened from «المسودات»
    /// <summary>
    /// One slot, so auto-save, submit and discard never overlap. IsSaving reads a CurrentCount of 0
    /// as a save in progress.
    /// </summary>
    private readonly SemaphoreSlim saveLock = new(1, 1);
    /// <summary>
    /// Same debounce pattern as previewDebounce, but with a 1200 ms delay before AutoSaveAsync
    /// runs.
    /// </summary>
    private CancellationTokenSource? autoDebounce;
    /// <summary>
    /// Set by MarkDirty and cleared at the start of each save attempt. It is set again on failure,
    /// so the next attempt retries the same changes.
    /// </summary>
    private bool dirty;
    /// <summary>
    /// Never reset once set. MarkDirty, CanAutoSave, KeepAsync and AskOnLeave then all treat the
    /// order as gone.
    /// </summary>
    private bool discarded;
    /// <summary>
    /// Keeps MarkDirty silent while InitAsync and LoadDraftAsync restore fields, so filling the
    /// form does not itself trigger a save.
    /// </summary>
    private bool loading = true;

    [ObservableProperty] private CustomerFile? customer;
    [ObservableProperty] private ShopDto? shop;
    [ObservableProperty] private AgreementOption? agreement;
    [ObservableProperty] private string? referral;
    [ObservableProperty] private LastSaleDto? lastSale;
    [ObservableProperty] private int selectedItem;
    [ObservableProperty] private OrderPreview? preview;
    [ObservableProperty] private OrderDto? created;
    [ObservableProperty] private string? toast;
    [ObservableProperty] private string? saveState;
    [ObservableProperty] private bool saveFailed;
    [ObservableProperty] private bool confirmingDiscard;
    [ObservableProperty] private string customerQuery = "";
    [ObservableProperty] private string itemQuery = "";
    /// <summary>
    /// Compared as the strings "Cash", "Ccp", "General" and "Agreement" by the Is* properties, with
    /// CCP as the default.
    /// </summary>
    [ObservableProperty] private string plan = "Ccp";
    [ObservableProperty] private string intermediaryFirstName = "";
    [ObservableProperty] private string intermediaryLastName = "";
    [ObservableProperty] private string intermediaryRelation = "";
    [ObservableProperty] private string downPayment = "";
    /// <summary>
    /// Only a starting value: InitAsync replaces it from the shop's duration list.
    /// </summary>
    [ObservableProperty] private int months = 12;

    public bool HasItemResults => ItemQuery.Trim().Length > 0 && ItemResults.Count > 0;

    /// <summary>
    /// Set by the view. While it is null, AddStatementAsync does nothing.
    /// </summary>
    public Func<Task<IReadOnlyList<PickedFile>>>? PickFiles { get; set; }

    public ObservableCollection<CustomerListItem> CustomerResults { get; } = new();
    public ObservableCollection<ItemHit> ItemResults { get; } = new();
    public ObservableCollection<CartLine> Cart { get; } = new();
    public ObservableCollection<DurationChip> Durations { get; } = new();
    public ObservableCollection<ShopDto> Shops { get; } = new();
    public ObservableCollection<AgreementOption> Agreements { get; } = new();
    public ObservableCollection<OrderDto> OpenSales { get; } = new();
    public List<string> Relations { get; } = new() { "قريب", "زميل في العمل", "جار", "صديق", "عميل قديم" };
    public ObservableCollection<StatementFile> Statement { get; } = new();

    /// <summary>
    /// Each search runs with a ticket from its Typing instance. A search whose ticket is no longer
    /// current discards its results, so a slow earlier reply cannot overwrite a newer one.
    /// </summary>
    private readonly Typing customerTyping = new(200);
    private readonly Typing itemTyping = new(200);

    /// <summary>
    /// InitAsync is started without being awaited, so the collections and fields fill in as the
    /// requests return. When both ids are given, draftId wins.
    /// </summary>
    public SaleViewModel(ShellViewModel shell, Guid? customerId = null, Guid? draftId = null)
    {
        this.shell = shell;
        reopened = draftId.HasValue;
        InitAsync(customerId, draftId);
    }

    public bool IsDraft => orderId.HasValue;
    public string Crumb => reopened ? "الطلبات والفواتير ‹ المسودات" : "الطلبات والفواتير ‹ طلب بيع جديد";
    public string Title => reopened ? "مسودة طلب بيع " + orderNo : "طلب بيع جديد";

    public bool IsCash => Plan == "Cash";
    public bool IsInstallment => !IsCash;
    public bool IsCcp => Plan == "Ccp";
    public bool IsGeneral => Plan == "General";
    public bool IsAgreement => Plan == "Agreement";
    public bool NoAgreements => IsAgreement && Agreements.Count == 0;
    public string AgreementNote => Shop is not null ? "المتاحة في " + Shop.Name + " فقط" : "";
    public bool IsDirect => Referral == "Direct";
    public bool IsIntermediary => Referral == "Intermediary";

    public bool HasLastSale => LastSale is not null;
    public string LastSaleText
    {
        get
        {
            var s = LastSale;
            if (s is null) return "";
            // A sale with Months 0 ends with the cash wording instead of a duration.
            return $"آخر عملية بيع بتاريخ {Fmt.Date(s.Date)} (قبل {s.DaysAgo} يوماً) · فاتورة {s.InvoiceNo} · {s.Description}"
                + (s.Months > 0 ? " · " + Fmt.Months(s.Months) : " · نقداً");
        }
    }

    /// <summary>
    /// Only installment plans with a positive proposed discount count. When true, Monthly and
    /// Financed show the after-discount figures.
    /// </summary>
    public bool HasDiscount => IsInstallment && Preview is { } p && p.ProposedDiscount > 0;
    public string Discount => Preview is not null ? "− " + Fmt.Money(Preview.ProposedDiscount) : "";
    public string DiscountNote => Preview is not null
        ? $"{Preview.DiscountPct:0.##}% من الدفعة الأولى · يُحسب تلقائياً ولا يُعدَّل هنا · بانتظار موافقة الإدارة"
        : "";
    public string IfRejected => Preview is not null
        ? "إن رفضت الإدارة التخفيض: " + Fmt.Money(Preview.Financed) + " · قسط " + Fmt.Money(Preview.Monthly)
        : "";

    public string UnitPriceHeader => IsCash ? "سعر الوحدة · نقداً" : "سعر الوحدة · " + Fmt.Months(Months);
    public string CartFooter => Preview is not null
        ? (IsCash ? "أسعار البيع نقداً" : "أسعار " + Fmt.Months(Months)) + (Shop is null ? "" : " · تسعيرة " + Shop.Name)
        : "";
    public string CartCount => $"المجموع · {Cart.Sum(c => c.Quantity)} قطع";
    public bool HasOpenSales => OpenSales.Count > 0;

    /// <summary>
    /// &amp;&amp; binds tighter than ||: cash always passes, any other plan needs a preview, and
    /// the Agreement plan also needs a chosen agreement.
    /// </summary>
    public bool OkType => IsCash || Preview is not null && (!IsAgreement || Agreement is not null);
    public bool OkCustomerItems => HasCustomer && HasCart;
    /// <summary>
    /// Cash skips referral entirely. Intermediary needs all three trimmed fields to be non-empty.
    /// </summary>
    public bool OkReferral => IsCash || IsDirect
        || IsIntermediary && IntermediaryFirstName.Trim().Length > 0 && IntermediaryLastName.Trim().Length > 0 && IntermediaryRelation.Trim().Length > 0;
    public bool OkStatement => !StatementRequired || HasStatement;

    public bool HasSaveState => SaveState is not null && !IsDone;
    public string SaveIcon => SaveFailed ? "triangle-alert" : IsSaving ? "refresh-cw" : "circle-check";
    private bool IsSaving => saveLock.CurrentCount == 0;
    public bool CanChangeCustomer => !IsDraft;
    /// <summary>
    /// The shop cannot change for users limited to their own shop, or once a draft exists, because
    /// the draft is stored against that shop.
    /// </summary>
    public bool ShopFixed => ShopLocked || IsDraft;
    public string DraftNote => "يُحفظ الطلب تلقائياً كمسودة أثناء العمل، وتجده في «الطلبات والاعتماد ← المسودات».";

    /// <summary>
    /// Only CCP requires a statement. A null Shop also counts as requiring one, since null is not
    /// equal to true.
    /// </summary>
    public bool StatementRequired => IsCcp && Shop?.AllowOrderWithoutStatement != true;
    public bool ShowStatementCard => IsCcp;
    public bool HasStatement => Statement.Count > 0;
    public bool NoStatement => !HasStatement;
    public string StatementTitle => StatementRequired
        ? "كشف الحساب البريدي لآخر 3 أشهر *"
        : "كشف الحساب البريدي لآخر 3 أشهر (اختياري لهذا المحل)";
    /// <summary>
    /// Uses a separate noun form for one file, two files and three or more.
    /// </summary>
    public string StatementState => HasStatement
        ? $"{Statement.Count} {(Statement.Count == 1 ? "ملف" : Statement.Count == 2 ? "ملفان" : "ملفات")}"
        : StatementRequired ? "مطلوب للإرسال" : "غير مرفق";
    public string StatementStatus => HasStatement ? "ok" : StatementRequired ? "late" : "grey";

    /// <summary>
    /// CanSend adds the plan, referral and statement rules to CanSave. SendHint reports the first
    /// of these that fails, in that order.
    /// </summary>
    public bool CanSave => HasCustomer && HasPreview && !IsBusy;
    public bool CanSend => CanSave && OkType && OkReferral && OkStatement;
    public string SendHint
    {
        get
        {
            if (!HasCustomer || !HasPreview) return "اختر العميل والأصناف والمدة.";
            if (!OkType) return "اختر الاتفاقية.";
            if (!OkReferral) return "حدّد كيف جاء العميل: مباشر، أو عن طريق وسيط مع اسمه ولقبه وصفته.";
            if (StatementRequired && !HasStatement)
                return "لا يُرسل الطلب للاعتماد قبل إرفاق كشف الحساب البريدي. الطلب محفوظ كمسودة، فأكمله متى توفر الكشف.";
            return "يُرسل الطلب لمدير المحل للاعتماد، وتُحجز البضاعة حتى إصدار الفاتورة.";
        }
    }
    /// <summary>
    /// True only when the basics are present but a later rule blocks sending, so the hint is shown
    /// only at that stage.
    /// </summary>
    public bool SendBlocked => HasCustomer && HasPreview && !CanSend;

    public bool HasCustomer => Customer is not null;
    public bool HasCart => Cart.Count > 0;
    public bool HasPreview => Preview is not null;
    public bool IsDone => Created is not null;
    /// <summary>
    /// Offered only for a pending order with no proposed discount, because a discount still awaits
    /// management's decision.
    /// </summary>
    public bool CanApproveNow => Created?.Status == "Pending" && shell.Api.Can("orders.approve") && Created.ProposedDiscount <= 0;
    /// <summary>
    /// Users without scope.all_shops who belong to a shop are fixed to it.
    /// </summary>
    public bool ShopLocked => !shell.Api.Can("scope.all_shops") && shell.User.ShopId.HasValue;
    /// <summary>
    /// Example: no customer gives 1 even if the cart has items; a customer with an empty cart gives
    /// 2; a customer with items gives 3.
    /// </summary>
    public int Step => !HasCustomer ? 1 : HasCart ? 3 : 2;

    public string CustomerInitials => Customer is not null ? Fmt.Initials(Customer.FullName) : "";
    public string CustomerMeta
    {
        get
        {
            if (Customer is null) return "";
            var postal = Customer.PostalAccountName;
            // Missing parts are dropped before joining, so no empty separators appear.
            var parts = new[] { Customer.AccountNo, Customer.EmployerName, postal != null ? "اقتطاع عبر " + postal : null };
            return string.Join(" · ", parts.Where(x => x != null));
        }
    }
    public string CustomerBalance => Customer is not null ? "رصيد قائم " + Fmt.Money(Customer.Balance) : "";

    /// <summary>
    /// Cash shows the full total as the amount paid. Installments show the monthly figure, after
    /// discount when HasDiscount.
    /// </summary>
    public string Monthly => Preview is null ? "—"
        : IsCash ? Fmt.Amount(Preview.Total)
        : Fmt.Amount(HasDiscount ? Preview.MonthlyAfterDiscount : Preview.Monthly);
    public string MonthlyTitle => IsCash ? "المبلغ المدفوع نقداً" : "القسط الشهري · " + Fmt.Months(Months);
    public string MonthlyNote => Preview is null ? "" : IsCash ? "DA" : $"DA × {Preview.Months}";

    /// <summary>
    /// Any unrecognised plan value falls into the CCP wording.
    /// </summary>
    public string PlanTag => Plan switch
    {
        "Cash" => "بيع نقدي",
        "General" => "تقسيط عام · يدفع في المحل",
        "Agreement" => Agreement is { } a ? "اتفاقية " + a.Name : "اتفاقية",
        _ => $"تقسيط CCP · اقتطاع يوم {setup?.Sale.DeductionDay ?? 30}",
    };

    public string FirstDue
    {
        get
        {
            if (Preview is null) return "";
            var postal = Customer?.PostalAccountName;
            return "أول استحقاق " + Fmt.Date(Preview.FirstDueDate) + (postal != null ? " · اقتطاع عبر حساب " + postal : "");
        }
    }
    public string Total => Preview is not null ? Fmt.Money(Preview.Total) : "—";
    public string TotalLabel => Preview is not null ? "سعر الأصناف (" + Fmt.Months(Preview.Months) + ")" : "سعر الأصناف";
    public string Down => Preview is not null ? Fmt.Money(Preview.DownPayment) : "—";
    public string Tax => Preview is not null ? Fmt.Money(Preview.Tax) : "—";
    public string Financed => Preview is not null ? Fmt.Money(HasDiscount ? Preview.FinancedAfterDiscount : Preview.Financed) : "—";

    /// <summary>
    /// Sequence numbers are padded to two digits: 3 becomes "03".
    /// </summary>
    public List<string> ScheduleChips => Preview?.Schedule.Select(s => s.Seq.ToString("00")).ToList() ?? new List<string>();
    public string ScheduleFrom => Preview?.Schedule.FirstOrDefault() is { } s ? Fmt.Date(s.DueDate).Substring(3) : "";
    public string ScheduleTo => Preview?.Schedule.LastOrDefault() is { } s ? Fmt.Date(s.DueDate).Substring(3) : "";

    public string DoneText => Created is null ? ""
        : Created.Status == "Approved"
            ? "تم اعتماد الطلب " + Created.No + " وإصدار الفاتورة " + Created.InvoiceNo
            : "تم حفظ الطلب " + Created.No + " وإرساله لمدير المحل للاعتماد";

    // ---------------------------------------------------------- loading

    private async Task InitAsync(Guid? customerId, Guid? draftId)
    {
        // Order matters here. Shops must be filled before Shop is chosen, Shop before
        // FillAgreements filters by it, and Months before BuildDurations marks the selected chip.
        // Setting Shop fires OnShopChanged, whose MarkDirty is ignored while loading.
        await RunAsync(async () =>
        {
            setup = await shell.Api.GetAsync<SetupBundle>("api/setup");
            foreach (var s in setup.Shops)
                Shops.Add(s);
            // Prefers the user's own shop, else the first one. It stays null when setup has no
            // shops.
            Shop = Shops.FirstOrDefault(s => s.Id == shell.User.ShopId) ?? Shops.FirstOrDefault();
            FillAgreements();
            // Takes 12 when offered, else the first duration, or 0 when the list is empty.
            Months = setup.Sale.Durations.Contains(12) ? 12 : setup.Sale.Durations.FirstOrDefault();
            BuildDurations();
            if (draftId is { } draft)
                await LoadDraftAsync(await shell.Api.GetAsync<OrderDto>($"api/orders/{draft}"));
            else if (customerId is { } cid)
                Customer = await shell.Api.GetAsync<CustomerFile>($"api/customers/{cid}");
            // Fire and forget: LoadOpenSalesAsync swallows its own ApiException. It runs once the
            // draft's id is known, so the strip leaves out the draft being edited.
            _ = LoadOpenSalesAsync();
            // Runs the initial search with a fresh current ticket and whatever the item query
            // holds, priced for the chosen shop and duration.
            await SearchItemsAsync(itemTyping.Now());
            // On success, loading is cleared only after the draft and its fields are restored.
            loading = false;
            Refresh();
        });
        // Also after a failed load, so the edits made next are still saved.
        loading = false;
    }

    /// <summary>
    /// Ids come first so later saves update this draft. Plan is set before the agreement, because
    /// OnPlanChanged clears Agreement for other plans. The agreement is then looked up in the list
    /// refiltered for the draft's shop.
    /// </summary>
    private async Task LoadDraftAsync(OrderDto o)
    {
        orderId = o.Id;
        orderNo = o.No;
        Customer = await shell.Api.GetAsync<CustomerFile>($"api/customers/{o.CustomerAccountId}");
        // Keeps the current shop when the draft's shop is not among the loaded ones.
        Shop = Shops.FirstOrDefault(s => s.Id == o.ShopId) ?? Shop;
        Plan = o.Plan;
        FillAgreements();
        Agreement = Agreements.FirstOrDefault(a => a.Id == o.AgreementId);
        Referral = o.Referral;
        IntermediaryFirstName = o.IntermediaryFirstName ?? "";
        IntermediaryLastName = o.IntermediaryLastName ?? "";
        IntermediaryRelation = o.IntermediaryRelation ?? "";
        // Formatted with the invariant culture so Request parses it back the same way. For example
        // 1500.5 becomes "1500.5", and 0 becomes an empty field.
        DownPayment = o.DownPayment == 0 ? "" : o.DownPayment.ToString("0.##", CultureInfo.InvariantCulture);
        Months = o.Months;
        Cart.Clear();
        foreach (var l in o.Lines)
        {
            // Each line's item is looked up again by a name search in the draft's shop. A line
            // whose id is not in the results is left out of the cart.
            var items = await shell.Api.GetAsync<List<ItemDto>>($"api/items?shopId={o.ShopId}&q={Uri.EscapeDataString(l.ItemName)}");
            var item = items.FirstOrDefault(i => i.Id == l.ItemId);
            if (item is not null)
                Cart.Add(new CartLine(item, this) { Quantity = l.Quantity, Serial = l.Serial ?? "" });
        }
        ShowStatement(o);
        SchedulePreview();
    }

    /// <summary>
    /// Server documents replace the list, while files still waiting for upload are carried over and
    /// placed after them.
    /// </summary>
    private void ShowStatement(OrderDto o)
    {
        var pending = Statement.Where(f => f.Pending is not null).ToList();
        Statement.Clear();
        foreach (var doc in o.Statement)
            Statement.Add(new StatementFile(this, doc, null));
        foreach (var f in pending)
            Statement.Add(f);
    }

    /// <summary>
    /// An empty property name tells bindings that every property may have changed.
    /// </summary>
    private void Refresh() => OnPropertyChanged(string.Empty);

    /// <summary>
    /// Agreements with an empty shop list apply to every shop. The previous selection survives only
    /// if it is still offered; otherwise Agreement becomes null.
    /// </summary>
    private void FillAgreements()
    {
        if (setup is null) return;
        var keep = Agreement?.Id;
        Agreements.Clear();
        foreach (var a in setup.Agreements.Where(a => a.ShopIds.Count == 0 || Shop is not null && a.ShopIds.Contains(Shop.Id)))
            Agreements.Add(a);
        Agreement = Agreements.FirstOrDefault(a => a.Id == keep);
    }

    /// <summary>
    /// Each chip shows the preview's total for that duration, or a dash when there is no preview.
    /// The chip matching Months is marked selected.
    /// </summary>
    private void BuildDurations()
    {
        Durations.Clear();
        if (setup is null) return;
        foreach (var m in setup.Sale.Durations)
        {
            var price = Preview?.TotalsByMonths.FirstOrDefault(x => x.Months == m);
            Durations.Add(new DurationChip(m, price is null ? "—" : Fmt.Money(price.Price), m == Months));
        }
    }

    /// <summary>
    /// Shows at most the five newest drafts other than this one.
    /// </summary>
    private async Task LoadOpenSalesAsync()
    {
        try
        {
            var drafts = await shell.Api.GetAsync<List<OrderDto>>("api/orders?status=Draft");
            OpenSales.Clear();
            foreach (var d in drafts.Where(d => d.Id != orderId).OrderByDescending(d => d.CreatedAt).Take(5))
                OpenSales.Add(d);
            OnPropertyChanged(nameof(HasOpenSales));
        }
        catch (ApiException) { }
    }

    // ---------------------------------------------------------- commands

    [RelayCommand] private void SetPlan(string plan) => Plan = plan;
    [RelayCommand] private void SetReferral(string r) => Referral = r;
    [RelayCommand] private void PickRelation(string r) => IntermediaryRelation = r;

    /// <summary>
    /// Saves the current draft before opening the other one on top of the page stack.
    /// </summary>
    [RelayCommand]
    private async Task SwitchToAsync(OrderDto draft)
    {
        await KeepAsync();
        shell.Push(new SaleViewModel(shell, null, draft.Id));
    }

    [RelayCommand]
    private async Task SaveAndNewAsync()
    {
        if (Customer is not null && Cart.Count > 0)
            await KeepAsync();
        shell.Navigate("sale");
    }

    /// <summary>
    /// An ApiException clears the last-sale line instead of reporting an error.
    /// </summary>
    private async Task LoadLastSaleAsync(Guid customerId)
    {
        try
        {
            LastSale = await shell.Api.GetAsync<LastSaleDto>($"api/orders/last-sale?customerId={customerId}");
        }
        catch (ApiException)
        {
            LastSale = null;
        }
        Refresh();
    }

    /// <summary>
    /// Queries shorter than two characters clear the results without calling the server. At most
    /// six customers are fetched.
    /// </summary>
    private async Task SearchCustomersAsync(Typing.Ticket ticket)
    {
        if (CustomerQuery.Trim().Length < 2)
        {
            CustomerResults.Clear();
            return;
        }
        try
        {
            var page = await shell.Api.GetAsync<PagedResult<CustomerListItem>>("api/customers?pageSize=6&q=" + Uri.EscapeDataString(CustomerQuery.Trim()));
            if (!ticket.Current) return;
            CustomerResults.Clear();
            foreach (var c in page.Items)
                CustomerResults.Add(c);
        }
        catch (ApiException ex)
        {
            Error = ex.Message;
        }
    }

    /// <summary>
    /// Months is sent as 0 for cash, matching Request. Up to 30 hits are kept, each priced by
    /// PriceFor, and the keyboard selection resets to the first.
    /// </summary>
    private async Task SearchItemsAsync(Typing.Ticket ticket)
    {
        try
        {
            var items = await shell.Api.GetAsync<List<ItemDto>>(
                $"api/items?shopId={Shop?.Id}&months={(IsCash ? 0 : Months)}&q={Uri.EscapeDataString(ItemQuery.Trim())}");
            if (!ticket.Current) return;
            ItemResults.Clear();
            foreach (var i in items.Take(30))
                ItemResults.Add(new ItemHit(i, PriceFor(i)));
            SelectedItem = 0;
            OnPropertyChanged(nameof(HasItemResults));
        }
        catch (ApiException ex)
        {
            Error = ex.Message;
        }
    }

    /// <summary>
    /// The list entry is only a summary, so the full customer file is fetched before it is set.
    /// </summary>
    [RelayCommand]
    private Task PickCustomerAsync(CustomerListItem c) => RunAsync(async () =>
    {
        Customer = await shell.Api.GetAsync<CustomerFile>($"api/customers/{c.Id}");
        CustomerResults.Clear();
        CustomerQuery = "";
        Refresh();
    });

    [RelayCommand]
    private void ClearCustomer()
    {
        // Matches CanChangeCustomer: a saved draft keeps its customer.
        if (IsDraft) return;
        Customer = null;
        Refresh();
    }

    [RelayCommand]
    private void AddItem(ItemDto item)
    {
        // Adding an item already in the cart raises that line's quantity instead of adding a
        // second line.
        var line = Cart.FirstOrDefault(c => c.Item.Id == item.Id);
        if (line is not null)
            line.Quantity++;
        else
            Cart.Add(new CartLine(item, this));
        SchedulePreview();
        MarkDirty();
        Refresh();
    }

    /// <summary>
    /// Called from CartLine. Removing a line changes the totals, so the preview is rerun and a save
    /// is scheduled.
    /// </summary>
    public void RemoveLine(CartLine line)
    {
        Cart.Remove(line);
        SchedulePreview();
        MarkDirty();
        Refresh();
    }

    /// <summary>
    /// Called from CartLine when a line is edited.
    /// </summary>
    public void LineChanged()
    {
        SchedulePreview();
        MarkDirty();
    }

    [RelayCommand]
    private void PickMonths(DurationChip chip)
    {
        // Months is set before BuildDurations so the new chip shows as selected. OnMonthsChanged
        // only marks dirty, so the preview is scheduled here.
        Months = chip.Months;
        BuildDurations();
        SchedulePreview();
    }

    /// <summary>
    /// Cash uses CashPrice, with a dash for 0. Otherwise it looks up the price for the current
    /// Months; an item with prices only for 6 and 24 shows a dash at 12.
    /// </summary>
    public string PriceFor(ItemDto i)
    {
        if (IsCash)
            return i.CashPrice > 0 ? Fmt.Money(i.CashPrice) : "—";
        var price = i.Prices.FirstOrDefault(x => x.Months == Months);
        return price is null ? "—" : Fmt.Money(price.Price);
    }

    public void MoveSelection(int delta)
    {
        if (ItemResults.Count == 0) return;
        // Clamped to the list: with 5 results and selection 4, +1 stays at 4; with selection 0, −1
        // stays at 0.
        SelectedItem = Math.Max(0, Math.Min(ItemResults.Count - 1, SelectedItem + delta));
    }

    public void AddSelected()
    {
        if (SelectedItem >= 0 && SelectedItem < ItemResults.Count)
        {
            AddItem(ItemResults[SelectedItem].Item);
            // Clearing the query closes the results through OnItemQueryChanged.
            ItemQuery = "";
        }
    }

    [RelayCommand]
    private void AddHit(ItemHit hit)
    {
        AddItem(hit.Item);
        ItemQuery = "";
    }

    public void CloseResults() => ItemQuery = "";

    // ---------------------------------------------------------- preview

    private void SchedulePreview()
    {
        // Cancelling the previous source stops its delay, so a burst of changes produces a single
        // preview request.
        previewDebounce?.Cancel();
        previewDebounce = new CancellationTokenSource();
        var token = previewDebounce.Token;
        // OnlyOnRanToCompletion skips the preview when the delay was cancelled. The continuation
        // runs on the captured UI context, so PreviewAsync updates bound collections on that
        // thread.
        _ = Task.Delay(200, token).ContinueWith(_ => PreviewAsync(), token,
            TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// Cash forces months and down payment to 0 and drops the referral. An unparseable down payment
    /// becomes 0, intermediary fields are sent only for an intermediary, blank serials become null,
    /// and a missing customer or shop becomes Guid.Empty.
    /// </summary>
    private CreateOrderRequest Request() => new()
    {
        CustomerAccountId = Customer?.Id ?? Guid.Empty,
        ShopId = Shop?.Id ?? Guid.Empty,
        Months = IsCash ? 0 : Months,
        DownPayment = IsCash ? 0 : decimal.TryParse(DownPayment, NumberStyles.Number, CultureInfo.InvariantCulture, out var down) ? down : 0,
        Plan = Plan,
        AgreementId = IsAgreement ? Agreement?.Id : null,
        Referral = IsCash ? null : Referral,
        IntermediaryFirstName = IsIntermediary ? IntermediaryFirstName.Trim() : null,
        IntermediaryLastName = IsIntermediary ? IntermediaryLastName.Trim() : null,
        IntermediaryRelation = IsIntermediary ? IntermediaryRelation.Trim() : null,
        Lines = Cart.Select(c => new OrderLineRequest
        {
            ItemId = c.Item.Id,
            Quantity = c.Quantity,
            Serial = string.IsNullOrWhiteSpace(c.Serial) ? null : c.Serial.Trim(),
        }).ToList(),
    };

    /// <summary>
    /// With an empty cart or no shop there is nothing to price, so the preview and the duration
    /// prices are cleared.
    /// </summary>
    private async Task PreviewAsync()
    {
        if (Cart.Count == 0 || Shop is null)
        {
            Preview = null;
            BuildDurations();
            Refresh();
            return;
        }
        Error = null;
        try
        {
            Preview = await shell.Api.PostAsync<OrderPreview>("api/orders/preview", Request());
            BuildDurations();
            foreach (var line in Cart)
                line.Refresh();
        }
        catch (ApiException ex)
        {
            // No price for this duration: fall back to 12 months when the shop offers it.
            if (ex.Code == "no_price" && !IsCash && Months != 12 && (setup?.Sale.Durations.Contains(12) ?? false))
            {
                // Setting Months fires OnMonthsChanged, which marks dirty. The retry cannot loop,
                // because at 12 months this branch is skipped.
                Months = 12;
                await PreviewAsync();
                return;
            }
            Preview = null;
            Error = ex.Message;
        }
        // CanAutoSave needs a preview, so an edit made while the preview was missing would never
        // have been saved. A fresh preview re-arms the save.
        if (dirty && Preview is not null)
            MarkDirty();
        Refresh();
    }

    // ---------------------------------------------------------- statement

    [RelayCommand]
    private Task DropStatement(IReadOnlyList<PickedFile> files) => AddStatementFilesAsync(files);

    [RelayCommand]
    private async Task AddStatementAsync()
    {
        if (PickFiles is null) return;
        var files = await PickFiles();
        await AddStatementFilesAsync(files);
    }

    /// <summary>
    /// Files are listed at once as pending. They are uploaded right away only when an auto-save is
    /// possible; otherwise they wait for the next save.
    /// </summary>
    public async Task AddStatementFilesAsync(IReadOnlyList<PickedFile> files)
    {
        if (files.Count == 0) return;
        foreach (var f in files)
            Statement.Add(new StatementFile(this, null, f));
        Refresh();
        if (CanAutoSave)
        {
            // Forces AutoSaveAsync past its nothing-changed check.
            dirty = true;
            await AutoSaveAsync();
        }
        else
        {
            Toast = "أُضيف الكشف، ويُرفع تلقائياً بعد اختيار العميل والأصناف.";
        }
        Refresh();
    }

    /// <summary>
    /// A file not yet uploaded is simply removed from the list. An uploaded one is removed on the
    /// server, and the list is rebuilt from the returned order while pending files are kept.
    /// </summary>
    public async Task RemoveStatementAsync(StatementFile f)
    {
        if (f.Doc is null)
        {
            Statement.Remove(f);
            Refresh();
            return;
        }
        await RunAsync(async () =>
        {
            var o = await shell.Api.PostAsync<OrderDto>($"api/orders/{orderId}/statement/{f.Doc.Id}/remove", null);
            ShowStatement(o);
            Toast = "حُذف «" + f.Name + "» من الطلب";
        });
        Refresh();
    }

    /// <summary>
    /// Pending files are opened from memory; uploaded ones are downloaded from the customer's
    /// documents.
    /// </summary>
    public Task OpenStatementAsync(StatementFile f) => RunAsync(async () =>
    {
        var bytes = f.Pending?.Content
            ?? await shell.Api.GetBytesAsync($"api/customers/{Customer!.Id}/documents/{f.Doc!.Id}/file");
        var dir = Path.Combine(Path.GetTempPath(), "MelroLix-Docs");
        Directory.CreateDirectory(dir);
        // A unique name keeps the original extension of a known document type so the shell opens the right application.
        var path = Path.Combine(dir, $"{Guid.NewGuid():N}{TempFiles.ViewerExtension(f.Name)}");
        File.WriteAllBytes(path, bytes);
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    });

    // ---------------------------------------------------------- saving

    private bool Ready()
    {
        // Checked before CanSend so the more basic message wins.
        if (Customer is null)
        {
            Error = "اختر العميل.";
            return false;
        }
        if (Cart.Count == 0)
        {
            Error = "أضف صنفاً واحداً على الأقل.";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Creates or updates the order as a draft, then uploads pending statement files one at a time.
    /// Each upload response replaces order, so the final ShowStatement reflects every uploaded
    /// document.
    /// </summary>
    private async Task<OrderDto> SaveDraftCoreAsync()
    {
        var request = Request();
        request.Draft = true;
        var order = orderId is { } id
            ? await shell.Api.PutAsync<OrderDto>($"api/orders/{id}", request)
            : await shell.Api.PostAsync<OrderDto>("api/orders", request);
        orderId = order.Id;
        orderNo = order.No;

        var pending = Statement.Where(f => f.Pending is not null).ToList();
        for (var i = 0; i < pending.Count; i++)
        {
            SaveState = pending.Count > 1
                ? $"جارٍ رفع كشف الحساب ({i + 1} من {pending.Count})…"
                : "جارٍ رفع كشف الحساب…";
            OnPropertyChanged(nameof(HasSaveState));
            var (name, bytes) = ImagePrep.Fit(pending[i].Pending!.Name, pending[i].Pending!.Content);
            order = await shell.Api.PostFormAsync<OrderDto>($"api/orders/{order.Id}/statement",
                () => new MultipartFormDataContent { { new ByteArrayContent(bytes), "file", name } });
            // Removed after its own upload, so a failure partway leaves only the files not yet
            // uploaded as pending for the retry.
            Statement.Remove(pending[i]);
        }
        ShowStatement(order);
        return order;
    }

    /// <summary>
    /// Requires a customer, items and a preview, and nothing is saved once the order is done or
    /// discarded.
    /// </summary>
    private bool CanAutoSave => Customer is not null && Cart.Count > 0 && Preview is not null && !IsDone && !discarded;

    private void MarkDirty()
    {
        // Ignored while loading, after completion and after discard, so none of these can start a
        // save.
        if (loading || IsDone || discarded) return;
        dirty = true;
        autoDebounce?.Cancel();
        autoDebounce = new CancellationTokenSource();
        var token = autoDebounce.Token;
        _ = Task.Delay(1200, token).ContinueWith(_ => AutoSaveAsync(), token,
            TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// When nothing changed, it returns true if a draft already exists or nothing is saveable yet;
    /// a saveable order never saved returns false.
    /// </summary>
    private async Task<bool> AutoSaveAsync()
    {
        // Cancels a pending debounce, since this save already covers those edits.
        autoDebounce?.Cancel();
        await saveLock.WaitAsync();
        try
        {
            if (!dirty && Statement.All(f => f.Pending is null))
                return orderId.HasValue || !CanAutoSave;
            if (!CanAutoSave) return false;
            // Cleared before the await, so edits made during the save mark the order dirty again
            // and get saved next time.
            dirty = false;
            SaveFailed = false;
            SaveState = "جارٍ الحفظ…";
            Refresh();
            await SaveDraftCoreAsync();
            SaveState = $"محفوظ كمسودة {orderNo} · {DateTime.Now:HH:mm}";
            return true;
        }
        catch (ApiException ex)
        {
            dirty = true;
            SaveFailed = true;
            SaveState = "لم يُحفظ: " + ex.Message;
            return false;
        }
        catch (Exception)
        {
            dirty = true;
            SaveFailed = true;
            SaveState = "لم يُحفظ بعد: تحقق من الاتصال، ويُعاد الحفظ مع التعديل التالي.";
            return false;
        }
        finally
        {
            saveLock.Release();
            // Runs after every attempt, so a statement notice from AddStatementFilesAsync
            // disappears once a save has been tried.
            Toast = null;
            Refresh();
        }
    }

    /// <summary>
    /// Whether leaving the sale page should ask about the draft: once it has been
    /// saved, or once a customer and items are chosen. A reopened draft keeps
    /// saving into itself, so it never asks.
    /// </summary>
    public bool AskOnLeave => !reopened && !IsDone && !discarded
        && (orderId.HasValue || Customer is not null && Cart.Count > 0);

    /// <summary>Keeps the draft as it stands, creating it if nothing has been saved yet.</summary>
    public async Task<bool> KeepAsync()
    {
        // A completed or discarded order needs nothing kept, so leaving may proceed.
        if (IsDone || discarded) return true;
        // The debounce may be pending with unsaved edits; don't wait for it.
        return await AutoSaveAsync();
    }

    /// <summary>Deletes the draft; a no-op when nothing was saved.</summary>
    public async Task DiscardAsync()
    {
        // Set before taking the lock so no new auto-save starts. Waiting on the lock lets a save
        // already in flight finish first, so its order id is deleted too.
        discarded = true;
        autoDebounce?.Cancel();
        await saveLock.WaitAsync();
        try
        {
            if (orderId is { } id)
                await shell.Api.PostAsync<object>($"api/orders/{id}/delete", null);
        }
        catch { /* nothing to delete or no network: treat as discarded locally */ }
        finally { saveLock.Release(); }
    }

    [RelayCommand]
    private async Task SubmitAsync()
    {
        // Ready sets the error for a missing customer or empty cart; any other failing rule shows
        // SendHint.
        if (!Ready()) return;
        if (!CanSend)
        {
            Error = SendHint;
            return;
        }
        // A pending auto-save is cancelled and the lock is held so no draft save runs alongside
        // the submit.
        autoDebounce?.Cancel();
        await saveLock.WaitAsync();
        try
        {
            await SubmitCoreAsync();
        }
        finally
        {
            saveLock.Release();
        }
        Refresh();
    }

    private Task SubmitCoreAsync() => RunAsync(async () =>
    {
        // With no saved draft and no statement files, one POST creates the order without the draft
        // flag. Otherwise the draft is saved first, uploading its files, and then submitted by id.
        if (orderId is null && Statement.Count == 0)
        {
            Created = await shell.Api.PostAsync<OrderDto>("api/orders", Request());
        }
        else
        {
            var draft = await SaveDraftCoreAsync();
            Created = await shell.Api.PostAsync<OrderDto>($"api/orders/{draft.Id}/submit", null);
        }
        Toast = null;
        SaveState = null;
        // Created is now set, so IsDone stops later auto-saves; clearing dirty keeps that state
        // consistent.
        dirty = false;
    });

    [RelayCommand] private void AskDiscard() => ConfirmingDiscard = true;
    [RelayCommand] private void CancelDiscard() => ConfirmingDiscard = false;

    [RelayCommand]
    private async Task DiscardNowAsync()
    {
        ConfirmingDiscard = false;
        await DiscardAsync();
        shell.Navigate(reopened ? "orders" : "sale");
    }

    /// <summary>
    /// Approves the order just sent, for a user holding <c>orders.approve</c>,
    /// when no discount awaits the management's decision.
    /// </summary>
    [RelayCommand]
    private async Task ApproveNowAsync()
    {
        await RunAsync(async () =>
        {
            // Created is non-null here because CanApproveNow requires it.
            await shell.Api.PostAsync<object>($"api/approvals/order/{Created!.Id}/approve", new DecisionRequest());
            // The response carries no invoice number; fetch the order.
            Created = await shell.Api.GetAsync<OrderDto>($"api/orders/{Created.Id}");
            Refresh();
        });
    }

    [RelayCommand] private void OpenCustomer() { if (Customer is not null) shell.OpenCustomer(Customer.Id, null); }
    [RelayCommand] private void NewOne() => shell.Navigate("sale");

    // ---------------------------------------------------------- property hooks

    partial void OnCustomerChanged(CustomerFile? value)
    {
        // A customer change is an edit to save. The last-sale line is cleared first so the
        // previous customer's sale is not shown while the new one loads.
        MarkDirty();
        LastSale = null;
        if (value is not null)
            _ = LoadLastSaleAsync(value.Id);
    }

    /// <summary>
    /// Both queries run through their Typing instances, so quick typing is coalesced and stale
    /// replies are ignored.
    /// </summary>
    partial void OnCustomerQueryChanged(string value) => customerTyping.Run(SearchCustomersAsync, false);

    partial void OnItemQueryChanged(string value) => itemTyping.Run(SearchItemsAsync, false);

    partial void OnShopChanged(ShopDto? value)
    {
        // Agreements and item prices depend on the shop, so the list is refiltered, the items are
        // searched again and the preview is rerun.
        FillAgreements();
        _ = SearchItemsAsync(itemTyping.Now());
        SchedulePreview();
        MarkDirty();
        Refresh();
    }

    partial void OnAgreementChanged(AgreementOption? value)
    {
        MarkDirty();
        Refresh();
    }

    partial void OnPlanChanged(string value)
    {
        // Leaving the Agreement plan clears the agreement. The preview is rerun because cash
        // changes the months and down payment sent.
        if (value != "Agreement")
            Agreement = null;
        SchedulePreview();
        MarkDirty();
        Refresh();
    }

    partial void OnReferralChanged(string? value)
    {
        MarkDirty();
        Refresh();
    }

    partial void OnIntermediaryFirstNameChanged(string value)
    {
        MarkDirty();
        Refresh();
    }

    partial void OnIntermediaryLastNameChanged(string value)
    {
        MarkDirty();
        Refresh();
    }

    partial void OnIntermediaryRelationChanged(string value)
    {
        MarkDirty();
        Refresh();
    }

    partial void OnDownPaymentChanged(string value)
    {
        // The down payment changes the financed amount, so the preview is rerun along with the
        // save.
        SchedulePreview();
        MarkDirty();
    }

    /// <summary>
    /// Only marks dirty. Callers that change Months, such as PickMonths and the fallback in
    /// PreviewAsync, handle the preview themselves.
    /// </summary>
    partial void OnMonthsChanged(int value) => MarkDirty();
}
