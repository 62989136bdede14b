/*
 * View model for a page that lists after-sale requests filtered by status, lets a user build and
 * submit a new request, and lets a permitted user approve or reject existing ones. Construction
 * starts InitAsync; when it is given a customer id, it opens the creation panel with the "All"
 * filter and loads that customer before the list. Changing Filter reloads the list. Typing a
 * customer query starts a debounced search. Picking a result fetches the customer file and its
 * invoices, and choosing an invoice fills that invoice's lines. Kind decides which fields
 * SubmitAsync sends. Computed properties are refreshed by raising a change notification for every
 * property.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// طلبات ما بعد البيع. المحاسب يُنشئها وينتظر اعتماد المدير؛ والمدير
/// يعتمد أو يرفض من نفس الصفحة — فصل للمهام بلا تعقيد.
/// </summary>
public partial class AfterSaleViewModel : ViewModelBase
{
    /// <summary>
    /// Supplies the API client, permission checks, back navigation, customer opening and printing.
    /// </summary>
    private readonly ShellViewModel shell;
    [ObservableProperty]
    private AfterSalePage data;
    [ObservableProperty]
    private string filter = "Pending";
    [ObservableProperty]
    private string toast;
    [ObservableProperty]
    private bool creating;

    // مساعد الإنشاء
    [ObservableProperty]
    private string customerQuery = "";
    [ObservableProperty]
    private CustomerFile customer;
    [ObservableProperty]
    private string kind = "Discount";
    [ObservableProperty]
    private InvoiceSummary invoice;
    [ObservableProperty]
    private InvoiceLineDto line;
    [ObservableProperty]
    private string amount = "";
    [ObservableProperty]
    private string months = "12";
    [ObservableProperty]
    private string firstDue = "";
    [ObservableProperty]
    private string reason = "";

    public ObservableCollection<AfterSaleRow> Items { get; } = new();
    public ObservableCollection<CustomerListItem> CustomerResults { get; } = new();
    public ObservableCollection<InvoiceSummary> Invoices { get; } = new();
    public ObservableCollection<InvoiceLineDto> Lines { get; } = new();

    /// <summary>
    /// Shared debouncer for customer search. Each run gets a ticket whose Current flag lets
    /// SearchAsync drop a reply that a newer keystroke has superseded.
    /// </summary>
    private readonly Typing typing = new(200);

    public AfterSaleViewModel(ShellViewModel shell, Guid? customerId = null, Guid? invoiceId = null)
    {
        this.shell = shell;
        // Not awaited, so the page appears before the first load finishes.
        _ = InitAsync(customerId, invoiceId);
    }

    /// <summary>
    /// Decided by the permission string "vouchers.approve".
    /// </summary>
    public Boolean CanApprove => shell.Api.Can("vouchers.approve");
    public Boolean CanGoBack => shell.CanGoBack;
    public Boolean IsEmpty => !IsBusy && Items.Count == 0;
    public Boolean HasCustomer => Customer != null;
    /// <summary>
    /// Only "WriteOff" and "WriteOffExit" send no invoice.
    /// </summary>
    public Boolean NeedsInvoice => Kind == "Discount" || Kind == "Fee" || Kind == "Reschedule"
        || Kind == "Return";
    public Boolean NeedsAmount => Kind == "Discount" || Kind == "Fee" || Kind == "Return";
    public Boolean IsReschedule => Kind == "Reschedule";
    public Boolean IsReturn => Kind == "Return";

    /// <summary>
    /// Every kind other than "Discount" and "Fee" gets the return label, which is shown only when
    /// NeedsAmount is true.
    /// </summary>
    public String AmountLabel => Kind switch
    {
        "Discount" => "مبلغ التخفيض (DA)",
        "Fee" => "مبلغ الأتعاب (DA)",
        _ => "قيمة المردود (فارغ = سعر الصنف كاملاً)",
    };
    public String KindHint => Kind switch
    {
        "Discount" => "يُمنح عند سداد الرصيد كاملاً، حسب كل حالة. يُخصم من آخر الأقساط ويُقيَّد تخفيضاً ممنوحاً.",
        "Fee" => "أتعاب المحضر القضائي وغيرها: تُضاف قسطاً مستحقاً اليوم على الفاتورة، وتظهر في كشف الحساب.",
        "WriteOff" => "يصنّف العميل دَيناً معدوماً ويثبت رصيده خسارة. الأقساط تبقى، فأي سداد لاحق يُسجَّل عادياً.",
        "WriteOffExit" => "تمهيد لتسجيل سداد عميل معدوم الدين: يعود للمتابعة ويُستعاد رصيده في حساب العملاء.",
        "Reschedule" => "المتبقي غير المسدد يُوزَّع على أقساط جديدة متساوية. الجدول القديم يبقى محفوظاً.",
        _ => "الصنف يعود إلى مخزن المحل، وقيمته تُنقص من آخر الأقساط. وإن زادت على المتبقي يُرد الفرق للعميل.",
    };

    public String CustomerMeta => Customer == null ? ""
        : $"{Customer.AccountNo} · {Customer.StatusLabel} · رصيد {Fmt.Money(Customer.Balance)}";

    private async Task InitAsync(Guid? customerId, Guid? invoiceId)
    {
        if (customerId is { } cid)
        {
            Creating = true;
            // Changing Filter from its "Pending" default already starts a load through
            // OnFilterChanged, before the explicit load below.
            Filter = "All";
            await PickCustomerByIdAsync(cid, invoiceId);
        }
        await LoadAsync();
    }

    partial void OnFilterChanged(String value) => _ = LoadAsync();

    [RelayCommand] private void SetFilter(String f) => Filter = f;
    [RelayCommand] private void SetKind(String k) => Kind = k;
    [RelayCommand] private void StartCreate() => Creating = true;
    [RelayCommand] private void CancelCreate() => Creating = false;
    [RelayCommand] private void Back() => shell.Back();

    [RelayCommand]
    private async Task LoadAsync()
    {
        await RunAsync(async () =>
    {
        // For example, "Pending" builds "api/aftersale?status=Pending", while "All" builds
        // "api/aftersale?status=".
        Data = await shell.Api.GetAsync<AfterSalePage>(
            $"api/aftersale?status={(Filter == "All" ? "" : Filter)}");
        Items.Clear();
        foreach (var d in Data.Items)
        {
            // Each row gets a reference back to this view model.
            Items.Add(new AfterSaleRow(d, this));
        }
    });
        // IsEmpty is computed from IsBusy too, so its change is raised by hand once the run is over.
        OnPropertyChanged(nameof(IsEmpty));
    }

    partial void OnCustomerQueryChanged(String value)
        => typing.Run(SearchAsync);

    private async Task SearchAsync(Typing.Ticket ticket)
    {
        // A query with fewer than two characters after trimming clears the results without calling
        // the server. For example, " a " trims to "a".
        if (CustomerQuery.Trim().Length < 2)
        {
            CustomerResults.Clear();
            return;
        }
        try
        {
            var page = await shell.Api.GetAsync<PagedResult<CustomerListItem>>(
                "api/customers?pageSize=6&q=" + Num.Q(CustomerQuery));
            // A reply whose ticket is no longer current is discarded, so older searches cannot
            // overwrite newer results.
            if (!ticket.Current) return;
            CustomerResults.Clear();
            foreach (var c in page.Items)
            {
                CustomerResults.Add(c);
            }
        }
        catch (ApiException e) { Error = e.Message; }
    }

    [RelayCommand]
    private Task PickCustomer(CustomerListItem c) => PickCustomerByIdAsync(c.Id, null);

    private async Task PickCustomerByIdAsync(Guid id, Guid? invoiceId)
    {
        await RunAsync(async () =>
        {
            Customer = await shell.Api.GetAsync<CustomerFile>($"api/customers/{id}");
            CustomerResults.Clear();
            // Clearing the query re-enters OnCustomerQueryChanged, which leaves the results empty.
            CustomerQuery = "";
            Invoices.Clear();
            // Cancelled invoices are never offered.
            foreach (var i in Customer.Invoices.Where(i => i.Status != "Cancelled"))
            {
                Invoices.Add(i);
            }
            // The chosen invoice is the requested one if present, otherwise the first with a
            // balance remaining, otherwise the first in the list, otherwise null. Setting Invoice
            // refills Lines through OnInvoiceChanged.
            Invoice = Invoices.FirstOrDefault(i => i.Id == invoiceId)
                ?? Invoices.FirstOrDefault(i => i.Remaining > 0)
                ?? Invoices.FirstOrDefault();
            if (Customer.Status == "BadDebt")
            {
                // For a bad-debt customer, the request kind is switched to "WriteOffExit".
                Kind = "WriteOffExit";
            }
            // An empty name raises change notification for every property, refreshing computed
            // ones such as HasCustomer and CustomerMeta.
            OnPropertyChanged(string.Empty);
        });
    }

    partial void OnInvoiceChanged(InvoiceSummary value)
    {
        Lines.Clear();
        if (value != null)
        {
            foreach (var l in value.Lines.Where(l => !l.Returned))
            {
                Lines.Add(l);
            }
        }
        // Defaults to the first line not yet returned, or null when there is none.
        Line = Lines.FirstOrDefault();
    }

    /// <summary>
    /// Every Kind-based flag, label and hint is computed, so all of them are refreshed together.
    /// </summary>
    partial void OnKindChanged(String value) => OnPropertyChanged(string.Empty);

    [RelayCommand]
    private void ClearCustomer()
    {
        Customer = null;
        Invoices.Clear();
        OnPropertyChanged(string.Empty);
    }

    [RelayCommand]
    private Task SubmitAsync() => RunAsync(async () =>
    {
        if (Customer == null)
        {
            Error = "اختر العميل.";
            return;
        }
        // Fields the kind does not use are sent as null. For example, "WriteOff" sends only the
        // customer and reason. "Reschedule" sends the invoice and months, and sends FirstDue only
        // when it is non-empty.
        var dto = await shell.Api.PostAsync<AfterSaleDto>("api/aftersale",
            new CreateAfterSaleRequest
            {
                Kind = Kind,
                CustomerAccountId = Customer.Id,
                InvoiceId = NeedsInvoice ? Invoice?.Id : null,
                InvoiceLineId = IsReturn ? Line?.Id : null,
                Amount = NeedsAmount ? Num.Parse(Amount) : null,
                Months = IsReschedule ? (int?)Num.Parse(Months) : null,
                FirstDue = IsReschedule && FirstDue.Length > 0 ? FirstDue : null,
                Reason = Reason,
            });
        Toast = $"أُرسل الطلب {dto.No} ({dto.KindLabel}) للمدير المالي. {dto.Effect}";
        Creating = false;
        // Amount and Reason are cleared, but the chosen customer and invoice are kept.
        Amount = Reason = "";
        // If Filter was not already "Pending", this also starts a load through OnFilterChanged.
        Filter = "Pending";
        await LoadAsync();
    });

    public Task DecideAsync(AfterSaleRow row, Boolean approve) => RunAsync(async () =>
    {
        // The route ends in "approve" or "reject", and an empty DecisionRequest is posted.
        var dto = await shell.Api.PostAsync<AfterSaleDto>(
            $"api/aftersale/{row.O.Id}/{(approve ? "approve" : "reject")}",
            new DecisionRequest());
        Toast = approve ? $"اعتُمد {dto.No}: {dto.Result}" : $"رُفض {dto.No}";
        await LoadAsync();
    });

    public void OpenCustomer(Guid id) => shell.OpenCustomer(id);

    /// <summary>
    /// Printing is delegated to the shell under the "aftersale" key.
    /// </summary>
    public Task PrintAsync(Guid id) => shell.PrintAsync("aftersale", id);
}
