// Stand-in of the program's server: the selling rules shared by the sale endpoints - pricing an order, its figures
// and schedule, the recent-sale warning, turning an approved order into an invoice, and spreading an agreement
// cheque over the agreement's due instalments. Call under the store's lock.
using System.Globalization;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class Sales
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public static string Day(DateOnly d) => d.ToString("yyyy-MM-dd", Inv);
    public static string Month(DateOnly d) => d.ToString("yyyy-MM", Inv);
    static string Money(decimal v) => v.ToString("#,0.##", Inv) + " DA";

    public static IEnumerable<Invoice> InvoicesOf(Store st, Guid customerId) => st.Invoices.Where(i => i.CustomerId == customerId && !i.Cancelled);

    /// <summary>The first instalment falls on the deduction day of next month.</summary>
    public static DateOnly FirstDue(Store st, Guid companyId)
    {
        var next = st.Today.AddMonths(1);
        return new DateOnly(next.Year, next.Month, Math.Min(st.Settings(companyId).DeductionDay, DateTime.DaysInMonth(next.Year, next.Month)));
    }

    /// <summary>Builds (or refills) an order from the request: items priced for the plan and duration, the discount
    /// proposed on the down payment when the customer owes nothing overdue.</summary>
    public static Order Build(Store st, Session s, CreateOrderRequest r)
    {
        var settings = st.Settings(s.CompanyId);
        var cash = r.Plan == "Cash";
        if (r.Plan is not ("Cash" or "Ccp" or "General" or "Agreement")) throw new ApiProblem(400, "bad_plan", "نوع البيع غير معروف.");
        if (st.Shop(r.ShopId) is not { } shop || shop.CompanyId != s.CompanyId) throw new ApiProblem(400, "bad_shop", "اختر المحل.");
        if (r.Lines.Count == 0) throw new ApiProblem(400, "no_items", "أضف صنفاً واحداً على الأقل.");
        if (!cash && !settings.Durations.Contains(r.Months))
            throw new ApiProblem(400, "no_price", $"مدة {r.Months} شهراً غير متاحة في إعدادات البيع.");
        var o = new Order { Id = Guid.NewGuid(), CompanyId = s.CompanyId, CreatedById = s.User.Id, CreatedBy = s.User.FullName, CreatedAt = st.Now };
        o.CustomerId = r.CustomerAccountId;
        o.ShopId = r.ShopId;
        o.Plan = r.Plan;
        o.Months = cash ? 0 : r.Months;
        o.DownPayment = cash ? 0 : r.DownPayment;
        o.AgreementId = r.Plan == "Agreement" ? r.AgreementId : null;
        o.Referral = cash ? null : r.Referral;
        o.IntermediaryFirstName = r.IntermediaryFirstName;
        o.IntermediaryLastName = r.IntermediaryLastName;
        o.IntermediaryRelation = r.IntermediaryRelation;
        o.Lines = r.Lines.Select(l =>
        {
            var item = st.Item(l.ItemId) is { } i && i.CompanyId == s.CompanyId ? i : throw new ApiProblem(400, "bad_item", "صنف غير موجود.");
            var price = cash ? (item.CashPrice > 0 ? item.CashPrice : (decimal?)null) : item.Prices.FirstOrDefault(p => p.Months == r.Months)?.Price;
            if (price is null)
                throw new ApiProblem(400, "no_price", cash ? $"لا سعر نقدي للصنف «{item.Name}»." : $"لا سعر للصنف «{item.Name}» لمدة {r.Months} شهراً.");
            if (l.Quantity < 1) throw new ApiProblem(400, "bad_quantity", "الكمية غير صحيحة.");
            return new InvoiceLine { Id = Guid.NewGuid(), ItemId = item.Id, ItemName = item.Name, Quantity = l.Quantity, UnitPrice = price.Value, Serial = l.Serial };
        }).ToList();
        if (o.DownPayment < 0 || !cash && o.DownPayment >= o.Total)
            throw new ApiProblem(400, "bad_down", "الدفعة الأولى يجب أن تكون أقل من سعر الأصناف.");
        o.DiscountPct = settings.DiscountPct;
        o.ProposedDiscount = !cash && o.DownPayment > 0 && st.CustomerOverdue(o.CustomerId) == 0 ? Math.Round(o.DownPayment * o.DiscountPct / 100) : 0;
        return o;
    }

    /// <summary>Equal monthly amounts from the first due date; the last one takes the rounding difference.</summary>
    public static List<Installment> Schedule(decimal amount, int months, DateOnly first)
    {
        var list = new List<Installment>();
        if (months <= 0) return list;
        var monthly = Math.Round(amount / months);
        for (var i = 1; i <= months; i++)
            list.Add(new Installment { Seq = i, DueDate = first.AddMonths(i - 1), Amount = i < months ? monthly : amount - monthly * (months - 1) });
        return list;
    }

    public static OrderPreview Figures(Store st, Order o)
    {
        var financed = o.Plan == "Cash" ? 0 : o.Total - o.DownPayment;
        var first = FirstDue(st, o.CompanyId);
        var schedule = Schedule(financed, o.Months, first);
        var after = financed - o.ProposedDiscount;
        var p = new OrderPreview
        {
            Months = o.Months, Total = o.Total, Tax = Math.Round(o.Total * 19 / 119, 2), DownPayment = o.DownPayment, Financed = financed,
            Monthly = schedule.FirstOrDefault()?.Amount ?? 0, FirstDueDate = o.Months > 0 ? Day(first) : "",
            Schedule = schedule.Select(x => new ScheduleLine { Seq = x.Seq, Amount = x.Amount, DueDate = Day(x.DueDate) }).ToList(),
            ProposedDiscount = o.ProposedDiscount, DiscountPct = o.ProposedDiscount > 0 ? o.DiscountPct : 0,
            FinancedAfterDiscount = after, MonthlyAfterDiscount = o.Months > 0 ? Math.Round(after / o.Months) : 0,
        };
        foreach (var m in st.Settings(o.CompanyId).Durations)
        {
            var prices = o.Lines.Select(l => st.Item(l.ItemId)?.Prices.FirstOrDefault(x => x.Months == m)?.Price * l.Quantity).ToList();
            if (prices.All(x => x.HasValue)) p.TotalsByMonths.Add(new PriceDto { Months = m, Price = prices.Sum(x => x!.Value) });
        }
        return p;
    }

    public static LastSaleDto? LastSale(Store st, Guid customerId, Guid companyId, Guid? except = null)
    {
        var months = st.Settings(companyId).RecentSaleMonths;
        var inv = InvoicesOf(st, customerId).Where(i => i.Id != except && i.Date >= st.Today.AddMonths(-months))
            .OrderByDescending(i => i.Date).FirstOrDefault();
        if (inv == null || months <= 0) return null;
        return new LastSaleDto
        {
            InvoiceNo = inv.No, Date = Day(inv.Date), Description = string.Join(" + ", inv.Lines.Select(l => l.ItemName)),
            DaysAgo = st.Today.DayNumber - inv.Date.DayNumber, Months = inv.Months,
        };
    }

    public static bool StatementRequired(Store st, Order o) => o.Plan == "Ccp" && st.Shop(o.ShopId)?.AllowOrderWithoutStatement != true;

    /// <summary>What a submit needs beyond a draft.</summary>
    public static void CheckSend(Store st, Order o)
    {
        if (st.Customer(o.CustomerId) is not { } c || c.CompanyId != o.CompanyId) throw new ApiProblem(400, "bad_customer", "اختر العميل.");
        if (o.Plan != "Cash" && !(o.Referral == "Direct" || o.Referral == "Intermediary"
                && !string.IsNullOrWhiteSpace(o.IntermediaryFirstName) && !string.IsNullOrWhiteSpace(o.IntermediaryLastName) && !string.IsNullOrWhiteSpace(o.IntermediaryRelation)))
            throw new ApiProblem(400, "referral", "حدّد كيف جاء العميل: مباشر، أو عن طريق وسيط مع اسمه ولقبه وصفته.");
        if (o.Plan == "Agreement" && !st.Agreements.Any(a => a.Id == o.AgreementId && a.IsActive && a.ShopIds.Contains(o.ShopId)))
            throw new ApiProblem(400, "agreement", "اختر اتفاقية مفعّلة في هذا المحل.");
        if (StatementRequired(st, o) && o.Statement.Count == 0)
            throw new ApiProblem(400, "statement_required", "لا يُرسل الطلب للاعتماد قبل إرفاق كشف الحساب البريدي.");
    }

    /// <summary>Approves a pending order: the invoice with its instalment schedule goes on the customer's file.</summary>
    public static Invoice Approve(Store st, Session s, Order o, bool? acceptDiscount)
    {
        if (o.Status != "Pending") throw new ApiProblem(409, "not_pending", "الطلب ليس بانتظار الاعتماد.");
        if (o.ProposedDiscount > 0 && acceptDiscount is null)
            throw new ApiProblem(400, "discount_decision", "اختر قبول التخفيض المقترح أو رفضه قبل الاعتماد.");
        var discount = acceptDiscount == true ? o.ProposedDiscount : 0;
        var inv = new Invoice
        {
            Id = Guid.NewGuid(), CompanyId = o.CompanyId, CustomerId = o.CustomerId, ShopId = o.ShopId, No = $"F{st.Today.Year}-{st.Next("invoice"):D4}",
            Date = st.Today, Plan = o.Plan, AgreementId = o.AgreementId, Months = o.Months, DownPayment = o.DownPayment,
            Lines = o.Lines.Select(l => new InvoiceLine { Id = Guid.NewGuid(), ItemId = l.ItemId, ItemName = l.ItemName, Quantity = l.Quantity, UnitPrice = l.UnitPrice, Serial = l.Serial }).ToList(),
        };
        if (o.Plan != "Cash") inv.Installments = Schedule(o.Total - o.DownPayment - discount, o.Months, FirstDue(st, o.CompanyId));
        var paidNow = o.Plan == "Cash" ? o.Total : o.DownPayment;
        if (paidNow > 0)
            st.Payments.Add(new Payment { Id = Guid.NewGuid(), CompanyId = o.CompanyId, CustomerId = o.CustomerId, InvoiceId = inv.Id, Date = st.Today, Amount = paidNow, Source = "Cash", By = s.User.FullName });
        st.Invoices.Add(inv);
        o.Status = "Approved";
        o.InvoiceId = inv.Id;
        o.DiscountDecision = o.ProposedDiscount > 0 ? (acceptDiscount == true ? "Accepted" : "Rejected") : "None";
        o.DecidedBy = s.User.FullName;
        return inv;
    }

    public static string PlanLabel(Store st, Order o) => o.Plan switch
    {
        "Cash" => "بيع نقدي",
        "General" => "تقسيط عام",
        "Agreement" => "اتفاقية " + st.Agreements.FirstOrDefault(a => a.Id == o.AgreementId)?.Name,
        _ => "تقسيط CCP",
    };

    public static CustomerDocDto Doc(StoredFile f) => new()
    {
        Id = f.Id, Kind = f.Kind, FileName = f.FileName, ContentType = f.ContentType, Size = f.Content.Length, UploadedAt = f.UploadedAt, UploadedBy = f.UploadedBy,
    };

    public static OrderDto Dto(Store st, Order o)
    {
        var c = st.Customer(o.CustomerId);
        var f = Figures(st, o);
        return new OrderDto
        {
            Id = o.Id, No = o.No, Status = o.Status, Plan = o.Plan, PlanLabel = PlanLabel(st, o), CustomerName = c?.FullName ?? "",
            ShopId = o.ShopId, ShopName = st.Shop(o.ShopId)?.Name ?? "", DownPayment = o.DownPayment, AgreementId = o.AgreementId,
            AgreementName = st.Agreements.FirstOrDefault(a => a.Id == o.AgreementId)?.Name, Referral = o.Referral,
            IntermediaryFirstName = o.IntermediaryFirstName, IntermediaryLastName = o.IntermediaryLastName, IntermediaryRelation = o.IntermediaryRelation,
            ProposedDiscount = o.ProposedDiscount, DiscountPct = f.DiscountPct, FinancedAfterDiscount = f.FinancedAfterDiscount,
            MonthlyAfterDiscount = f.MonthlyAfterDiscount, DiscountDecision = o.DiscountDecision, Financed = f.Financed,
            RecentSale = LastSale(st, o.CustomerId, o.CompanyId, o.InvoiceId), Statement = o.Statement.Select(Doc).ToList(),
            DecisionNote = o.DecisionNote, StatementRequired = StatementRequired(st, o), CustomerAccountId = o.CustomerId,
            CustomerEmployer = c?.EmployerName, CreatedBy = o.CreatedBy, Months = o.Months, Total = o.Total, Monthly = f.Monthly, CreatedAt = o.CreatedAt,
            Lines = o.Lines.Select(l => new OrderLineDto { ItemId = l.ItemId, ItemName = l.ItemName, Quantity = l.Quantity, UnitPrice = l.UnitPrice, Serial = l.Serial }).ToList(),
            InvoiceId = o.InvoiceId, InvoiceNo = st.Invoice(o.InvoiceId ?? Guid.Empty)?.No,
        };
    }

    // ---------------------------------------------------------------- agreement cheques

    public record Share(ChequeAllocationLine Line, List<(Invoice Inv, Installment Ins)> Dues, List<(Invoice Inv, Installment Ins)> Later);

    /// <summary>Spreads the amount over the included customers' due instalments of those months, in name order:
    /// each gets what it owes while the money lasts; a surplus goes to the first customer's next instalment.</summary>
    public static (ChequePreview Preview, List<Share> Shares) Allocate(Store st, Session s, Guid agreementId, string from, string to, decimal amount, List<Guid> excluded)
    {
        var ag = st.Agreements.FirstOrDefault(a => a.Id == agreementId && a.CompanyId == s.CompanyId)
            ?? throw new ApiProblem(404, "not_found", "الاتفاقية غير موجودة.");
        if (string.IsNullOrEmpty(to)) to = from;
        if (!DateOnly.TryParseExact(from + "-01", "yyyy-MM-dd", Inv, DateTimeStyles.None, out _)
            || !DateOnly.TryParseExact(to + "-01", "yyyy-MM-dd", Inv, DateTimeStyles.None, out _) || string.CompareOrdinal(from, to) > 0)
            throw new ApiProblem(400, "bad_months", "اختر الأشهر التي يغطيها الشيك.");
        if (amount <= 0) throw new ApiProblem(400, "bad_amount", "مبلغ الشيك غير صحيح.");
        var shares = new List<Share>();
        foreach (var g in st.Invoices.Where(i => i.AgreementId == ag.Id && !i.Cancelled).GroupBy(i => i.CustomerId))
        {
            var all = g.SelectMany(i => i.Installments.Where(x => x.Remaining > 0).Select(x => (Inv: i, Ins: x))).OrderBy(x => x.Ins.DueDate).ToList();
            var dues = all.Where(x => string.CompareOrdinal(Month(x.Ins.DueDate), from) >= 0 && string.CompareOrdinal(Month(x.Ins.DueDate), to) <= 0).ToList();
            if (dues.Count == 0) continue;
            var c = st.Customer(g.Key)!;
            shares.Add(new Share(new ChequeAllocationLine
            {
                CustomerAccountId = c.Id, CustomerName = c.FullName, AccountNo = c.AccountNo,
                InvoiceNo = string.Join("، ", dues.Select(x => x.Inv.No).Distinct()),
                Expected = dues.Sum(x => x.Ins.Remaining), Included = !excluded.Contains(c.Id),
            }, dues, all.Except(dues).ToList()));
        }
        shares = shares.OrderBy(x => x.Line.CustomerName, StringComparer.Ordinal).ToList();
        var left = amount;
        var count = 0;
        foreach (var sh in shares)
        {
            var l = sh.Line;
            if (!l.Included)
            {
                l.Months = sh.Dues.Select(x => Month(x.Ins.DueDate)).Distinct().ToList();
                l.Note = "مستثنى من هذا الشيك";
                continue;
            }
            l.Allocated = Math.Min(left, l.Expected);
            left -= l.Allocated;
        }
        if (left > 0 && shares.FirstOrDefault(x => x.Line.Included) is { } firstIn) firstIn.Line.Allocated += left;
        foreach (var sh in shares.Where(x => x.Line.Included))
        {
            var l = sh.Line;
            var money = l.Allocated;
            foreach (var d in sh.Dues)
            {
                if (money <= 0) break;
                l.Months.Add(Month(d.Ins.DueDate));
                money -= d.Ins.Remaining;
                count++;
            }
            l.Months = l.Months.Distinct().ToList();
            l.Note = l.Allocated > l.Expected ? $"زيادة {Money(l.Allocated - l.Expected)} تُسجَّل على القسط القادم"
                : l.Allocated == 0 ? "لم يغطه الشيك" : l.Allocated < l.Expected ? $"ينقص {Money(l.Expected - l.Allocated)}" : null;
        }
        var expected = shares.Where(x => x.Line.Included).Sum(x => x.Line.Expected);
        return (new ChequePreview
        {
            Expected = expected, Amount = amount, Difference = amount - expected, Customers = shares.Count(x => x.Line.Included),
            Installments = count, Lines = shares.Select(x => x.Line).ToList(),
        }, shares);
    }

    /// <summary>Pays each included customer's share into the instalments, oldest first, then the following ones.</summary>
    public static void Pay(Store st, Session s, List<Share> shares, string date)
    {
        var day = DateOnly.ParseExact(date, "yyyy-MM-dd", Inv);
        foreach (var sh in shares.Where(x => x.Line.Included && x.Line.Allocated > 0))
        {
            var money = sh.Line.Allocated;
            foreach (var (inv, ins) in sh.Dues.Concat(sh.Later))
            {
                if (money <= 0) break;
                var pay = Math.Min(money, ins.Remaining);
                ins.Paid += pay;
                money -= pay;
                st.Payments.Add(new Payment { Id = Guid.NewGuid(), CompanyId = inv.CompanyId, CustomerId = inv.CustomerId, InvoiceId = inv.Id, Date = day, Amount = pay, Source = "Agreement", By = s.User.FullName });
            }
        }
    }

    public static AgreementDto Dto(Store st, Agreement a)
    {
        var invoices = st.Invoices.Where(i => i.AgreementId == a.Id && !i.Cancelled).ToList();
        var month = Month(st.Today);
        var last = st.AgreementCheques.Where(c => c.AgreementId == a.Id).OrderBy(c => c.ChequeDate, StringComparer.Ordinal).LastOrDefault();
        return new AgreementDto
        {
            Id = a.Id, Name = a.Name, Payer = a.Payer, Notes = a.Notes, ShopIds = a.ShopIds.ToList(),
            ShopNames = a.ShopIds.Select(id => st.Shop(id)?.Name ?? "").ToList(), IsActive = a.IsActive,
            ActiveCustomers = invoices.Where(i => i.Installments.Any(x => x.Remaining > 0)).Select(i => i.CustomerId).Distinct().Count(),
            DueThisMonth = invoices.SelectMany(i => i.Installments).Where(x => Month(x.DueDate) == month).Sum(x => x.Remaining),
            LastChequeDate = last?.ChequeDate,
            LastChequeMonths = last == null ? 0 : MonthsBetween(last.FromMonth, last.ToMonth),
        };
    }

    static int MonthsBetween(string from, string to) =>
        (int.Parse(to[..4]) - int.Parse(from[..4])) * 12 + int.Parse(to[5..7]) - int.Parse(from[5..7]) + 1;

    public static AgreementPaymentDto Dto(Store st, AgreementCheque c) => new()
    {
        Id = c.Id, AgreementId = c.AgreementId, AgreementName = st.Agreements.FirstOrDefault(a => a.Id == c.AgreementId)?.Name ?? "",
        ChequeNo = c.ChequeNo, ChequeDate = c.ChequeDate, Bank = c.Bank, FromMonth = c.FromMonth, ToMonth = c.ToMonth, Amount = c.Amount,
        HasImage = c.Image != null, Customers = c.Customers, CreatedBy = c.CreatedBy,
    };

    /// <summary>Reads the multipart field "file" into a stored file.</summary>
    public static async Task<StoredFile> ReadFileAsync(HttpRequest req, Session s, string kind, Guid customerId)
    {
        if (!req.HasFormContentType) throw new ApiProblem(400, "no_file", "لم يصل أي ملف.");
        var form = await req.ReadFormAsync();
        var file = form.Files.GetFile("file") ?? throw new ApiProblem(400, "no_file", "لم يصل أي ملف.");
        using var ms = new MemoryStream();
        await file.CopyToAsync(ms);
        return new StoredFile
        {
            Id = Guid.NewGuid(), CustomerId = customerId, Kind = kind, FileName = file.FileName,
            ContentType = string.IsNullOrEmpty(file.ContentType) ? "application/octet-stream" : file.ContentType,
            Content = ms.ToArray(), UploadedAt = DateTimeOffset.Now, UploadedBy = s.User.FullName,
        };
    }
}
