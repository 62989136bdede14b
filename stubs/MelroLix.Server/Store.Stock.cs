// Stand-in of the program's server: stock as units by serial per warehouse, transfers between warehouses, count
// tasks (ordered to the workers' phones, reviewed on the desktop) and desk stocktakes. The seed turns the items'
// per-warehouse quantities into units; Item.Stock is kept equal to the units on hand.
namespace MelroLix.Server;

public class StockUnit
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public Guid ItemId { get; set; }
    public string Serial { get; set; } = "";
    /// <summary>Where the unit is; while InTransit, the warehouse it travels to.</summary>
    public Guid WarehouseId { get; set; }
    /// <summary>InStock, Held (kept for a customer), InTransit, Lost.</summary>
    public string Status { get; set; } = "InStock";
    public DateOnly EnteredOn { get; set; }
    public string? ReservedFor { get; set; }
}

public class Transfer
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    public Guid FromId { get; set; }
    public Guid ToId { get; set; }
    public string Note { get; set; } = "";
    public string SentBy { get; set; } = "";
    public DateTimeOffset SentAt { get; set; }
    /// <summary>Sent, Received or Cancelled.</summary>
    public string Status { get; set; } = "Sent";
    public List<Guid> UnitIds { get; set; } = new();
    public HashSet<Guid> Received { get; set; } = new();
}

public class CountTask
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    /// <summary>Auto (the weekly schedule), Manual (an order) or Desk.</summary>
    public string Kind { get; set; } = "Manual";
    public string Title { get; set; } = "";
    public Guid WarehouseId { get; set; }
    /// <summary>Open, Approved or Cancelled.</summary>
    public string Status { get; set; } = "Open";
    public DateOnly Date { get; set; }
    public DateTimeOffset? Deadline { get; set; }
    public string? Note { get; set; }
    public string SentBy { get; set; } = "";
    public List<string> Categories { get; set; } = new();
    public List<Guid> EmployeeIds { get; set; } = new();
    public List<CountTaskLine> Lines { get; set; } = new();
    public List<CountReport> Reports { get; set; } = new();
}

public class CountTaskLine
{
    public Guid Id { get; set; }
    public Guid ItemId { get; set; }
    /// <summary>Units on hand when the order was sent, and their serials.</summary>
    public int ExpectedAtCount { get; set; }
    public List<string> ExpectedSerials { get; set; } = new();
    public List<CountEntry> Entries { get; set; } = new();
    public int? Approved { get; set; }
    public bool Recount { get; set; }
}

public class CountEntry
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string By { get; set; } = "";
    public int Quantity { get; set; }
    public DateTimeOffset At { get; set; }
    public string? Note { get; set; }
    public List<string> Serials { get; set; } = new();
}

/// <summary>A barcode a counter found on the shelf and nobody could match to the stock.</summary>
public class CountReport
{
    public Guid Id { get; set; }
    public string By { get; set; } = "";
    public string Barcode { get; set; } = "";
    public int Quantity { get; set; }
    public string? Note { get; set; }
    public DateTimeOffset At { get; set; }
    public byte[]? Photo { get; set; }
}

public class CountSchedule
{
    public bool Enabled { get; set; }
    public int Day { get; set; } = 6;
    public string Start { get; set; } = "08:00";
    public string Deadline { get; set; } = "12:00";
    public List<Guid> WarehouseIds { get; set; } = new();
}

public class Stocktake
{
    public Guid Id { get; set; }
    public Guid CompanyId { get; set; }
    public string No { get; set; } = "";
    public Guid WarehouseId { get; set; }
    /// <summary>Open or Approved.</summary>
    public string Status { get; set; } = "Open";
    public List<StocktakeLine> Lines { get; set; } = new();
}

public class StocktakeLine
{
    public Guid Id { get; set; }
    public Guid ItemId { get; set; }
    public int Expected { get; set; }
    public int? Counted { get; set; }
}

public partial class Store
{
    public List<StockUnit> Units { get; } = new();
    public List<Transfer> Transfers { get; } = new();
    public List<CountTask> CountTasks { get; } = new();
    public List<Stocktake> Stocktakes { get; } = new();
    /// <summary>The weekly automatic count, by company.</summary>
    public Dictionary<Guid, CountSchedule> CountSchedules { get; } = new();

    /// <summary>Units on hand (in stock or kept for a customer) of an item in a warehouse.</summary>
    public IEnumerable<StockUnit> OnHand(Guid itemId, Guid warehouseId) =>
        Units.Where(u => u.ItemId == itemId && u.WarehouseId == warehouseId && u.Status is "InStock" or "Held");

    /// <summary>Puts Item.Stock of that warehouse back in step with its units. Call under the lock.</summary>
    public void SyncStock(Guid itemId, Guid warehouseId)
    {
        if (Item(itemId) is { } item) item.Stock[warehouseId] = OnHand(itemId, warehouseId).Count();
    }

    /// <summary>Sets an item's units on hand in a warehouse to the counted quantity: missing units (those whose
    /// serial was not counted first) are marked Lost, extra ones enter the stock. Call under the lock.</summary>
    public void AdjustStock(Guid itemId, Guid warehouseId, int counted, ICollection<string> countedSerials)
    {
        var item = Item(itemId)!;
        var onHand = OnHand(itemId, warehouseId).Where(u => u.Status == "InStock")
            .OrderBy(u => countedSerials.Contains(u.Serial) ? 1 : 0).ToList();
        var delta = counted - OnHand(itemId, warehouseId).Count();
        foreach (var u in onHand.Take(Math.Max(0, -delta))) u.Status = "Lost";
        for (var i = 0; i < delta; i++)
            Units.Add(new StockUnit
            {
                Id = Guid.NewGuid(), CompanyId = item.CompanyId, ItemId = itemId, WarehouseId = warehouseId,
                Serial = $"{item.Code}-C{Next("unit." + item.Code):D3}", EnteredOn = Today,
            });
        SyncStock(itemId, warehouseId);
    }

    private void SeedStock()
    {
        foreach (var item in Items)
            foreach (var (w, qty) in item.Stock)
                for (var i = 0; i < qty; i++)
                    Units.Add(new StockUnit
                    {
                        Id = SeedIds.Id(12, Units.Count + 1), CompanyId = item.CompanyId, ItemId = item.Id, WarehouseId = w,
                        Serial = $"{item.Code}-{Next("unit." + item.Code):D4}", EnteredOn = Today.AddDays(-10 - 3 * i),
                    });
        Items.First(i => i.Code == "FR-350").Brand = "كوندور";
        Items.First(i => i.Code == "TV-55").Brand = "إيريس";
        Items.First(i => i.Code == "AC-12").Brand = "كوندور";

        // A fridge in Algiers kept for a customer.
        var fridge = Items.First(i => i.Code == "FR-350");
        var held = OnHand(fridge.Id, SeedIds.WarehouseAlger).First();
        held.Status = "Held";
        held.ReservedFor = "خديجة براهيمي";

        // Two air conditioners on their way to Oran, and a television that arrived there last week.
        var ac = Items.First(i => i.Code == "AC-12");
        var onTheWay = OnHand(ac.Id, SeedIds.WarehouseMain).Take(2).ToList();
        foreach (var u in onTheWay) { u.Status = "InTransit"; u.WarehouseId = SeedIds.WarehouseOran; }
        Transfers.Add(new Transfer
        {
            Id = SeedIds.Id(13, 1), CompanyId = SeedIds.Company1, No = $"TR-{Next("transfer"):D4}", FromId = SeedIds.WarehouseMain,
            ToId = SeedIds.WarehouseOran, Note = "تعزيز مخزون الصيف", SentBy = "كريم بن علي", SentAt = Now.AddHours(-5),
            UnitIds = onTheWay.Select(u => u.Id).ToList(),
        });
        var tv = OnHand(Items.First(i => i.Code == "TV-55").Id, SeedIds.WarehouseOran).First();
        Transfers.Insert(0, new Transfer
        {
            Id = SeedIds.Id(13, 2), CompanyId = SeedIds.Company1, No = $"TR-{Next("transfer"):D4}", FromId = SeedIds.WarehouseMain,
            ToId = SeedIds.WarehouseOran, SentBy = "يوسف زروقي", SentAt = Now.AddDays(-7), Status = "Received",
            UnitIds = { tv.Id }, Received = { tv.Id },
        });
        SyncStock(ac.Id, SeedIds.WarehouseMain);

        foreach (var c in Companies)
            CountSchedules[c.Id] = new CountSchedule
            {
                Enabled = c.Id == SeedIds.Company1,
                WarehouseIds = Warehouses.Where(w => w.CompanyId == c.Id && w.ShopId != null).Select(w => w.Id).ToList(),
            };

        // An order to Algiers, counted by two workers: agreed, short by a serial, disagreeing, not counted, one extra.
        var sameer = Employees.First(e => e.Id == SeedIds.Id(5, 2));
        var youcef = Employees.First(e => e.Id == SeedIds.Id(5, 4));
        var task = NewCountTask(SeedIds.Company1, "Manual", SeedIds.WarehouseAlger, new List<string>(), "كريم بن علي");
        task.Date = Today.AddDays(-1);
        task.Deadline = new DateTimeOffset(Today.AddDays(1).ToDateTime(new TimeOnly(16, 0)), TimeSpan.FromHours(1));
        var at = Now.AddHours(-20);
        void Count(string code, Employee e, int qty, bool serials = false)
        {
            var line = task.Lines.First(l => Item(l.ItemId)!.Code == code);
            line.Entries.Add(new CountEntry
            {
                Id = Guid.NewGuid(), EmployeeId = e.Id, By = e.FullName, Quantity = qty, At = at = at.AddMinutes(7),
                Serials = serials ? line.ExpectedSerials.Take(qty).ToList() : new List<string>(),
            });
        }
        Count("FR-350", sameer, 3, true);
        Count("FR-350", youcef, 3, true);
        Count("WM-8", sameer, 1, true);
        Count("AC-12", sameer, 4);
        Count("AC-12", youcef, 5);
        Count("CK-4", youcef, 1);
        task.Reports.Add(new CountReport
        {
            Id = SeedIds.Id(15, 1), By = sameer.FullName, Barcode = "6130000123456", Quantity = 2, Note = "علبة بلا ملصق",
            At = Now.AddHours(-19), Photo = Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg=="),
        });
        // Last week's automatic count in Oran, approved.
        var done = NewCountTask(SeedIds.Company1, "Auto", SeedIds.WarehouseOran, new List<string>(), "الجدولة الأسبوعية");
        done.Date = Today.AddDays(-7);
        foreach (var l in done.Lines.Where(l => l.ExpectedAtCount > 0))
        {
            l.Entries.Add(new CountEntry { Id = Guid.NewGuid(), EmployeeId = youcef.Id, By = youcef.FullName, Quantity = l.ExpectedAtCount, At = Now.AddDays(-7) });
            l.Approved = l.ExpectedAtCount;
        }
        done.Status = "Approved";
    }

    /// <summary>A count task for a warehouse, one line an item of the company (or of those categories), expecting
    /// what is on hand now. Call under the lock.</summary>
    public CountTask NewCountTask(Guid companyId, string kind, Guid warehouseId, List<string> categories, string sentBy)
    {
        var w = Warehouse(warehouseId)!;
        var task = new CountTask
        {
            Id = SeedIds.Id(14, Next("count")), CompanyId = companyId, No = $"INV-{Next("count.no"):D4}", Kind = kind,
            Title = categories.Count == 0 ? "جرد كل الأصناف" : "جرد " + string.Join("، ", categories),
            WarehouseId = w.Id, Date = Today, SentBy = sentBy, Categories = categories,
        };
        foreach (var item in Items.Where(i => i.CompanyId == companyId && (categories.Count == 0 || categories.Contains(i.Category))))
        {
            var units = OnHand(item.Id, w.Id).ToList();
            task.Lines.Add(new CountTaskLine
            {
                Id = Guid.NewGuid(), ItemId = item.Id, ExpectedAtCount = units.Count,
                ExpectedSerials = item.TracksSerial ? units.Select(u => u.Serial).ToList() : new List<string>(),
            });
        }
        CountTasks.Add(task);
        return task;
    }
}
