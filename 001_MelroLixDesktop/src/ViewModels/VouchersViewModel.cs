/*
 * Drives a paged voucher list with kind/status filters, a text search and approve, reject and
 * cancel actions, alongside a creation form. On start it fetches the cash summary, loads it into
 * the form and may switch approvers to the pending filter, then loads the first page. Changing the
 * filter resets to page one and reloads, while query edits reload only after 300 ms without
 * further typing. A sequence counter lets only the newest load fill Items. Rows call back into
 * DecideAsync, which posts the decision and then refreshes the summary and the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

public partial class VouchersViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    public VoucherFormViewModel Form { get; }

    [ObservableProperty] private string filter = "All"; // All | Receipt | Payment | Transfer | Pending
    [ObservableProperty] private string query = "";
    [ObservableProperty] private int page = 1;
    [ObservableProperty] private int total;
    [ObservableProperty] private string? toast;
    [ObservableProperty] private bool creating;
    [ObservableProperty] private CashSummary? summary;

    public ObservableCollection<VoucherRow> Items { get; } = new();

    private CancellationTokenSource? debounce;
    private int loadSeq;

    public VouchersViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        Form = new VoucherFormViewModel(shell, this);
        // Constructors cannot await, so initialisation starts here and its task is discarded.
        _ = InitAsync();
    }

    public bool CanApprove => shell.Api.Can("vouchers.approve");
    public string PendingText => Summary is null ? "" : $"{Summary.PendingApproval} بانتظار الاعتماد";
    /// <summary>
    /// Assumes 40 rows per page; for example Page 3 with Total 85 gives "81 – 85", and Total 0
    /// gives "0 – 0".
    /// </summary>
    public string PageText => $"{(Total == 0 ? 0 : (Page - 1) * 40 + 1)} – {Math.Min(Page * 40, Total)} من {Fmt.Count(Total)}";
    /// <summary>
    /// Nothing raises change notifications for this automatically; LoadAsync raises them after
    /// RunAsync finishes.
    /// </summary>
    public bool IsEmpty => !IsBusy && Items.Count == 0;

    private async Task InitAsync()
    {
        await RunAsync(async () =>
        {
            Summary = await shell.Api.GetAsync<CashSummary>("api/finance/boxes");
            Form.Load(Summary);
            // Approvers start on the pending queue when there is something to approve.
            if (Summary.PendingApproval > 0 && CanApprove)
            {
                // Changing Filter already starts a load through OnFilterChanged, and another load
                // follows below; if both are in flight, the sequence check keeps only the later
                // result.
                Filter = "Pending";
            }
            OnPropertyChanged(nameof(PendingText));
        });
        await LoadAsync();
    }

    [RelayCommand] private void SetFilter(string f) => Filter = f;
    partial void OnFilterChanged(string value) { Page = 1; _ = LoadAsync(); }

    partial void OnQueryChanged(string value)
    {
        // Each keystroke cancels the previous delay, so a load runs only after 300 ms of quiet.
        debounce?.Cancel();
        debounce = new();
        var token = debounce.Token;
        // A cancelled delay skips the continuation, and the captured synchronization context runs
        // the reload on the UI thread.
        _ = Task.Delay(300, token).ContinueWith(_ => { Page = 1; return LoadAsync(); },
            token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
    }

    [RelayCommand]
    private async Task LoadAsync()
    {
        await RunAsync(async () =>
    {
        // The number is taken before the await so it can be compared with the counter after the
        // response arrives.
        var seq = ++loadSeq;
        // "All" sends an empty kind and an empty status; "Pending" sends only the status.
        string kind = Filter is "Receipt" or "Payment" or "Transfer" ? Filter : "";
        string status = Filter == "Pending" ? "Pending" : "";
        var page = await shell.Api.GetAsync<PagedResult<VoucherDto>>(
            $"api/finance/vouchers?kind={kind}&status={status}&page={Page}&q={Num.Q(Query)}");
        if (seq != loadSeq) return; // a later load already won the race
        Items.Clear();
        foreach (var v in page.Items) Items.Add(new VoucherRow(v, this, null));
        Total = page.Total;
        OnPropertyChanged(nameof(PageText));
    });
        OnPropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// The call stops when the current page already reaches Total: with Page 2 and Total 80, 80
    /// &gt;= 80, so nothing loads.
    /// </summary>
    [RelayCommand] private Task Next() { if (Page * 40 >= Total) return Task.CompletedTask; Page++; return LoadAsync(); }
    [RelayCommand] private Task Prev() { if (Page <= 1) return Task.CompletedTask; Page--; return LoadAsync(); }

    [RelayCommand]
    private void StartCreate(string kind)
    {
        Form.Kind = kind;
        Creating = true;
    }

    [RelayCommand] private void CancelCreate() => Creating = false;

    public async Task CreatedAsync(VoucherDto v)
    {
        Creating = false;
        // A pending voucher gets an awaiting-approval message, and any other status gets one with
        // the formatted amount.
        Toast = v.Status == "Pending"
            ? $"حُفظ {v.KindLabel} {v.No} وأُرسل للمدير المالي للاعتماد"
            : $"تم تسجيل {v.KindLabel} {v.No} · {Fmt.Money(v.Amount, v.Currency)}";
        Summary = await shell.Api.GetAsync<CashSummary>("api/finance/boxes");
        OnPropertyChanged(nameof(PendingText));
        // Resetting to "All" reloads through OnFilterChanged when the value changes, and the
        // explicit load covers the case where it was already "All".
        Filter = "All";
        await LoadAsync();
    }

    public Task DecideAsync(VoucherRow row, string decision, string? note) => RunAsync(async () =>
    {
        // The decision string becomes the last URL segment; any value other than approve or reject
        // falls to the cancellation toast.
        var v = await shell.Api.PostAsync<VoucherDto>($"api/finance/vouchers/{row.V.Id}/{decision}", new DecisionRequest { Note = note });
        Toast = decision switch
        {
            "approve" => $"اعتُمد {v.No} وسُجّل قيده",
            "reject" => $"رُفض {v.No}",
            _ => $"أُلغي {v.No}",
        };
        // A decision changes the pending count, so the summary is fetched again.
        var s = await shell.Api.GetAsync<CashSummary>("api/finance/boxes");
        Summary = s;
        OnPropertyChanged(nameof(PendingText));
        await LoadAsync();
    });

    public void OpenCustomer(Guid id) => shell.OpenCustomer(id, null);

    public Task PrintAsync(Guid id) => shell.PrintAsync("voucher", id, null);
}

public partial class VoucherRow : ObservableObject
{
    private readonly VouchersViewModel? owner;
    private readonly Guid? box;
    public VoucherDto V { get; }
    /// <summary>
    /// The list creates rows with a null box, so In is then true only for receipts.
    /// </summary>
    public VoucherRow(VoucherDto v, VouchersViewModel? owner, Guid? box) { this.owner = owner; this.box = box; V = v; reason = ""; }

    public string Icon => V.Kind switch { "Receipt" => "trending-down", "Payment" => "trending-up", _ => "arrow-left-right" };
    /// <summary>
    /// With a box set, a transfer whose source box differs from it counts as incoming.
    /// </summary>
    private bool In => V.Kind == "Receipt" || (box.HasValue && V.Kind == "Transfer" && V.CashBoxId != box);
    public string Sign => In ? "+" : "−";
    /// <summary>
    /// An incoming transfer shows ToAmount and falls back to Amount when that is null.
    /// </summary>
    public string AmountText => Fmt.Money(In && V.Kind == "Transfer" ? V.ToAmount ?? V.Amount : V.Amount, V.Currency);
    public bool Foreign => V.Currency != "DZD";
    /// <summary>
    /// The invariant culture fixes the decimal separator of the rate whatever the UI culture is.
    /// </summary>
    public string Dzd => Foreign ? "≈ " + Fmt.Money(V.AmountDzd) + " · سعر " + V.Rate.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) : "";
    public string Who => V.CustomerName ?? V.Party ?? "";
    public string Boxes => V.ToCashBoxName is null ? V.CashBoxName : V.CashBoxName + " ← " + V.ToCashBoxName;
    /// <summary>
    /// Empty parts, such as a missing creator, are left out so no stray separators appear.
    /// </summary>
    public string Meta => string.Join(" · ", new[] { Fmt.Date(V.Date), V.MethodLabel + (V.ChequeNo is null ? "" : " رقم " + V.ChequeNo), V.CreatedBy }.Where(x => !string.IsNullOrEmpty(x)));
    public string Title => string.IsNullOrEmpty(Who) ? V.Category : V.Category + " · " + Who;

    public bool IsPending => V.Status == "Pending";
    /// <summary>
    /// A row with no owner never offers decisions.
    /// </summary>
    public bool CanDecide => IsPending && (owner?.CanApprove ?? false);
    // Only approved vouchers can be cancelled; a pending voucher is a request,
    // not money that moved.
    public bool CanCancel => V.Status == "Approved" && (owner?.CanApprove ?? false);
    public bool HasCustomer => V.CustomerAccountId.HasValue;
    public Avalonia.Media.IBrush AmountColor => Avalonia.Media.Brush.Parse(In ? "#15803D" : V.Kind == "Transfer" ? "#14417E" : "#0E1A2E");

    /// <summary>
    /// Uses owner with the null-forgiving operator; CanDecide is false when owner is null.
    /// </summary>
    [RelayCommand] private Task Approve() => owner!.DecideAsync(this, "approve", null);
    [RelayCommand] private Task Reject() => owner!.DecideAsync(this, "reject", null);
    [ObservableProperty] private bool cancelling;
    [ObservableProperty] private string reason;
    /// <summary>
    /// Toggles the inline cancel prompt, and ConfirmCancel then sends the entered Reason as the
    /// note.
    /// </summary>
    [RelayCommand] private void AskCancel() => Cancelling = !Cancelling;
    [RelayCommand] private Task ConfirmCancel() => owner!.DecideAsync(this, "cancel", Reason);
    [RelayCommand] private void OpenCustomer() { if (V.CustomerAccountId is Guid id) owner?.OpenCustomer(id); }
    [RelayCommand] private Task Print() => owner?.PrintAsync(V.Id) ?? Task.CompletedTask;
    public bool CanPrint => owner is not null;
}
