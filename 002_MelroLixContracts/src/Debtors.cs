/*
 * Plain data shapes for order previews, orders, payments, spreadsheet imports of deductions and
 * their reconciliation batches, the sales dashboard, approvals, employees and attendance. None of
 * the classes has behaviour, shared state or a required call order; each is a set of public
 * get/set properties that callers fill and read. Larger shapes nest smaller ones: an order preview
 * holds its schedule lines, an order holds its item lines, the dashboard holds trend points,
 * buckets, per-shop sales and one deduction batch, and an attendance month holds its days. String
 * properties start empty and lists start as empty instances, so only properties declared nullable
 * read as null on a new object.
 */
using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

/// <summary>
/// Discounted figures are separate properties beside Financed and Monthly; nothing in this class
/// links them, so whoever fills the object keeps them consistent.
/// </summary>
public class OrderPreview
{
    public int Months { get; set; }
    public decimal Total { get; set; }
    public decimal Tax { get; set; }
    public decimal DownPayment { get; set; }
    public decimal Financed { get; set; }
    public decimal Monthly { get; set; }
    public string FirstDueDate { get; set; } = "";
    /// <summary>
    /// Starts as an empty list, so a preview built without a schedule reads as empty rather than
    /// null; Seq on each line carries its position independently of list order.
    /// </summary>
    public List<ScheduleLine> Schedule { get; set; } = new();
    public List<PriceDto> TotalsByMonths { get; set; } = new();
    public decimal ProposedDiscount { get; set; }
    public decimal DiscountPct { get; set; }
    public decimal FinancedAfterDiscount { get; set; }
    public decimal MonthlyAfterDiscount { get; set; }
}

/// <summary>
/// One installment of a preview schedule; DueDate is plain text and is empty until set.
/// </summary>
public class ScheduleLine
{
    public int Seq { get; set; }
    public decimal Amount { get; set; }
    public string DueDate { get; set; } = "";
}

public class OrderDto
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    public string Status { get; set; } = "";
    /// <summary>
    /// A new order that is never given a plan reports "Ccp" here rather than an empty string.
    /// </summary>
    public string Plan { get; set; } = "Ccp";
    public string PlanLabel { get; set; } = "";
    public string CustomerName { get; set; } = "";
    public Guid ShopId { get; set; }
    public string ShopName { get; set; } = "";
    public decimal DownPayment { get; set; }
    /// <summary>
    /// AgreementId and AgreementName are both nullable, so an order can carry no agreement at all.
    /// </summary>
    public Guid? AgreementId { get; set; }
    public string? AgreementName { get; set; }
    public string? Referral { get; set; }
    public string? IntermediaryFirstName { get; set; }
    public string? IntermediaryLastName { get; set; }
    public string? IntermediaryRelation { get; set; }
    public string? AgentName { get; set; }
    public decimal AgentCommission { get; set; }
    public decimal ProposedDiscount { get; set; }
    public decimal DiscountPct { get; set; }
    public decimal FinancedAfterDiscount { get; set; }
    public decimal MonthlyAfterDiscount { get; set; }
    /// <summary>
    /// Starts as the text "None", never null, so readers can compare strings without a null check.
    /// </summary>
    public string DiscountDecision { get; set; } = "None";
    public decimal Financed { get; set; }
    /// <summary>
    /// Nullable: an order may have no recent sale attached; the shape is LastSaleDto from
    /// Employees.cs.
    /// </summary>
    public LastSaleDto? RecentSale { get; set; }
    public List<CustomerDocDto> Statement { get; set; } = new();
    public string? Note { get; set; }
    public string? DecisionNote { get; set; }
    public bool StatementRequired { get; set; }
    public Guid CustomerAccountId { get; set; }
    public string? CustomerEmployer { get; set; }
    public string CreatedBy { get; set; } = "";
    /// <summary>
    /// Empty by default; each entry carries its own quantity and unit price.
    /// </summary>
    public List<OrderLineDto> Lines { get; set; } = new();
    public int Months { get; set; }
    public decimal Total { get; set; }
    public decimal Monthly { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    /// <summary>
    /// InvoiceId and InvoiceNo are nullable, so an order can exist before it has an invoice.
    /// </summary>
    public Guid? InvoiceId { get; set; }
    public string? InvoiceNo { get; set; }
}

public class OrderLineDto
{
    public Guid ItemId { get; set; }
    public string ItemName { get; set; } = "";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    /// <summary>Per-unit serial numbers, recorded by shop staff.</summary>
    public string? Serial { get; set; }
}

public class RecordPaymentRequest
{
    public Guid CustomerAccountId { get; set; }
    /// <summary>
    /// The amount is a decimal, so currency values keep exact cents rather than binary fractions.
    /// </summary>
    public decimal Amount { get; set; }
    /// Date of the collection; defaulted to today by the service if empty.
    public string Date { get; set; } = "";
    /// Payment means the form knows about. Cash so far.
    public string Source { get; set; } = "Cash";
    public string? Reference { get; set; }
    /// Pinned to the installment being paid.
    public Guid? InvoiceId { get; set; }
}

/// <summary>
/// Keeps the stored Source text next to a separate SourceLabel string; the two are filled
/// independently.
/// </summary>
public class PaymentDto
{
    public Guid Id { get; set; }
    public string Date { get; set; } = "";
    public decimal Amount { get; set; }
    public string Source { get; set; } = "";
    public string SourceLabel { get; set; } = "";
    public string? Reference { get; set; }
}


/// <summary>
/// Every column name defaults to an empty string except StatusColumn, which is nullable, so "no
/// status column" reads as null here while an unset name column reads as "".
/// </summary>
public class ImportMapping
{
    /// Header row, 1-based.
    public int HeaderRow { get; set; } = 1;
    public string AccountColumn { get; set; } = "";
    /// Optional. The name column is the main key on real lists.
    public string NameColumn { get; set; } = "";
    public string ReferenceColumn { get; set; } = "";
    public string AmountColumn { get; set; } = "";
    public string DateColumn { get; set; } = "";
    /// Optional "deduction status" cells, one per row, to read instead of
    /// asking for a month-wide flag.
    public string? StatusColumn { get; set; }
}

/// <summary>
/// The five count properties are independent integers; nothing here requires them to add up to
/// LineCount.
/// </summary>
public class DeductionBatchDto
{
    public Guid Id { get; set; }
    public string Month { get; set; } = "";
    public Guid PostalAccountId { get; set; }
    public string PostalAccountName { get; set; } = "";
    public string FileName { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public string Status { get; set; } = "";
    public int LineCount { get; set; }
    public int Matched { get; set; }
    public int Suggested { get; set; }
    public int Ambiguous { get; set; }
    public int Unknown { get; set; }
    public int Rejected { get; set; }
    /// <summary>
    /// Non-nullable, unlike ReceivedAmount and Difference below, which stay null until a value is
    /// supplied and so tell "not given" apart from zero.
    /// </summary>
    public decimal TotalAmount { get; set; }
    /// What the letter claims paid (when a ledger outcome is reported).
    public decimal? ReceivedAmount { get; set; }
    public decimal? Difference { get; set; }
    /// What the file carries on top of what was invoiced.
    public int Excess { get; set; }
    public decimal ExcessAmount { get; set; }
}

public class DeductionLineDto
{
    public Guid Id { get; set; }
    public int RowNo { get; set; }
    public string? AccountNumber { get; set; }
    public string? Name { get; set; }
    public string? Reference { get; set; }
    public decimal Amount { get; set; }
    public string? DeductedOn { get; set; }
    public string MatchStatus { get; set; } = "";
    /// <summary>
    /// A plain integer with no range enforced by this class.
    /// </summary>
    public int Confidence { get; set; }
    /// <summary>
    /// Nullable, together with the invoice and installment fields, so a line that matched nothing
    /// carries nulls here.
    /// </summary>
    public Guid? CustomerAccountId { get; set; }
    public string? CustomerName { get; set; }
    public string? CustomerAccountNo { get; set; }
    public Guid? InvoiceId { get; set; }
    public string? InvoiceNo { get; set; }
    public int? InstallmentSeq { get; set; }
    public decimal ExcessAmount { get; set; }
    public string? Note { get; set; }
    /// What the letter says about this line, read from the PDF.
    public string Outcome { get; set; } = "collected";
    public string OutcomeLabel { get; set; } = "";
    public string? Issue { get; set; }
    public string? Action { get; set; }
    public string? BatchFile { get; set; }
    /// <summary>
    /// Non-nullable, so every line names its batch, while BatchFile above may be null.
    /// </summary>
    public Guid BatchId { get; set; }
}

/// <summary>
/// A customer account is required; the invoice is optional.
/// </summary>
public class MatchLineRequest
{
    public Guid CustomerAccountId { get; set; }
    public Guid? InvoiceId { get; set; }
}

public class UpdateBatchRequest
{
    /// <summary>
    /// Nullable, so a request can send null, which is distinct from sending zero.
    /// </summary>
    public decimal? ReceivedAmount { get; set; }
}

/// <summary>
/// LatestReconciliation reuses the batch shape and may be null; the four list properties start
/// empty.
/// </summary>
public class DashboardDto
{
    public string Month { get; set; } = "";
    public string Scope { get; set; } = "";
    public decimal SalesTotal { get; set; }
    public decimal SalesChangePct { get; set; }
    public int InvoiceCount { get; set; }
    public decimal CollectionDue { get; set; }
    public decimal CollectionCollected { get; set; }
    public decimal CollectionRate { get; set; }
    public decimal Overdue { get; set; }
    public decimal AwaitingPost { get; set; }
    public int AwaitingPostCustomers { get; set; }
    public int OverdueCustomers { get; set; }
    public int OverdueOver90Customers { get; set; }
    public int NewCustomers { get; set; }
    public decimal NewCustomersChangePct { get; set; }
    public string? TopEmployer { get; set; }
    public int PendingApprovals { get; set; }
    public DeductionBatchDto? LatestReconciliation { get; set; }
    public List<TrendPoint> CollectionTrend { get; set; } = new();
    public List<SalesPoint> SalesTrend { get; set; } = new();
    public List<BucketDto> OverdueBuckets { get; set; } = new();
    public List<ShopSalesDto> ShopSales { get; set; } = new();
}

/// <summary>
/// Due and Collected belong to the same Month string.
/// </summary>
public class TrendPoint
{
    public string Month { get; set; } = "";
    public decimal Due { get; set; }
    public decimal Collected { get; set; }
}

public class SalesPoint
{
    public string Date { get; set; } = "";
    public decimal Amount { get; set; }
}

/// <summary>
/// Key and Label are separate strings, so the label text can change without changing the key.
/// </summary>
public class BucketDto
{
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public decimal Amount { get; set; }
    public decimal Pct { get; set; }
}

public class ShopSalesDto
{
    public Guid ShopId { get; set; }
    public string ShopName { get; set; } = "";
    public decimal Amount { get; set; }
    public int InvoiceCount { get; set; }
}

/// <summary>
/// Amount and the discount fields are nullable, so items of kinds without money leave them null.
/// </summary>
public class ApprovalItem
{
    /// discount | cancellation | call
    public string Kind { get; set; } = "";
    public Guid Id { get; set; }
    public string Title { get; set; } = "";
    public string Subtitle { get; set; } = "";
    public decimal? Amount { get; set; }
    public string? ShopName { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    // Shown on the row itself; without these the approver clicks into the
    // order for every sale.
    public decimal? ProposedDiscount { get; set; }
    /// What evaluating it means on the order (for example “هتشغل تحويل رسمي”).
    public string? DiscountText { get; set; }
    /// What the sale becomes if this is approved / rejected (contract S-05).
    public string? IfAccepted { get; set; }
    public string? IfRejected { get; set; }
}

/// <summary>
/// Shift times are "HH:mm" strings defaulting to 08:00 and 16:00; CanViewPrices defaults to true
/// while AllowScreenshots defaults to false.
/// </summary>
public class EmployeeDto
{
    public Guid Id { get; set; }
    public string FullName { get; set; } = "";
    public string? JobTitle { get; set; }
    public Guid? ShopId { get; set; }
    public string? ShopName { get; set; }
    public string ShiftStart { get; set; } = "08:00";
    public string ShiftEnd { get; set; } = "16:00";
    public decimal LeaveBalance { get; set; }
    public string? Role { get; set; }
    public Guid? WarehouseId { get; set; }
    public string? WarehouseName { get; set; }
    public bool CanViewPrices { get; set; } = true;
    public bool AllowScreenshots { get; set; }
}

/// <summary>
/// Distances are whole meters and early or late times whole minutes, as integers.
/// </summary>
public class AttendanceCheckResult
{
    public bool Accepted { get; set; }
    public string? Reason { get; set; }
    public string? Message { get; set; }
    public DateTimeOffset ServerTime { get; set; }
    public int DistanceMeters { get; set; }
    public int RadiusMeters { get; set; }
    public string? ShopName { get; set; }
    public int MinutesEarly { get; set; }
    public int MinutesLate { get; set; }
}

public class AttendanceDay
{
    public string Date { get; set; } = "";
    public string Status { get; set; } = "";
    public string? CheckIn { get; set; }
    public string? CheckOut { get; set; }
    public int LateMinutes { get; set; }
}

/// <summary>
/// Days starts empty; the Present, Late and Absent counts are set separately and are not computed
/// from it.
/// </summary>
public class AttendanceMonth
{
    public string Month { get; set; } = "";
    public int Present { get; set; }
    public int Late { get; set; }
    public int Absent { get; set; }
    public decimal LeaveBalance { get; set; }
    public List<AttendanceDay> Days { get; set; } = new();
}
