/*
 * Drives the purchase-return screen: it loads a received purchase's returnable lines, or a saved
 * return and then its purchase, into line view models whose changes call Touch. Touch bumps a
 * version counter and schedules a quiet autosave. SaveAsync posts the first save and puts later
 * ones to the same return id, using the version counter to decide whether the result still matches
 * the screen. When no purchase is given, a picker searches received purchases and loads the one
 * chosen. Approval first validates quantities and serial pieces, then sends the same request with
 * Approve set.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// مردود المشتريات: شاشة واحدة بحكم واحد — لا حالتان ولا زران للطباعة.
/// صاحبها يفتحها من زر «عمل مردود» في فاتورة الشراء نفسها، فيأتيها هو.
/// «فاتورة أخرى» خلاف ذلك، لمن فتحها من المردودات بلا فاتورة.
/// والمسودة تُحفظ بصمتٍ وهي تُكتب: الاعتماد هو الحدث الوحيد الذي
/// يُخرج قطعة من المخزن ويُنقص المستحق للمورد.
/// </summary>
public partial class PurchaseReturnViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    private readonly SupplierDto? supplier;
    /// <summary>
    /// Null until the first successful save or when opening a fresh return; SaveAsync uses it to
    /// choose between POST and PUT.
    /// </summary>
    private Guid? returnId;
    private bool loading;
    /// <summary>
    /// saving marks a request in flight; again records that a quiet save was skipped meanwhile, so
    /// it can be re-triggered afterwards.
    /// </summary>
    private bool saving, again;
    /// <summary>
    /// Incremented by every edit in Touch; SaveAsync compares it before and after a request to
    /// detect edits made while waiting.
    /// </summary>
    private int version;

    private readonly Typing autosave = new(1500);
    private readonly Typing pickTyping = new(200);

    [ObservableProperty] private ReturnablePurchase? source;
    [ObservableProperty] private PurchaseReturnDto? saved;

    [ObservableProperty] private string reason = "";
    [ObservableProperty] private string note = "";
    [ObservableProperty] private string state = ""; // "", saving, saved, dirty, error

    /// <summary>سبب واحدٌ للمردود كله — حُجّته في الدفاتر وحججها واحدة.</summary>
    public List<string> Reasons { get; } = new() { "عيب في الصنع", "تلف أثناء النقل", "خطأ في الطلبية", "مخالف للمواصفات", "أخرى" };

    [ObservableProperty] private string? toast;

    public ObservableCollection<ReturnLineVm> Lines { get; } = new();

    #region اختيار فاتورة أخرى

    [ObservableProperty] private bool picking;
    [ObservableProperty] private string pickQuery = "";
    public ObservableCollection<PurchaseRowVm> PickRows { get; } = new();

    [RelayCommand]
    private void OtherInvoice()
    {
        // The query is reset and a search is issued immediately, so the list shows unfiltered
        // received purchases at once.
        Picking = true;
        PickQuery = "";
        _ = SearchInvoicesAsync(pickTyping.Now());
    }

    [RelayCommand]
    private void ClosePicker() { if (Source is not null) Picking = false; }

    partial void OnPickQueryChanged(string value) => pickTyping.Run(SearchInvoicesAsync);

    private async Task SearchInvoicesAsync(Typing.Ticket ticket)
    {
        try
        {
            var p = await shell.Api.GetAsync<PurchaseRowsPage>(
                $"api/purchases/rows?status=received&q={Num.Q(PickQuery)}&{Num.Id("supplierId", supplier?.Id)}");
            // A newer search may have started during the await; stale results are dropped so they
            // cannot overwrite fresher rows.
            if (!ticket.Current) return;
            PickRows.Clear();
            // At most the first 12 rows are listed.
            foreach (var r in p.Items.Take(12)) PickRows.Add(new(r));
        }
        catch (ApiException ex) { Error = ex.Message; }
    }

    [RelayCommand]
    private Task PickAsync(PurchaseRowVm r) => RunAsync(async () =>
    {
        // Clearing both makes the next save POST a new return instead of overwriting the previous
        // one with lines from another purchase.
        returnId = null; // فاتورة أخرى تعني مردوداً آخر
        Saved = null;
        await LoadSourceAsync(r.Row.Id);
    });
    #endregion

    /// <summary>
    /// A new return (Saved null) or a draft stays editable; approved and cancelled returns are
    /// shown from Saved only.
    /// </summary>
    public bool IsReadOnly => Saved is not null && Saved.Status != "Draft";
    public bool IsEditable => !IsReadOnly && Source is not null;
    public bool HasSource => Source is not null && !IsReadOnly;
    public string StatusText => Saved?.Status switch { "Approved" => "معتمد", "Cancelled" => "ملغى", _ => "مسودة" };
    public string StatusKey => Saved?.Status ?? "Draft";
    public string TitleText => Saved?.No is { Length: > 0 } n && Saved.Status != "Draft" ? "مردود مشتريات " + n : "مردود مشتريات";
    public string SourceTitle => Source is null ? "" : $"رقم {Source.No} · {Source.SupplierName}";
    public string SourceDate => Fmt.Date(Source?.Date);
    public string SourceTotal => Source is null ? "" : Fmt.Money(Source.Total);
    public string SourceTransport => Source is null ? "" : Fmt.Money(Source.TransportCost);
    public decimal TotalValue => Lines.Sum(l => l.Value);
    public string TotalAmount => Fmt.Amount(IsReadOnly ? Saved!.Total : TotalValue);
    /// <summary>
    /// Read-only returns have no loaded Lines, so totals and piece counts come from the saved
    /// document instead.
    /// </summary>
    public string PiecesText => Fmt.Count(IsReadOnly ? Saved!.Lines.Sum(l => l.Quantity) : Lines.Sum(l => l.Qty));
    /// <summary>ينقص المستحق للمورد عند الاعتماد فقط: المسودة لا أثر لها.</summary>
    public string BalanceNow => Source is null ? "" : Fmt.Money(Source.SupplierBalance);
    /// <summary>
    /// Shows the balance as it would be after approval, e.g. balance 1000 with lines worth 250
    /// gives 750; the draft itself changes nothing.
    /// </summary>
    public string BalanceAfter => Source is null ? "" : Fmt.Money(Source.SupplierBalance - TotalValue);

    public string SavedText => State switch { "saving" => "جارٍ الحفظ…", "saved" => "حُفظ تلقائياً", "dirty" => "تغييرات لم تُحفظ بعد…", "error" => "تعذّر الحفظ", _ => "" };
    public IBrush SavedFg => State == "saved" ? PWords.OkBrush : State == "error" ? PWords.LateBrush : PWords.MutedBrush;
    public bool CanCancel => Saved is { Status: "Draft" };

    /// <summary>
    /// <paramref name="supplier"/> لا يزال اختيارياً: من يفتح المردودات بلا
    /// فاتورة يتركه فارغاً ثم يختارها من «فاتورة أخرى».
    /// </summary>
    public PurchaseReturnViewModel(ShellViewModel shell, Guid? purchaseId = null, Guid? returnId = null, SupplierDto? supplier = null)
    {
        this.shell = shell;
        this.returnId = returnId;
        this.supplier = supplier;
        _ = InitAsync(purchaseId);
    }

    private async Task InitAsync(Guid? purchaseId) => await RunAsync(async () =>
    {
        if (returnId is { } id)
        {
            Saved = await shell.Api.GetAsync<PurchaseReturnDto>($"api/purchase-returns/{id}");
            // An explicit purchaseId wins; otherwise the saved return's own purchase is reloaded.
            purchaseId ??= Saved.PurchaseId;
            (Reason, Note) = (Saved.Reason ?? "", Saved.Note ?? "");
        }
        // Reason and Note were set while Source was still null, so Touch ignored them; the empty
        // name refreshes every binding before returning without loading lines.
        if (IsReadOnly) { OnPropertyChanged(string.Empty); return; }

        if (purchaseId is { } p)
            await LoadSourceAsync(p);
        else
        {
            // طُلب بلا فاتورة: يختار بادئاً.
            Picking = true;
            await SearchInvoicesAsync(pickTyping.Now());
        }
    });

    private async Task LoadSourceAsync(Guid purchaseId)
    {
        // Suppresses Touch while line quantities and checks are restored, so loading does not
        // count as an edit or trigger an autosave.
        loading = true;
        var s = await shell.Api.GetAsync<ReturnablePurchase>($"api/purchases/{purchaseId}/returnable");
        Source = s;
        Lines.Clear();
        foreach (var l in Source.Lines)
        {
            var vm = new ReturnLineVm(l, Touch);
            var mine = Saved?.Lines.FirstOrDefault(x => x.PurchaseLineId == l.PurchaseLineId);
            if (mine is not null)
            {
                // Restores a saved draft: its pieces are made selectable and checked, matched by
                // UnitId against the saved line with the same PurchaseLineId.
                foreach (var p in vm.Pieces.Where(p => mine.UnitIds.Contains(p.P.UnitId)))
                { p.Selectable = true; p.IsChecked = true; }
                vm.Qty = mine.Quantity;
            }
            Lines.Add(vm);
        }
        Picking = false;
        loading = false;
        // A reopened draft starts as saved; a new return starts with no status text.
        State = Saved is not null ? "saved" : "";
        Notify();
    }

    private void Notify()
    {
        // These properties are computed, so they need explicit change notifications whenever
        // source, lines or saved state move.
        foreach (var p in new[]
        {
            nameof(TotalAmount), nameof(PiecesText), nameof(BalanceNow), nameof(BalanceAfter),
            nameof(SourceTitle), nameof(SourceDate), nameof(SourceTotal), nameof(SourceTransport),
            nameof(HasSource), nameof(IsEditable), nameof(IsReadOnly),
            nameof(SavedText), nameof(SavedFg), nameof(CanCancel), nameof(StatusText), nameof(StatusKey), nameof(TitleText),
        }) OnPropertyChanged(p);
    }

    partial void OnReasonChanged(string value) => Touch();
    partial void OnNoteChanged(string value) => Touch();

    partial void OnStateChanged(string value)
    {
        OnPropertyChanged(nameof(SavedText));
        OnPropertyChanged(nameof(SavedFg));
    }

    /// <summary>كل تغيير لاحق يلغي أي حفظ عالق في الانتظار.</summary>
    private void Touch()
    {
        // Edits during loading, before a purchase is chosen, or on a closed return are ignored.
        if (loading || Source is null || IsReadOnly) return;
        version++;
        Notify();

        // With no quantity to return, any pending autosave is cancelled instead of saving an empty
        // return.
        if (Lines.Sum(l => l.Qty) > 0)
        {
            State = "dirty"; // صدقاً قبل أن يحين موعد الكتابة
            autosave.Run(_ => SaveAsync(false, true));
        }
        else autosave.Cancel();
    }

    private SavePurchaseReturnRequest Request(bool approve) => new()
    {
        PurchaseId = Source!.PurchaseId,
        Reason = Reason,
        Note = Note,
        Approve = approve,
        Date = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        Lines = Lines.Where(l => l.Qty > 0).Select(l => new ReturnLineRequest
        {
            PurchaseLineId = l.L.PurchaseLineId,
            Quantity = l.Qty,
            UnitIds = l.L.TracksSerial ? l.Pieces.Where(p => p.IsChecked).Select(p => p.P.UnitId).ToList() : new(),
        }).ToList(),
    };

    private async Task<PurchaseReturnDto?> SaveAsync(bool approve, bool quiet = false)
    {
        // A quiet save arriving mid-request only sets again and returns null; an approval instead
        // polls every 50 ms until the running save ends.
        while (saving && !approve) { again = true; return null; }
        while (saving) await Task.Delay(50);

        saving = true;
        State = "saving";
        // The version is captured before the await; an edit during the request changes it, e.g. 3
        // becomes 4, and the state becomes dirty.
        var v = version;
        try
        {
            var r = returnId is { } id
                ? await shell.Api.PutAsync<PurchaseReturnDto>($"api/purchase-returns/{id}", Request(approve))
                : await shell.Api.PostAsync<PurchaseReturnDto>("api/purchase-returns", Request(approve));
            // Keeping the returned id makes every later save a PUT to the same return.
            returnId = r.Id;
            Saved = r;
            // غيّر أثناء الحفظ: هذا كان طلباً سابقاً، فلا يدّعي «محفوظ» عن حال ليست هي التي على الشاشة.
            State = version == v ? "saved" : "dirty";
            return r;
        }
        catch (ApiException ex)
        {
            State = "error";
            // Autosave failures show only in the state text; explicit saves also raise Error.
            if (!quiet) Error = ex.Message;
            return null;
        }
        finally
        {
            saving = false;
            // A save skipped while this one ran is replayed through Touch, which bumps the version
            // and schedules a fresh autosave with the latest lines.
            if (again) { again = false; Touch(); }
        }
    }

    /// <summary>لا يخرج شيء من المخزن قبل هذا الحدث.</summary>
    [RelayCommand]
    private async Task ApproveAsync()
    {
        if (Lines.Sum(l => l.Qty) == 0) { Error = "اختر ما يُرَدّ: كمية صنف واحد على الأقل."; return; }
        // Serial-tracked lines need one checked piece per unit, e.g. Qty 3 with two pieces checked
        // is rejected with the item named.
        var bad = Lines.FirstOrDefault(l => l.L.TracksSerial && l.Qty != l.Pieces.Count(p => p.IsChecked));
        if (bad is not null) { Error = $"اختر قطع «{bad.L.ItemName}» بأرقامها."; return; }

        // Prevents a pending quiet save from firing after the approval.
        autosave.Cancel();
        Error = null;
        IsBusy = true;
        try
        {
            if (await SaveAsync(true) is { } r)
            {
                Toast = $"اعتُمد المردود {r.No}: خرجت {PWords.Pieces(r.Lines.Sum(l => l.Quantity))} من المخزن، ونقص المستحق للمورد {Fmt.Money(r.Total)}.";
                Notify();
            }
        }
        finally { IsBusy = false; }
    }

    [RelayCommand]
    private async Task SaveDraftAsync()
    {
        // Same empty check as approval, since a draft without quantities has nothing to record.
        if (Lines.Sum(l => l.Qty) == 0) { Error = "اختر ما يُرَدّ قبل الحفظ."; return; }
        autosave.Cancel();
        Error = null;
        if (await SaveAsync(false) is { } r)
            Toast = $"حُفظ المردود {r.No} مسودة. لا يخرج شيء من المخزن قبل الاعتماد.";
    }

    [RelayCommand]
    private Task CancelAsync() => RunAsync(async () =>
    {
        // With nothing saved there is no return on the server to cancel, so the command does
        // nothing.
        if (returnId is not { } id) return;
        autosave.Cancel();
        await shell.Api.PostAsync<object>($"api/purchase-returns/{id}/cancel", null);
        shell.Back();
    });

    [RelayCommand]
    private Task Print() => Source is null ? Task.CompletedTask : shell.PrintAsync("purchase", Source.PurchaseId);

    [RelayCommand]
    private void Back()
    {
        // When there is no history to go back to, it opens the purchases screen at its returns
        // view.
        if (shell.CanGoBack) shell.Back();
        else shell.OpenPurchases("returns");
    }
}
