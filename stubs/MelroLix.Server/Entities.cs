// Stand-in of the program's server: the records the in-memory store keeps. Endpoints turn them into the contracts DTOs.
using MelroLix.Contracts;

namespace MelroLix.Server;

public class Company
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

public class User
{
    public Guid Id { get; set; }
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public string FullName { get; set; } = "";
    public string Role { get; set; } = "";
    public List<Guid> CompanyIds { get; set; } = new();
    /// <summary>The company a login without CompanyId opens.</summary>
    public Guid DefaultCompanyId { get; set; }
    public Guid? ShopId { get; set; }
    public Guid? EmployeeId { get; set; }
    public List<string> Permissions { get; set; } = new();
    public List<string> Soon { get; set; } = new();
}

public class Shop
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Wilaya { get; set; }
    public bool AllowOrderWithoutStatement { get; set; }
    public Guid? WarehouseId { get; set; }
}

public class Warehouse
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public Guid? ShopId { get; set; }
}

public class Employee
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string FullName { get; set; } = "";
    public string? JobTitle { get; set; }
    public string? Role { get; set; }
    public string? Phone { get; set; }
    public Guid? ShopId { get; set; }
    public Guid? WarehouseId { get; set; }
    public string ShiftStart { get; set; } = "08:00";
    public string ShiftEnd { get; set; } = "16:00";
    public decimal Salary { get; set; }
    public decimal LeaveBalance { get; set; }
}

public class Item
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>Arabic category name (تبريد, مطبخ, تلفاز, هواتف, حواسيب pick the icon in the program).</summary>
    public string Category { get; set; } = "";
    public bool TracksSerial { get; set; }
    public string? Brand { get; set; }
    public string? Barcode { get; set; }
    public decimal Cost { get; set; }
    public decimal CashPrice { get; set; }
    /// <summary>Instalment price by number of months.</summary>
    public List<PriceDto> Prices { get; set; } = new();
    /// <summary>Quantity on hand by warehouse id.</summary>
    public Dictionary<Guid, int> Stock { get; set; } = new();
}

public class Supplier
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? Rc { get; set; }
    public string? Nif { get; set; }
    public string? Category { get; set; }
    /// <summary>What the company owes the supplier.</summary>
    public decimal Balance { get; set; }
}

public class Customer
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string AccountNo { get; set; } = "";
    public string FullName { get; set; } = "";
    public string? NationalId { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? EmployerName { get; set; }
    public string? AreaName { get; set; }
    /// <summary>Salary account the monthly deduction is taken from.</summary>
    public string? DeductionAccountNumber { get; set; }
    public Guid? ShopId { get; set; }
    /// <summary>File review: Pending, NeedsInfo, Rejected or Approved.</summary>
    public string Review { get; set; } = "Approved";
    public string? ReviewNote { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
}

public class Invoice
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid CustomerId { get; set; }
    public Guid? ShopId { get; set; }
    public string No { get; set; } = "";
    public DateOnly Date { get; set; }
    /// <summary>Cash, Ccp, General or Agreement.</summary>
    public string Plan { get; set; } = "Ccp";
    /// <summary>The agreement whose payer pays the instalments (Plan Agreement).</summary>
    public Guid? AgreementId { get; set; }
    public int Months { get; set; }
    public decimal DownPayment { get; set; }
    public bool Cancelled { get; set; }
    public List<InvoiceLine> Lines { get; set; } = new();
    public List<Installment> Installments { get; set; } = new();
    public decimal Total => Lines.Sum(l => l.UnitPrice * l.Quantity);
}

public class InvoiceLine
{
    public Guid Id { get; set; }
    public Guid ItemId { get; set; }
    public string ItemName { get; set; } = "";
    public int Quantity { get; set; } = 1;
    public decimal UnitPrice { get; set; }
    public string? Serial { get; set; }
    public bool Returned { get; set; }
}

public class Installment
{
    public int Seq { get; set; }
    public DateOnly DueDate { get; set; }
    public decimal Amount { get; set; }
    public decimal Paid { get; set; }
    public decimal Remaining => Amount - Paid;
}

public class Payment
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid CustomerId { get; set; }
    public Guid? InvoiceId { get; set; }
    public DateOnly Date { get; set; }
    public decimal Amount { get; set; }
    /// <summary>Cash, Deduction, ...</summary>
    public string Source { get; set; } = "Cash";
    public string? By { get; set; }
    public string? Reference { get; set; }
}
