// Stand-in of the program's server: the customers area's data (documents, review, lookups, postal accounts,
// deduction orders and attempts, after-sale requests, sale clips) and its seed.
namespace MelroLix.Server;

public class CustomerDoc
{
    public Guid Id { get; set; }
    public Guid CustomerId { get; set; }
    public string Kind { get; set; } = "";
    public string FileName { get; set; } = "";
    public string ContentType { get; set; } = "";
    public byte[] Content { get; set; } = [];
    public DateTimeOffset UploadedAt { get; set; }
    public string? UploadedBy { get; set; }
}

/// <summary>A required document of a customer file and the kinds that satisfy it.</summary>
public record DocRule(string Key, string Label, string Hint, params string[] Kinds);

public class Lookup
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>employer | area</summary>
    public string Kind { get; set; } = "";
    public string Name { get; set; } = "";
}

public class PostalAccount
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Name { get; set; } = "";
}

public class CustomerEvent
{
    public Guid CustomerId { get; set; }
    public string Label { get; set; } = "";
    public DateTimeOffset At { get; set; }
    public string? Reason { get; set; }
    public string? By { get; set; }
}

/// <summary>A standing salary-deduction order sent to the post office for an invoice.</summary>
public class DeductionOrder
{
    public Guid CustomerId { get; set; }
    public Guid? InvoiceId { get; set; }
    public string Reference { get; set; } = "";
    public Guid? PostalAccountId { get; set; }
    public string FirstMonth { get; set; } = "";
    public string LastMonth { get; set; } = "";
    public decimal MonthlyAmount { get; set; }
}

/// <summary>One line of a post-office result file: the deduction tried for a month.</summary>
public class DeductionAttempt
{
    public Guid CustomerId { get; set; }
    public string Reference { get; set; } = "";
    public string Month { get; set; } = "";
    public decimal Expected { get; set; }
    public decimal Amount { get; set; }
    /// <summary>collected | rejected | other</summary>
    public string Outcome { get; set; } = "";
    public DateOnly? DeductedOn { get; set; }
    public bool InAccounts { get; set; }
    public string FileName { get; set; } = "";
    public int Copies { get; set; } = 1;
}

public class AfterSale
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    public string Kind { get; set; } = "";
    public string Status { get; set; } = "Pending";
    public Guid CustomerId { get; set; }
    public Guid? InvoiceId { get; set; }
    public Guid? LineId { get; set; }
    public decimal Amount { get; set; }
    public int? Months { get; set; }
    public DateOnly? FirstDue { get; set; }
    public string? Reason { get; set; }
    public string CreatedBy { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public string? DecidedBy { get; set; }
    public string? Result { get; set; }
}

public partial class Store
{
    public static readonly DocRule[] DocRules =
    {
        new("salary", "كشف الراتب", "آخر كشف راتب، لا يتجاوز ثلاثة أشهر", "SalarySlip"),
        new("work", "شهادة العمل أو التقاعد", "شهادة عمل حديثة أو شهادة تقاعد", "WorkCertificate", "RetirementCertificate"),
        new("birth", "شهادة الميلاد", "النسخة الأصلية", "BirthCertificate"),
        new("id", "بطاقة التعريف", "الوجهان في ملف واحد أو ملفين", "NationalId"),
        new("residence", "شهادة الإقامة", "صادرة عن البلدية", "ResidenceCertificate"),
        new("cheque", "صك بريدي مشطوب", "باسم العميل", "CrossedCheque"),
        new("statement", "كشف الحساب البريدي", "آخر كشف للحساب الجاري", "PostalStatement"),
    };

    public List<CustomerDoc> CustomerDocs { get; } = new();
    public List<Lookup> Lookups { get; } = new();
    public List<PostalAccount> PostalAccounts { get; } = new();
    public List<CustomerEvent> CustomerEvents { get; } = new();
    public List<DeductionOrder> DeductionOrders { get; } = new();
    public List<DeductionAttempt> DeductionAttempts { get; } = new();
    public List<AfterSale> AfterSales { get; } = new();
    /// <summary>Customers written off as bad debt.</summary>
    public HashSet<Guid> BadDebts { get; } = new();
    /// <summary>The customer's postal account.</summary>
    public Dictionary<Guid, Guid> CustomerPostalAccount { get; } = new();
    /// <summary>Who took the last review decision on a file, and when.</summary>
    public Dictionary<Guid, (string By, DateTimeOffset At)> Reviews { get; } = new();
    /// <summary>The last reading of a customer's documents, and when the documents last changed.</summary>
    public Dictionary<Guid, MelroLix.Contracts.CustomerAnalysisDto> Analyses { get; } = new();
    public Dictionary<Guid, DateTimeOffset> DocsChangedAt { get; } = new();
    /// <summary>Last payment of an instalment: (invoice, seq) → date and source.</summary>
    public Dictionary<(Guid, int), (DateOnly Date, string Source)> InstallmentPayments { get; } = new();
    public bool DocsAiEnabled { get; set; } = true;
    /// <summary>Day of the month the post office takes the deductions.</summary>

    private void SeedCustomers()
    {
        foreach (var company in Companies)
        {
            foreach (var name in Customers.Where(c => c.CompanyId == company.Id).Select(c => c.EmployerName!).Append("وزارة الدفاع الوطني").Distinct())
                Lookups.Add(new Lookup { Id = SeedIds.Id(20, Lookups.Count + 1), CompanyId = company.Id, Kind = "employer", Name = name });
            foreach (var name in Customers.Where(c => c.CompanyId == company.Id).Select(c => c.AreaName!).Distinct())
                Lookups.Add(new Lookup { Id = SeedIds.Id(20, Lookups.Count + 1), CompanyId = company.Id, Kind = "area", Name = name });
            foreach (var name in company.Code == "001" ? new[] { "CCP Alger Centre", "CCP Oran" } : new[] { "CCP Constantine", "CCP Sétif" })
                PostalAccounts.Add(new PostalAccount { Id = SeedIds.Id(21, PostalAccounts.Count + 1), CompanyId = company.Id, Name = name });
        }
        foreach (var c in Customers)
        {
            CustomerPostalAccount[c.Id] = PostalAccounts.First(p => p.CompanyId == c.CompanyId).Id;
            CustomerEvents.Add(new CustomerEvent { CustomerId = c.Id, Label = "فتح الملف", At = c.CreatedAt, By = c.CreatedBy });
            if (c.Review != "Pending")
                foreach (var rule in DocRules)
                    CustomerDocs.Add(new CustomerDoc
                    {
                        Id = SeedIds.Id(22, CustomerDocs.Count + 1), CustomerId = c.Id, Kind = rule.Kinds[0], FileName = rule.Key + ".pdf",
                        ContentType = "application/pdf", Content = System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 " + new string('x', 20000)),
                        UploadedAt = c.CreatedAt, UploadedBy = c.CreatedBy
                    });
        }
        // Customer 4's file waits with two of its documents.
        foreach (var kind in new[] { "NationalId", "SalarySlip" })
            CustomerDocs.Add(new CustomerDoc
            {
                Id = SeedIds.Id(22, CustomerDocs.Count + 1), CustomerId = SeedIds.Id(8, 4), Kind = kind, FileName = kind + ".jpg",
                ContentType = "image/jpeg", Content = new byte[30000], UploadedAt = Now.AddDays(-2), UploadedBy = "سمير حداد"
            });

        // Deduction orders for each instalment invoice; one attempt a month that fell due, as the post's result files say.
        foreach (var inv in Invoices.Where(i => i.Plan == "Ccp"))
        {
            var order = new DeductionOrder
            {
                CustomerId = inv.CustomerId, InvoiceId = inv.Id, Reference = "OP-" + inv.No[1..], PostalAccountId = CustomerPostalAccount[inv.CustomerId],
                FirstMonth = inv.Installments[0].DueDate.ToString("yyyy-MM"), LastMonth = inv.Installments[^1].DueDate.ToString("yyyy-MM"),
                MonthlyAmount = inv.Installments[0].Amount
            };
            DeductionOrders.Add(order);
            foreach (var ins in inv.Installments.Where(i => i.DueDate < Today))
            {
                InstallmentPayments[(inv.Id, ins.Seq)] = (ins.DueDate, "Deduction");
                var outcome = ins.Paid >= ins.Amount ? "collected" : "rejected";
                DeductionAttempts.Add(new DeductionAttempt
                {
                    CustomerId = inv.CustomerId, Reference = order.Reference, Month = ins.DueDate.ToString("yyyy-MM"), Expected = ins.Amount,
                    Amount = ins.Paid, Outcome = ins.Paid > 0 && ins.Paid < ins.Amount ? "other" : outcome,
                    DeductedOn = ins.Paid > 0 ? ins.DueDate : null, InAccounts = ins.Paid > 0,
                    FileName = $"CCP_{ins.DueDate:yyyyMM}.xlsx", Copies = outcome == "rejected" ? 2 : 1
                });
            }
            foreach (var ins in inv.Installments.Where(i => i.Paid == 0)) InstallmentPayments.Remove((inv.Id, ins.Seq));
        }

        // A ready sale clip of customer 1's invoice, and one the recorder failed to pull.
        var first = Invoices.First(i => i.CustomerId == SeedIds.Id(8, 1));
        var at = new DateTimeOffset(first.Date.ToDateTime(new TimeOnly(11, 20)));
        Clips.Add(new Clip
        {
            Id = SeedIds.Id(23, 1), CompanyId = first.CompanyId, ShopId = first.ShopId!.Value, CustomerId = first.CustomerId, InvoiceId = first.Id,
            Status = "Ready", Channel = 1, CameraName = "الصندوق", CreatedAt = at, MomentAt = at, StartAt = at.AddSeconds(-60), EndAt = at.AddSeconds(120), Attempts = 1,
            Data = [0, 0, 0, 0x18, (byte)'f', (byte)'t', (byte)'y', (byte)'p', (byte)'m', (byte)'p', (byte)'4', (byte)'2', .. new byte[4 << 20]],   // a clip's usual size, as the storage panel averages it
        });
        at = Now.AddDays(-1);
        Clips.Add(new Clip
        {
            Id = SeedIds.Id(23, 2), CompanyId = first.CompanyId, ShopId = first.ShopId!.Value, CustomerId = first.CustomerId, InvoiceId = first.Id,
            Status = "Failed", Attempts = 3, Error = "جهاز التسجيل لم يرد.", Channel = 1, CameraName = "الصندوق",
            CreatedAt = at, MomentAt = at, StartAt = at.AddSeconds(-60), EndAt = at.AddSeconds(120),
        });
    }
}
