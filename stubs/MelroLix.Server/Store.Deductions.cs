// Stand-in of the program's server: deductions from salaries. Postal accounts, and the batches of lines read from post
// files and bank/postal statements, each line matched to a customer by its deduction account (or suggested by name).
namespace MelroLix.Server;

public class DeductionBatch
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    /// <summary>yyyy-MM</summary>
    public string Month { get; set; } = "";
    public Guid PostalAccountId { get; set; }
    public string FileName { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    /// <summary>Review until its month is approved, then Approved.</summary>
    public string Status { get; set; } = "Review";
    public List<DeductionLine> Lines { get; set; } = new();
}

public class DeductionLine
{
    public Guid Id { get; set; }
    public int RowNo { get; set; }
    public string? AccountNumber { get; set; }
    public string? Name { get; set; }
    public string? Reference { get; set; }
    public decimal Amount { get; set; }
    public string? DeductedOn { get; set; }
    /// <summary>collected | rejected | other</summary>
    public string Outcome { get; set; } = "collected";
    public string OutcomeLabel { get; set; } = "";
    /// <summary>Matched | Suggested | Ambiguous | Unknown</summary>
    public string MatchStatus { get; set; } = "Unknown";
    public int Confidence { get; set; }
    public bool Manual { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? InvoiceId { get; set; }
    public int? InstallmentSeq { get; set; }
    public decimal ExcessAmount { get; set; }
    /// <summary>The collected amount was written on the instalments (when the month was approved).</summary>
    public bool Applied { get; set; }
}

public partial class Store
{
    public List<DeductionBatch> DeductionBatches { get; } = new();

    public static readonly string[] MonthNames =
        { "جانفي", "فيفري", "مارس", "أفريل", "ماي", "جوان", "جويلية", "أوت", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };

    public static string MonthLabel(string month) => MonthNames[int.Parse(month[5..7]) - 1];

    private void SeedDeductions()
    {

        // Last month's file is approved; this month's waits for review. Each line is the customer's instalment due that
        // month as the post office reported it.
        var c1 = Customers.Where(c => c.CompanyId == SeedIds.Company1).ToList();
        foreach (var (offset, approved) in new[] { (-1, true), (0, false) })
        {
            var month = Today.AddMonths(offset).ToString("yyyy-MM");
            var rows = new List<(string? Account, string? Name, string? Ref, decimal Amount, string Code)>();
            foreach (var c in c1)
            {
                var due = DueIn(c.Id, month).FirstOrDefault();
                if (due.Invoice == null) continue;
                // The late customer's order is rejected; this month the first customer's account is mistyped (a
                // suggestion by name).
                var code = c.Id == SeedIds.Id(8, 2) ? "01" : "00";
                var account = offset == 0 && c.Id == SeedIds.Id(8, 1) ? "00799999000000009999" : c.DeductionAccountNumber;
                rows.Add((account, c.FullName, due.Invoice.No, due.Installment.Amount, code));
            }
            if (offset == 0)
            {
                // An order for a customer with nothing left to pay, and one for an account nobody holds.
                var done = c1.First(c => c.Id == SeedIds.Id(8, 4));
                rows.Add((done.DeductionAccountNumber, done.FullName, null, 5000, "00"));
                rows.Add(("00799999000000007777", "سليمان عمراني", null, 4500, "00"));
            }
            var batch = AddDeductionBatch(SeedIds.Company1, PostalAccounts[0].Id, month, $"prelevements-{month}.txt", "نادية بوزيد", rows);
            // Seeded payments already stand for last month's deductions.
            if (approved) { batch.Status = "Approved"; foreach (var l in batch.Lines) l.Applied = true; }
        }
    }

    /// <summary>Instalments of the customer's CCP invoices due in that month.</summary>
    public IEnumerable<(Invoice Invoice, Installment Installment)> DueIn(Guid customerId, string month) =>
        Invoices.Where(i => i.CustomerId == customerId && !i.Cancelled && i.Plan == "Ccp")
            .SelectMany(i => i.Installments.Where(x => x.DueDate.ToString("yyyy-MM") == month).Select(x => (i, x)));

    /// <summary>The customer's invoices with something left to pay, oldest first.</summary>
    public List<Invoice> OpenInvoices(Guid customerId) =>
        Invoices.Where(i => i.CustomerId == customerId && !i.Cancelled && i.Installments.Any(x => x.Remaining > 0))
            .OrderBy(i => i.Date).ToList();

    /// <summary>A batch of lines read from a file, each matched as it comes. Call under the lock.</summary>
    public DeductionBatch AddDeductionBatch(Guid companyId, Guid postalAccountId, string month, string fileName, string? by,
        IEnumerable<(string? Account, string? Name, string? Ref, decimal Amount, string Code)> rows, string? date = null)
    {
        var batch = new DeductionBatch
        {
            Id = Guid.NewGuid(), CompanyId = companyId, Month = month, PostalAccountId = postalAccountId, FileName = fileName,
            CreatedAt = Now, CreatedBy = by,
        };
        foreach (var r in rows)
        {
            var (outcome, label) = r.Code switch
            {
                "00" or "" => ("collected", "اقتُطع"),
                "01" => ("rejected", "رُفض: رصيد غير كافٍ"),
                _ => ("other", "رمز آخر (" + r.Code + ")"),
            };
            var line = new DeductionLine
            {
                Id = Guid.NewGuid(), RowNo = batch.Lines.Count + 1, AccountNumber = r.Account?.Trim(), Name = r.Name?.Trim(),
                Reference = r.Ref, Amount = r.Amount, DeductedOn = date ?? month + "-05", Outcome = outcome, OutcomeLabel = label,
            };
            MatchLine(line, companyId);
            batch.Lines.Add(line);
        }
        DeductionBatches.Add(batch);
        return batch;
    }

    /// <summary>By deduction account first; a name alone is only a suggestion.</summary>
    private void MatchLine(DeductionLine l, Guid companyId)
    {
        var company = Customers.Where(c => c.CompanyId == companyId).ToList();
        var byAccount = company.FirstOrDefault(c => !string.IsNullOrEmpty(l.AccountNumber) && c.DeductionAccountNumber == l.AccountNumber);
        if (byAccount != null) { LinkLine(l, byAccount, null, false); return; }
        var byName = company.FirstOrDefault(c => !string.IsNullOrEmpty(l.Name) && string.Equals(c.FullName, l.Name, StringComparison.OrdinalIgnoreCase));
        l.CustomerId = byName?.Id;
        l.MatchStatus = byName != null ? "Suggested" : "Unknown";
        l.Confidence = byName != null ? 60 : 0;
    }

    /// <summary>Ties a line to a customer and, when known, the invoice whose oldest unpaid instalment it pays. A
    /// customer with several open invoices and no invoice given stays Ambiguous unless a user links it.</summary>
    public void LinkLine(DeductionLine l, Customer c, Invoice? invoice, bool manual)
    {
        var open = OpenInvoices(c.Id);
        invoice ??= open.Count == 1 ? open[0] : null;
        l.CustomerId = c.Id;
        l.InvoiceId = invoice?.Id;
        l.InstallmentSeq = invoice?.Installments.FirstOrDefault(x => x.Remaining > 0)?.Seq;
        l.MatchStatus = !manual && invoice == null && open.Count > 1 ? "Ambiguous" : "Matched";
        l.Manual = manual;
        l.Confidence = manual ? 100 : 90;
        l.ExcessAmount = open.Count == 0 && l.Outcome == "collected" ? l.Amount : 0;
    }

    /// <summary>Writes a collected, matched line on the customer's instalments (its invoice first, then the oldest
    /// open ones) as deduction payments; what is left over is excess. Call under the lock.</summary>
    public void ApplyLine(DeductionLine l, Guid companyId, string? by)
    {
        if (l.Applied || l.Outcome != "collected" || l.MatchStatus != "Matched" || l.CustomerId is not { } cid) return;
        var left = l.Amount;
        var invoices = OpenInvoices(cid).OrderBy(i => i.Id == l.InvoiceId ? 0 : 1).ToList();
        foreach (var inv in invoices)
        {
            var paid = 0m;
            foreach (var x in inv.Installments.Where(x => x.Remaining > 0).OrderBy(x => x.Seq))
            {
                if (left <= 0) break;
                var part = Math.Min(left, x.Remaining);
                x.Paid += part; left -= part; paid += part;
            }
            if (paid > 0)
                Payments.Add(new Payment
                {
                    Id = Guid.NewGuid(), CompanyId = companyId, CustomerId = cid, InvoiceId = inv.Id, Date = Today, Amount = paid,
                    Source = "Deduction", By = by,
                });
        }
        l.ExcessAmount = left;
        l.Applied = true;
    }
}
