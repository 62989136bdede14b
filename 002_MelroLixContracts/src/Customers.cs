using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

public class CustomerDocDto
{
    public Guid Id { get; set; }
    public string Kind { get; set; } = "";
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public long Size { get; set; }
    public DateTimeOffset UploadedAt { get; set; }
    public string? UploadedBy { get; set; }
}

/// One row of the customers list and of every customer search.
public class CustomerListItem
{
    public Guid Id { get; set; }
    public string FullName { get; set; } = "";
    public string AccountNo { get; set; } = "";
    public string? Phone { get; set; }
    public string? EmployerName { get; set; }
    public string? AreaName { get; set; }
    /// Same keys as CustomerFile.Status (shown as a badge).
    public string Status { get; set; } = "";
    public string StatusLabel { get; set; } = "";
    public decimal Balance { get; set; }
    public decimal Overdue { get; set; }
}

/// The customer file. Dates are "yyyy-MM-dd".
public class CustomerFile
{
    public Guid Id { get; set; }
    public string FullName { get; set; } = "";
    public string AccountNo { get; set; } = "";
    public string? Phone { get; set; }
    /// Account state key, e.g. Regular | Late | BadDebt; code compares only "BadDebt".
    public string Status { get; set; } = "";
    public string StatusLabel { get; set; } = "";
    public string? EmployerName { get; set; }
    public string? PostalAccountName { get; set; }
    public decimal Balance { get; set; }
    public decimal Overdue { get; set; }
    /// Amount presented to the post office whose result is not known yet.
    public decimal AwaitingPost { get; set; }
    public string? AwaitingResultDate { get; set; }
    public string? NextDueDate { get; set; }
    public int CustomerSinceYear { get; set; }
    /// Pending | NeedsInfo | Rejected | Approved; null counts as Approved.
    public string? Review { get; set; }
    public string? ReviewLabel { get; set; }
    public string? ReviewNote { get; set; }
    public int DocumentsCount { get; set; }
    public CustomerScore? Score { get; set; }
    public List<InvoiceSummary> Invoices { get; set; } = new();
    public List<PaymentDto> RecentPayments { get; set; } = new();
    public List<StatusHistoryDto> StatusHistory { get; set; } = new();
}

public class CustomerScore
{
    /// Null while the customer has no history to score.
    public int? Score { get; set; }
    public string? Label { get; set; }
    /// "A".."E", or "new".
    public string? Grade { get; set; }
    public List<string> Notes { get; set; } = new();
    public int DueCount { get; set; }
    public int OnTimeCount { get; set; }
    public double AvgDelayDays { get; set; }
    public decimal TotalPaid { get; set; }
}

public class InvoiceSummary
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    public string Description { get; set; } = "";
    public string ShopName { get; set; } = "";
    public string Date { get; set; } = "";
    public int Months { get; set; }
    /// Regular | Late | Completed | AwaitingPost | Cancelled
    public string Status { get; set; } = "";
    public decimal Total { get; set; }
    public decimal Paid { get; set; }
    public decimal Remaining { get; set; }
    public int PaidCount { get; set; }
    public int InstallmentCount { get; set; }
    public List<InstallmentDto> Installments { get; set; } = new();
    public List<InvoiceLineDto> Lines { get; set; } = new();
}

public class InstallmentDto
{
    public int Seq { get; set; }
    public string DueDate { get; set; } = "";
    public decimal Amount { get; set; }
    public decimal Paid { get; set; }
    public decimal Remaining { get; set; }
    /// Paid | PartiallyPaid | Due | Late | AwaitingPost (others show grey)
    public string Status { get; set; } = "";
    public string? LastPaymentDate { get; set; }
    public string? LastPaymentSource { get; set; }
    /// Day it was presented to the post office (AwaitingPost).
    public string? PresentedOn { get; set; }
    public string? ResultExpected { get; set; }
}

public class InvoiceLineDto
{
    public Guid Id { get; set; }
    public string ItemName { get; set; } = "";
    public int Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public string? Serial { get; set; }
    /// Already given back through an after-sale return.
    public bool Returned { get; set; }
}

public class StatusHistoryDto
{
    public string StatusLabel { get; set; } = "";
    public DateTimeOffset ChangedAt { get; set; }
    public string? Reason { get; set; }
    public string? ChangedBy { get; set; }
}

public class CreateCustomerRequest
{
    public string FullName { get; set; } = "";
    public string? NationalId { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public Guid? EmployerId { get; set; }
    public Guid? AreaId { get; set; }
    public Guid? PostalAccountId { get; set; }
    public string? DeductionAccountNumber { get; set; }
    public Guid? ShopId { get; set; }
}

// ── documents and their review ─────────────────────────────

public class CustomerDocsBundle
{
    /// Pending | NeedsInfo | Rejected | Approved
    public string? Review { get; set; }
    public string? ReviewLabel { get; set; }
    public string? ReviewNote { get; set; }
    public string? ReviewedBy { get; set; }
    public DateTimeOffset? ReviewedAt { get; set; }
    public bool AiEnabled { get; set; }
    public bool Complete { get; set; }
    public List<DocRequirement> Requirements { get; set; } = new();
    public List<CustomerDocDto> Documents { get; set; } = new();
    /// Null until the documents were read once.
    public CustomerAnalysisDto? Analysis { get; set; }
}

/// One document the file needs.
public class DocRequirement
{
    /// salary | work | birth | id | residence | cheque | statement
    public string Key { get; set; } = "";
    public string Label { get; set; } = "";
    public string Hint { get; set; } = "";
    public bool Done { get; set; }
    /// Document kinds that satisfy it: SalarySlip, WorkCertificate, RetirementCertificate,
    /// BirthCertificate, NationalId, ResidenceCertificate, CrossedCheque, PostalStatement.
    public List<string> Kinds { get; set; } = new();
}

/// What the AI read off the customer's documents.
public class CustomerAnalysisDto
{
    public bool Succeeded { get; set; }
    /// Documents changed since the reading.
    public bool Outdated { get; set; }
    public string? Error { get; set; }
    public string? Summary { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public string? RequestedBy { get; set; }
    public List<AiIndicator> Indicators { get; set; } = new();
    public List<AiFact> Profile { get; set; } = new();
    public List<AiDocReading> Documents { get; set; } = new();
}

public class AiIndicator
{
    /// high | medium | low; anything else reads as a match.
    public string Level { get; set; } = "";
    public string Title { get; set; } = "";
    public string? Detail { get; set; }
}

public class AiFact
{
    public string Label { get; set; } = "";
    public string Value { get; set; } = "";
}

public class AiDocReading
{
    public Guid DocumentId { get; set; }
    public string Title { get; set; } = "";
    public List<AiFact> Fields { get; set; } = new();
    public string Notes { get; set; } = "";
    public bool Readable { get; set; }
    public bool MatchesKind { get; set; }
}

public class ReviewDecisionRequest
{
    /// Approve | NeedsInfo | Reject
    public string Decision { get; set; } = "";
    public string Note { get; set; } = "";
}

public class ReviewQueueItem
{
    public Guid Id { get; set; }
    public string FullName { get; set; } = "";
    /// Pending | NeedsInfo (| Rejected | Approved with status=all)
    public string Review { get; set; } = "";
    public string? ReviewLabel { get; set; }
    public string? ReviewNote { get; set; }
    public string? ShopName { get; set; }
    public string? CreatedBy { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public int DocsDone { get; set; }
    public int DocsRequired { get; set; }
    /// Counts of the AI's high and medium indicators.
    public int High { get; set; }
    public int Medium { get; set; }
    public bool Analyzed { get; set; }
}

// ── deductions tab ─────────────────────────────────────────

/// The customer's postal deductions for one year.
public class CustomerDeductionsDto
{
    public int Year { get; set; }
    /// False while no postal result file of the year was uploaded.
    public bool HasData { get; set; }
    public List<DeductionOrderDto> Orders { get; set; } = new();
    /// 12 cells, one per month.
    public List<DeductionMonthCellDto> Months { get; set; } = new();
    public List<DeductionAttemptDto> Attempts { get; set; } = new();
    public LateReasonDto? Reason { get; set; }
    public DeductionStatsDto Stats { get; set; } = new();
}

public class DeductionStatsDto
{
    public int MonthsPresented { get; set; }
    public int MonthsCollected { get; set; }
    public decimal CollectedAmount { get; set; }
    public int? AverageDay { get; set; }
    public string? LastSuccess { get; set; }
}

public class DeductionOrderDto
{
    public string Reference { get; set; } = "";
    public string? InvoiceNo { get; set; }
    /// A balance carried over rather than an invoice.
    public bool Carried { get; set; }
    public bool Active { get; set; }
    public string StateLabel { get; set; } = "";
    public string? PostalAccountName { get; set; }
    /// "yyyy-MM"
    public string FirstMonth { get; set; } = "";
    public string LastMonth { get; set; } = "";
    public decimal MonthlyAmount { get; set; }
}

public class DeductionMonthCellDto
{
    public string Label { get; set; } = "";
    /// ok | retry | partial | rejected | other | waiting | future | none | idle
    public string Status { get; set; } = "";
    public decimal Collected { get; set; }
    public decimal Expected { get; set; }
    /// Parts joined by " · ", or "—".
    public string? Caption { get; set; }
    public string? Day { get; set; }
}

public class DeductionAttemptDto
{
    /// "yyyy-MM"
    public string Month { get; set; } = "";
    public string MonthLabel { get; set; } = "";
    public string? Reference { get; set; }
    public decimal Amount { get; set; }
    /// collected | rejected | other
    public string Outcome { get; set; } = "";
    public string? DeductedOn { get; set; }
    public bool InAccounts { get; set; }
    /// Empty when the attempt has no entry in the accounts.
    public string AccountsLabel { get; set; } = "";
    public string FileName { get; set; } = "";
    public int Copies { get; set; }
}

/// Why a customer is late (customer file and late follow-up).
public class LateReasonDto
{
    /// rejected | short | noorder | other | cash
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    /// Who has to act.
    public string Who { get; set; } = "";
    public string? Detail { get; set; }
    public string? Description { get; set; }
}

// ── after-sale ─────────────────────────────────────────────

public class AfterSalePage
{
    public List<AfterSaleDto> Items { get; set; } = new();
    public int PendingCount { get; set; }
    public decimal PendingTotal { get; set; }
}

public class AfterSaleDto
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    /// Discount | Fee | WriteOff | WriteOffExit | Reschedule | Return
    public string Kind { get; set; } = "";
    public string KindLabel { get; set; } = "";
    /// Pending | Approved | Rejected
    public string Status { get; set; } = "";
    public Guid CustomerAccountId { get; set; }
    public string CustomerName { get; set; } = "";
    public string? AccountNo { get; set; }
    public string? InvoiceNo { get; set; }
    public string? ItemName { get; set; }
    public decimal Amount { get; set; }
    public int? Months { get; set; }
    public string? Reason { get; set; }
    public string CreatedBy { get; set; } = "";
    public string? DecidedBy { get; set; }
    /// What approving will do, shown when the request is sent.
    public string? Effect { get; set; }
    /// What approving did.
    public string? Result { get; set; }
}

public class CreateAfterSaleRequest
{
    public string Kind { get; set; } = "";
    public Guid CustomerAccountId { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? InvoiceLineId { get; set; }
    public decimal? Amount { get; set; }
    public int? Months { get; set; }
    /// "yyyy-MM-dd"
    public string? FirstDue { get; set; }
    public string Reason { get; set; } = "";
}
