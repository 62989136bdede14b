// Stand-in of the program's server: cash boxes, vouchers, the journal and its periods, late follow-up cases.
// Balances are summed from approved vouchers; vouchers (and seeded deductions) write journal entries.
using MelroLix.Contracts;

namespace MelroLix.Server;

public class CashBox
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>Cash, Bank or Postal.</summary>
    public string Kind { get; set; } = "Cash";
    public string Currency { get; set; } = "DZD";
    /// <summary>Dinars for one unit of the box's currency.</summary>
    public decimal Rate { get; set; } = 1;
    public string? AccountNo { get; set; }
    public Guid? ShopId { get; set; }
    /// <summary>Its ledger account.</summary>
    public string Code { get; set; } = "";
}

public class Voucher
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    /// <summary>Receipt, Payment or Transfer.</summary>
    public string Kind { get; set; } = "";
    /// <summary>Pending, Approved, Rejected or Cancelled.</summary>
    public string Status { get; set; } = "";
    public Guid CashBoxId { get; set; }
    public Guid? ToCashBoxId { get; set; }
    public decimal Amount { get; set; }
    public decimal Rate { get; set; } = 1;
    public decimal? ToAmount { get; set; }
    public string Category { get; set; } = "";
    public string Method { get; set; } = "Cash";
    public string? ChequeNo { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? SupplierId { get; set; }
    public string? Party { get; set; }
    public string Description { get; set; } = "";
    public DateOnly Date { get; set; }
    public DateTimeOffset At { get; set; }
    public string CreatedBy { get; set; } = "";
    public string? Note { get; set; }
    /// <summary>The customer payments a receipt made, one per invoice instalment it paid.</summary>
    public List<(Guid InvoiceId, int Seq, Guid PaymentId, decimal Amount)> Allocations { get; } = new();
    public decimal AmountDzd => Math.Round(Amount * Rate, 2);
}

public class JournalEntry
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    public DateOnly Date { get; set; }
    public string Description { get; set; } = "";
    /// <summary>voucher, deduction or manual.</summary>
    public string Source { get; set; } = "manual";
    public string CreatedBy { get; set; } = "";
    /// <summary>Posted, or Cancelled once reversed.</summary>
    public string Status { get; set; } = "Posted";
    public Guid? VoucherId { get; set; }
    public List<(string Code, decimal Debit, decimal Credit)> Lines { get; set; } = new();
}

public class Period
{
    public Guid CompanyId { get; set; }
    /// <summary>yyyy-MM</summary>
    public string Month { get; set; } = "";
    public bool Locked { get; set; }
    public string By { get; set; } = "";
    public string? Reason { get; set; }
}

public class FollowUpCase
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid CustomerId { get; set; }
    public string Stage { get; set; } = "";
    public bool Closed { get; set; }
    public List<CaseNoteDto> Notes { get; } = new();
}

public partial class Store
{
    public List<CashBox> CashBoxes { get; } = new();
    public List<Voucher> Vouchers { get; } = new();
    public List<JournalEntry> Journal { get; } = new();
    public List<Period> Periods { get; } = new();
    public List<FollowUpCase> FollowUpCases { get; } = new();

    /// <summary>The form's categories ("Kind:Name") and the ledger account each one posts to.</summary>
    public static readonly Dictionary<string, string> VoucherCategories = new()
    {
        ["Receipt:تحصيل قسط"] = "411", ["Receipt:بيع نقدي"] = "700", ["Receipt:إيداع"] = "455", ["Receipt:إيراد آخر"] = "758",
        ["Payment:تسديد مورد"] = "401", ["Payment:مصاريف تشغيل"] = "626", ["Payment:أجور"] = "631", ["Payment:إرجاع سحب زائد"] = "411",
        ["Transfer:تحويل بين الصناديق"] = "581",
    };

    public static readonly Dictionary<string, string> LedgerNames = new()
    {
        ["401"] = "الموردون", ["411"] = "العملاء", ["455"] = "حساب الشركاء", ["581"] = "تحويلات داخلية", ["626"] = "مصاريف التشغيل",
        ["631"] = "أجور المستخدمين", ["700"] = "المبيعات", ["758"] = "إيرادات أخرى",
    };

    /// <summary>Follow-up stages in their order; a new case starts at the first.</summary>
    public static readonly string[] CaseStages = { "متابعة هاتفية", "وعد بالدفع", "إنذار كتابي", "إحالة قانونية" };
    public const int LateThresholdMonths = 2;

    private void SeedFinance()
    {
        var c1 = SeedIds.Company1;
        var main = AddBox(1, c1, "الصندوق الرئيسي", "Cash", "5311");
        var alger = AddBox(2, c1, "صندوق متجر الجزائر الوسطى", "Cash", "5312", shop: SeedIds.ShopAlger);
        var oran = AddBox(3, c1, "صندوق متجر وهران", "Cash", "5313", shop: SeedIds.ShopOran);
        var bank = AddBox(4, c1, "البنك الوطني الجزائري", "Bank", "5121", account: "001 00123 0300000123 45");
        var post = AddBox(5, c1, "الحساب البريدي الجاري", "Postal", "5171", account: "0023456789 12");
        var eur = AddBox(6, c1, "صندوق العملة الصعبة", "Cash", "5314", currency: "EUR", rate: 250);
        var c2box = AddBox(7, SeedIds.Company2, "صندوق متجر قسنطينة", "Cash", "5311", shop: SeedIds.ShopConstantine);

        var by = "نادية بوزيد";
        var start = Today.AddMonths(-2);
        foreach (var (box, amount) in new[] { (main, 850000m), (alger, 120000m), (oran, 90000m), (bank, 2400000m), (post, 640000m), (eur, 3000m), (c2box, 150000m) })
            SeedVoucher(box, "Receipt", "إيداع", amount, start, by, "رصيد افتتاحي");
        SeedVoucher(bank, "Payment", "تسديد مورد", 180000, Today.AddDays(-20), by, "دفعة على فاتورة شراء", supplier: Suppliers[0]);
        SeedVoucher(alger, "Receipt", "بيع نقدي", 37000, Today, "سمير حداد", "طباخة نقداً");
        SeedVoucher(alger, "Payment", "مصاريف تشغيل", 12000, Today, "سمير حداد", "فاتورة الكهرباء", approved: false);
        var t = SeedVoucher(alger, "Transfer", "تحويل بين الصناديق", 100000, Today, "سمير حداد", "إيداع المداخيل في البنك", approved: false);
        t.ToCashBoxId = bank.Id;

        // Deductions already collected (the seed's payments) stand in the journal: postal account against customers.
        foreach (var p in Payments.Where(p => p.Source == "Deduction").OrderBy(p => p.Date)) PostDeduction(p, "النظام");

        // Months before the last one are closed.
        for (var m = Today.AddMonths(-6); m < Today.AddMonths(-1); m = m.AddMonths(1))
            Periods.Add(new Period { CompanyId = c1, Month = m.ToString("yyyy-MM"), Locked = true, By = by });
    }

    private CashBox AddBox(int n, Guid company, string name, string kind, string code, Guid? shop = null, string? account = null,
        string currency = "DZD", decimal rate = 1)
    {
        var b = new CashBox { Id = SeedIds.Id(20, n), CompanyId = company, Name = name, Kind = kind, Code = code, ShopId = shop,
            AccountNo = account, Currency = currency, Rate = rate };
        CashBoxes.Add(b);
        return b;
    }

    private Voucher SeedVoucher(CashBox box, string kind, string category, decimal amount, DateOnly date, string by, string description,
        bool approved = true, Supplier? supplier = null)
    {
        // Seeded at 09:00 of its day, or at the start when that is still ahead, so a new voucher lists above it.
        var v = new Voucher
        {
            Id = SeedIds.Id(21, Vouchers.Count + 1), CompanyId = box.CompanyId, No = NextVoucherNo(kind), Kind = kind, Status = "Pending",
            CashBoxId = box.Id, Amount = amount, Rate = box.Rate, Category = category, Description = description, Date = date,
            At = new[] { new DateTimeOffset(date.ToDateTime(new TimeOnly(9, 0))), Now }.Min(), CreatedBy = by, SupplierId = supplier?.Id, Party = supplier?.Name,
        };
        Vouchers.Add(v);
        if (approved) { v.Status = "Approved"; PostVoucher(v, by, reverse: false, date); }
        return v;
    }

    public string NextVoucherNo(string kind) =>
        (kind switch { "Receipt" => "RC", "Payment" => "PV", _ => "TR" }) + "-" + Next("voucher." + kind).ToString("D5");

    public CashBox? Box(Guid? id) => CashBoxes.FirstOrDefault(b => b.Id == id);

    public static string KindLabel(string kind) => kind switch { "Receipt" => "سند قبض", "Payment" => "سند صرف", _ => "تحويل" };
    public static string BoxKindLabel(string kind) => kind switch { "Bank" => "حساب بنكي", "Postal" => "حساب بريدي", _ => "صندوق نقدي" };
    public static string MethodLabel(string method) => method switch { "Cheque" => "شيك", "Transfer" => "تحويل", _ => "نقداً" };

    /// <summary>What an approved voucher put into (positive) or took out of (negative) a box, in the box's currency.</summary>
    public static decimal Effect(Voucher v, Guid box) =>
        v.Status != "Approved" ? 0
        : v.Kind == "Receipt" ? (v.CashBoxId == box ? v.Amount : 0)
        : v.Kind == "Payment" ? (v.CashBoxId == box ? -v.Amount : 0)
        : (v.CashBoxId == box ? -v.Amount : 0) + (v.ToCashBoxId == box ? v.ToAmount ?? v.Amount : 0);

    public decimal BoxBalance(CashBox b) => Vouchers.Where(v => v.CompanyId == b.CompanyId).Sum(v => Effect(v, b.Id));

    public bool IsLocked(Guid company, DateOnly date) =>
        Periods.Any(p => p.CompanyId == company && p.Locked && p.Month == date.ToString("yyyy-MM"));

    /// <summary>A collected deduction in the journal: the postal account against the customers' account.</summary>
    public void PostDeduction(Payment p, string by) =>
        PostEntry(p.CompanyId, p.Date, "deduction", "اقتطاع قسط " + Customer(p.CustomerId)?.FullName, by, null,
            (CashBoxes.FirstOrDefault(b => b.CompanyId == p.CompanyId && b.Kind == "Postal")?.Code ?? "5171", p.Amount, 0), ("411", 0, p.Amount));

    /// <summary>Writes a journal entry; refuses one in a closed month. Call under the lock.</summary>
    public JournalEntry PostEntry(Guid company, DateOnly date, string source, string description, string by, Guid? voucherId,
        params (string Code, decimal Debit, decimal Credit)[] lines)
    {
        if (IsLocked(company, date))
            throw new ApiProblem(409, "period_locked", $"شهر {date:yyyy-MM} مقفل: لا يُسجَّل فيه شيء قبل إعادة فتحه.");
        var e = new JournalEntry
        {
            Id = Guid.NewGuid(), CompanyId = company, No = "JE-" + Next("journal." + company).ToString("D5"), Date = date,
            Description = description, Source = source, CreatedBy = by, VoucherId = voucherId, Lines = lines.ToList(),
        };
        Journal.Add(e);
        return e;
    }

    /// <summary>The entry of an approved voucher (or its reversal), in dinars.</summary>
    public void PostVoucher(Voucher v, string by, bool reverse, DateOnly? date = null)
    {
        var box = Box(v.CashBoxId)!;
        var amount = v.AmountDzd;
        var (debit, credit) = v.Kind switch
        {
            "Receipt" => (box.Code, VoucherCategories.GetValueOrDefault("Receipt:" + v.Category, "758")),
            "Payment" => (VoucherCategories.GetValueOrDefault("Payment:" + v.Category, "626"), box.Code),
            _ => (Box(v.ToCashBoxId)?.Code ?? "581", box.Code),
        };
        if (reverse) (debit, credit) = (credit, debit);
        var text = (reverse ? "إلغاء " : "") + KindLabel(v.Kind) + " " + v.No + " · " + v.Category;
        PostEntry(v.CompanyId, date ?? Today, "voucher", text, by, v.Id, (debit, amount, 0), (credit, 0, amount));
    }

    /// <summary>A receipt against a customer pays the customer's oldest unpaid instalments first.</summary>
    public void Allocate(Voucher v, string by)
    {
        var left = v.AmountDzd;
        foreach (var (inv, ins) in Invoices.Where(i => i.CustomerId == v.CustomerId && !i.Cancelled)
                     .SelectMany(i => i.Installments.Select(x => (i, x))).Where(p => p.x.Remaining > 0).OrderBy(p => p.x.DueDate).ToList())
        {
            if (left <= 0) break;
            var pay = Math.Min(left, ins.Remaining);
            ins.Paid += pay;
            left -= pay;
            var p = new Payment { Id = Guid.NewGuid(), CompanyId = v.CompanyId, CustomerId = v.CustomerId!.Value, InvoiceId = inv.Id,
                Date = v.Date, Amount = pay, Source = "Cash", By = by, Reference = v.No };
            Payments.Add(p);
            InstallmentPayments[(inv.Id, ins.Seq)] = (v.Date, p.Source);
            v.Allocations.Add((inv.Id, ins.Seq, p.Id, pay));
        }
    }

    public void Unallocate(Voucher v)
    {
        foreach (var a in v.Allocations)
        {
            var ins = Invoice(a.InvoiceId)?.Installments.FirstOrDefault(i => i.Seq == a.Seq);
            if (ins != null) ins.Paid -= a.Amount;
            Payments.RemoveAll(p => p.Id == a.PaymentId);
        }
        v.Allocations.Clear();
    }

    /// <summary>Instalments the customer should have paid by today and did not.</summary>
    public decimal CustomerOverdue(Guid customer) => Invoices.Where(i => i.CustomerId == customer && !i.Cancelled)
        .SelectMany(i => i.Installments).Where(x => x.DueDate < Today).Sum(x => x.Remaining);

    public decimal CustomerBalance(Guid customer) => Invoices.Where(i => i.CustomerId == customer && !i.Cancelled)
        .SelectMany(i => i.Installments).Sum(x => x.Remaining);
}
