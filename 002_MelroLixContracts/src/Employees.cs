/*
 * Data shapes for a shop's daily summary, sale settings, agreements and the cheques paid under
 * them. The classes carry no logic: they are get/set properties with empty strings and empty lists
 * as defaults. A cheque flows through three shapes: a preview request returns a ChequePreview
 * whose lines are ChequeAllocationLine rows, and a save request repeats the same agreement, month
 * range, amount and exclusions plus the cheque details. LastSaleDto is the recent-sale shape
 * embedded in OrderDto.
 */
using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

/// <summary>
/// PresentCount and StaffCount are set separately from the Staff list; nothing makes them agree
/// with its contents.
/// </summary>
public class ShopToday
{
    public Guid ShopId { get; set; }
    public string ShopName { get; set; } = "";
    public decimal SalesToday { get; set; }
    public int InvoicesToday { get; set; }
    public decimal CollectedToday { get; set; }
    public int PendingApprovals { get; set; }
    public int PresentCount { get; set; }
    public int StaffCount { get; set; }
    public List<StaffPresence> Staff { get; set; } = new();
}

public class StaffPresence
{
    public Guid EmployeeId { get; set; }
    public string FullName { get; set; } = "";
    public string Initials { get; set; } = "";
    /// present | late | absent | onLeave
    public string Status { get; set; } = "";
    public string? CheckIn { get; set; }
}

/// The discount / recent-sale settings. Companies choose operational
/// settings here instead of relying on factory constants.
public class SaleSettingsDto
{
    /// <summary>
    /// Empty by default; SaveSaleSettingsRequest below carries the same four fields for writing
    /// them back.
    /// </summary>
    public List<int> Durations { get; set; } = new();
    public decimal DiscountPct { get; set; }
    public int RecentSaleMonths { get; set; }
    public int DeductionDay { get; set; }
}

public class AgreementOption
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public List<Guid> ShopIds { get; set; } = new();
}

/// <summary>
/// ShopIds and ShopNames are parallel lists filled separately; nothing here keeps them the same
/// length.
/// </summary>
public class AgreementDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// Who pays for installments under this agreement (office / branch / head).
    public string Payer { get; set; } = "";
    public string? Notes { get; set; }
    public List<Guid> ShopIds { get; set; } = new();
    public List<string> ShopNames { get; set; } = new();
    public bool IsActive { get; set; }
    /// Customers this agreement governs right now.
    public int ActiveCustomers { get; set; }
    public decimal DueThisMonth { get; set; }
    /// <summary>
    /// The date is nullable, for an agreement with no cheque yet, while the month count stays 0 by
    /// default.
    /// </summary>
    public string? LastChequeDate { get; set; }
    public int LastChequeMonths { get; set; }
}

public class SaveAgreementRequest
{
    public string Name { get; set; } = "";
    public string Payer { get; set; } = "";
    /// <summary>
    /// A newly saved agreement is active unless the caller sets false.
    /// </summary>
    public bool IsActive { get; set; } = true;
    public string? Notes { get; set; }
    public List<Guid> ShopIds { get; set; } = new();
}

public class SaveSaleSettingsRequest
{
    public List<int> Durations { get; set; } = new();
    public decimal DiscountPct { get; set; }
    public int RecentSaleMonths { get; set; }
    public int DeductionDay { get; set; }
}

public class LastSaleDto
{
    public string InvoiceNo { get; set; } = "";
    public string Date { get; set; } = "";
    public string Description { get; set; } = "";
    /// <summary>
    /// A whole number of days, set by whoever fills the object rather than computed from Date.
    /// </summary>
    public int DaysAgo { get; set; }
    public int Months { get; set; }
}

/// One row of what a cheque pays.
public class ChequeAllocationLine
{
    public Guid CustomerAccountId { get; set; }
    public string CustomerName { get; set; } = "";
    public string AccountNo { get; set; } = "";
    /// The invoice owing for those months, so the journal entry can name it.
    public string InvoiceNo { get; set; } = "";
    public List<string> Months { get; set; } = new();
    public decimal Expected { get; set; }
    /// <summary>
    /// Defaults to true, so a line counts as part of the cheque unless it is switched off.
    /// </summary>
    public bool Included { get; set; } = true;
    public string? Note { get; set; }
    /// <summary>
    /// Kept beside Expected, so a line can show what it owed and what it received separately.
    /// </summary>
    public decimal Allocated { get; set; }
}

/// <summary>
/// FromMonth and ToMonth are plain strings; an empty ToMonth is the absent case the comment on it
/// describes.
/// </summary>
public class ChequePreviewRequest
{
    public Guid AgreementId { get; set; }
    public string FromMonth { get; set; } = "";
    /// Optional: when absent the range runs to the end of the cycle.
    public string ToMonth { get; set; } = "";
    public decimal Amount { get; set; }
    /// Customers to leave out of this cheque.
    public List<Guid> Excluded { get; set; } = new();
}

public class ChequePreview
{
    public decimal Expected { get; set; }
    public decimal Amount { get; set; }
    /// <summary>
    /// Set by whoever builds the preview; this class does not compute it from Expected and Amount.
    /// </summary>
    public decimal Difference { get; set; }
    public int Customers { get; set; }
    public int Installments { get; set; }
    public List<ChequeAllocationLine> Lines { get; set; } = new();
}

/// <summary>
/// Repeats the preview request's agreement, months, amount and exclusions, and adds the cheque's
/// own number, date, bank and note.
/// </summary>
public class SaveChequeRequest
{
    public Guid AgreementId { get; set; }
    public string? Bank { get; set; }
    public string ChequeNo { get; set; } = "";
    public string ChequeDate { get; set; } = "";
    public string FromMonth { get; set; } = "";
    public string ToMonth { get; set; } = "";
    public decimal Amount { get; set; }
    public string? Note { get; set; }
    public List<Guid> Excluded { get; set; } = new();
}

public class AgreementPaymentDto
{
    public Guid Id { get; set; }
    public Guid AgreementId { get; set; }
    public string AgreementName { get; set; } = "";
    public string ChequeNo { get; set; } = "";
    public string ChequeDate { get; set; } = "";
    public string? Bank { get; set; }
    public string FromMonth { get; set; } = "";
    public string ToMonth { get; set; } = "";
    public decimal Amount { get; set; }
    /// <summary>
    /// Only a flag; the image itself is not part of this shape.
    /// </summary>
    public bool HasImage { get; set; }
    public int Customers { get; set; }
    public string CreatedBy { get; set; } = "";
}
