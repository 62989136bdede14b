// Stand-in of the program's server: the selling area's records (orders, agreements, their cheques, the sale
// settings) and their seed.
using MelroLix.Contracts;

namespace MelroLix.Server;

public class Order
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    /// <summary>Draft, Pending, Approved or Rejected.</summary>
    public string Status { get; set; } = "Draft";
    public Guid CustomerId { get; set; }
    public Guid ShopId { get; set; }
    public string Plan { get; set; } = "Ccp";
    public int Months { get; set; }
    public decimal DownPayment { get; set; }
    public Guid? AgreementId { get; set; }
    public string? Referral { get; set; }
    public string? IntermediaryFirstName { get; set; }
    public string? IntermediaryLastName { get; set; }
    public string? IntermediaryRelation { get; set; }
    public List<InvoiceLine> Lines { get; set; } = new();
    /// <summary>The discount rate when the order was saved; ProposedDiscount is computed from it.</summary>
    public decimal DiscountPct { get; set; }
    public decimal ProposedDiscount { get; set; }
    /// <summary>None, Accepted or Rejected.</summary>
    public string DiscountDecision { get; set; } = "None";
    public Guid CreatedById { get; set; }
    public string CreatedBy { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public string? DecidedBy { get; set; }
    public string? DecisionNote { get; set; }
    public Guid? InvoiceId { get; set; }
    public List<StoredFile> Statement { get; set; } = new();
    public decimal Total => Lines.Sum(l => l.UnitPrice * l.Quantity);
}

/// <summary>An uploaded file (statement page, cheque image) with its bytes.</summary>
public class StoredFile
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public string Kind { get; set; } = "";
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public byte[] Content { get; set; } = Array.Empty<byte>();
    public DateTimeOffset UploadedAt { get; set; }
    public string? UploadedBy { get; set; }
}

public class Agreement
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Name { get; set; } = "";
    public string Payer { get; set; } = "";
    public string? Notes { get; set; }
    public List<Guid> ShopIds { get; set; } = new();
    public bool IsActive { get; set; } = true;
}

public class AgreementCheque
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid AgreementId { get; set; }
    public string ChequeNo { get; set; } = "";
    public string ChequeDate { get; set; } = "";
    public string? Bank { get; set; }
    public string FromMonth { get; set; } = "";
    public string ToMonth { get; set; } = "";
    public decimal Amount { get; set; }
    public string? Note { get; set; }
    public int Customers { get; set; }
    public string CreatedBy { get; set; } = "";
    public StoredFile? Image { get; set; }
}

public partial class Store
{
    public List<Order> Orders { get; } = new();
    public List<Agreement> Agreements { get; } = new();
    public List<AgreementCheque> AgreementCheques { get; } = new();
    /// <summary>Sale settings by company id.</summary>
    public Dictionary<Guid, SaleSettingsDto> SaleSettings { get; } = new();

    public SaleSettingsDto Settings(Guid companyId) =>
        SaleSettings.TryGetValue(companyId, out var s) ? s
            : SaleSettings[companyId] = new SaleSettingsDto { Durations = { 6, 10, 12, 18, 24 }, DiscountPct = 10, RecentSaleMonths = 3, DeductionDay = 25 };

    private void SeedSales()
    {
        var c1 = SeedIds.Company1;
        Settings(c1);
        Settings(SeedIds.Company2);
        var bmr = new Agreement
        {
            Id = SeedIds.Id(12, 1), CompanyId = c1, Name = "بلدية بئر مراد رايس", Payer = "بلدية بئر مراد رايس · المحاسب الرئيسي",
            Notes = "لموظفي البلدية الدائمين فقط.", ShopIds = { SeedIds.ShopAlger }
        };
        Agreements.Add(bmr);
        Agreements.Add(new Agreement
        {
            Id = SeedIds.Id(12, 2), CompanyId = c1, Name = "مديرية الأشغال العمومية لوهران", Payer = "مديرية الأشغال العمومية",
            ShopIds = { SeedIds.ShopOran }, IsActive = false
        });
        // Two municipal employees buying under the agreement: the municipality pays their instalments by cheque
        // (this month's cheque has not come yet for the first).
        var today = Today;
        foreach (var (n, name, phone, item, paid) in new[] { (21, "سليمة بن يوسف", "0550 77 88 99", 4, 1), (22, "نور الدين عمراني", "0661 33 22 11", 2, 2) })
        {
            var c = AddCustomer(n, c1, name, phone, "بلدية بئر مراد رايس", "بئر مراد رايس", SeedIds.ShopAlger, today.AddMonths(-6));
            Sell(c, today.AddMonths(-2).AddDays(-5), 10, new[] { Item(SeedIds.Id(6, item))! }, paid);
            var inv = Invoices[^1];
            inv.Plan = "Agreement";
            inv.AgreementId = bmr.Id;
            foreach (var p in Payments.Where(p => p.InvoiceId == inv.Id)) p.Source = "Agreement";
        }

        // One order waiting for approval (with a down payment, so a discount is proposed) and a seller's draft.
        var seller = Users.First(u => u.Id == SeedIds.Seller);
        AddOrder(SeedIds.Id(8, 1), SeedIds.ShopAlger, "General", 12, 20000, "Pending", seller, today.AddDays(-1), (SeedIds.Id(6, 4), 1));
        AddOrder(SeedIds.Id(8, 3), SeedIds.ShopAlger, "Ccp", 18, 0, "Draft", seller, today, (SeedIds.Id(6, 2), 1));
    }

    private void AddOrder(Guid customer, Guid shop, string plan, int months, decimal down, string status, User by, DateOnly day, params (Guid Item, int Qty)[] lines)
    {
        var o = new Order
        {
            Id = SeedIds.Id(13, Orders.Count + 1), CompanyId = Customer(customer)!.CompanyId, No = $"BC{day.Year}-{Next("order"):D4}",
            Status = status, CustomerId = customer, ShopId = shop, Plan = plan, Months = months, DownPayment = down, Referral = "Direct",
            CreatedById = by.Id, CreatedBy = by.FullName, CreatedAt = new DateTimeOffset(day.ToDateTime(new TimeOnly(11, 0)))
        };
        foreach (var (id, qty) in lines)
        {
            var item = Item(id)!;
            o.Lines.Add(new InvoiceLine { Id = Guid.NewGuid(), ItemId = id, ItemName = item.Name, Quantity = qty, UnitPrice = item.Prices.First(p => p.Months == months).Price });
        }
        o.DiscountPct = Settings(o.CompanyId).DiscountPct;
        o.ProposedDiscount = Math.Round(down * o.DiscountPct / 100);
        Orders.Add(o);
    }
}
