/*
 * Wraps contract DTOs for the customer file screen in display rows: invoice summaries,
 * installments, payments and status history. Each row reads its DTO on every property get and
 * turns amounts and dates into text through Fmt. It also maps status strings to badge keys, Arabic
 * labels and pill colours. Only InvoiceCard keeps the owning view model, so its Select command can
 * pass the invoice back to CustomerFileViewModel.SelectInvoice.
 */
using Avalonia.Controls;
using Avalonia.Media;
using MelroLix.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

public partial class InvoiceCard : ObservableObject
{
    private readonly CustomerFileViewModel _vm;
    public InvoiceCard(InvoiceSummary inv, CustomerFileViewModel owner) { _vm = owner; Invoice = inv; }
    public InvoiceSummary Invoice { get; }
    public string Meta => $"{Invoice.ShopName} · {Fmt.Date(Invoice.Date)}";
    /// <summary>
    /// The division runs in decimal before the cast, and a zero total returns 0 to avoid dividing
    /// by zero; Paid 250 of Total 1000 gives 0.25, then 25.0.
    /// </summary>
    public double Progress => Invoice.Total == 0 ? 0 : (double)(Invoice.Paid / Invoice.Total) * 100.0;
    public string PaidText => "مسدد " + Fmt.Money(Invoice.Paid) + " من " + Fmt.Money(Invoice.Total);
    public string Count => $"{Invoice.PaidCount} / {Invoice.InstallmentCount}";
    /// <summary>
    /// Any status outside the three named ones, null included, falls to Regular; BadgeText below
    /// must keep the same cases in step.
    /// </summary>
    public string BadgeStatus => Invoice.Status switch { "Late" => "Late", "Completed" => "Completed", "AwaitingPost" => "AwaitingPost", _ => "Regular" };
    public string BadgeText => Invoice.Status switch { "Late" => "قسط متأخر", "Completed" => "مكتملة", "AwaitingPost" => "بانتظار البريد", _ => "منتظمة" };
    [ObservableProperty] private bool _isSelected;
    [RelayCommand] private void Select() => _vm.SelectInvoice(Invoice);
}

public class InstallmentRow
{
    public InstallmentRow(InstallmentDto i) { I = i; }
    public InstallmentDto I { get; }
    public string Seq => I.Seq.ToString();
    public string Due => Fmt.Date(I.DueDate);
    public string MonthShort => Fmt.MonthYear(I.DueDate);
    public string Amount => Fmt.Money(I.Amount);
    public string Paid => Fmt.Money(I.Paid);
    public string Remaining => Fmt.Money(I.Remaining);
    /// <summary>
    /// The last payment date wins; otherwise the expected result date is shown with only the first
    /// five characters of its formatted text; with neither, a dash.
    /// </summary>
    public string PaidOn => I.LastPaymentDate is { } d ? Fmt.Date(d) : (I.ResultExpected is { } r ? "النتيجة ~" + Fmt.Date(r).Substring(0, 5) : "—");
    public string Source => I.LastPaymentSource ?? "—";
    public string Status => I.Status;
    /// <summary>
    /// PillBg and PillFg switch on the same status keys, Due and AwaitingPost share the blue pair,
    /// and unmatched statuses get grey.
    /// </summary>
    public IBrush PillBg => Brush.Parse(I.Status switch { "Paid" => "#E5F4EA", "PartiallyPaid" => "#FBF1DE", "Due" => "#E7EEFD", "Late" => "#FCEAE7", "AwaitingPost" => "#E7EEFD", _ => "#EEF1F5" });
    public IBrush PillFg => Brush.Parse(I.Status switch { "Paid" => "#15803D", "PartiallyPaid" => "#B8740B", "Due" => "#2563EB", "Late" => "#CF3A2C", "AwaitingPost" => "#2563EB", _ => "#97A1B3" });
    public bool IsDue => I.Status == "Due";
    public bool IsAwaiting => I.Status == "AwaitingPost";
}

public class PaymentRow
{
    private readonly PaymentDto _p; public PaymentRow(PaymentDto p) { _p = p; }
    public string Date => Fmt.Date(_p.Date);
    public string Amount => Fmt.Money(_p.Amount);
    public string Source => _p.SourceLabel;
    public string Reference => _p.Reference ?? "—";
}

public class HistoryRow
{
    private readonly StatusHistoryDto _h; public HistoryRow(StatusHistoryDto h) { _h = h; }
    public string Label => _h.StatusLabel;
    /// <summary>
    /// The change time is converted to local time and shown as month and year only.
    /// </summary>
    public string Meta => $"{_h.ChangedAt.ToLocalTime():MM/yyyy} · {_h.Reason} · {_h.ChangedBy}";
}
