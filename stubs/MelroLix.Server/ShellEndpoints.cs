// Stand-in of the program's server: the shell's endpoints (customers list and quick search, review count, dashboard,
// approvals, shops and their settings, program updates) and the print pages of customers, invoices and suppliers.
using MelroLix.Contracts;
using static MelroLix.Server.PrintPages;

namespace MelroLix.Server;

/// <summary>
/// The pending items api/approvals lists, by kind ("order", "request"). Each area adds its kind in its Map
/// method: `Approvals.Sources["order"] = (store, session) => items` (called under the store's lock; return only the
/// items of the session's company that its user may decide).
/// </summary>
public static class Approvals
{
    public static readonly Dictionary<string, Func<Store, Session, IEnumerable<ApprovalItem>>> Sources = new();

    public static List<ApprovalItem> Pending(Store store, Session s) =>
        Sources.Values.SelectMany(f => f(store, s)).OrderByDescending(a => a.CreatedAt).ToList();
}

public static class ShellEndpoints
{
    public static RouteGroupBuilder MapShell(this RouteGroupBuilder api)
    {
        api.MapGet("dashboard", (Session s, Store store) =>
        {
            lock (store.Sync) return Dashboard(store, s);
        }).Need("dashboard.view");

        api.MapGet("approvals", (Session s, Store store) =>
        {
            lock (store.Sync) return Approvals.Pending(store, s);
        });

        api.MapGet("shops", (Session s, Store store) =>
        {
            lock (store.Sync) return store.Shops.Where(x => x.CompanyId == s.CompanyId).OrderBy(x => x.Code).Select(ToDto).ToList();
        });

        api.MapPut("shops/{id:guid}/settings", (Guid id, ShopSettingsRequest req, Session s, Store store) =>
        {
            if (!s.Can("settings.manage") && !s.Can("shops.setup")) return Err.Forbidden();
            lock (store.Sync)
            {
                var shop = store.Shops.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId);
                if (shop == null) return Err.NotFound("المحل غير موجود.");
                shop.AllowOrderWithoutStatement = req.AllowOrderWithoutStatement;
                return Results.Ok(ToDto(shop));
            }
        });

        // The program asks for its updates without signing in (Services/Updater.cs).
        api.MapGet("updates/manifest", (Store store) =>
        {
            lock (store.Sync)
            {
                var list = store.Releases.OrderByDescending(r => Version.Parse(r.Version)).ToList();
                if (list.Count == 0) return Err.NotFound("لا توجد تحديثات.");
                var latest = list[0];
                return Results.Ok(new
                {
                    latest.Version, Size = latest.Package.LongLength, Date = latest.Date.ToString("yyyy-MM-dd"),
                    Sha256 = Store.Sha256(latest.Package),
                    Releases = list.Select(r => new { r.Version, Date = r.Date.ToString("yyyy-MM-dd"), r.Notes }),
                });
            }
        }).AllowAnonymous();

        api.MapGet("updates/package/{version}", (string version, Store store) =>
        {
            Release? r;
            lock (store.Sync) r = store.Releases.FirstOrDefault(x => x.Version == version);
            return r == null ? Err.NotFound("لا يوجد هذا الإصدار.")
                : Results.File(r.Package, "application/octet-stream", $"MelroLix-{r.Version}-setup.exe");
        }).AllowAnonymous();

        Kinds["statement"] = (store, s, id, _) => store.Customer(id) is { } c && c.CompanyId == s.CompanyId ? Statement(store, c) : null;
        Kinds["invoice"] = (store, s, id, _) => store.Invoice(id) is { } i && i.CompanyId == s.CompanyId ? InvoicePage(store, i) : null;
        Kinds["schedule"] = (store, s, id, _) => store.Invoice(id) is { } i && i.CompanyId == s.CompanyId ? Schedule(store, i) : null;
        Kinds["supplier"] = (store, s, id, _) => store.Supplier(id) is { } x && x.CompanyId == s.CompanyId
            ? $"<h1>كشف المورد {H(x.Name)}</h1>" + Table(["الرمز", "الهاتف", "العنوان", "الرصيد المستحق له"],
                [[x.Code, x.Phone, x.Address, Money(x.Balance)]]) +
              Table(["التاريخ", "الرقم", "الحركة", "له", "عليه", "الرصيد"], SupplierEndpoints.File(store, x, 1, int.MaxValue, null).Moves.Select(m => new object?[]
                  { m.Date, m.No, m.Legacy ? "منقول" : m.Kind switch { "Purchase" => "شراء", "Payment" => m.Status == "Pending" ? "تسديد معلّق" : "تسديد",
                      "Return" => "مردود", "Opening" => "رصيد سابق", _ => "قيد" }, Money(m.Credit), Money(m.Debit), Money(m.Balance) }))
            : null;
        return api;
    }

    private static ShopDto ToDto(Shop x) => new()
    {
        Id = x.Id, Name = x.Name, Code = x.Code, Wilaya = x.Wilaya, AllowOrderWithoutStatement = x.AllowOrderWithoutStatement,
    };

    private static DashboardDto Dashboard(Store store, Session s)
    {
        var today = store.Today;
        var month = new DateOnly(today.Year, today.Month, 1);
        static bool In(DateOnly d, DateOnly from) => d >= from && d < from.AddMonths(1);
        static decimal Change(decimal now, decimal before) => before == 0 ? 0 : Math.Round((now - before) / before * 100, 1);

        var invoices = store.Invoices.Where(i => i.CompanyId == s.CompanyId && !i.Cancelled).ToList();
        var installments = invoices.SelectMany(i => i.Installments.Select(x => (i.CustomerId, X: x))).ToList();
        var payments = store.Payments.Where(p => p.CompanyId == s.CompanyId).ToList();
        decimal Sales(DateOnly from) => invoices.Where(i => In(i.Date, from)).Sum(i => i.Total);
        decimal Due(DateOnly from) => installments.Where(p => In(p.X.DueDate, from)).Sum(p => p.X.Amount);
        decimal Collected(DateOnly from) => payments.Where(p => In(p.Date, from)).Sum(p => p.Amount);

        var late = installments.Where(p => p.X.DueDate < today && p.X.Remaining > 0)
            .Select(p => (p.CustomerId, p.X.Remaining, Days: today.DayNumber - p.X.DueDate.DayNumber)).ToList();
        var overdue = late.Sum(p => p.Remaining);
        (string Key, string Label, int Max)[] ages =
            [("d30", "حتى 30 يوماً", 30), ("d60", "31 – 60 يوماً", 60), ("d90", "61 – 90 يوماً", 90), ("d180", "91 – 180 يوماً", 180), ("over180", "أكثر من 180 يوماً", int.MaxValue)];

        var customers = store.Customers.Where(c => c.CompanyId == s.CompanyId).ToList();
        var newNow = customers.Where(c => In(DateOnly.FromDateTime(c.CreatedAt.Date), month)).ToList();
        var newBefore = customers.Count(c => In(DateOnly.FromDateTime(c.CreatedAt.Date), month.AddMonths(-1)));
        var due = Due(month);
        var collected = Collected(month);

        return new DashboardDto
        {
            Month = month.ToString("yyyy-MM"),
            Scope = "company",
            SalesTotal = Sales(month),
            SalesChangePct = Change(Sales(month), Sales(month.AddMonths(-1))),
            InvoiceCount = invoices.Count(i => In(i.Date, month)),
            CollectionDue = due,
            CollectionCollected = collected,
            CollectionRate = due == 0 ? 0 : Math.Round(collected / due * 100, 1),
            Overdue = overdue,
            OverdueCustomers = late.Select(p => p.CustomerId).Distinct().Count(),
            OverdueOver90Customers = late.Where(p => p.Days > 90).Select(p => p.CustomerId).Distinct().Count(),
            NewCustomers = newNow.Count,
            NewCustomersChangePct = Change(newNow.Count, newBefore),
            TopEmployer = newNow.Where(c => c.EmployerName != null).GroupBy(c => c.EmployerName)
                .OrderByDescending(g => g.Count()).FirstOrDefault()?.Key,
            PendingApprovals = Approvals.Pending(store, s).Count,
            LatestReconciliation = store.DeductionBatches.Where(b => b.CompanyId == s.CompanyId).OrderBy(b => b.CreatedAt).LastOrDefault() is { } rec
                ? DeductionEndpoints.BatchDto(store, rec) : null,
            CollectionTrend = Enumerable.Range(0, 6).Select(k => month.AddMonths(k - 5))
                .Select(m => new TrendPoint { Month = m.ToString("yyyy-MM"), Due = Due(m), Collected = Collected(m) }).ToList(),
            SalesTrend = Enumerable.Range(0, today.Day).Select(d => month.AddDays(d))
                .Select(d => new SalesPoint { Date = d.ToString("yyyy-MM-dd"), Amount = invoices.Where(i => i.Date == d).Sum(i => i.Total) }).ToList(),
            OverdueBuckets = ages.Select((a, n) =>
            {
                var amount = late.Where(p => p.Days <= a.Max && (n == 0 || p.Days > ages[n - 1].Max)).Sum(p => p.Remaining);
                return new BucketDto { Key = a.Key, Label = a.Label, Amount = amount, Pct = overdue == 0 ? 0 : Math.Round(amount / overdue * 100, 1) };
            }).ToList(),
            ShopSales = store.Shops.Where(x => x.CompanyId == s.CompanyId).Select(x =>
            {
                var sold = invoices.Where(i => i.ShopId == x.Id && In(i.Date, month)).ToList();
                return new ShopSalesDto { ShopId = x.Id, ShopName = x.Name, Amount = sold.Sum(i => i.Total), InvoiceCount = sold.Count };
            }).OrderByDescending(x => x.Amount).ToList(),
        };
    }

    private static string Money(decimal v) => v.ToString("#,0.00", System.Globalization.CultureInfo.InvariantCulture) + " DA";

    private static string CustomerHead(Customer c) =>
        $"<p>العميل: {H(c.FullName)} · رقم الحساب {H(c.AccountNo)} · الهاتف {H(c.Phone)} · جهة العمل {H(c.EmployerName)}</p>";

    private static string Statement(Store store, Customer c)
    {
        var invoices = store.Invoices.Where(i => i.CustomerId == c.Id && !i.Cancelled).OrderBy(i => i.Date).ToList();
        return "<h1>كشف حساب العميل</h1>" + CustomerHead(c) +
            "<h2>الفواتير</h2>" + Table(["رقم الفاتورة", "التاريخ", "المبلغ", "المدفوع", "الباقي"],
                invoices.Select(i => new object?[] { i.No, i.Date.ToString("yyyy-MM-dd"), Money(i.Total),
                    Money(i.Installments.Sum(x => x.Paid) + i.DownPayment), Money(i.Installments.Sum(x => x.Remaining)) })) +
            "<h2>الدفعات</h2>" + Table(["التاريخ", "المبلغ", "المصدر"],
                store.Payments.Where(p => p.CustomerId == c.Id).OrderBy(p => p.Date)
                    .Select(p => new object?[] { p.Date.ToString("yyyy-MM-dd"), Money(p.Amount), CustomerEndpoints.SourceLabel(p.Source) })) +
            $"<p>الرصيد المتبقي: {H(Money(store.CustomerBalance(c.Id)))} · منه متأخر: {H(Money(store.CustomerOverdue(c.Id)))}</p>";
    }

    private static string InvoicePage(Store store, Invoice i) =>
        $"<h1>فاتورة رقم {H(i.No)}</h1><p>التاريخ {i.Date:yyyy-MM-dd} · المحل {H(store.Shop(i.ShopId)?.Name)} · {i.Months} شهراً</p>" +
        (store.Customer(i.CustomerId) is { } c ? CustomerHead(c) : "") +
        Table(["الصنف", "الكمية", "سعر الوحدة", "الرقم التسلسلي", "المجموع"],
            i.Lines.Select(l => new object?[] { l.ItemName, l.Quantity, Money(l.UnitPrice), l.Serial, Money(l.UnitPrice * l.Quantity) })) +
        $"<p>المجموع: {H(Money(i.Total))} · الدفعة الأولى: {H(Money(i.DownPayment))}</p>";

    private static string Schedule(Store store, Invoice i) =>
        $"<h1>جدول أقساط الفاتورة {H(i.No)}</h1>" + (store.Customer(i.CustomerId) is { } c ? CustomerHead(c) : "") +
        Table(["القسط", "تاريخ الاستحقاق", "المبلغ", "المدفوع", "الباقي"],
            i.Installments.Select(x => new object?[] { x.Seq, x.DueDate.ToString("yyyy-MM-dd"), Money(x.Amount), Money(x.Paid), Money(x.Remaining) })) +
        $"<p>الباقي: {H(Money(i.Installments.Sum(x => x.Remaining)))}</p>";
}
