/*
 * Runs the purchase-invoice screen, where several draft invoices sit as tabs in a list held on the
 * shell's shared purchase desk, so the tabs outlive this view model. Each draft reports edits
 * through its OnChange callback, which debounces an autosave through SaveAsync whenever the draft
 * can be saved. SaveAsync serialises saves per draft with the Saving and Again flags, and uses the
 * draft's Version to tell whether edits arrived while a request was in flight. Closing, receiving
 * or cancelling a draft removes its tab through Drop, which always leaves at least one tab open.
 * Supplier and item lookups use debounced searches whose tickets drop stale responses, and picked
 * items become invoice lines on the current draft.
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

/// <summary>
/// شاشة فاتورة الشراء. تبويبات الأدراج هنا هي أوراق الشاشة نفسها:
/// تُفتح كدرج جديد، وتُغلق فعلاً عند إلغاء الفاتورة أو استلامها، لا كأنها تتوارى.
/// تبديل التبويب لا يُنهي أي فاتورة، وأي فاتورة تُفتح تنتقل هنا بآخر حفظ لها.
/// </summary>
public partial class PurchaseInvoiceViewModel : ViewModelBase, ILeaveGuard
{
    private readonly ShellViewModel shell;

    /// <summary>حالة الشاشة المشتركة المحفوظة في الواجهة الرئيسية.</summary>
    private PurchaseDesk Desk => shell.PurchaseDesk;

    /// <summary>
    /// Tabs live on the desk rather than here, so a new view model over the same shell sees the
    /// same open drafts.
    /// </summary>
    public ObservableCollection<PurchaseDraft> Tabs => Desk.Tabs;
    public ObservableCollection<WarehouseDto> Warehouses { get; } = new();

    [ObservableProperty] private PurchaseDraft? current;

    /// <summary>عدد المسودات المحفوظة.</summary>
    [ObservableProperty] private int draftsCount;

    /// <summary>رسالة تأكيد بعد الحفظ أو الاستلام أو الإلغاء.</summary>
    [ObservableProperty] private string? toast;

    /// <summary>مسودة غير مكتملة بانتظار قرار إغلاق التبويب.</summary>
    [ObservableProperty] private PurchaseDraft? closing;

    public bool HasClosing => Closing is not null;

    partial void OnClosingChanged(PurchaseDraft? value) => OnPropertyChanged(nameof(HasClosing));

    // ── المورد ───────────────────────────────────────────────────────────────
    [ObservableProperty] private bool supplierOpen;
    [ObservableProperty] private string supplierQuery = "";
    public ObservableCollection<SupplierDto> SupplierHits { get; } = new();
    private readonly Typing supplierTyping = new(200);

    // ── البحث عن صنف ────────────────────────────────────────────────────────
    [ObservableProperty] private string itemQuery = "";
    [ObservableProperty] private bool resultsOpen;
    [ObservableProperty] private int itemsTotal;
    public ObservableCollection<ItemHitRow> ItemHits { get; } = new();
    [ObservableProperty] private ItemHitRow? selectedHit;
    private readonly Typing itemTyping = new(200);
    private string searched = "";

    [ObservableProperty] private QuickItemViewModel? quickItem;
    [ObservableProperty] private SupplierFormViewModel? supplierForm;

    /// <summary>تركيز مربع البحث عن الأصناف. يجهّزه عرض الشاشة.</summary>
    public Action? FocusItemSearch { get; set; }

    public PurchaseInvoiceViewModel(ShellViewModel shell, Guid? openId = null, bool fresh = false,
                                    SupplierDto? supplier = null)
    {
        this.shell = shell;
        // Reattaches the change callback to tabs created by an earlier view model, so their edits
        // trigger autosave through this instance.
        foreach (var t in Tabs) t.OnChange = OnDraftChanged;
        // Started without awaiting; failures inside RunAsync are handled there, and the drafts
        // count loads only after that finishes.
        _ = InitAsync(openId, fresh, supplier);
    }

    public string NewTabHint => "Ctrl T";

    private async Task InitAsync(Guid? openId, bool fresh, SupplierDto? supplier)
    {
        await RunAsync(async () =>
        {
            // Warehouses are fetched once per desk and then reused when the screen is opened
            // again.
            if (Desk.Warehouses.Count == 0)
                Desk.Warehouses.AddRange(await shell.Api.GetAsync<List<WarehouseDto>>("api/purchases/warehouses"));
            foreach (var w in Desk.Warehouses) Warehouses.Add(w);

            // لا يُفتح المفتوح مرتين: يُمسك تبويبه أينما كان.
            if (openId is { } id)
            {
                var open = Tabs.FirstOrDefault(t => t.Id == id);
                if (open is null)
                {
                    var full = await shell.Api.GetAsync<PurchaseDto>($"api/purchases/{id}");
                    // Only drafts are editable; a received invoice leaves open as null and no tab
                    // is added or selected for it.
                    if (full.Status != "Draft") Error = "هذه الفاتورة مستلمة ولا تُعدَّل.";
                    else
                    {
                        var s = await SupplierAsync(full.SupplierId, full.SupplierName);
                        var wh = Desk.Warehouses.FirstOrDefault(w => w.Id == full.WarehouseId);
                        open = PurchaseDraft.From(full, s, wh);
                        open.OnChange = OnDraftChanged;
                        Tabs.Add(open);
                    }
                }
                if (open is not null) Select(open);
            }

            // A fresh request always adds a tab, even when drafts are already open; an empty desk
            // gets one so Current is never null after this.
            if (fresh || Tabs.Count == 0) NewTab();
            // A supplier passed in fills only a current draft that has none, so it never replaces
            // a chosen supplier.
            if (supplier is { } sp && Current is { Supplier: null } c) c.Supplier = sp;

            // «فاتورة شراء جديدة» من الواجهة تفتح درجاً جديداً فعلاً لا تطلب مجاورة الدرج الجاري.
            Select(Current ?? Desk.Current ?? Tabs[0]);
        });
        await LoadDraftsCountAsync();
    }

    private async Task LoadDraftsCountAsync()
    {
        try
        {
            // Failures are ignored because the count is only informative and must not block the
            // screen.
            DraftsCount = (await shell.Api.GetAsync<PurchaseSummary>("api/purchases/summary")).Drafts;
        }
        catch (ApiException) { }
    }

    private async Task<SupplierDto?> SupplierAsync(Guid id, string name)
    {
        try
        {
            // Looks the supplier up by name and matches it by Id; if it is missing or the call
            // fails, a minimal record built from the invoice's own Id and name is used instead.
            return (await shell.Api.GetAsync<List<SupplierDto>>($"api/suppliers?q={Num.Q(name)}"))
                   .FirstOrDefault(s => s.Id == id) ?? new SupplierDto { Id = id, Name = name };
        }
        catch (ApiException) { return new SupplierDto { Id = id, Name = name }; }
    }

    // ── التبويبات ────────────────────────────────────────────────────────────
    private void Select(PurchaseDraft d)
    {
        // Exactly one tab is flagged current; the desk remembers it so reopening the screen
        // returns to the same tab.
        foreach (var t in Tabs) t.IsCurrent = ReferenceEquals(t, d);
        Current = d;
        Desk.Current = d;
        // Popups belong to the tab being left, so the supplier list and item results close on
        // every switch.
        SupplierOpen = false;
        CloseResults();
    }

    [RelayCommand]
    private void SelectTab(PurchaseDraft d)
    {
        Select(d);
    }

    [RelayCommand]
    public void NewTab()
    {
        var d = new PurchaseDraft { OnChange = OnDraftChanged };
        // Prefers a warehouse whose shop name matches the user's shop, but only when the user has
        // a shop; otherwise it takes the first warehouse, or null if there are none.
        d.Warehouse = Desk.Warehouses.FirstOrDefault(w => shell.User.ShopId is not null && w.ShopName == shell.User.ShopName)
                      ?? Desk.Warehouses.FirstOrDefault();
        d.State = ""; // فارغ: لا حفظ قبل أن يُدخَل شيء.
        Tabs.Add(d);
        Select(d);
        FocusItemSearch?.Invoke();
    }

    [RelayCommand]
    public void NextTab()
    {
        if (Tabs.Count < 2 || Current is null) return;
        // Wraps around: with three tabs and the third current, (2 + 1) % 3 = 0 selects the first.
        Select(Tabs[(Tabs.IndexOf(Current) + 1) % Tabs.Count]);
    }

    // ── إغلاق التبويب ────────────────────────────────────────────────────────
    [RelayCommand]
    private async Task CloseTabAsync(PurchaseDraft d)
    {
        // Cancels the pending autosave first so it cannot start a save on a tab that is being
        // closed.
        d.Autosave.Cancel();
        // تُحفظ غير المحفوظة ثم يُغلق التبويب.
        if (d.State is "dirty" or "error" && d.CanSave)
        {
            // A failed save returns null and the tab stays open, so unsaved edits are not lost.
            if (await SaveAsync(d, false, quiet: false) is null) return;
        }
        else if (!d.CanSave && (d.Lines.Count > 0 || d.Supplier is not null) && d.Id is null)
        {
            // A draft that was never saved, cannot be saved yet and has content is held for
            // confirmation; CloseAnyway or KeepOpen then settles it.
            Closing = d;           // يطلب تأكيداً قبل أن يضيع ما كُتب
            return;
        }
        Drop(d);
    }

    [RelayCommand]
    private void CloseAnyway()
    {
        if (Closing is { } d) Drop(d);
        Closing = null;
    }

    [RelayCommand]
    private void KeepOpen()
    {
        if (Closing is { } d) Select(d);
        Closing = null;
    }

    private void Drop(PurchaseDraft d)
    {
        int i = Tabs.IndexOf(d);
        Tabs.Remove(d);
        // The screen never shows zero tabs; removing the last one opens a new empty draft.
        if (Tabs.Count == 0) { NewTab(); return; }
        // Keeps the position: removing index 2 of three tabs leaves two, and Math.Min(2, 1)
        // selects the new last tab.
        if (ReferenceEquals(Current, d)) Select(Tabs[Math.Min(i, Tabs.Count - 1)]);
    }

    // ── الحفظ ────────────────────────────────────────────────────────────────
    private void OnDraftChanged(PurchaseDraft d)
    {
        // Drafts that do not meet the save rules yet cancel any queued autosave instead of sending
        // an invalid request.
        if (d.CanSave) d.Autosave.Run(_ => SaveAsync(d, false, quiet: true));
        else d.Autosave.Cancel();
    }

    private async Task<PurchaseDto?> SaveAsync(PurchaseDraft d, bool receive, bool quiet)
    {
        // A regular save that overlaps a running one only sets Again and returns null, and the
        // finally block replays it. A receive instead polls every 50 ms until the running save
        // ends, so it always sends its own request.
        if (d.Saving) { if (!receive) { d.Again = true; return null; } while (d.Saving) await Task.Delay(50); }
        d.Saving = true;
        d.State = "saving";
        // The version is captured before the request; comparing it afterwards shows whether the
        // user edited during the round trip.
        int v = d.Version;
        try
        {
            var request = d.Request(receive);
            // Drafts with an Id are updated in place; the first save creates the draft and gives
            // it its Id and number.
            var dto = d.Id is { } id
                ? await shell.Api.PutAsync<PurchaseDto>($"api/purchases/{id}", request)
                : await shell.Api.PostAsync<PurchaseDto>("api/purchases", request);
            bool first = d.Id is null;
            d.Id = dto.Id;
            d.No = dto.No;
            d.SavedAt = DateTime.Now;
            d.SaveError = null;
            // Version 5 at send and 6 at reply marks the draft dirty again, so the next change or
            // leave check still saves it.
            d.State = d.Version == v ? "saved" : "dirty"; // تغيّر أثناء الطلب
            // Only a draft's first save changes the server's draft total; a receive reloads the
            // count in ReceiveAsync after the tab is dropped.
            if (first && !receive) _ = LoadDraftsCountAsync();
            return dto;
        }
        catch (ApiException e)
        {
            d.SaveError = e.Message;
            d.State = "error";
            // Autosaves are quiet: the failure shows only on the draft's own state and message,
            // not as a screen error.
            if (!quiet) Error = e.Message;
            return null;
        }
        finally
        {
            d.Saving = false;
            // A save requested during this one runs now through the normal autosave path, with the
            // draft's latest content.
            if (d.Again) { d.Again = false; OnDraftChanged(d); }
        }
    }

    [RelayCommand]
    private async Task SaveDraftAsync()
    {
        var d = Current;
        if (d is null) return;
        string? miss = d.MissingForSave;
        // Validation happens here so a manual save reports the missing field instead of sending a
        // request that would fail.
        if (miss is not null) { Error = miss; return; }
        d.Autosave.Cancel();
        Error = null;
        var dto = await SaveAsync(d, false, quiet: false);
        if (dto is not null) Toast = $"حُفظت المسودة {dto.No}. لا يدخل شيء إلى المخزن قبل الاستلام.";
    }

    [RelayCommand]
    private async Task ReceiveAsync()
    {
        var d = Current;
        if (d is null) return;
        string? miss = d.MissingForSave;
        if (miss is not null) { Error = miss; return; }
        // Receiving has stricter rules than saving: a draft with any missing line data is stopped
        // and the reason is shown.
        if (d.HasMissing) { Error = d.MissingText; return; }
        d.Autosave.Cancel();
        Error = null;
        IsBusy = true;
        try
        {
            // Receive goes through the same save path with receive set, so the final edits and the
            // receipt travel in one request.
            var dto = await SaveAsync(d, true, quiet: false);
            if (dto is null) return;
            Toast = $"استُلمت {dto.No}: دخلت {PWords.Pieces(dto.Units)} إلى {dto.Warehouse}، وسُجّل {Fmt.Money(dto.Total)} ديناً للمورد {dto.SupplierName}.";
            Drop(d);
            await LoadDraftsCountAsync();
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task CancelDraftAsync()
    {
        // Only a draft already stored on the server can be cancelled; a never-saved tab has no Id
        // and nothing happens.
        if (Current is not { Id: { } id } d) return;
        await RunAsync(async () =>
        {
            d.Autosave.Cancel();
            await shell.Api.PostAsync<object>($"api/purchases/{id}/cancel");
            Toast = $"أُلغيت المسودة {d.No}.";
            Drop(d);
            await LoadDraftsCountAsync();
        });
    }

    [RelayCommand]
    private async Task PrintAsync()
    {
        var d = Current;
        if (d is null) return;
        // Unsaved or failed drafts that can be saved are saved first so the printout matches what
        // is on screen; a new empty draft with state "" is included.
        if (d.State is "dirty" or "error" or "" && d.CanSave)
            await SaveAsync(d, false, quiet: false);
        if (d.Id is { } id) await shell.PrintAsync("purchase", id);
        else Error = d.MissingForSave ?? "احفظ الفاتورة أولاً.";
    }

    [RelayCommand]
    private void AllDrafts()
    {
        shell.OpenPurchases("drafts");
    }

    [RelayCommand]
    private void BackToList()
    {
        if (shell.CanGoBack) shell.Back();
        else shell.OpenPurchases("invoices");
    }

    /// <summary>
    /// Leaving with a draft changed since its last save asks through the leave prompt; saved drafts stay on the server.
    /// </summary>
    public bool AskOnLeave => Tabs.Any(t => t.State == "dirty");
    /// <summary>
    /// Saves every dirty draft that passes the save rules before leaving, one after another; the
    /// result is always true whether or not the saves succeed.
    /// </summary>
    public async Task<bool> KeepAsync()
    {
        foreach (var d in Tabs.Where(t => t.State == "dirty" && t.CanSave).ToList())
        {
            d.Autosave.Cancel();
            await SaveAsync(d, false, quiet: true);
        }
        return true;
    }

    /// <summary>Leaves without saving: the pending autosaves are dropped.</summary>
    public Task DiscardAsync()
    {
        foreach (var d in Tabs) d.Autosave.Cancel();
        return Task.CompletedTask;
    }

    // ── المورد ───────────────────────────────────────────────────────────────
    [RelayCommand]
    private void ToggleSupplier()
    {
        SupplierOpen = !SupplierOpen;
        // Opening the list clears the query and starts a search right away, so suppliers appear
        // before anything is typed.
        if (SupplierOpen) { SupplierQuery = ""; supplierTyping.Run(SearchSuppliersAsync, first: true); }
    }

    partial void OnSupplierQueryChanged(string value) => supplierTyping.Run(SearchSuppliersAsync);

    private async Task SearchSuppliersAsync(Typing.Ticket ticket)
    {
        try
        {
            var all = await shell.Api.GetAsync<List<SupplierDto>>($"api/suppliers?q={Num.Q(SupplierQuery)}");
            // A response for a query that has since been replaced is dropped, so a slow older
            // reply cannot overwrite newer hits.
            if (!ticket.Current) return;
            SupplierHits.Clear();
            // Only the first seven matches are shown.
            foreach (var s in all.Take(7)) SupplierHits.Add(s);
        }
        catch (ApiException e) { Error = e.Message; }
    }

    [RelayCommand]
    private void PickSupplier(SupplierDto s)
    {
        if (Current is not null) Current.Supplier = s;
        SupplierOpen = false;
        FocusItemSearch?.Invoke();
    }

    [RelayCommand]
    private void NewSupplier()
    {
        SupplierOpen = false;
        // The typed search text is handed to the new-supplier form; on save the supplier goes to
        // whichever draft is current at that moment.
        SupplierForm = new SupplierFormViewModel(shell, null, SupplierQuery, forInvoice: true,
            saved: f => { if (Current is not null) Current.Supplier = f.Supplier; SupplierForm = null; FocusItemSearch?.Invoke(); },
            close: () => SupplierForm = null);
    }

    // ── البحث عن صنف ────────────────────────────────────────────────────────
    partial void OnItemQueryChanged(string value)
    {
        // A blank query cancels any pending search and clears results instead of searching for
        // everything.
        if (string.IsNullOrWhiteSpace(value)) { CloseResults(); return; }
        itemTyping.Run(SearchItemsAsync);
    }

    partial void OnResultsOpenChanged(bool value)
    {
        OnPropertyChanged(nameof(NoHits));
        OnPropertyChanged(nameof(NewItemText));
    }

    /// <summary>الصفوف والمجموع يظهران للمعلّق معاً، في استدعاء واحد.</summary>
    private async Task SearchItemsAsync(Typing.Ticket ticket)
    {
        // The query is read before the await so that searched records the text that was actually
        // sent, even if typing continues.
        string q = ItemQuery;
        try
        {
            var batch = await shell.Api.GetAsync<PurchaseItemSearch>($"api/purchases/items?q={Num.Q(q)}");
            if (!ticket.Current) return;
            ItemHits.Clear();
            foreach (var h in batch.Items) ItemHits.Add(new ItemHitRow(h));
            ItemsTotal = batch.Total;
            // AddSelectedAsync compares this with the current query to tell whether the shown hits
            // are still up to date.
            searched = q;
            ResultsOpen = true;
            // The first hit is preselected so Enter can add it at once; with no hits the selection
            // becomes null.
            SelectHit(ItemHits.FirstOrDefault());
        }
        catch (ApiException e) { Error = e.Message; }
    }

    public string NewItemText => "صنف جديد: «" + Short(ItemQuery) + "»";

    /// <summary>
    /// Trims first, then caps at 28 characters and adds an ellipsis, so a 40-character query shows
    /// its first 28 characters.
    /// </summary>
    private static string Short(string s) => s.Trim().Length <= 28 ? s.Trim() : s.Trim().Substring(0, 28) + "…";

    public bool NoHits => ResultsOpen && ItemHits.Count == 0;

    private void SelectHit(ItemHitRow? h)
    {
        foreach (var it in ItemHits) it.IsSelected = ReferenceEquals(it, h);
        SelectedHit = h;
        OnPropertyChanged(nameof(NoHits));
        OnPropertyChanged(nameof(NewItemText));
    }

    public void MoveSelection(int step)
    {
        if (!ResultsOpen || ItemHits.Count == 0) return;
        int i = SelectedHit is null ? -1 : ItemHits.IndexOf(SelectedHit);
        // Clamped to the list ends: with no selection (i = -1) a step of +1 selects index 0, and
        // moving past either end stays there.
        SelectHit(ItemHits[Math.Max(0, Math.Min(ItemHits.Count - 1, i + step))]);
    }

    /// <summary>يُضاف الصف المحدد أو الصنف المتطابق. وإن لم يبحث بعدُ يبحث لحظتها.</summary>
    public async Task AddSelectedAsync()
    {
        if (string.IsNullOrWhiteSpace(ItemQuery)) return;
        // When Enter comes before the debounced search has run, the search runs now with a fresh
        // ticket so the add uses current results.
        if (searched != ItemQuery) await SearchItemsAsync(itemTyping.Now());
        if (SelectedHit is { } h) AddHit(h);
    }

    [RelayCommand]
    public void AddHit(ItemHitRow h)
    {
        var d = Current;
        if (d is null) return;
        var existing = d.Lines.FirstOrDefault(l => l.ItemId == h.Hit.ItemId);
        // The same item is not added twice; picking it again raises that line's quantity by one.
        if (existing is not null) existing.Qty++;
        else d.Add(new PurchaseLineVm(d, h.Hit.ItemId, h.Hit.Name, h.Hit.Code, h.Hit.TracksSerial)
        {
            Qty = 1,
            Cost = h.Hit.LastCost is { } c ? PWords.Plain(c) : "",
        });
        ItemQuery = "";
        CloseResults();
        FocusItemSearch?.Invoke();
    }

    [RelayCommand]
    public void CloseResults()
    {
        // Cancelling the pending search stops a late response from reopening the list after it was
        // closed.
        itemTyping.Cancel();
        ResultsOpen = false;
        ItemHits.Clear();
        SelectedHit = null;
    }

    [RelayCommand]
    public void NewItem()
    {
        string typed = ItemQuery.Trim();
        CloseResults();
        QuickItem = new QuickItemViewModel(shell, typed,
            created: (item, qty, cost) =>
            {
                var d = Current;
                if (d is not null)
                    d.Add(new PurchaseLineVm(d, item.Id, item.Name, item.Code, item.TracksSerial)
                    { Qty = Math.Max(1, qty), Cost = cost > 0 ? PWords.Plain(cost) : "" });
                QuickItem = null;
                ItemQuery = "";
                FocusItemSearch?.Invoke();
            },
            close: () => { QuickItem = null; FocusItemSearch?.Invoke(); });
    }
}
