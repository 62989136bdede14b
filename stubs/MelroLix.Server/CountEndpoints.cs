// Stand-in of the program's server: count tasks (orders and the weekly schedule), their review against the quantity
// at the time of the count, decisions, recounts and approval (which adjusts the stock); and desk stocktakes.
using System.Globalization;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class CountEndpoints
{
    public static RouteGroupBuilder MapCounts(this RouteGroupBuilder api)
    {
        var counts = api.MapGroup("counts").Need("inventory.manage");

        counts.MapGet("tasks", (string? status, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.CountTasks.Where(t => t.CompanyId == s.CompanyId && status switch
                    {
                        "open" => t.Status == "Open",
                        "done" => t.Status != "Open",
                        _ => true,
                    })
                    .OrderByDescending(t => t.Date).Select(t => TaskDto(store, t)).ToList();
        });

        counts.MapGet("schedule", (Session s, Store store) =>
        {
            lock (store.Sync) return ScheduleDto(store, store.CountSchedules[s.CompanyId]);
        });

        counts.MapPut("schedule", (CountScheduleDto req, Session s, Store store) =>
        {
            if (req.Day is < 0 or > 6 || !IsTime(req.Start) || !IsTime(req.Deadline))
                return Err.Bad("bad_schedule", "اكتب الوقت بالشكل 08:00 واختر يوماً.");
            if (string.CompareOrdinal(req.Start, req.Deadline) >= 0) return Err.Bad("bad_schedule", "وقت الانتهاء قبل وقت البدء.");
            lock (store.Sync)
            {
                var sc = store.CountSchedules[s.CompanyId];
                sc.Enabled = req.Enabled; sc.Day = req.Day; sc.Start = req.Start; sc.Deadline = req.Deadline;
                var mine = req.WarehouseIds.Where(id => store.Warehouse(id)?.CompanyId == s.CompanyId).ToList();
                if (mine.Count > 0) sc.WarehouseIds = mine;
                return Results.Ok(ScheduleDto(store, sc));
            }
        });

        counts.MapPost("orders", (CreateCountOrderRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var warehouses = req.WarehouseIds.Distinct().Select(id => store.Warehouse(id)).ToList();
                if (warehouses.Count == 0 || warehouses.Any(w => w?.CompanyId != s.CompanyId)) return Err.Bad("no_branch", "اختر فرعاً واحداً على الأقل.");
                return Results.Ok(warehouses.Select(w =>
                {
                    var t = store.NewCountTask(s.CompanyId, "Manual", w!.Id, req.Categories.ToList(), s.User.FullName);
                    t.Deadline = req.Deadline;
                    t.Note = req.Note;
                    t.EmployeeIds = req.EmployeeIds.ToList();
                    return TaskDto(store, t);
                }).ToList());
            }
        });

        counts.MapGet("{id:guid}/review", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync) return FindTask(store, s, id) is { } t ? Results.Ok(Review(store, t)) : Err.NotFound("مهمة الجرد غير موجودة.");
        });

        counts.MapPut("{id:guid}/decisions", (Guid id, CountDecisionRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (FindTask(store, s, id) is not { } t) return Err.NotFound("مهمة الجرد غير موجودة.");
                if (t.Status != "Open") return Err.Of(409, "closed", "هذه المهمة مغلقة.");
                foreach (var d in req.Lines)
                    if (t.Lines.FirstOrDefault(l => l.Id == d.LineId) is { } line && d.Approved >= 0) line.Approved = d.Approved;
                return Results.Ok(Review(store, t));
            }
        });

        counts.MapPost("{id:guid}/recount", (Guid id, CountRecountRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (FindTask(store, s, id) is not { } t) return Err.NotFound("مهمة الجرد غير موجودة.");
                if (t.Status != "Open") return Err.Of(409, "closed", "هذه المهمة مغلقة.");
                foreach (var line in t.Lines.Where(l => req.LineIds.Contains(l.Id))) { line.Recount = true; line.Approved = null; }
                return Results.Ok(Review(store, t));
            }
        });

        counts.MapPost("{id:guid}/approve-review", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (FindTask(store, s, id) is not { } t) return Err.NotFound("مهمة الجرد غير موجودة.");
                if (t.Status != "Open") return Err.Of(409, "closed", "هذه المهمة مغلقة.");
                var review = Review(store, t);
                if (!review.CanApprove) return Err.Of(409, "disagree", review.BlockReason);
                foreach (var line in t.Lines)
                    if (Counted(line) is { } n)
                        store.AdjustStock(line.ItemId, t.WarehouseId, n + store.OnHand(line.ItemId, t.WarehouseId).Count() - line.ExpectedAtCount,
                            line.Entries.SelectMany(e => e.Serials).ToHashSet());
                t.Status = "Approved";
                return Results.Ok(Review(store, t));
            }
        });

        counts.MapGet("reports/{id:guid}/photo", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var photo = store.CountTasks.Where(t => t.CompanyId == s.CompanyId).SelectMany(t => t.Reports).FirstOrDefault(r => r.Id == id)?.Photo;
                return photo == null ? Err.NotFound("لا صورة لهذا البلاغ.") : Results.Bytes(photo, "image/png");
            }
        });

        // Desk stocktakes: the counted quantities are typed in the program.
        var desk = api.MapGroup("stock/counts").Need("inventory.manage");

        desk.MapGet("", (Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Stocktakes.Where(x => x.CompanyId == s.CompanyId).AsEnumerable().Reverse().Select(x => Dto(store, x)).ToList();
        });

        desk.MapGet("{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync) return FindStocktake(store, s, id) is { } x ? Results.Ok(Dto(store, x)) : Err.NotFound("الجرد غير موجود.");
        });

        desk.MapPost("", (CreateCountRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (store.Warehouse(req.WarehouseId) is not { } w || w.CompanyId != s.CompanyId) return Err.Bad("warehouse", "اختر المخزن.");
                var x = new Stocktake { Id = Guid.NewGuid(), CompanyId = s.CompanyId, No = $"ST-{store.Next("stocktake"):D4}", WarehouseId = w.Id };
                foreach (var item in store.Items.Where(i => i.CompanyId == s.CompanyId))
                    x.Lines.Add(new StocktakeLine { Id = Guid.NewGuid(), ItemId = item.Id, Expected = store.OnHand(item.Id, w.Id).Count() });
                store.Stocktakes.Add(x);
                return Results.Ok(Dto(store, x));
            }
        });

        desk.MapPut("{id:guid}", (Guid id, SaveCountRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (FindStocktake(store, s, id) is not { } x) return Err.NotFound("الجرد غير موجود.");
                if (x.Status != "Open") return Err.Of(409, "closed", "هذا الجرد معتمد.");
                if (req.Lines.Any(l => l.Counted < 0)) return Err.Bad("negative", "العدد لا يكون سالباً.");
                foreach (var l in req.Lines)
                    if (x.Lines.FirstOrDefault(y => y.Id == l.LineId) is { } line) line.Counted = l.Counted;
                return Results.Ok(Dto(store, x));
            }
        });

        desk.MapPost("{id:guid}/approve", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (FindStocktake(store, s, id) is not { } x) return Err.NotFound("الجرد غير موجود.");
                if (x.Status != "Open") return Err.Of(409, "closed", "هذا الجرد معتمد.");
                foreach (var l in x.Lines.Where(l => l.Counted != null))
                    store.AdjustStock(l.ItemId, x.WarehouseId, l.Counted!.Value + store.OnHand(l.ItemId, x.WarehouseId).Count() - l.Expected, Array.Empty<string>());
                x.Status = "Approved";
                return Results.Ok(Dto(store, x));
            }
        });
        return api;
    }

    private static bool IsTime(string t) => TimeOnly.TryParseExact(t, "HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out _);

    private static CountTask? FindTask(Store store, Session s, Guid id) =>
        store.CountTasks.FirstOrDefault(t => t.Id == id && t.CompanyId == s.CompanyId);

    private static Stocktake? FindStocktake(Store store, Session s, Guid id) =>
        store.Stocktakes.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId);

    private static CountScheduleDto ScheduleDto(Store store, CountSchedule sc)
    {
        string? next = null;
        if (sc.Enabled)
        {
            var start = TimeOnly.ParseExact(sc.Start, "HH:mm", CultureInfo.InvariantCulture);
            var at = store.Today.ToDateTime(start);
            while ((int)at.DayOfWeek != sc.Day || at <= store.Now.DateTime) at = at.AddDays(1);
            next = at.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
        }
        return new CountScheduleDto
        {
            Enabled = sc.Enabled, Day = sc.Day, Start = sc.Start, Deadline = sc.Deadline,
            WarehouseIds = sc.WarehouseIds.ToList(), Branches = sc.WarehouseIds.Count, NextRun = next,
        };
    }

    /// <summary>The quantity a line stands at: the approved one, else what the counters agree on; null when nobody
    /// counted it or the counts disagree.</summary>
    private static int? Counted(CountTaskLine l) =>
        l.Approved ?? (l.Entries.Count > 0 && l.Entries.Select(e => e.Quantity).Distinct().Count() == 1 ? l.Entries[0].Quantity : null);

    private static string State(CountTaskLine l) =>
        Counted(l) is { } n ? (n == l.ExpectedAtCount ? "match" : n < l.ExpectedAtCount ? "short" : "over")
        : l.Entries.Count == 0 ? "not_counted" : "disagree";

    private static string Branch(Store store, Guid warehouseId) =>
        store.Warehouse(warehouseId) is { } w ? store.Shop(w.ShopId)?.Name ?? w.Name : "";

    private static CountTaskDto TaskDto(Store store, CountTask t) => new()
    {
        Id = t.Id, No = t.No, Kind = t.Kind, Title = t.Title, Branch = Branch(store, t.WarehouseId), WarehouseId = t.WarehouseId,
        Status = t.Status, Date = t.Date.ToString("yyyy-MM-dd"), Deadline = t.Deadline, Note = t.Note, SentBy = t.SentBy,
        Categories = t.Categories.ToList(),
        Workers = t.Lines.SelectMany(l => l.Entries).GroupBy(e => e.EmployeeId)
            .Select(g => new CountWorker { EmployeeId = g.Key, FullName = g.First().By, Items = g.Count() }).ToList(),
        Items = t.Lines.Count,
        Counted = t.Lines.Count(l => l.Entries.Count > 0),
        CountedTwice = t.Lines.Count(l => l.Entries.Count > 1),
        Recount = t.Lines.Count(l => l.Recount),
        Late = t.Status == "Open" && t.Deadline < store.Now,
    };

    private static CountReviewDto Review(Store store, CountTask t)
    {
        var lines = t.Lines.Select(l =>
        {
            var item = store.Item(l.ItemId)!;
            var counted = Counted(l);
            // What moved since the count, less the approval's own adjustment (to the counted quantity).
            var moved = l.ExpectedAtCount - store.OnHand(l.ItemId, t.WarehouseId).Count() + (t.Status == "Approved" ? counted - l.ExpectedAtCount ?? 0 : 0);
            var serials = l.Entries.SelectMany(e => e.Serials).ToHashSet();
            return new CountReviewLine
            {
                LineId = l.Id, ItemId = l.ItemId, Code = item.Code, Name = item.Name, ExpectedAtCount = l.ExpectedAtCount,
                MovedAfter = moved, MovedNote = moved > 0 ? $"خرجت {moved} بعد العدّ" : moved < 0 ? $"دخلت {-moved} بعد العدّ" : null,
                Entries = l.Entries.Select(e => new CountEntryDto
                {
                    Id = e.Id, By = e.By, Initials = string.Concat(e.By.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => w[0])),
                    Quantity = e.Quantity, At = e.At, Note = e.Note,
                }).ToList(),
                TracksSerial = item.TracksSerial,
                MissingSerials = serials.Count == 0 ? new() : l.ExpectedSerials.Where(x => !serials.Contains(x)).ToList(),
                ExtraSerials = serials.Where(x => !l.ExpectedSerials.Contains(x)).Select(x => new SerialWhere
                {
                    Serial = x, Where = store.Units.FirstOrDefault(u => u.Serial == x) is { } u ? store.Warehouse(u.WarehouseId)?.Name : null,
                }).ToList(),
                State = State(l), Approved = l.Approved, Difference = counted - l.ExpectedAtCount, Recount = l.Recount,
            };
        }).ToList();
        var disagree = lines.Count(l => l.State == "disagree");
        return new CountReviewDto
        {
            Task = TaskDto(store, t), Lines = lines,
            Unknown = t.Reports.Select(r => new CountReportDto
            {
                Id = r.Id, By = r.By, Barcode = r.Barcode, Quantity = r.Quantity, Note = r.Note, At = r.At, PhotoFileId = r.Photo == null ? null : r.Id,
            }).ToList(),
            Matching = lines.Count(l => l.State == "match"), Short = lines.Count(l => l.State == "short"), Over = lines.Count(l => l.State == "over"),
            Twice = lines.Count(l => l.Entries.Count > 1), Disagree = disagree, NotCounted = lines.Count(l => l.State == "not_counted"),
            CanApprove = t.Status == "Open" && disagree == 0,
            BlockReason = disagree == 0 ? null : $"في {disagree} أصناف اختلاف بين العدّين: اكتب الكمية المعتمدة أو اطلب إعادة العدّ قبل الاعتماد.",
        };
    }

    private static StocktakeDto Dto(Store store, Stocktake x) => new()
    {
        Id = x.Id, No = x.No, Status = x.Status, Warehouse = store.Warehouse(x.WarehouseId)?.Name ?? "",
        Missing = x.Lines.Sum(l => l.Counted is { } n ? Math.Max(0, l.Expected - n) : 0),
        Extra = x.Lines.Sum(l => l.Counted is { } n ? Math.Max(0, n - l.Expected) : 0),
        Lines = x.Lines.Select(l => new StocktakeLineDto
        {
            Id = l.Id, ItemName = store.Item(l.ItemId)?.Name ?? "", Code = store.Item(l.ItemId)?.Code ?? "", Expected = l.Expected, Counted = l.Counted,
        }).ToList(),
    };
}
