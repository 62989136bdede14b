// Stand-in of the program's server: purchase invoices (drafts, receiving, cancelling), item search for them, purchase
// returns, the desk's summary, the "purchase" print page, and a minimal supplier payment voucher.
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class PurchaseEndpoints
{
    private const int PageSize = 30;

    public static RouteGroupBuilder MapPurchases(this RouteGroupBuilder api)
    {
        var g = api.MapGroup("").Need("purchases.manage");

        g.MapGet("purchases/warehouses", (Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Warehouses.Where(w => w.CompanyId == s.CompanyId)
                    .Select(w => new WarehouseDto { Id = w.Id, Name = w.Name, ShopName = store.Shop(w.ShopId)?.Name ?? "" }).ToList();
        });

        // The voucher form lists the suppliers from here.
        g.MapGet("purchases", (Session s, Store store) =>
        {
            lock (store.Sync)
                return new PurchasesPage { Suppliers = store.Suppliers.Where(x => x.CompanyId == s.CompanyId).OrderBy(x => x.Name).Select(store.SupplierDto).ToList() };
        });

        g.MapGet("purchases/summary", (Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var month = new DateOnly(store.Today.Year, store.Today.Month, 1);
                var mine = store.Purchases.Where(p => p.CompanyId == s.CompanyId).ToList();
                var received = mine.Where(p => p.Status == "Approved" && p.Date >= month).ToList();
                return new PurchaseSummary
                {
                    Drafts = mine.Count(p => p.Status == "Draft"),
                    MonthCount = received.Count,
                    MonthTotal = received.Sum(p => p.Total),
                    Owed = store.Suppliers.Where(x => x.CompanyId == s.CompanyId).Sum(x => Math.Max(0, x.Balance)),
                    ReturnsMonth = store.PurchaseReturns.Where(r => r.CompanyId == s.CompanyId && r.Status == "Approved" && r.Date >= month).Sum(store.ReturnTotal),
                };
            }
        });

        g.MapGet("purchases/rows", (Session s, Store store, string? status, string? q, int? page, int? pageSize, Guid? supplierId, Guid? warehouseId, string? from) =>
        {
            lock (store.Sync)
            {
                var rows = store.Purchases.Where(p => p.CompanyId == s.CompanyId);
                rows = status switch
                {
                    "drafts" => rows.Where(p => p.Status == "Draft"),
                    "received" => rows.Where(p => p.Status == "Approved"),
                    _ => rows,
                };
                if (supplierId is { } sid) rows = rows.Where(p => p.SupplierId == sid);
                if (warehouseId is { } wid) rows = rows.Where(p => p.WarehouseId == wid);
                if (DateOnly.TryParseExact(from, "yyyy-MM-dd", out var f)) rows = rows.Where(p => p.Date >= f);
                if (!string.IsNullOrWhiteSpace(q))
                {
                    var t = q.Trim();
                    rows = rows.Where(p => p.No.Contains(t, StringComparison.OrdinalIgnoreCase) || (p.SupplierRef ?? "").Contains(t, StringComparison.OrdinalIgnoreCase)
                        || (store.Supplier(p.SupplierId)?.Name ?? "").Contains(t, StringComparison.OrdinalIgnoreCase)
                        || p.Lines.Any(l => (store.Item(l.ItemId)?.Name ?? "").Contains(t, StringComparison.OrdinalIgnoreCase) || l.Serials.Contains(t.ToUpperInvariant())));
                }
                var list = rows.OrderByDescending(p => p.Date).ThenByDescending(p => p.Changed).ToList();
                var size = pageSize is > 0 ? pageSize.Value : PageSize;
                return new PurchaseRowsPage
                {
                    Total = list.Count,
                    Sum = list.Where(p => p.Status != "Cancelled").Sum(p => p.Total),
                    Items = list.Skip((Math.Max(1, page ?? 1) - 1) * size).Take(size).Select(p => new PurchaseRow
                    {
                        Id = p.Id, No = p.No, Status = p.Status, SupplierName = store.Supplier(p.SupplierId)?.Name ?? "", SupplierRef = p.SupplierRef,
                        Date = p.Date.ToString("yyyy-MM-dd"), Items = p.Lines.Count, Units = p.Lines.Sum(l => l.Quantity), Total = p.Total,
                        Returned = store.PurchaseReturns.Where(r => r.PurchaseId == p.Id && r.Status == "Approved").Sum(r => r.Lines.Sum(l => l.Quantity)),
                        Changed = p.Status == "Draft" ? p.Changed.ToString("yyyy-MM-dd HH:mm") : null,
                    }).ToList(),
                };
            }
        });

        g.MapGet("purchases/items", (Session s, Store store, string? q) =>
        {
            lock (store.Sync)
            {
                var t = (q ?? "").Trim();
                var hits = store.Items.Where(i => i.CompanyId == s.CompanyId && (i.Name.Contains(t, StringComparison.OrdinalIgnoreCase) || i.Code.Contains(t, StringComparison.OrdinalIgnoreCase))).ToList();
                return new PurchaseItemSearch
                {
                    Total = hits.Count,
                    Items = hits.Take(8).Select(i =>
                    {
                        var last = store.Purchases.Where(p => p.Status == "Approved" && p.Lines.Any(l => l.ItemId == i.Id)).OrderByDescending(p => p.Date).FirstOrDefault();
                        return new PurchaseItemHit
                        {
                            ItemId = i.Id, Name = i.Name, Code = i.Code, TracksSerial = i.TracksSerial,
                            InStock = i.Stock.Values.Sum(),
                            LastCost = last?.Lines.First(l => l.ItemId == i.Id).UnitCost, LastDate = last?.Date.ToString("yyyy-MM-dd"),
                            LastSupplier = last == null ? null : store.Supplier(last.SupplierId)?.Name,
                        };
                    }).ToList(),
                };
            }
        });

        g.MapGet("purchases/{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Purchase(id, s.CompanyId) is { } p ? Results.Ok(store.PurchaseDto(p)) : Err.NotFound("الفاتورة غير موجودة.");
        });

        g.MapPost("purchases", (SavePurchaseRequest req, Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(store.PurchaseDto(store.SavePurchase(null, s.CompanyId, s.User.FullName, req)));
        });

        g.MapPut("purchases/{id:guid}", (Guid id, SavePurchaseRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Purchase(id, s.CompanyId) is { } p
                    ? Results.Ok(store.PurchaseDto(store.SavePurchase(p, s.CompanyId, s.User.FullName, req)))
                    : Err.NotFound("الفاتورة غير موجودة.");
        });

        g.MapPost("purchases/{id:guid}/cancel", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (store.Purchase(id, s.CompanyId) is not { } p) return Err.NotFound("الفاتورة غير موجودة.");
                if (p.Status != "Draft") return Err.Of(409, "not_draft", "لا تُلغى إلا المسودة.");
                p.Status = "Cancelled";
                p.Changed = store.Now;
                return Results.Ok(store.PurchaseDto(p));
            }
        });

        g.MapGet("purchases/{id:guid}/returnable", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (store.Purchase(id, s.CompanyId) is not { } p) return Err.NotFound("الفاتورة غير موجودة.");
                return p.Status == "Approved" ? Results.Ok(store.Returnable(p)) : Err.Of(409, "not_received", "يُرَدّ من فاتورة مستلمة فقط.");
            }
        });

        g.MapGet("purchase-returns", (Session s, Store store, int? page, Guid? purchaseId) =>
        {
            lock (store.Sync)
            {
                var list = store.PurchaseReturns.Where(r => r.CompanyId == s.CompanyId && (purchaseId == null || r.PurchaseId == purchaseId))
                    .OrderByDescending(r => r.Date).ThenByDescending(r => r.No).ToList();
                return new PagedResult<PurchaseReturnDto>
                {
                    Total = list.Count,
                    Items = list.Skip((Math.Max(1, page ?? 1) - 1) * PageSize).Take(PageSize).Select(store.ReturnDto).ToList(),
                };
            }
        });

        g.MapGet("purchase-returns/{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.PurchaseReturns.FirstOrDefault(r => r.Id == id && r.CompanyId == s.CompanyId) is { } r
                    ? Results.Ok(store.ReturnDto(r)) : Err.NotFound("المردود غير موجود.");
        });

        g.MapPost("purchase-returns", (SavePurchaseReturnRequest req, Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(store.ReturnDto(store.SaveReturn(null, s.CompanyId, req)));
        });

        g.MapPut("purchase-returns/{id:guid}", (Guid id, SavePurchaseReturnRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.PurchaseReturns.FirstOrDefault(r => r.Id == id && r.CompanyId == s.CompanyId) is { } r
                    ? Results.Ok(store.ReturnDto(store.SaveReturn(r, s.CompanyId, req))) : Err.NotFound("المردود غير موجود.");
        });

        g.MapPost("purchase-returns/{id:guid}/cancel", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (store.PurchaseReturns.FirstOrDefault(r => r.Id == id && r.CompanyId == s.CompanyId) is not { } r) return Err.NotFound("المردود غير موجود.");
                if (r.Status != "Draft") return Err.Of(409, "not_draft", "لا تُلغى إلا مسودة المردود.");
                r.Status = "Cancelled";
                return Results.Ok(store.ReturnDto(r));
            }
        });

        PrintPages.Kinds["purchase"] = (store, session, id, _) =>
        {
            if (store.Purchase(id, session.CompanyId) is not { } p) return null;
            var d = store.PurchaseDto(p);
            return $"<h2>فاتورة شراء {PrintPages.H(d.No)}</h2><p>{PrintPages.H(d.SupplierName)} · {PrintPages.H(d.Date)} · {PrintPages.H(d.Warehouse)}" +
                   (d.SupplierRef == null ? "" : $" · فاتورة المورد {PrintPages.H(d.SupplierRef)}") + "</p>" +
                   PrintPages.Table(new[] { "الصنف", "الكمية", "سعر الشراء", "بعد النقل", "الأرقام التسلسلية" },
                       d.Lines.Select(l => new object?[] { l.ItemName, l.Quantity, l.UnitCost.ToString("#,0.00"), l.LandedCost.ToString("#,0.00"), string.Join(" ", l.Serials) })) +
                   $"<p>الأصناف: {d.GoodsTotal:#,0.00} · النقل: {d.TransportCost:#,0.00} · <b>الإجمالي: {d.Total:#,0.00} DA</b></p>";
        };
        return api;
    }
}
