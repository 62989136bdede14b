/*
 * Holds the signed-in user's main window: it builds navigation groups filtered by permissions,
 * swaps the current Page and keeps a back stack for drilldown screens. Every page change is passed
 * as an action to Go. If the current page is an ILeaveGuard that asks on leave, the change is
 * handed to a leave prompt instead of running. A header quick search runs through quickTyping,
 * fetches up to five customer hits and drops replies that a newer keystroke has replaced. It also
 * switches company, refreshes the review badge, asks the server for print links and sale clips,
 * and owns an optional recorder agent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class ShellViewModel : ViewModelBase
{
    public MainWindowViewModel Main { get; }
    /// <summary>
    /// These read through Main on every access, so User always reflects Api.User; after a company
    /// switch, raising a change on User makes bindings re-read it.
    /// </summary>
    public ApiClient Api => Main.Api;
    public UserInfo User => Api.User;
    public string Initials => Fmt.Initials(User.FullName);
    public List<CompanyDto> Companies => User.Companies;

    /// <summary>
    /// Filled only by BuildNav, which adds a group only when at least one of its items passed its
    /// permission check.
    /// </summary>
    public List<NavGroup> Groups { get; } = new();
    /// <summary>
    /// Back stack for drilldowns. NavigateNow, OpenPurchases and Search clear it, so Back returns
    /// only within one chain of pushed screens.
    /// </summary>
    private readonly Stack<ViewModelBase> history = new();

    [ObservableProperty] private ViewModelBase page;
    /// <summary>
    /// Set when leaving a guarded page that asks first; the prompt receives the guard and the
    /// pending change.
    /// </summary>
    [ObservableProperty] private LeavePromptViewModel leavePrompt;
    [ObservableProperty] private string searchText = "";
    [ObservableProperty] private CompanyDto currentCompany;
    [ObservableProperty] private bool online = true;

    public PurchaseDesk PurchaseDesk { get; } = new();
    /// <summary>
    /// Kept as a field so RefreshReviewCount can update the badge on this same item after BuildNav
    /// has placed it in a group.
    /// </summary>
    private readonly NavItem reviewNav = new("review", "shield-check", "مراجعة ملفات العملاء", null);

    // Global search — typed, not navigated. The first letters of a name must be
    // enough to reach a file, so the box stays in the header across every screen.
    public ObservableCollection<QuickHit> QuickHits { get; } = new();
    [ObservableProperty] private bool quickOpen;
    [ObservableProperty] private int quickTotal;
    /// <summary>
    /// Runs QuickSearchAsync and passes it a ticket; CloseQuick cancels any pending run through it.
    /// </summary>
    private readonly Typing quickTyping = new(180);

    public ShellViewModel(MainWindowViewModel main)
    {
        Main = main;
        // Assigned to the backing field, so OnCurrentCompanyChanged does not fire during
        // construction; it stays null if no company matches User.CompanyId.
        currentCompany = User.Companies.FirstOrDefault(c => c.Id == User.CompanyId);
        // BuildNav must run before Navigate, because NavigateNow marks the active item through
        // AllItems. A user without dashboard.view starts on customers.
        BuildNav();
        Navigate(Api.Can("dashboard.view") ? "dash" : "cust");
        RefreshReviewCount();
        StartRecorderAgent();
    }

    // External camera audit agent; MELROLIX_NO_AGENT=1 turns it off.
    public RecorderAgent Recorder { get; private set; }
    private void StartRecorderAgent()
    {
        // Recorder stays null when the variable is "1", when the user has no shop, or when the
        // user has neither orders.create nor shops.setup. That is why SignOutAsync uses a
        // null-conditional call.
        if (Environment.GetEnvironmentVariable("MELROLIX_NO_AGENT") == "1") return;
        if (User.ShopId is not { } shopId || !(Api.Can("orders.create") || Api.Can("shops.setup"))) return;
        Recorder = new RecorderAgent(Api, shopId);
        Recorder.Start();
    }

    /// <summary>Asks for the camera clip of a printed sale. A clip that can't be
    /// asked for never blocks the print.</summary>
    public async Task SaleClipAsync(Guid customerId, Guid? invoiceId)
    {
        // With no shop on the user, no clip request is sent.
        if (User.ShopId is not { } shopId) return;
        try
        {
            await Api.PostAsync<object>("api/videos/sale", new SaleClipRequest
            {
                CustomerAccountId = customerId, ShopId = shopId,
                InvoiceId = invoiceId, PrintedAt = DateTimeOffset.UtcNow,
            });
        }
        catch { /* fail back — never block a printed invoice */ }
    }

    private void BuildNav()
    {
        Groups.Clear();
        // Drops null items, so an item denied by AC disappears; a group whose items are all denied
        // is not added at all.
        void G(string title, params NavItem?[] items)
        {
            var list = items.Where(i => i != null).Cast<NavItem>().ToList();
            if (list.Count > 0) Groups.Add(new NavGroup(title, list));
        }
        // Returns the item when the permission holds, otherwise null for G to drop.
        static NavItem? AC(bool ok, NavItem item) => ok ? item : null;

        G("الرئيسية", AC(Api.Can("dashboard.view"), new NavItem("dash", "layout-dashboard", "لوحة القيادة", null)));

        // The pricing item has no permission check, so this group always appears; the apps group
        // below is unconditional too.
        G("المبيعات",
            AC(Api.Can("customers.view"), new NavItem("cust", "users", "العملاء", null)),
            AC(Api.Can("customers.approve"), reviewNav),
            AC(Api.Can("orders.create"), new NavItem("sale", "plus", "بيع جديد", null)),
            AC(Api.Can("orders.create") || Api.Can("orders.approve"), new NavItem("orders", "file-text", "الطلبات والاعتماد", null)),
            AC(Api.Can("aftersale.request"), new NavItem("aftersale", "refresh-cw", "ما بعد البيع", null)),
            new NavItem("price", "tags", "التسعيرة", null));

        G("التحصيل",
            AC(Api.Can("deductions.manage"), new NavItem("rec", "file-spreadsheet", "الاقتطاع والمطابقة", null)),
            AC(Api.Can("vouchers.manage"), new NavItem("vch", "receipt", "سندات القبض والصرف", null)),
            AC(Api.Can("followup.manage"), new NavItem("late", "triangle-alert", "المتأخرات والمتابعة", null)),
            AC(Api.Can("settings.manage") || Api.Can("payments.create"), new NavItem("agr", AgreementsViewModel.NavIcon, "الاتفاقيات", null)));

        G("المخزون",
            AC(Api.Can("inventory.manage"), new NavItem("items", "package", "الأصناف والمخزون", null)),
            AC(Api.Can("inventory.manage"), new NavItem("trf", "arrow-left-right", "التحويلات", null)),
            AC(Api.Can("inventory.manage"), new NavItem("inv", "clipboard-list", "الجرد", null)),
            AC(Api.Can("purchases.manage"), new NavItem("purch", "inbox", "المشتريات والموردون", null)));

        G("المالية",
            AC(Api.Can("vouchers.manage"), new NavItem("cash", "wallet", "الصناديق", null)),
            AC(Api.Can("journals.manage"), new NavItem("jrnl", "book-open", "القيود والإقفال", null)));

        G("الموظفون",
            AC(Api.Can("employees.view"), new NavItem("att", "fingerprint", "الحضور والانصراف", null)),
            AC(Api.Can("employees.view") || Api.Can("advances.manage"), new NavItem("req", "inbox", "طلبات الموظفين", null)),
            AC((Api.Can("advances.manage") || Api.Can("requests.approve")) && !Api.IsSoon("advances"), new NavItem("advances", "hand-coins", "السلف والعُهد", null)),
            AC(Api.Can("performance.view"), new NavItem("perf", "activity", "النشاط والأداء", null)),
            AC(Api.Can("watch.prices"), new NavItem("watch", "eye", "مراقبة الأسعار", null)));

        // The label depends on shops.setup. Below, settings.manage users never see this item
        // tagged as coming soon, because NavigateNow sends them to shop settings instead.
        G("الإعدادات",
            AC(Api.Can("shops.setup") || Api.Can("settings.manage"),
                new NavItem("shops", "store", Api.Can("shops.setup") ? "المحلات والكاميرات" : "إعدادات المحلات", null)));

        G("التطبيقات",
            new NavItem("apps", "phone", "تطبيق الهاتف", null));

        // Not shipped yet — show them, but tag them as coming soon.
        foreach (var go in AllItems.Where(i => Api.IsSoon(i.Key)
            && !(i.Key == "shops" && Api.Can("settings.manage"))))
            go.Count = "قريباً";
    }
    /// <summary>
    /// Flattens only visible items, so the IsActive loops never touch hidden ones.
    /// </summary>
    private IEnumerable<NavItem> AllItems => Groups.SelectMany(g => g.Items);

    /// <summary>
    /// Fire-and-forget, and every error is swallowed. A count of zero sets the badge to null so it
    /// disappears; NotifyCount is raised explicitly after the value changes.
    /// </summary>
    public async void RefreshReviewCount()
    {
        if (!Api.Can("customers.approve")) return;
        try
        {
            var n = await Api.GetAsync<int>("api/customers/review/count");
            reviewNav.Count = n > 0 ? n.ToString() : null;
            reviewNav.NotifyCount();
        }
        catch { }
    }

    [RelayCommand]
    public void Navigate(string key)
    {
        Go(() => NavigateNow(key));
    }

    private void NavigateNow(string key)
    {
        // A top-level move marks one item active and drops the whole back stack.
        foreach (var i in AllItems) i.IsActive = i.Key == key;
        history.Clear();
        if (key == "shops")
        {
            // When shops is tagged soon or the user lacks shops.setup, a settings.manage user gets
            // shop settings. Otherwise control falls through, so a shops.setup user reaches
            // ShopsSetupViewModel unless the key is soon.
            if (Api.IsSoon("shops") || !Api.Can("shops.setup"))
            {
                if (Api.Can("settings.manage")) { Page = new ShopSettingsViewModel(this); return; }
            }
        }
        // Not shipped yet → say so here too.
        if (Api.IsSoon(key)) { Page = new PlaceholderViewModel(AllItems.FirstOrDefault(i => i.Key == key)?.Title ?? ""); return; }
        // Keys without a case, such as "price", get a placeholder titled from the nav item.
        // "leave" has a case but no nav item, so the loop above leaves nothing active.
        Page = key switch
        {
            "dash" => new DashboardViewModel(this),
            "cust" => new CustomersViewModel(this),
            "review" => new ReviewQueueViewModel(this),
            "sale" => new SaleViewModel(this),
            "orders" => new OrdersViewModel(this),
            "rec" => new ReconcileViewModel(this),
            "apps" => new MobileAppsViewModel(),
            "shops" => new ShopsSetupViewModel(this),
            "req" => new RequestsViewModel(this),
            "advances" => new AdvancesViewModel(this),
            "perf" => new TeamPerformanceViewModel(this),
            "watch" => new PriceWatchViewModel(this),
            "vch" => new VouchersViewModel(this),
            "aftersale" => new AfterSaleViewModel(this),
            "purch" => new PurchasesViewModel(this, "invoices"),
            "late" => new LateViewModel(this),
            "agr" => new AgreementsViewModel(this),
            "items" => new StockViewModel(this),
            "trf" => new TransfersViewModel(this),
            "inv" => new CountTasksViewModel(this),
            "cash" => new CashBoxesViewModel(this),
            "jrnl" => new JournalViewModel(this),
            "att" => new AttendanceViewModel(this),
            "leave" => new LeaveViewModel(this),
            _ => new PlaceholderViewModel(AllItems.FirstOrDefault(i => i.Key == key)?.Title ?? ""),
        };
    }

    /// <summary>Drilldown navigation — pushes child, back button returns.</summary>
    public void Push(ViewModelBase vm)
    {
        Go(() =>
        {
            // The page being left is stacked only if there is one, so the very first page is never
            // pushed.
            if (Page != null) history.Push(Page);
            Page = vm;
        });
    }

    /// <summary>Any move leaves the current screen — unsaved work asks first.</summary>
    private void Go(Action change)
    {
        // The change is held in the prompt rather than run; nothing moves until the prompt acts on
        // it.
        if (Page is ILeaveGuard { AskOnLeave: true } guard)
            LeavePrompt = new LeavePromptViewModel(this, guard, change);
        else
        {
            // A guarded page that does not ask gets KeepAsync started, not awaited, before the
            // change runs.
            if (Page is ILeaveGuard g) g.KeepAsync();
            change();
        }
    }
    public bool CanGoBack => history.Count > 0;
    [RelayCommand]
    public void Back()
    {
        // With an empty stack Back does nothing. The pop happens inside the change, so a held move
        // leaves the stack intact.
        if (history.Count > 0)
        {
            Go(() =>
            {
                Page = history.Pop();
            });
        }
    }

    /// <summary>Purchase-cycle shortcut — opens the desk on the requested tab.</summary>
    public void OpenPurchases(string tab)
    {
        Go(() =>
        {
            // Same shape as NavigateNow, but builds the purchases desk directly on the requested
            // tab.
            foreach (var i in AllItems) i.IsActive = i.Key == "purch";
            history.Clear();
            Page = new PurchasesViewModel(this, tab);
        });
    }

    /// <summary>
    /// These open as drilldowns, so Back returns to the screen they were opened from.
    /// </summary>
    public void OpenCustomer(Guid id, string? tab = null) => Push(new CustomerFileViewModel(this, id, tab));
    public void NewCustomer() => Push(new NewCustomerViewModel(this));

    public void OpenFollowUp(CustomerFile f, bool call)
    {
        // Highlights "late" in the menu, then pushes a follow-up view focused on this file's
        // account, contact and balances; call is passed through in the focus record.
        foreach (var i in AllItems) i.IsActive = i.Key == "late";
        Push(new LateViewModel(this, new LateFocus(f.Id, f.AccountNo, f.FullName, f.Phone, f.Overdue, f.Balance, call)));
    }
    public void OpenAfterSale(Guid customerId, Guid? invoiceId)
    {
        foreach (var i in AllItems) i.IsActive = i.Key == "aftersale";
        Push(new AfterSaleViewModel(this, customerId, invoiceId));
    }

    /// <summary>Asks the server for a print link and opens it in the browser,
    /// which prints the document.</summary>
    public async Task PrintAsync(string kind, Guid id, string? query = null)
    {
        // The server returns a URL that the shell opens in the default handler.
        try
        {
            var link = await Api.PostAsync<PrintLink>("api/print/link",
                new PrintLinkRequest { Kind = kind, Id = id, Query = query });
            // An ApiException shows the server's message on the current page; any other failure
            // shows a fixed message. Neither is rethrown.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(link.Url) { UseShellExecute = true });
        }
        catch (ApiException ex) { if (Page != null) Page.Error = ex.Message; }
        catch (Exception) { if (Page != null) Page.Error = "تعذّر فتح المتصفح للطباعة."; }
    }

    /// <summary>
    /// Unlike Navigate("sale"), this keeps the back stack and pushes the current page, so Back
    /// returns from the sale to that screen.
    /// </summary>
    public void NewSale(Guid customerId)
    {
        Go(() =>
        {
            foreach (var i in AllItems) i.IsActive = i.Key == "sale";
            if (Page != null) history.Push(Page);
            Page = new SaleViewModel(this, customerId);
        });
    }

    // ── Quick search ────────────────────────────
    public string QuickHeader
        => QuickTotal > QuickHits.Count
            ? $"أفضل {QuickHits.Count} من {Fmt.Count(QuickTotal)} نتيجة"
            : $"{QuickHits.Count} نتيجة";
    /// <summary>
    /// QuickHeader above shows "best N of total" only when the server total exceeds the hits: total
    /// 42 with 5 hits gives the long form, while 3 hits of 3 gives just the count.
    /// </summary>
    public string QuickAllText => $"كل نتائج «{SearchText.Trim()}» في قائمة العملاء";
    /// <summary>
    /// True only while the dropdown is open and empty, which is the no-results state.
    /// </summary>
    public bool QuickNone => QuickOpen && QuickHits.Count == 0;

    private async Task QuickSearchAsync(Typing.Ticket ticket)
    {
        // The term is captured before the await, so hits are built against the text that was
        // actually sent.
        var q = SearchText.Trim();
        try
        {
            // At most five hits are requested; the term is URL-escaped.
            var page = await Api.GetAsync<PagedResult<CustomerListItem>>(
                $"api/customers?pageSize=5&q={Uri.EscapeDataString(q)}");
            if (!ticket.Current) return;                    // a newer keystroke won
            QuickHits.Clear();
            foreach (var c in page.Items) QuickHits.Add(new QuickHit(c, q));
            QuickTotal = page.Total;
            // The first hit is preselected so Enter opens it right away.
            if (QuickHits.Count > 0) QuickHits[0].IsSelected = true;
            QuickOpen = true;
            // These properties are computed from the collection and SearchText, so their change is
            // raised by hand.
            foreach (var p in new[] { nameof(QuickHeader), nameof(QuickAllText), nameof(QuickNone) }) OnPropertyChanged(p);
        }
        catch (ApiException) { /* fail back: no dropdown, Enter still opens the list */ }
    }

    public void CloseQuick()
    {
        // Cancelling the pending run stops a late reply from reopening the list after it was
        // closed.
        quickTyping.Cancel();
        QuickOpen = false;
        QuickHits.Clear();
        OnPropertyChanged(nameof(QuickNone));
    }

    /// <summary>Arrow keys move the highlight — never the text caret.</summary>
    public void MoveQuick(int step)
    {
        if (!QuickOpen || QuickHits.Count == 0) return;
        // FindIndex returns -1 when nothing is selected, and the result is clamped without
        // wrapping. With 5 hits, index 4 plus 1 stays 4; -1 plus 1 gives 0.
        var i = QuickHits.ToList().FindIndex(h => h.IsSelected);
        var next = Math.Max(0, Math.Min(QuickHits.Count - 1, i + step));
        for (var k = 0; k < QuickHits.Count; k++) QuickHits[k].IsSelected = k == next;
    }

    public void OpenQuickSelected()
    {
        // Enter opens the highlighted hit when the list is open; otherwise it falls back to the
        // full customer search.
        if (QuickOpen && QuickHits.FirstOrDefault(h => h.IsSelected) is { } hit) { OpenQuick(hit); return; }
        Search();
    }

    [RelayCommand]
    private void OpenQuick(QuickHit h)
    {
        CloseQuick();
        // Clearing the text also fires OnSearchTextChanged, which closes the quick list again.
        SearchText = "";
        foreach (var i in AllItems) i.IsActive = i.Key == "cust";
        // The file opens as a drilldown, so the current page is kept on the back stack.
        OpenCustomer(h.C.Id);
    }

    [RelayCommand]
    public void Search()
    {
        // Blank text does nothing. The term is trimmed before CloseQuick clears the hits.
        if (string.IsNullOrWhiteSpace(SearchText)) return;
        var q = SearchText.Trim();
        CloseQuick();
        Go(() =>
        {
            foreach (var i in AllItems) i.IsActive = i.Key == "cust";
            history.Clear();
            Page = new CustomersViewModel(this, q);
        });
    }

    partial void OnSearchTextChanged(string value)
    {
        // Typed, not navigated: the list of hits opens the file, and Enter keeps
        // the old behavior (the full list with the term in it). A blank box or a
        // single letter closes the list.
        if (value.Trim().Length < 2)
        {
            CloseQuick();
            return;
        }
        // Only two or more non-blank characters start a lookup: "a" closes the list, "ab"
        // searches.
        quickTyping.Run(QuickSearchAsync);
    }

    // Multi-company chip in the header: switching the company reloads the
    // current screen under the new one.
    partial void OnCurrentCompanyChanged(CompanyDto? oldValue, CompanyDto? newValue)
    {
        // Ignores the initial set, a null selection, and picking the company the server already
        // has active.
        if (oldValue == null || newValue == null || newValue.Id == User.CompanyId) return;
        RunAsync(async () =>
        {
            await Api.SwitchCompanyAsync(newValue.Id);
            // Bindings read User through Api, so raising the change refreshes the header for the
            // new company.
            OnPropertyChanged(nameof(User));
            // The review badge counts the new company's files.
            RefreshReviewCount();
            // Reloads the active menu item under the new company, or the dashboard when none is
            // active; this also clears the back stack.
            Navigate(AllItems.FirstOrDefault(i => i.IsActive)?.Key ?? "dash");
        });
    }

    [RelayCommand]
    private Task SignOutAsync()
    {
        // Null when the agent was never started.
        Recorder?.Dispose();
        return Main.SignOutAsync();
    }
}
