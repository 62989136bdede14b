// Stand-in of the program's server: what the sale screens read from other areas - the setup bundle, the customer
// search and file, and a customer document's file (the order statements). At merge one implementation per route stays.
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class SaleSupportEndpoints
{
    public static RouteGroupBuilder MapSaleSetup(this RouteGroupBuilder api)
    {
        api.MapGet("setup", (Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var sale = st.Settings(s.CompanyId);
                return new SetupBundle
                {
                    Shops = st.Shops.Where(x => x.CompanyId == s.CompanyId).OrderBy(x => x.Code)
                        .Select(x => new ShopDto { Id = x.Id, Name = x.Name, Code = x.Code, Wilaya = x.Wilaya, AllowOrderWithoutStatement = x.AllowOrderWithoutStatement }).ToList(),
                    Sale = new SaleSettingsDto { Durations = sale.Durations.ToList(), DiscountPct = sale.DiscountPct, RecentSaleMonths = sale.RecentSaleMonths, DeductionDay = sale.DeductionDay },
                    Agreements = st.Agreements.Where(a => a.CompanyId == s.CompanyId && a.IsActive)
                        .Select(a => new AgreementOption { Id = a.Id, Name = a.Name, ShopIds = a.ShopIds.ToList() }).ToList(),
                    PostalAccounts = st.PostalAccounts.Where(p => p.CompanyId == s.CompanyId)
                        .Select(p => new PostalAccountDto { Id = p.Id, Name = p.Name }).ToList(),
                };
            }
        });
        return api;
    }

    public static RouteGroupBuilder MapSaleCustomerLookup(this RouteGroupBuilder api)
    {
        api.MapGet("customers/{id:guid}", (Guid id, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var c = st.Customer(id) is { } x && x.CompanyId == s.CompanyId ? x : throw new ApiProblem(404, "not_found", "العميل غير موجود.");
                var overdue = Sales.Overdue(st, c.Id);
                var invoices = Sales.InvoicesOf(st, c.Id).OrderByDescending(i => i.Date).ToList();
                return new CustomerFile
                {
                    Id = c.Id, FullName = c.FullName, AccountNo = c.AccountNo, Phone = c.Phone, EmployerName = c.EmployerName,
                    Status = overdue > 0 ? "Late" : "Regular", StatusLabel = overdue > 0 ? "متأخر" : "منتظم",
                    Balance = Sales.Balance(st, c.Id), Overdue = overdue, CustomerSinceYear = c.CreatedAt.Year, Review = c.Review, ReviewNote = c.ReviewNote,
                    NextDueDate = invoices.SelectMany(i => i.Installments).Where(i => i.Remaining > 0).OrderBy(i => i.DueDate).Select(i => Sales.Day(i.DueDate)).FirstOrDefault(),
                    Invoices = invoices.Select(i => new InvoiceSummary
                    {
                        Id = i.Id, No = i.No, Description = string.Join(" + ", i.Lines.Select(l => l.ItemName)), ShopName = st.Shop(i.ShopId)?.Name ?? "",
                        Date = Sales.Day(i.Date), Months = i.Months, Total = i.Total, Paid = i.Installments.Sum(x => x.Paid), Remaining = i.Installments.Sum(x => x.Remaining),
                        Status = i.Installments.All(x => x.Remaining == 0) ? "Completed" : i.Installments.Any(x => x.DueDate < st.Today && x.Remaining > 0) ? "Late" : "Regular",
                        PaidCount = i.Installments.Count(x => x.Remaining == 0), InstallmentCount = i.Installments.Count,
                        Installments = i.Installments.Select(x => new InstallmentDto
                        {
                            Seq = x.Seq, DueDate = Sales.Day(x.DueDate), Amount = x.Amount, Paid = x.Paid, Remaining = x.Remaining,
                            Status = x.Remaining == 0 ? "Paid" : x.Paid > 0 ? "PartiallyPaid" : x.DueDate < st.Today ? "Late" : "Due",
                        }).ToList(),
                        Lines = i.Lines.Select(l => new InvoiceLineDto { Id = l.Id, ItemName = l.ItemName, Quantity = l.Quantity, UnitPrice = l.UnitPrice, Serial = l.Serial, Returned = l.Returned }).ToList(),
                    }).ToList(),
                };
            }
        });

        // The statement files of the customer's orders.
        api.MapGet("customers/{id:guid}/documents/{docId:guid}/file", (Guid id, Guid docId, Session s, Store st) =>
        {
            lock (st.Sync)
                return st.Orders.Where(o => o.CompanyId == s.CompanyId && o.CustomerId == id).SelectMany(o => o.Statement).FirstOrDefault(f => f.Id == docId) is { } f
                    ? Results.File(f.Content, f.ContentType, f.FileName) : Err.NotFound("الملف غير موجود.");
        });
        return api;
    }
}
