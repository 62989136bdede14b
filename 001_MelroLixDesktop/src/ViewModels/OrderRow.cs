using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>صف واحد من الطلبات في القائمة.</summary>
public partial class OrderRow : ObservableObject
{
    private readonly OrdersViewModel _owner;
    public OrderRow(OrderDto o, OrdersViewModel owner) { _owner = owner; Order = o; }
    public OrderDto Order { get; }

    public string Items => string.Join(" + ", Order.Lines.Select(l => l.ItemName));
    public string Meta => $"{Order.ShopName} · {Order.CreatedBy} · {Order.CreatedAt.ToLocalTime():dd/MM HH:mm}";
    // المبلغ والقسط الأساسيان لا يتغيران؛ المعروض ما رضيه الزبون (للحامل: المطلوب قبل قبول العرض).
    private bool Discounted => HasDiscount && (AcceptDiscount ?? false);
    /// <summary>
    /// Cash orders always show the base total, whatever the discount choice.
    /// </summary>
    public string Total => Order.Plan == "Cash"
        ? Fmt.Money(Order.Total)
        : Fmt.Money(Discounted ? Order.FinancedAfterDiscount : Order.Financed);
    public string Plan => Order.Plan == "Cash"
        ? "نقداً"
        : $"{Order.Months} × {Fmt.Money(Discounted ? Order.MonthlyAfterDiscount : Order.Monthly)}"
          + (Order.DownPayment > 0 ? " · دفعة أولى " + Fmt.Money(Order.DownPayment) : " · دون دفعة أولى");

    /// <summary>نوع الخطة، يظهر جنب المبلغ.</summary>
    public string PlanLabel => Order.PlanLabel;
    public bool HasPlan => !string.IsNullOrEmpty(Order.PlanLabel);

    // كيف وصل الطلب (عن طريق وسيط أو مباشر)، وآخر بيعة للزبون.
    public string ReferralText => Order.Referral switch
    {
        "Intermediary" => "عن طريق وسيط: " + Order.IntermediaryFirstName + " " + Order.IntermediaryLastName
                          + " · " + Order.IntermediaryRelation,
        "Direct" => "مباشر",
        _ => Order.AgentName is { Length: > 0 } a ? "الوسيط: " + a : "",
    };
    /// <summary>
    /// An unknown referral type with no agent name gives empty text, which hides the line.
    /// </summary>
    public bool HasReferral => ReferralText.Length > 0;
    public bool HasRecent => Order.RecentSale is not null;
    public string RecentText => Order.RecentSale is { } s ? $"آخر بيعة قبل {s.DaysAgo} يوماً" : "";

    /// <summary>التخفيض المقترح بناءً على الدفعة الأولى؛ يظهر للطلبات المعلّقة فقط، مع الحساب والبديل.</summary>
    public bool HasDiscount => Order.ProposedDiscount > 0 && IsPending;
    public string DiscountTitle => "تخفيض مقترح: " + Fmt.Money(Order.ProposedDiscount);
    public string DiscountSub => $"{Order.DiscountPct:0.##}% من الدفعة الأولى "
        + $"({Fmt.Money(Order.DownPayment)}) · حسبه النظام تلقائياً";
    public string DiscountAlt => "إن رُفض التخفيض: " + Fmt.Money(Order.Financed)
        + " · قسط " + Fmt.Money(Order.Monthly);
    /// <summary>خيار الزبون: أيقبل التخفيض أم يرفضه. لا قيمة افتراضية: يبقى غير مختار حتى يُحدَّد
    /// صراحةً. التخفيض لا يُحتسب إلا بقبوله.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(Total), nameof(Plan), nameof(AcceptOn), nameof(RejectOn))]
    private bool? acceptDiscount;
    /// <summary>
    /// While no choice is made, both flags are false, so neither option shows as selected.
    /// </summary>
    public bool AcceptOn => AcceptDiscount == true;
    public bool RejectOn => AcceptDiscount == false;
    /// <summary>
    /// Any argument other than "yes" counts as a rejection.
    /// </summary>
    [RelayCommand] private void ChooseDiscount(string v) => AcceptDiscount = v == "yes";

    public bool IsPending => Order.Status == "Pending";
    public bool IsDraft => Order.Status == "Draft";
    public string Customer => Order.CustomerName + (Order.CustomerEmployer is { } e ? " · " + e : "");

    // شارة كشف الحساب تظهر للمسودة والمعلّق والموافق عليه.
    public bool HasStatement => Order.Statement.Count > 0;
    public bool ShowStatementChip => Order.Status is "Draft" or "Pending" or "Approved";
    /// <summary>
    /// Files are counted in Arabic: 1 gives the singular, 2 the dual, and 3 or more the plural.
    /// </summary>
    public string StatementText => HasStatement
        ? $"كشف الحساب: {Order.Statement.Count} {(Order.Statement.Count == 1 ? "ملف" : Order.Statement.Count == 2 ? "ملفان" : "ملفات")}"
        : Order.StatementRequired ? "بدون كشف الحساب" : "بدون كشف (مسموح لهذا المحل)";
    /// <summary>
    /// "late" marks a missing statement that is required. "grey" marks one that this shop may skip.
    /// </summary>
    public string StatementStatus => HasStatement ? "ok" : Order.StatementRequired ? "late" : "grey";

    [RelayCommand] private void Continue() => _owner.OpenDraft(Order.Id);
    /// <summary>
    /// Only the first statement file is opened. With no files, the command does nothing.
    /// </summary>
    [RelayCommand] private Task OpenStatement() => HasStatement ? _owner.OpenStatementAsync(Order, Order.Statement[0]) : Task.CompletedTask;
    [RelayCommand] private Task Approve() => _owner.DecideAsync(this, true);
    [RelayCommand] private Task Reject() => _owner.DecideAsync(this, false);
    /// <summary>فتح ملف الزبون من الطلب.</summary>
    [RelayCommand] private void OpenCustomer() => _owner.OpenCustomer(Order.CustomerAccountId);
}
