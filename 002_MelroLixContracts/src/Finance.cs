using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

// ------------------------------------------------------------------ deductions by month

/// One chip of the deduction month strip, newest first.
public class DeductionMonthItem
{
    /// yyyy-MM
    public string Month { get; set; } = "";
    public string Label { get; set; } = "";
    /// Empty | Review | Approved
    public string Status { get; set; } = "";
}

/// An amount with the number of orders or instalments behind it.
public class DeductionFigure
{
    public decimal Amount { get; set; }
    public int Count { get; set; }
}

/// One deduction month: its files, its figures and its action cards.
public class DeductionMonthDto
{
    /// yyyy-MM
    public string Month { get; set; } = "";
    public string Label { get; set; } = "";
    /// Empty | Review | Approved
    public string Status { get; set; } = "";
    public int TotalLines { get; set; }
    public int CollectedLines { get; set; }
    public int RejectedLines { get; set; }
    public int ReviewLines { get; set; }
    public DeductionFigure Expected { get; set; } = new();
    public DeductionFigure Collected { get; set; } = new();
    public DeductionFigure Rejected { get; set; } = new();
    public DeductionFigure OtherCode { get; set; } = new();
    public DeductionFigure NoOrder { get; set; } = new();
    public decimal AutoMatched { get; set; }
    public List<DeductionFileDto> Files { get; set; } = new();
    public List<DeductionActionDto> Actions { get; set; } = new();
}

/// One uploaded file of a deduction month.
public class DeductionFileDto
{
    public string FileName { get; set; } = "";
    public int LineCount { get; set; }
    public decimal Total { get; set; }
    public decimal Deducted { get; set; }
    /// Review | Approved
    public string Status { get; set; } = "";
    public DateTimeOffset UploadedAt { get; set; }
    public string? UploadedBy { get; set; }
}

// ------------------------------------------------------------------ cash boxes and vouchers

public class CashSummary
{
    public List<CashBoxDto> Boxes { get; set; } = new();
    /// "Kind:Name", e.g. "Payment:تسديد مورد".
    public List<string> Categories { get; set; } = new();
    public int PendingApproval { get; set; }
    public decimal PendingAmount { get; set; }
    public decimal TotalDzd { get; set; }
    public decimal ReceiptsMonth { get; set; }
    public decimal PaymentsMonth { get; set; }
}

public class CashBoxDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// Cash | Bank | Postal
    public string Kind { get; set; } = "";
    public string KindLabel { get; set; } = "";
    /// DZD or a foreign currency code.
    public string Currency { get; set; } = "DZD";
    public string? AccountNo { get; set; }
    public string? ShopName { get; set; }
    public decimal Balance { get; set; }
    public decimal BalanceDzd { get; set; }
    public decimal InToday { get; set; }
    public decimal OutToday { get; set; }
    public int PendingCount { get; set; }
}

public class VoucherDto
{
    public Guid Id { get; set; }
    public string No { get; set; } = "";
    /// Receipt | Payment | Transfer
    public string Kind { get; set; } = "";
    public string KindLabel { get; set; } = "";
    /// Pending | Approved | Rejected | Cancelled
    public string Status { get; set; } = "";
    public string Currency { get; set; } = "DZD";
    public decimal Amount { get; set; }
    public decimal AmountDzd { get; set; }
    public decimal Rate { get; set; }
    /// What the other box received, in its own currency (transfers).
    public decimal? ToAmount { get; set; }
    public string Category { get; set; } = "";
    public string Description { get; set; } = "";
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public string MethodLabel { get; set; } = "";
    public string? ChequeNo { get; set; }
    public string CreatedBy { get; set; } = "";
    public Guid CashBoxId { get; set; }
    public string CashBoxName { get; set; } = "";
    public string? ToCashBoxName { get; set; }
    public Guid? CustomerAccountId { get; set; }
    public string? CustomerName { get; set; }
    public string? Party { get; set; }
}

public class CreateVoucherRequest
{
    /// Receipt | Payment | Transfer
    public string Kind { get; set; } = "";
    public Guid CashBoxId { get; set; }
    public Guid? ToCashBoxId { get; set; }
    public decimal Amount { get; set; }
    public decimal? Rate { get; set; }
    public decimal? ToAmount { get; set; }
    /// The category name without its "Kind:" prefix.
    public string Category { get; set; } = "";
    /// Cash | Cheque | Transfer
    public string Method { get; set; } = "";
    public string? ChequeNo { get; set; }
    public Guid? CustomerAccountId { get; set; }
    public Guid? SupplierId { get; set; }
    public string? Party { get; set; }
    public string Description { get; set; } = "";
}

// ------------------------------------------------------------------ late customers and follow-up

public class LateOverview
{
    public int Count { get; set; }
    public decimal Overdue { get; set; }
    public int OpenCases { get; set; }
    /// Months without any deduction before a customer counts as late.
    public int Threshold { get; set; }
    public int AwaitingCustomers { get; set; }
    public decimal AwaitingAmount { get; set; }
    /// yyyy-MM-dd
    public string? NextResultDate { get; set; }
    /// yyyy-MM of the last post file the reasons come from.
    public string? ReasonsUntil { get; set; }
    public bool PostFileLate { get; set; }
    public List<LateReasonCount> Reasons { get; set; } = new();
    public List<LateBucket> Buckets { get; set; } = new();
    public List<LateStageCount> Stages { get; set; } = new();
    public List<PostalAccountDto> PostalAccounts { get; set; } = new();
    public PagedResult<LateCustomerDto> Page { get; set; } = new();
}

public class LateStageCount
{
    public string Stage { get; set; } = "";
    public int Count { get; set; }
}

public class LateCustomerDto
{
    public Guid CustomerAccountId { get; set; }
    public string AccountNo { get; set; } = "";
    public string FullName { get; set; } = "";
    public string? Phone { get; set; }
    public decimal Overdue { get; set; }
    public decimal Balance { get; set; }
    public LateReasonDto? Reason { get; set; }
    /// Statuses of the last six months, oldest first (the deduction cell statuses: ok, rejected, …).
    public List<string> RecentMonths { get; set; } = new();
    /// yyyy-MM-dd, null when nothing was ever deducted.
    public string? LastPaymentDate { get; set; }
    /// The open follow-up case, if any, and its stage.
    public Guid? CaseId { get; set; }
    public string? Stage { get; set; }
}

public class FollowUpCaseDto
{
    public Guid Id { get; set; }
    public Guid CustomerAccountId { get; set; }
    public string CustomerName { get; set; } = "";
    public string Stage { get; set; } = "";
    public List<CaseNoteDto> Notes { get; set; } = new();
}

public class CaseNoteDto
{
    /// call | promise | …
    public string Kind { get; set; } = "";
    public string Text { get; set; } = "";
    public DateTimeOffset At { get; set; }
    public string By { get; set; } = "";
    public string? PromiseDate { get; set; }
    public decimal? PromiseAmount { get; set; }
}

public class OpenCaseRequest
{
    public Guid CustomerAccountId { get; set; }
}

public class CaseNoteRequest
{
    /// call | promise | …; a promise carries its date (yyyy-MM-dd) and amount.
    public string Kind { get; set; } = "";
    public string Text { get; set; } = "";
    public string? PromiseDate { get; set; }
    public decimal? PromiseAmount { get; set; }
}

/// Moves the case to Stage, or closes it (Close) with Note.
public class CaseStageRequest
{
    public string? Stage { get; set; }
    public bool Close { get; set; }
    public string? Note { get; set; }
}

// ------------------------------------------------------------------ journal

public class JournalPage
{
    public List<JournalEntryDto> Entries { get; set; } = new();
    public int Total { get; set; }
    public List<TrialRow> Trial { get; set; } = new();
    public List<LedgerAccountDto> Accounts { get; set; } = new();
    public List<PeriodDto> Periods { get; set; } = new();
}

public class JournalEntryDto
{
    public string No { get; set; } = "";
    /// yyyy-MM-dd
    public string Date { get; set; } = "";
    public string Description { get; set; } = "";
    public string SourceLabel { get; set; } = "";
    public string CreatedBy { get; set; } = "";
    /// "Cancelled" for a voided entry.
    public string Status { get; set; } = "";
    public decimal Total { get; set; }
    public List<JournalLineDto> Lines { get; set; } = new();
}

public class JournalLineDto
{
    public string AccountCode { get; set; } = "";
    public string AccountName { get; set; } = "";
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
}

public class LedgerAccountDto
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

public class TrialRow
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public decimal Debit { get; set; }
    public decimal Credit { get; set; }
}

public class PeriodDto
{
    /// yyyy-MM
    public string Month { get; set; } = "";
    public bool Locked { get; set; }
    public string By { get; set; } = "";
    public string? Reason { get; set; }
    public int Entries { get; set; }
}

/// Locks or reopens a month; a reopening gives its reason.
public class PeriodRequest
{
    public string Month { get; set; } = "";
    public bool Lock { get; set; }
    public string? Reason { get; set; }
}

public class CreateJournalRequest
{
    public string Description { get; set; } = "";
    public List<JournalLineDto> Lines { get; set; } = new();
}
