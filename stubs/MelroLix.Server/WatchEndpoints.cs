// Stand-in of the program's server: price watch (look-ups per employee, alerts, hour heat map), watching one employee
// (cases that queue clips for the shop's cameras, marks, close); the clips are kept and fetched through api/videos.
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class WatchEndpoints
{
    /// <summary>Look-ups per sale this many times the peers' puts an employee on watch.</summary>
    public const double AlertRatio = 3;

    public static RouteGroupBuilder MapWatch(this RouteGroupBuilder api)
    {
        api.MapGet("watch", (string? from, string? to, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var (f, t) = StaffEndpoints.Period(store, from, to);
                var len = t.DayNumber - f.DayNumber + 1;
                var staff = store.StaffOf(s).Where(e => e.ShopId != null).ToList();
                var ids = staff.Select(e => e.Id).ToHashSet();
                var views = store.PriceViews.Where(v => ids.Contains(v.EmployeeId)).ToList();
                var now = views.Where(v => StaffEndpoints.In(v.At, f, t)).ToList();
                var page = new PriceWatchPage
                {
                    From = Store.Iso(f), To = Store.Iso(t), AlertRatio = AlertRatio,
                    TotalViews = now.Count(v => v.Allowed),
                    TotalViewsPrev = views.Count(v => v.Allowed && StaffEndpoints.In(v.At, f.AddDays(-len), f.AddDays(-1))),
                    Employees = staff.Count(e => store.AppSettings.GetValueOrDefault(e.Id, (false, true)).Item2),
                    OutsideAttempts = now.Count(v => !v.Allowed),
                    OutsideAttemptEmployees = now.Where(v => !v.Allowed).Select(v => v.EmployeeId).Distinct().Count(),
                    OffHours = now.Count(v => v.Allowed && !v.InShift),
                };
                page.AverageViews = page.Employees == 0 ? 0 : Math.Round((double)page.TotalViews / page.Employees, 1);
                foreach (var e in staff)
                {
                    var mine = now.Where(v => v.EmployeeId == e.Id).ToList();
                    var (count, sales, perSale, status) = StaffEndpoints.PriceNumbers(store, e, f, t);
                    var peers = now.Where(v => v.EmployeeId != e.Id && v.Allowed).ToList();
                    var peersPerSale = (double)peers.Count / Math.Max(1, peers.Count(v => v.FollowedBySale != null));
                    page.Rows.Add(new PriceWatchRow
                    {
                        EmployeeId = e.Id, FullName = e.FullName, JobTitle = e.JobTitle, ShopName = store.Shop(e.ShopId)?.Name,
                        Views = count, Sales = sales, PerSale = perSale, VsPeers = peersPerSale == 0 ? 0 : Math.Round(perSale / peersPerSale, 1),
                        Outside = mine.Count(v => !v.Allowed), OffHours = mine.Count(v => v.Allowed && !v.InShift),
                        LastView = mine.Count == 0 ? null : mine.Max(v => v.At), Status = status,
                    });
                    if (status == "watch")
                        page.Alerts.Add(new PriceWatchAlert
                        {
                            EmployeeId = e.Id, FullName = e.FullName, ShopName = store.Shop(e.ShopId)?.Name,
                            Title = $"{e.FullName} اطلع {count} مرة على الأسعار مقابل {sales} مبيعات",
                            Detail = $"{perSale:0.#} اطلاعاً لكل بيع، {AlertRatio:0} أضعاف زملائه أو أكثر",
                        });
                    page.Hours.Add(new HourRow
                    {
                        FullName = e.FullName,
                        Counts = Enumerable.Range(8, 14).Select(h => mine.Count(v => v.Allowed && v.At.ToOffset(Store.Zone).Hour == h)).ToList(),
                    });
                }
                page.Rows = page.Rows.OrderByDescending(r => r.Views).ToList();
                return Results.Ok(page);
            }
        }).Need("watch.prices");

        api.MapGet("watch/employee/{id:guid}", (Guid id, string? from, string? to, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var e = store.StaffOf(s).FirstOrDefault(x => x.Id == id);
                return e == null ? Err.NotFound("الموظف غير موجود.") : Results.Ok(Page(store, e, from, to));
            }
        }).Need("watch.prices");

        // Opening a case queues a clip per inside look-up of the period and per camera of the shop; look-ups older
        // than the recorder keeps are Unavailable at once.
        api.MapPost("watch/cases", (OpenWatchRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var e = store.StaffOf(s).FirstOrDefault(x => x.Id == req.EmployeeId);
                if (e == null) return Err.NotFound("الموظف غير موجود.");
                if (store.WatchCases.Any(c => c.EmployeeId == e.Id && c.Status == "open"))
                    return Err.Of(409, "case_open", "لهذا الموظف متابعة مفتوحة.");
                if (req.BeforeSeconds < 0 || req.AfterSeconds <= 0) return Err.Bad("bad_window", "مدة المقطع غير صالحة.");
                var (f, t) = StaffEndpoints.Period(store, req.From, req.To);
                var wc = new WatchCase
                {
                    Id = Guid.NewGuid(), EmployeeId = e.Id, From = Store.Iso(f), To = Store.Iso(t),
                    BeforeSeconds = req.BeforeSeconds, AfterSeconds = req.AfterSeconds,
                };
                store.WatchCases.Add(wc);
                var oldest = store.Now.AddDays(-(e.ShopId is { } sid ? store.SetupOf(sid).DvrRetentionDays : 0));
                foreach (var v in store.PriceViews.Where(v => e.ShopId != null && v.EmployeeId == e.Id && v.Allowed && v.Inside && StaffEndpoints.In(v.At, f, t)))
                    foreach (var c in store.QueueClips(e.CompanyId, e.ShopId!.Value, v.At, "Watch", null, null))
                    {
                        (c.CaseId, c.PriceViewId, c.StartAt, c.EndAt) = (wc.Id, v.Id, v.At.AddSeconds(-req.BeforeSeconds), v.At.AddSeconds(req.AfterSeconds));
                        if (v.At < oldest) (c.Status, c.Error) = ("Unavailable", "لا يوجد تسجيل لهذا الوقت");
                    }
                return Results.Ok(Page(store, e, wc.From, wc.To));
            }
        }).Need("watch.prices");

        api.MapPost("watch/cases/{id:guid}/marks", (Guid id, WatchMarkRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var wc = OpenCase(store, s, id, out var problem);
                if (wc == null) return problem!;
                if (req.Verdict is not ("sound" or "suspicious")) return Err.Bad("bad_verdict", "الحكم غير معروف.");
                var v = store.PriceViews.FirstOrDefault(x => x.Id == req.PriceViewId && x.EmployeeId == wc.EmployeeId);
                if (v == null) return Err.NotFound("الاطلاع غير موجود.");
                v.Verdict = req.Verdict;
                v.VerdictNote = string.IsNullOrWhiteSpace(req.Note) ? null : req.Note.Trim();
                return Results.Ok(new { v.Id, v.Verdict, v.VerdictNote });
            }
        }).Need("watch.prices");

        // Closing keeps the outcome; the case's clips go, except those kept.
        api.MapPost("watch/cases/{id:guid}/close", (Guid id, CloseWatchRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var wc = OpenCase(store, s, id, out var problem);
                if (wc == null) return problem!;
                if (string.IsNullOrWhiteSpace(req.Outcome)) return Err.Bad("outcome_required", "اختر نتيجة المتابعة.");
                wc.Status = "closed"; wc.Outcome = req.Outcome; wc.OutcomeNote = req.Note;
                store.Clips.RemoveAll(c => c.CaseId == wc.Id && !c.Keep);
                return Results.Ok(CaseDto(store, wc));
            }
        }).Need("watch.prices");

        return api;
    }

    private static WatchCase? OpenCase(Store store, Session s, Guid id, out IResult? problem)
    {
        var wc = store.WatchCases.FirstOrDefault(c => c.Id == id && store.StaffOf(s).Any(e => e.Id == c.EmployeeId));
        problem = wc == null ? Err.NotFound("المتابعة غير موجودة.") : wc.Status != "open" ? Err.Of(409, "case_closed", "أُغلقت هذه المتابعة.") : null;
        return problem == null ? wc : null;
    }

    public static WatchCaseDto CaseDto(Store store, WatchCase wc)
    {
        var clips = store.Clips.Where(c => c.CaseId == wc.Id).ToList();
        return new WatchCaseDto
        {
            Id = wc.Id, Status = wc.Status, From = wc.From, To = wc.To, BeforeSeconds = wc.BeforeSeconds, AfterSeconds = wc.AfterSeconds,
            ClipsWanted = clips.Count, ClipsReady = clips.Count(c => c.Status == "Ready"),
            ClipsFailed = clips.Count(c => c.Status is "Failed" or "Unavailable"), Outcome = wc.Outcome, OutcomeNote = wc.OutcomeNote,
        };
    }

    /// <summary>One employee's look-ups for the period (newest first) with their clips, and the open case.</summary>
    public static WatchEmployeePage Page(Store store, Employee e, string? from, string? to)
    {
        var (f, t) = StaffEndpoints.Period(store, from, to);
        var (views, sales, perSale, _) = StaffEndpoints.PriceNumbers(store, e, f, t);
        var peers = store.Employees.Where(x => x.CompanyId == e.CompanyId && x.Id != e.Id).Select(x => StaffEndpoints.PriceNumbers(store, x, f, t)).ToList();
        var wc = store.WatchCases.FirstOrDefault(c => c.EmployeeId == e.Id && c.Status == "open");
        var setup = e.ShopId is { } shopId ? store.SetupOf(shopId) : null;
        var list = store.PriceViews.Where(v => v.EmployeeId == e.Id && StaffEndpoints.In(v.At, f, t)).OrderByDescending(v => v.At).ToList();
        return new WatchEmployeePage
        {
            EmployeeId = e.Id, FullName = e.FullName, JobTitle = e.JobTitle, ShopName = store.Shop(e.ShopId)?.Name, ShopRadius = 80,
            From = Store.Iso(f), To = Store.Iso(t), Views = views, Sales = sales, PerSale = perSale,
            PeersPerSale = Math.Round((double)peers.Sum(p => p.Views) / Math.Max(1, peers.Sum(p => p.Sales)), 1),
            Outside = list.Count(v => !v.Allowed), CameraCount = setup?.Cameras.Count(c => c.Enabled) ?? 0,
            DvrRetentionDays = setup?.DvrRetentionDays ?? 14, Case = wc == null ? null! : CaseDto(store, wc),
            Items = list.Select(v =>
            {
                var item = v.ItemId is { } id ? store.Item(id) : null;
                return new PriceViewDto
                {
                    Id = v.Id, At = v.At, ItemCode = item?.Code!, ItemName = item?.Name!, Query = v.Query, Allowed = v.Allowed,
                    DeniedReason = v.Allowed ? null! : "خارج نطاق المحل", Inside = v.Inside, DistanceMeters = v.DistanceMeters,
                    InShift = v.InShift, FollowedBySale = v.FollowedBySale!, Verdict = v.Verdict!, VerdictNote = v.VerdictNote!,
                    Clips = store.Clips.Where(c => c.PriceViewId == v.Id).Select(c => CameraEndpoints.ClipDto(store, c)).ToList(),
                };
            }).ToList(),
        };
    }
}
