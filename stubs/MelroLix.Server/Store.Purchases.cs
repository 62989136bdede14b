// Stand-in of the program's server: purchases, their returns, suppliers' ledgers and the units that receiving puts in
// stock (a plain record of this area's own: each received unit by serial, in its warehouse, until it is returned).
using MelroLix.Contracts;

namespace MelroLix.Server;

public class Purchase
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    /// <summary>Draft, Approved (received) or Cancelled.</summary>
    public string Status { get; set; } = "Draft";
    public Guid SupplierId { get; set; }
    public string? SupplierRef { get; set; }
    public DateOnly Date { get; set; }
    public Guid WarehouseId { get; set; }
    public decimal TransportCost { get; set; }
    public string? Note { get; set; }
    public string CreatedBy { get; set; } = "";
    public string? ReceivedBy { get; set; }
    public DateTimeOffset Changed { get; set; }
    public List<PurchaseLine> Lines { get; set; } = new();
    public decimal GoodsTotal => Lines.Sum(l => l.Quantity * l.UnitCost);
    public decimal Total => GoodsTotal + TransportCost;
}

public class PurchaseLine
{
    public Guid Id { get; set; }
    public Guid ItemId { get; set; }
    public int Quantity { get; set; }
    public decimal UnitCost { get; set; }
    /// <summary>Unit cost plus the line's share of the transport, by value.</summary>
    public decimal LandedCost { get; set; }
    public List<string> Serials { get; set; } = new();
}

/// <summary>A unit a received purchase put in stock.</summary>
public class PurchasedUnit
{
    public Guid Id { get; set; }
    public Guid ItemId { get; set; }
    public Guid WarehouseId { get; set; }
    public Guid PurchaseId { get; set; }
    public Guid PurchaseLineId { get; set; }
    /// <summary>Null for an item without serials.</summary>
    public string? Serial { get; set; }
    /// <summary>InStock or Returned.</summary>
    public string State { get; set; } = "InStock";
    public DateOnly EnteredOn { get; set; }
}

public class PurchaseReturn
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    /// <summary>Draft, Approved or Cancelled.</summary>
    public string Status { get; set; } = "Draft";
    public Guid PurchaseId { get; set; }
    public DateOnly Date { get; set; }
    public string? Reason { get; set; }
    public string? Note { get; set; }
    public List<ReturnLineRequest> Lines { get; set; } = new();
}

/// <summary>A line of a supplier's statement. A pending payment moves no money until finance approves it.</summary>
public class SupplierLedgerMove
{
    public Guid SupplierId { get; set; }
    public DateOnly Date { get; set; }
    /// <summary>Purchase, Payment, Return or Opening.</summary>
    public string Kind { get; set; } = "";
    public string Status { get; set; } = "Approved";
    public string No { get; set; } = "";
    public bool Legacy { get; set; }
    public Guid? DocId { get; set; }
    public decimal Credit { get; set; }
    public decimal Debit { get; set; }
    public decimal Amount { get; set; }
    public int Seq { get; set; }
}

public partial class Store
{
    public List<Purchase> Purchases { get; } = new();
    public List<PurchasedUnit> PurchasedUnits { get; } = new();
    public List<PurchaseReturn> PurchaseReturns { get; } = new();
    public List<SupplierLedgerMove> SupplierMoves { get; } = new();

    private void SeedPurchases()
    {
        // Each seeded balance is a debt carried over from the old program.
        foreach (var s in Suppliers.Where(s => s.Balance != 0))
            AddMove(new SupplierLedgerMove { SupplierId = s.Id, Date = Today.AddYears(-1), Kind = "Opening", Legacy = true, Credit = s.Balance, No = "رصيد سابق" }, 0);

        // One received invoice (fridges by serial, cookers without) and one draft, from the first supplier.
        var atlas = Suppliers[0];
        var received = SavePurchase(null, SeedIds.Company1, "كريم بن علي", new SavePurchaseRequest
        {
            SupplierId = atlas.Id, SupplierRef = "AT-2291", Date = Today.AddDays(-10).ToString("yyyy-MM-dd"), WarehouseId = SeedIds.WarehouseMain,
            TransportCost = 6000, Receive = true, Lines =
            {
                new PurchaseLineDto { ItemId = SeedIds.Id(6, 1), Quantity = 2, UnitCost = 60000, Serials = { "FR350-A1001", "FR350-A1002" } },
                new PurchaseLineDto { ItemId = SeedIds.Id(6, 5), Quantity = 3, UnitCost = 29000 },
            }
        });
        received.Id = SeedIds.Id(13, 1);
        foreach (var u in PurchasedUnits) u.PurchaseId = received.Id;
        foreach (var m in SupplierMoves.Where(m => m.Kind == "Purchase")) m.DocId = received.Id;
        SavePurchase(null, SeedIds.Company1, "كريم بن علي", new SavePurchaseRequest
        {
            SupplierId = atlas.Id, Date = Today.ToString("yyyy-MM-dd"), WarehouseId = SeedIds.WarehouseMain,
            Lines = { new PurchaseLineDto { ItemId = SeedIds.Id(6, 4), Quantity = 4, UnitCost = 51000 } }
        }).Id = SeedIds.Id(13, 2);
    }

    public Purchase? Purchase(Guid id, Guid company) => Purchases.FirstOrDefault(p => p.Id == id && p.CompanyId == company);

    private void AddMove(SupplierLedgerMove m, decimal balanceChange)
    {
        m.Seq = SupplierMoves.Count;
        SupplierMoves.Add(m);
        if (Supplier(m.SupplierId) is { } s) s.Balance += balanceChange;
    }

    /// <summary>Creates (p null) or rewrites a draft; with Receive the goods enter the warehouse and the total becomes the
    /// supplier's due. Throws ApiProblem on a refused request. Call under the lock.</summary>
    public Purchase SavePurchase(Purchase? p, Guid company, string by, SavePurchaseRequest req)
    {
        if (p != null && p.Status != "Draft") throw new ApiProblem(409, "not_draft", "هذه الفاتورة مستلمة أو ملغاة ولا تُعدَّل.");
        var supplier = Supplier(req.SupplierId);
        if (supplier == null || supplier.CompanyId != company) throw new ApiProblem(400, "no_supplier", "اختر المورد.");
        var warehouse = Warehouse(req.WarehouseId);
        if (warehouse == null || warehouse.CompanyId != company) throw new ApiProblem(400, "no_warehouse", "اختر المخزن الذي يستلم.");
        if (req.Lines.Count == 0) throw new ApiProblem(400, "no_lines", "أضف صنفاً واحداً على الأقل.");
        if (!DateOnly.TryParseExact(req.Date, "yyyy-MM-dd", out var date)) date = Today;
        var lines = new List<PurchaseLine>();
        foreach (var l in req.Lines)
        {
            var item = Item(l.ItemId);
            if (item == null || item.CompanyId != company) throw new ApiProblem(400, "no_item", "صنف غير معروف في الفاتورة.");
            if (l.Quantity <= 0 || l.UnitCost <= 0) throw new ApiProblem(400, "bad_line", $"أدخل كمية وسعر شراء «{item.Name}».");
            var serials = l.Serials.Select(s => s.Trim().ToUpperInvariant()).Where(s => s.Length > 0).Distinct().ToList();
            if (req.Receive && item.TracksSerial && serials.Count != l.Quantity)
                throw new ApiProblem(400, "serials_missing", $"أدخل {l.Quantity} أرقام تسلسلية لـ«{item.Name}» قبل الاستلام.");
            if (req.Receive && serials.FirstOrDefault(s => Units.Any(u => u.ItemId == item.Id && u.Serial == s && u.Status != "Lost")) is { } dup)
                throw new ApiProblem(409, "serial_in_stock", $"الرقم التسلسلي {dup} موجود في المخزن من قبل.");
            lines.Add(new PurchaseLine { Id = Guid.NewGuid(), ItemId = item.Id, Quantity = l.Quantity, UnitCost = l.UnitCost, Serials = serials });
        }
        var goods = lines.Sum(l => l.Quantity * l.UnitCost);
        foreach (var l in lines) l.LandedCost = Math.Round(l.UnitCost + (goods == 0 ? 0 : req.TransportCost * l.UnitCost / goods), 2);

        if (p == null)
        {
            p = new Purchase { Id = Guid.NewGuid(), CompanyId = company, CreatedBy = by, No = $"P{Today.Year}-{Next("purchase." + company):D4}" };
            Purchases.Add(p);
        }
        p.SupplierId = supplier.Id; p.SupplierRef = string.IsNullOrWhiteSpace(req.SupplierRef) ? null : req.SupplierRef.Trim();
        p.Date = date; p.WarehouseId = warehouse.Id; p.TransportCost = req.TransportCost;
        p.Note = string.IsNullOrWhiteSpace(req.Note) ? null : req.Note.Trim(); p.Lines = lines; p.Changed = Now;
        if (!req.Receive) return p;

        p.Status = "Approved";
        p.ReceivedBy = by;
        foreach (var l in lines)
        {
            var units = Item(l.ItemId)!.TracksSerial ? l.Serials.Cast<string?>() : Enumerable.Repeat<string?>(null, l.Quantity);
            foreach (var serial in units)
            {
                // The received unit enters the stock (the stock area's units) under the same id.
                var id = Guid.NewGuid();
                PurchasedUnits.Add(new PurchasedUnit { Id = id, ItemId = l.ItemId, WarehouseId = p.WarehouseId, PurchaseId = p.Id, PurchaseLineId = l.Id, Serial = serial, EnteredOn = Today });
                var item = Item(l.ItemId)!;
                Units.Add(new StockUnit
                {
                    Id = id, CompanyId = p.CompanyId, ItemId = l.ItemId, WarehouseId = p.WarehouseId, EnteredOn = Today,
                    Serial = serial ?? $"{item.Code}-{Next("unit." + item.Code):D4}",
                });
            }
            SyncStock(l.ItemId, p.WarehouseId);
        }
        AddMove(new SupplierLedgerMove { SupplierId = supplier.Id, Date = p.Date, Kind = "Purchase", No = p.No, DocId = p.Id, Credit = p.Total }, p.Total);
        return p;
    }

    /// <summary>Approved returns' quantity of a purchase line.</summary>
    private int ReturnedQty(Guid lineId) =>
        PurchaseReturns.Where(r => r.Status == "Approved").SelectMany(r => r.Lines).Where(l => l.PurchaseLineId == lineId).Sum(l => l.Quantity);

    /// <summary>Whether a received unit is still in stock in its invoice's warehouse (not returned, sent away, kept or lost).</summary>
    private bool Here(PurchasedUnit u) => u.State == "InStock" && Units.Any(x => x.Id == u.Id && x.Status == "InStock" && x.WarehouseId == u.WarehouseId);

    public ReturnablePurchase Returnable(Purchase p)
    {
        var supplier = Supplier(p.SupplierId)!;
        return new ReturnablePurchase
        {
            PurchaseId = p.Id, No = p.No, SupplierName = supplier.Name, Date = p.Date.ToString("yyyy-MM-dd"), Warehouse = Warehouse(p.WarehouseId)?.Name ?? "",
            Total = p.Total, TransportCost = p.TransportCost, SupplierBalance = supplier.Balance,
            Lines = p.Lines.Select(l =>
            {
                var item = Item(l.ItemId)!;
                var units = PurchasedUnits.Where(u => u.PurchaseLineId == l.Id).ToList();
                var returned = ReturnedQty(l.Id);
                return new ReturnableLine
                {
                    PurchaseLineId = l.Id, ItemName = item.Name, Code = item.Code, TracksSerial = item.TracksSerial, Bought = l.Quantity,
                    Returned = returned, Available = units.Count(Here), UnitCost = l.UnitCost, LandedCost = l.LandedCost,
                    RestValue = l.LandedCost * (l.Quantity - returned),
                    Pieces = item.TracksSerial ? units.Select(u => new ReturnPiece { UnitId = u.Id, Serial = u.Serial ?? "", State = u.State == "Returned" || Here(u) ? u.State : "Elsewhere" }).ToList() : new(),
                };
            }).ToList(),
        };
    }

    /// <summary>Creates or rewrites a draft return; with Approve the units leave stock and the supplier's due drops.
    /// Call under the lock.</summary>
    public PurchaseReturn SaveReturn(PurchaseReturn? r, Guid company, SavePurchaseReturnRequest req)
    {
        if (r != null && r.Status != "Draft") throw new ApiProblem(409, "not_draft", "هذا المردود معتمد أو ملغى ولا يُعدَّل.");
        var p = Purchase(req.PurchaseId, company);
        if (p == null || p.Status != "Approved") throw new ApiProblem(400, "no_purchase", "يُرَدّ من فاتورة مستلمة فقط.");
        var lines = req.Lines.Where(l => l.Quantity > 0).ToList();
        if (lines.Count == 0) throw new ApiProblem(400, "no_lines", "اختر ما يُرَدّ: كمية صنف واحد على الأقل.");
        foreach (var l in lines)
        {
            var line = p.Lines.FirstOrDefault(x => x.Id == l.PurchaseLineId) ?? throw new ApiProblem(400, "bad_line", "سطر ليس من هذه الفاتورة.");
            var item = Item(line.ItemId)!;
            var inStock = PurchasedUnits.Where(u => u.PurchaseLineId == line.Id && Here(u)).ToList();
            if (l.Quantity > inStock.Count) throw new ApiProblem(400, "too_many", $"لا يوجد في المخزن من «{item.Name}» إلا {inStock.Count}.");
            if (item.TracksSerial && (l.UnitIds.Distinct().Count() != l.Quantity || l.UnitIds.Any(id => inStock.All(u => u.Id != id))))
                throw new ApiProblem(400, "pick_pieces", $"اختر قطع «{item.Name}» بأرقامها من الموجودة في المخزن.");
        }
        if (r == null)
        {
            r = new PurchaseReturn { Id = Guid.NewGuid(), CompanyId = company, No = $"R{Today.Year}-{Next("preturn." + company):D4}" };
            PurchaseReturns.Add(r);
        }
        r.PurchaseId = p.Id; r.Reason = string.IsNullOrWhiteSpace(req.Reason) ? null : req.Reason.Trim();
        r.Note = string.IsNullOrWhiteSpace(req.Note) ? null : req.Note.Trim();
        r.Date = DateOnly.TryParseExact(req.Date, "yyyy-MM-dd", out var d) ? d : Today;
        r.Lines = lines.Select(l => new ReturnLineRequest { PurchaseLineId = l.PurchaseLineId, Quantity = l.Quantity, UnitIds = l.UnitIds.Distinct().ToList() }).ToList();
        if (!req.Approve) return r;

        foreach (var l in r.Lines)
        {
            var units = PurchasedUnits.Where(u => u.PurchaseLineId == l.PurchaseLineId && Here(u));
            foreach (var u in (l.UnitIds.Count > 0 ? units.Where(u => l.UnitIds.Contains(u.Id)) : units.Take(l.Quantity)).ToList())
            {
                u.State = "Returned";
                Units.RemoveAll(x => x.Id == u.Id);
                SyncStock(u.ItemId, u.WarehouseId);
            }
        }
        r.Status = "Approved";
        var total = ReturnTotal(r);
        AddMove(new SupplierLedgerMove { SupplierId = p.SupplierId, Date = r.Date, Kind = "Return", No = r.No, DocId = r.Id, Debit = total }, -total);
        return r;
    }

    public decimal ReturnTotal(PurchaseReturn r)
    {
        var p = Purchases.First(x => x.Id == r.PurchaseId);
        return r.Lines.Sum(l => l.Quantity * (p.Lines.FirstOrDefault(x => x.Id == l.PurchaseLineId)?.LandedCost ?? 0));
    }

    public PurchaseReturnDto ReturnDto(PurchaseReturn r)
    {
        var p = Purchases.First(x => x.Id == r.PurchaseId);
        return new PurchaseReturnDto
        {
            Id = r.Id, No = r.No, Status = r.Status, PurchaseId = p.Id, PurchaseNo = p.No, SupplierName = Supplier(p.SupplierId)?.Name ?? "",
            Date = r.Date.ToString("yyyy-MM-dd"), Total = ReturnTotal(r), Reason = r.Reason, Note = r.Note,
            Lines = r.Lines.Select(l =>
            {
                var line = p.Lines.First(x => x.Id == l.PurchaseLineId);
                return new PurchaseReturnLineDto
                {
                    PurchaseLineId = l.PurchaseLineId, ItemName = Item(line.ItemId)?.Name ?? "", Quantity = l.Quantity, LandedCost = line.LandedCost,
                    UnitIds = l.UnitIds.ToList(), Serials = PurchasedUnits.Where(u => l.UnitIds.Contains(u.Id)).Select(u => u.Serial ?? "").ToList(),
                };
            }).ToList(),
        };
    }

    public PurchaseDto PurchaseDto(Purchase p) => new()
    {
        Id = p.Id, No = p.No, Status = p.Status, SupplierId = p.SupplierId, SupplierName = Supplier(p.SupplierId)?.Name ?? "", SupplierRef = p.SupplierRef,
        Date = p.Date.ToString("yyyy-MM-dd"), WarehouseId = p.WarehouseId, Warehouse = Warehouse(p.WarehouseId)?.Name ?? "", TransportCost = p.TransportCost,
        GoodsTotal = p.GoodsTotal, Total = p.Total, Units = p.Lines.Sum(l => l.Quantity), Note = p.Note, CreatedBy = p.CreatedBy, ReceivedBy = p.ReceivedBy,
        Lines = p.Lines.Select(l => new PurchaseLineDto
        {
            ItemId = l.ItemId, ItemName = Item(l.ItemId)?.Name ?? "", TracksSerial = Item(l.ItemId)?.TracksSerial ?? false, Quantity = l.Quantity,
            UnitCost = l.UnitCost, LandedCost = l.LandedCost, Serials = l.Serials.ToList(),
        }).ToList(),
    };

    public SupplierDto SupplierDto(Supplier s)
    {
        var year = Today.Year;
        var bought = Purchases.Where(p => p.SupplierId == s.Id && p.Status == "Approved").ToList();
        return new SupplierDto
        {
            Id = s.Id, Name = s.Name, Code = s.Code, Phone = s.Phone, Address = s.Address, Rc = s.Rc, Nif = s.Nif, Category = s.Category, Balance = s.Balance,
            LastPurchase = bought.Count == 0 ? null : bought.Max(p => p.Date).ToString("yyyy-MM-dd"),
            PurchasedYear = bought.Where(p => p.Date.Year == year).Sum(p => p.Total),
            PaidYear = SupplierMoves.Where(m => m.SupplierId == s.Id && m.Kind == "Payment" && m.Date.Year == year).Sum(m => m.Debit),
        };
    }
}
