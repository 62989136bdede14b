// Stand-in of the program's server: the stock overview computed from the units, the units by serial, and transfers
// between warehouses (units leave the sender when sent and arrive when the receiver scans them).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class StockEndpoints
{
    /// <summary>A shop warehouse holding fewer units of an item than this is short of it.</summary>
    private const int LowLevel = 2;

    public static RouteGroupBuilder MapStock(this RouteGroupBuilder api)
    {
        var stock = api.MapGroup("stock").Need("inventory.manage");

        stock.MapGet("", (Guid? warehouseId, string? q, string? category, string? level, int? page, int? pageSize, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var warehouses = store.Warehouses.Where(w => w.CompanyId == s.CompanyId).ToList();
                var items = store.Items.Where(i => i.CompanyId == s.CompanyId).ToList();
                var res = new StockOverview
                {
                    Warehouses = warehouses.Select(w => Dto(store, w)).ToList(),
                    Categories = items.Select(i => i.Category).Distinct().Order().ToList(),
                    Page = Math.Max(1, page ?? 1),
                };
                var size = pageSize ?? 20;
                if (size <= 0) return Results.Ok(res);

                var scope = warehouseId is { } id ? warehouses.Where(w => w.Id == id).ToList() : warehouses;
                var ids = scope.Select(w => w.Id).ToHashSet();
                var lowIn = warehouseId != null ? scope : warehouses.Where(w => w.ShopId != null).ToList();
                var text = q?.Trim() ?? "";
                var rows = items
                    .Where(i => text.Length == 0 || i.Name.Contains(text, StringComparison.OrdinalIgnoreCase)
                        || i.Code.Contains(text, StringComparison.OrdinalIgnoreCase) || (i.Brand ?? "").Contains(text, StringComparison.OrdinalIgnoreCase))
                    .Where(i => string.IsNullOrEmpty(category) || i.Category == category)
                    .Select(i => (Item: i, Units: store.Units.Where(u => u.ItemId == i.Id && ids.Contains(u.WarehouseId)).ToList(),
                        Low: lowIn.Any(w => store.Units.Count(u => u.ItemId == i.Id && u.WarehouseId == w.Id && u.Status == "InStock") < LowLevel)))
                    .ToList();
                res.TotalUnits = rows.Sum(r => r.Units.Count(u => u.Status is "InStock" or "Held"));
                res.TotalValue = rows.Sum(r => r.Units.Count(u => u.Status is "InStock" or "Held") * r.Item.Cost);
                res.LowCount = rows.Count(r => r.Low);
                res.InTransit = rows.Sum(r => r.Units.Count(u => u.Status == "InTransit"));
                res.Held = rows.Sum(r => r.Units.Count(u => u.Status == "Held"));
                if (level == "low") rows = rows.Where(r => r.Low).ToList();
                res.TotalItems = rows.Count;

                var since = store.Today.AddDays(-30);
                var shops = scope.Select(w => w.ShopId).ToHashSet();
                res.Items = rows.OrderBy(r => r.Item.Name).Skip((res.Page - 1) * size).Take(size).Select(r =>
                {
                    var available = r.Units.Count(u => u.Status == "InStock");
                    return new StockItemDto
                    {
                        ItemId = r.Item.Id, Name = r.Item.Name, Code = r.Item.Code, Category = r.Item.Category,
                        CashPrice = r.Item.CashPrice, Price12 = r.Item.Prices.FirstOrDefault(p => p.Months == 12)?.Price ?? 0,
                        Available = available,
                        InTransit = r.Units.Count(u => u.Status == "InTransit"),
                        Held = r.Units.Count(u => u.Status == "Held"),
                        SoldMonth = store.Invoices.Where(v => v.CompanyId == s.CompanyId && !v.Cancelled && v.Date >= since
                                && (warehouseId == null || shops.Contains(v.ShopId)))
                            .Sum(v => v.Lines.Where(l => l.ItemId == r.Item.Id && !l.Returned).Sum(l => l.Quantity)),
                        Status = available == 0 ? "Late" : r.Low ? "Pending" : "Approved",
                        StatusText = available == 0 ? "نفد" : r.Low ? "ناقص" : "متوفر",
                        Top = warehouses.Select(w => new WarehouseQty { Name = w.Name, Qty = store.OnHand(r.Item.Id, w.Id).Count() })
                            .Where(x => x.Qty > 0).OrderByDescending(x => x.Qty).Take(3).ToList(),
                    };
                }).ToList();
                return Results.Ok(res);
            }
        });

        stock.MapGet("units", (Guid? itemId, Guid? warehouseId, string? status, string? serial, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Units.Where(u => u.CompanyId == s.CompanyId && (itemId == null || u.ItemId == itemId)
                        && (warehouseId == null || u.WarehouseId == warehouseId) && (string.IsNullOrEmpty(status) || u.Status == status)
                        && (string.IsNullOrWhiteSpace(serial) || u.Serial.Contains(serial.Trim(), StringComparison.OrdinalIgnoreCase)))
                    .Select(u => Dto(store, u)).OrderBy(u => u.ItemName).ThenBy(u => u.Serial).Take(200).ToList();
        });

        stock.MapGet("transfers", (string? status, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Transfers.Where(t => t.CompanyId == s.CompanyId && (string.IsNullOrEmpty(status) || t.Status == status))
                    .OrderByDescending(t => t.SentAt).Select(t => Dto(store, t, false)).ToList();
        });

        stock.MapGet("transfers/{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
                return FindTransfer(store, s, id) is { } t ? Results.Ok(Dto(store, t, true)) : Err.NotFound("التحويل غير موجود.");
        });

        stock.MapPost("transfers", (CreateTransferRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var from = store.Warehouse(req.FromWarehouseId);
                var to = store.Warehouse(req.ToWarehouseId);
                if (from?.CompanyId != s.CompanyId || to?.CompanyId != s.CompanyId) return Err.Bad("warehouse", "اختر المخزنين.");
                if (from.Id == to.Id) return Err.Bad("same_warehouse", "المخزن المرسل والمستلم واحد.");
                if (req.UnitIds.Count == 0) return Err.Bad("no_units", "اختر القطع المرسلة.");
                var units = req.UnitIds.Distinct().Select(id => store.Units.FirstOrDefault(u => u.Id == id)).ToList();
                if (units.Any(u => u == null || u.WarehouseId != from.Id || u.Status != "InStock"))
                    return Err.Bad("unit_not_here", $"بعض القطع لم تعد متوفرة في {from.Name}.");
                var t = new Transfer
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, No = $"TR-{store.Next("transfer"):D4}", FromId = from.Id, ToId = to.Id,
                    Note = req.Note.Trim(), SentBy = s.User.FullName, SentAt = store.Now, UnitIds = units.Select(u => u!.Id).ToList(),
                };
                foreach (var u in units) { u!.Status = "InTransit"; u.WarehouseId = to.Id; }
                foreach (var itemId in units.Select(u => u!.ItemId).Distinct()) store.SyncStock(itemId, from.Id);
                store.Transfers.Add(t);
                return Results.Ok(Dto(store, t, true));
            }
        });

        stock.MapPost("transfers/{id:guid}/receive", (Guid id, ReceiveTransferRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (FindTransfer(store, s, id) is not { } t) return Err.NotFound("التحويل غير موجود.");
                if (t.Status != "Sent") return Err.Of(409, "not_sent", "هذا التحويل ليس في الطريق.");
                var pending = t.UnitIds.Where(u => !t.Received.Contains(u)).Select(u => store.Units.First(x => x.Id == u)).ToList();
                var arriving = req.Serials.Count == 0 ? pending : new List<StockUnit>();
                foreach (var serial in req.Serials.Select(x => x.Trim()).Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    var u = pending.FirstOrDefault(x => string.Equals(x.Serial, serial, StringComparison.OrdinalIgnoreCase));
                    if (u == null) return Err.Bad("not_in_transfer", $"الرقم {serial} ليس ضمن قطع هذا التحويل التي في الطريق.");
                    arriving.Add(u);
                }
                foreach (var u in arriving) { u.Status = "InStock"; t.Received.Add(u.Id); }
                foreach (var itemId in arriving.Select(u => u.ItemId).Distinct()) store.SyncStock(itemId, t.ToId);
                if (t.Received.Count == t.UnitIds.Count) t.Status = "Received";
                return Results.Ok(Dto(store, t, true));
            }
        });

        stock.MapPost("transfers/{id:guid}/cancel", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (FindTransfer(store, s, id) is not { } t) return Err.NotFound("التحويل غير موجود.");
                if (t.Status != "Sent" || t.Received.Count > 0)
                    return Err.Of(409, "cannot_cancel", "لا يُلغى إلا تحويل في الطريق لم تُستلم منه أي قطعة.");
                var units = store.Units.Where(u => t.UnitIds.Contains(u.Id)).ToList();
                foreach (var u in units) { u.Status = "InStock"; u.WarehouseId = t.FromId; }
                foreach (var itemId in units.Select(u => u.ItemId).Distinct()) store.SyncStock(itemId, t.FromId);
                t.Status = "Cancelled";
                return Results.Ok(Dto(store, t, true));
            }
        });
        return api;
    }

    private static Transfer? FindTransfer(Store store, Session s, Guid id) =>
        store.Transfers.FirstOrDefault(t => t.Id == id && t.CompanyId == s.CompanyId);

    public static WarehouseDto Dto(Store store, Warehouse w) =>
        new() { Id = w.Id, Name = w.Name, ShopName = store.Shop(w.ShopId)?.Name ?? "" };

    public static StockUnitDto Dto(Store store, StockUnit u) => new()
    {
        Id = u.Id, ItemName = store.Item(u.ItemId)?.Name ?? "", Serial = u.Serial, Warehouse = store.Warehouse(u.WarehouseId)?.Name ?? "",
        Status = u.Status, EnteredOn = u.EnteredOn.ToString("yyyy-MM-dd"), ReservedFor = u.ReservedFor,
    };

    private static TransferDto Dto(Store store, Transfer t, bool lines) => new()
    {
        Id = t.Id, No = t.No, Status = t.Status, From = store.Warehouse(t.FromId)?.Name ?? "", To = store.Warehouse(t.ToId)?.Name ?? "",
        Units = t.UnitIds.Count, ReceivedUnits = t.Received.Count, Note = t.Note, SentBy = t.SentBy, SentAt = t.SentAt,
        Lines = !lines ? new() : store.Units.Where(u => t.UnitIds.Contains(u.Id)).Select(u =>
        {
            var d = Dto(store, u);
            d.Status = t.Status == "Cancelled" ? "Cancelled" : t.Received.Contains(u.Id) ? "Received" : "InTransit";
            return d;
        }).ToList(),
    };
}
