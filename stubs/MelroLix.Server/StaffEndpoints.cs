// Stand-in of the program's server: staff endpoints (attendance day, requests desk and decisions, leave list and
// balances, advances and custody, employees and their app settings, team and employee performance, activity log).
using System.Globalization;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class StaffEndpoints
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    /// <summary>The employees a session sees: its company, and its own shop only without scope.all_shops.</summary>
    public static List<Employee> StaffOf(this Store store, Session s) => store.Employees
        .Where(e => e.CompanyId == s.CompanyId && (s.Can("scope.all_shops") || s.ShopId == null || e.ShopId == s.ShopId)).ToList();

    private static List<StaffRequest> Requests(Store store, Session s)
    {
        var ids = store.StaffOf(s).Select(e => e.Id).ToHashSet();
        return store.StaffRequests.Where(q => q.CompanyId == s.CompanyId && ids.Contains(q.R.EmployeeId)).ToList();
    }

    private static DateOnly? Day(string? iso) =>
        DateOnly.TryParseExact(iso, "yyyy-MM-dd", Inv, DateTimeStyles.None, out var d) ? d : null;

    public static bool OnLeave(Store store, Guid employeeId, DateOnly day) => store.StaffRequests.Any(q =>
        q.R.EmployeeId == employeeId && q.R.Type == "leave" && q.R.Status == "Approved" &&
        Day(q.R.Date) is { } from && from <= day && day <= (Day(q.R.EndDate) ?? from));

    /// <summary>An employee's day: present, late, manual, leave or absent, with late and overtime minutes; null on Friday.</summary>
    public static (string Status, int Late, int Overtime, AttendanceRecord? Rec)? DayOf(Store store, Employee e, DateOnly day)
    {
        if (day.DayOfWeek == DayOfWeek.Friday || day > store.Today) return null;
        var rule = store.Rule(e.ShopId);
        var rec = store.Attendance.FirstOrDefault(a => a.EmployeeId == e.Id && a.Date == day);
        if (OnLeave(store, e.Id, day)) return ("leave", 0, 0, rec);
        if (rec?.CheckIn is not { } inAt) return ("absent", 0, 0, rec);
        var start = TimeOnly.Parse(e.ShiftStart); var end = TimeOnly.Parse(e.ShiftEnd);
        var late = (int)(inAt - start).TotalMinutes;
        late = inAt > start && late > rule.GraceMinutes ? late : 0;
        var over = rec.CheckOut is { } outAt && outAt > end ? (int)(outAt - end).TotalMinutes : 0;
        if (over <= rule.OvertimeAfterMinutes) over = 0;
        return (rec.Manual ? "manual" : late > 0 ? "late" : "present", late, over, rec);
    }

    public static RouteGroupBuilder MapStaff(this RouteGroupBuilder api)
    {
        Approvals.Sources["request"] = (store, s) => Requests(store, s).Where(q => q.R.Status == "Pending" && Store.CanDecide(s.User, q))
            .Select(q => new ApprovalItem
            {
                Kind = "request", Id = q.R.Id, Title = q.R.TypeLabel + " · " + q.R.EmployeeName, Subtitle = q.R.Reason ?? "",
                ShopName = q.R.ShopName, CreatedAt = q.R.CreatedAt,
            });

        // ----- attendance: one day
        api.MapGet("staff/day", (Guid? shopId, string? date, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var day = Day(date) ?? store.Today;
                var staff = store.StaffOf(s);
                var rule = store.Rule(shopId);
                var page = new StaffDay { GraceMinutes = rule.GraceMinutes, OvertimeAfterMinutes = rule.OvertimeAfterMinutes };
                foreach (var sh in store.Shops.Where(x => x.CompanyId == s.CompanyId && staff.Any(e => e.ShopId == x.Id)))
                {
                    var days = staff.Where(e => e.ShopId == sh.Id).Select(e => DayOf(store, e, day)).Where(x => x != null).ToList();
                    page.Shops.Add(new StaffDayShop { ShopId = sh.Id, Name = sh.Name, Staff = days.Count,
                        Present = days.Count(x => x!.Value.Status is "present" or "late" or "manual") });
                }
                var monthStart = new DateOnly(day.Year, day.Month, 1);
                foreach (var e in staff.Where(e => shopId == null || e.ShopId == shopId))
                {
                    if (DayOf(store, e, day) is not var (status, late, over, rec)) continue;
                    var month = Enumerable.Range(0, day.DayNumber - monthStart.DayNumber + 1)
                        .Select(i => DayOf(store, e, monthStart.AddDays(i))).Where(x => x != null).Select(x => x!.Value).ToList();
                    page.Rows.Add(new StaffDayRow
                    {
                        Status = status, Initial = e.FullName[..1], Name = e.FullName, JobTitle = e.JobTitle ?? "",
                        ShopName = store.Shop(e.ShopId)?.Name ?? store.Warehouse(e.WarehouseId)?.Name ?? "الإدارة",
                        ShiftLabel = $"{e.ShiftStart} – {e.ShiftEnd}",
                        CheckIn = rec?.CheckIn?.ToString("HH:mm", Inv), CheckOut = rec?.CheckOut?.ToString("HH:mm", Inv),
                        Late = late, Overtime = over, DistanceMeters = rec?.DistanceMeters,
                        MonthLate = month.Count(x => x.Status == "late"), MonthAbsent = month.Count(x => x.Status == "absent"),
                        MonthOvertime = month.Sum(x => x.Overtime),
                    });
                }
                page.Staff = page.Rows.Count;
                page.Present = page.Rows.Count(r => r.Status is "present" or "late" or "manual");
                page.Late = page.Rows.Count(r => r.Status == "late");
                page.Absent = page.Rows.Count(r => r.Status == "absent");
                page.OnLeave = page.Rows.Count(r => r.Status == "leave");
                return Results.Ok(page);
            }
        }).Need("employees.view");

        // ----- requests desk
        api.MapGet("requests/desk", (string? status, string? type, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var all = Requests(store, s);
                var list = all.Where(q => (status ?? "mine") switch
                {
                    "mine" => Store.CanDecide(s.User, q),
                    "pending" => q.R.Status == "Pending",
                    "done" => q.R.Status != "Pending",
                    _ => true,
                }).Where(q => string.IsNullOrEmpty(type) || q.R.Type == type);
                var pending = all.Where(q => q.R.Status == "Pending").ToList();
                return Results.Ok(new RequestsDesk
                {
                    Items = list.OrderByDescending(q => q.R.CreatedAt).Select(q => q.R).ToList(),
                    WaitingForMe = all.Count(q => Store.CanDecide(s.User, q)),
                    Pending = pending.Count,
                    TypeCounts = pending.GroupBy(q => q.R.Type).ToDictionary(g => g.Key, g => g.Count()),
                });
            }
        });

        api.MapPost("approvals/request/{id:guid}/{decision}", (Guid id, string decision, DecisionRequest? req, Session s, Store store) =>
        {
            if (decision is not ("approve" or "reject")) return Err.NotFound();
            lock (store.Sync)
            {
                var q = Requests(store, s).FirstOrDefault(x => x.R.Id == id);
                if (q == null) return Err.NotFound("الطلب غير موجود.");
                if (q.R.Status != "Pending") return Err.Of(409, "already_decided", "بُتّ في هذا الطلب من قبل.");
                if (!Store.CanDecide(s.User, q)) return Err.Forbidden("ليس لك البتّ في هذا الطلب في مرحلته الحالية.");
                store.Decide(q, s.User, decision == "approve", string.IsNullOrWhiteSpace(req?.Note) ? null : req.Note.Trim());
                return Results.Ok(q.R);
            }
        });

        api.MapPost("requests/{id:guid}/visitor-out", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var q = Requests(store, s).FirstOrDefault(x => x.R.Id == id);
                if (q == null) return Err.NotFound("الطلب غير موجود.");
                if (q.R.Type != "visitor" || q.R.VisitorOutAt != null) return Err.Bad("not_inside", "هذا الزائر ليس في المحل.");
                q.R.VisitorOutAt = store.Now;
                return Results.Ok(q.R);
            }
        });

        api.MapPost("requests/{id:guid}/return/confirm", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var q = Requests(store, s).FirstOrDefault(x => x.R.Id == id);
                if (q == null) return Err.NotFound("الطلب غير موجود.");
                if (q.R.Type != "custody" || q.R.ReturnRequestedAt == null || q.R.ReturnedAt != null)
                    return Err.Bad("no_return", "لا يوجد طلب إرجاع لهذه العهدة.");
                q.R.ReturnedAt = store.Now;
                return Results.Ok(q.R);
            }
        }).Need("advances.manage");

        api.MapGet("requests/{id:guid}/attachment", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var q = Requests(store, s).FirstOrDefault(x => x.R.Id == id);
                return q?.Attachment == null ? Err.NotFound("لا مرفق لهذا الطلب.") : Results.Bytes(q.Attachment, "application/octet-stream");
            }
        });

        api.MapPost("requests/assign", (CreateAssignmentRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var e = store.StaffOf(s).FirstOrDefault(x => x.Id == req.EmployeeId);
                if (e == null) return Err.NotFound("الموظف غير موجود.");
                if (string.IsNullOrWhiteSpace(req.Title)) return Err.Bad("title_required", "اكتب المطلوب.");
                var q = store.AddRequest(e, "assignment", store.Now, r =>
                {
                    r.Title = req.Title.Trim(); r.Note = req.Note; r.DueAt = req.DueAt; r.AssignedBy = s.User.FullName;
                });
                return Results.Ok(q.R);
            }
        }).Need("requests.approve");

        // ----- leave and other requests, with the leave balances
        api.MapGet("staff/requests", (string? status, string? type, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var all = Requests(store, s);
                var today = store.Today;
                var page = new RequestsPage
                {
                    Items = all.Where(q => (string.IsNullOrEmpty(status) || q.R.Status == status) && (string.IsNullOrEmpty(type) || q.R.Type == type))
                        .OrderByDescending(q => q.R.CreatedAt).Select(q => q.R).ToList(),
                    Pending = all.Count(q => q.R.Status == "Pending"),
                    OnLeaveToday = store.StaffOf(s).Count(e => OnLeave(store, e.Id, today)),
                    ApprovedThisMonth = all.Count(q => q.R.Status == "Approved" && Store.ApprovedAt(q) is var at && at.Year == today.Year && at.Month == today.Month),
                };
                foreach (var e in store.StaffOf(s))
                    page.Balances.Add(new LeaveBalanceRow
                    {
                        EmployeeName = e.FullName, Department = store.Shop(e.ShopId)?.Name ?? e.JobTitle,
                        UsedThisYear = all.Where(q => q.R.EmployeeId == e.Id && q.R.Type == "leave" && q.R.Status == "Approved" && Day(q.R.Date)?.Year == today.Year)
                            .Sum(q => q.R.Days ?? 0),
                        Remaining = e.LeaveBalance,
                    });
                page.Balances = page.Balances.OrderBy(b => b.Remaining).ToList();
                return Results.Ok(page);
            }
        });

        // ----- advances (deducted monthly from the month after approval) and custody held
        api.MapGet("requests/advances", (Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var today = store.Today;
                var page = new AdvancesPage { DeductMonth = today.ToString("yyyy-MM", Inv) };
                foreach (var q in Requests(store, s).Where(q => q.R.Type == "advance" && q.R.Status == "Approved"))
                {
                    var at = Store.ApprovedAt(q);
                    var amount = q.R.Amount ?? 0; var monthly = q.R.MonthlyDeduction ?? amount;
                    var past = Math.Max(0, today.Year * 12 + today.Month - (at.Year * 12 + at.Month) - 1);
                    var deducted = Math.Min(amount, monthly * past);
                    var remaining = amount - deducted;
                    if (remaining <= 0) continue;
                    var e = store.Employee(q.R.EmployeeId);
                    page.Advances.Add(new AdvanceRow
                    {
                        RequestId = q.R.Id, EmployeeId = q.R.EmployeeId, FullName = q.R.EmployeeName, ShopName = q.R.ShopName,
                        ApprovedOn = at.ToString("yyyy-MM-dd", Inv), Amount = amount, Deducted = deducted, Remaining = remaining,
                        Monthly = monthly, MonthsLeft = monthly == 0 ? 0 : (int)Math.Ceiling(remaining / monthly),
                    });
                    // This month's deduction, unless the advance was given this month.
                    if (past > 0 || today.Year * 12 + today.Month > at.Year * 12 + at.Month) page.DeductThisMonth += Math.Min(monthly, remaining);
                }
                page.OpenAdvances = page.Advances.Sum(a => a.Remaining);
                foreach (var q in Requests(store, s).Where(q => q.R.Type == "custody" && q.R.Status == "Approved"))
                {
                    var state = q.R.ReturnedAt != null ? "returned" : q.R.ReturnRequestedAt != null ? "return_pending" : "held";
                    page.Custody.Add(new CustodyRow
                    {
                        RequestId = q.R.Id, EmployeeId = q.R.EmployeeId, FullName = q.R.EmployeeName, ShopName = q.R.ShopName,
                        Items = string.Join("، ", q.R.CustodyItems), Value = q.R.Amount, State = state,
                        ReceivedOn = Store.ApprovedAt(q).ToString("yyyy-MM-dd", Inv),
                        ReturnRequestedAt = q.R.ReturnRequestedAt, ReturnedAt = q.R.ReturnedAt,
                    });
                }
                var held = page.Custody.Where(c => c.State != "returned").ToList();
                page.CustodyItems = held.Count;
                page.CustodyValue = held.Sum(c => c.Value ?? 0);
                page.PendingReturns = held.Count(c => c.State == "return_pending");
                return Results.Ok(page);
            }
        }).Need("advances.manage");

        // ----- employees and their app settings
        api.MapGet("employees", (Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(store.StaffOf(s).Select(e => EmployeeDto(store, e)).ToList());
        });

        api.MapPut("employees/{id:guid}/app-settings", (Guid id, EmployeeAppSettingsRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var e = store.StaffOf(s).FirstOrDefault(x => x.Id == id);
                if (e == null) return Err.NotFound("الموظف غير موجود.");
                if (req.WarehouseId is { } w && store.Warehouse(w) == null) return Err.Bad("no_warehouse", "المخزن غير موجود.");
                store.AppSettings[id] = (req.AllowScreenshots, req.CanViewPrices);
                e.WarehouseId = req.WarehouseId;
                return Results.Ok(EmployeeDto(store, e));
            }
        }).Need("employees.view");

        // ----- performance
        api.MapGet("performance/team", (string? from, string? to, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var (f, t) = Period(store, from, to);
                var rows = store.StaffOf(s).Select(e => Performance(store, e, f, t)).OrderByDescending(p => p.Score).ToList();
                var judged = rows.Where(r => r.CountAccuracy.HasValue).ToList();
                var tasks = rows.Sum(r => r.TasksDone);
                var counts = store.CountWorks.Count(c => rows.Any(r => r.EmployeeId == c.EmployeeId));
                return Results.Ok(new TeamPerformance
                {
                    From = Store.Iso(f), To = Store.Iso(t),
                    AttendanceRate = rows.Count == 0 ? 0 : (int)Math.Round(rows.Average(r => r.AttendanceRate)),
                    TasksOnTimeRate = tasks == 0 ? 100 : (int)Math.Round(100.0 * (tasks - rows.Sum(r => r.TasksLate)) / tasks),
                    CountsDone = rows.Sum(r => r.CountTasks), CountsTotal = counts,
                    CountAccuracy = judged.Count == 0 ? 0 : (int)Math.Round(judged.Average(r => r.CountAccuracy!.Value)),
                    Rows = rows,
                    Attention = rows.Where(r => r.PriceStatus == "watch").Select(r => new PriceWatchAlert
                    {
                        EmployeeId = r.EmployeeId, FullName = r.FullName, ShopName = r.ShopName,
                        Title = $"{r.FullName}: {r.PriceViews} اطلاعاً على الأسعار مقابل {r.Sales} مبيعات",
                        Detail = $"{r.ViewsPerSale:0.#} اطلاعاً لكل بيع في الفترة",
                    }).ToList(),
                });
            }
        }).Need("performance.view");

        api.MapGet("performance/{id:guid}", (Guid id, string? from, string? to, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var e = store.StaffOf(s).FirstOrDefault(x => x.Id == id);
                if (e == null) return Err.NotFound("الموظف غير موجود.");
                var (f, t) = Period(store, from, to);
                return Results.Ok(Performance(store, e, f, t));
            }
        }).Need("performance.view");

        api.MapGet("activity", (Guid employeeId, string? from, string? to, string? group, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var e = store.StaffOf(s).FirstOrDefault(x => x.Id == employeeId);
                if (e == null) return Err.NotFound("الموظف غير موجود.");
                var (f, t) = (Day(from) ?? store.Today, Day(to) ?? store.Today);
                return Results.Ok(Activity(store, e, f, t).Where(a => group is null or "" or "all" || a.Group == group).ToList());
            }
        }).Need("performance.view");

        return api;
    }

    public static EmployeeDto EmployeeDto(Store store, Employee e)
    {
        var (shots, prices) = store.AppSettings.GetValueOrDefault(e.Id, (false, true));
        return new EmployeeDto
        {
            Id = e.Id, FullName = e.FullName, JobTitle = e.JobTitle, ShopId = e.ShopId, ShopName = store.Shop(e.ShopId)?.Name,
            ShiftStart = e.ShiftStart, ShiftEnd = e.ShiftEnd, LeaveBalance = e.LeaveBalance, Role = e.Role,
            WarehouseId = e.WarehouseId, WarehouseName = store.Warehouse(e.WarehouseId)?.Name,
            AllowScreenshots = shots, CanViewPrices = prices,
        };
    }

    public static (DateOnly From, DateOnly To) Period(Store store, string? from, string? to)
    {
        var t = Day(to) ?? store.Today;
        return (Day(from) ?? t.AddDays(-6), t);
    }

    public static bool In(DateTimeOffset at, DateOnly from, DateOnly to) =>
        DateOnly.FromDateTime(at.Date) is var d && d >= from && d <= to;

    /// <summary>An employee's numbers for the period, from attendance, assignments, counting work, requests and price look-ups.</summary>
    public static EmployeePerformance Performance(Store store, Employee e, DateOnly from, DateOnly to)
    {
        var days = Enumerable.Range(0, Math.Max(0, to.DayNumber - from.DayNumber + 1)).Select(i => DayOf(store, e, from.AddDays(i)))
            .Where(x => x != null && x.Value.Status != "leave").Select(x => x!.Value).ToList();
        var present = days.Count(x => x.Status != "absent");
        var tasks = store.StaffRequests.Where(q => q.R.EmployeeId == e.Id && q.R.Type == "assignment" && In(q.R.CreatedAt, from, to)).ToList();
        var done = tasks.Where(q => q.R.DoneAt != null).ToList();
        var late = done.Count(q => q.R.DueAt is { } due && q.R.DoneAt > due);
        var counts = store.CountWorks.Where(c => c.EmployeeId == e.Id && In(c.At, from, to)).ToList();
        var items = counts.Sum(c => c.Items);
        int? accuracy = items == 0 ? null : (int)Math.Round(100.0 * (items - counts.Sum(c => c.Errors)) / items);
        var (views, sales, perSale, status) = PriceNumbers(store, e, from, to);
        var attendance = days.Count == 0 ? 100 : (int)Math.Round(100.0 * present / days.Count);
        var onTime = done.Count == 0 ? 100 : 100 * (done.Count - late) / done.Count;
        var punctual = present == 0 ? 100 : 100 * (present - days.Count(x => x.Status == "late")) / present;
        var score = (int)Math.Round(0.4 * attendance + 0.25 * onTime + 0.2 * (accuracy ?? 100) + 0.15 * punctual);
        var flags = new List<string>();
        if (status == "watch") flags.Add("اطلاع كثير على الأسعار مقابل مبيعات قليلة");
        if (days.Count(x => x.Status == "late") is var lt and > 0) flags.Add($"تأخر {lt} مرات");
        return new EmployeePerformance
        {
            EmployeeId = e.Id, FullName = e.FullName, Initials = Initials(e.FullName), JobTitle = e.JobTitle,
            ShopName = store.Shop(e.ShopId)?.Name ?? store.Warehouse(e.WarehouseId)?.Name ?? "الإدارة",
            Shift = $"{e.ShiftStart} – {e.ShiftEnd}",
            AttendanceRate = attendance, LateMinutes = days.Sum(x => x.Late),
            TasksDone = done.Count, TasksTotal = tasks.Count, TasksLate = late,
            ItemsCounted = items, CountTasks = counts.Count, CountAccuracy = accuracy,
            Requests = store.StaffRequests.Count(q => q.R.EmployeeId == e.Id && q.R.Type != "assignment" && In(q.R.CreatedAt, from, to)),
            PriceViews = views, Sales = sales, ViewsPerSale = perSale, PriceStatus = status,
            Score = Math.Clamp(score, 0, 100), Flags = flags,
            Days = Enumerable.Range(0, 7).Select(i => to.AddDays(i - 6)).Select(d => new DayActivity
            {
                Date = Store.Iso(d), Label = $"{d.Day}.{d.Month}",
                Prices = store.PriceViews.Count(v => v.EmployeeId == e.Id && In(v.At, d, d)),
                Counts = store.CountWorks.Count(c => c.EmployeeId == e.Id && In(c.At, d, d)),
                Requests = store.StaffRequests.Count(q => q.R.EmployeeId == e.Id && In(q.R.CreatedAt, d, d)),
            }).ToList(),
        };
    }

    /// <summary>Allowed look-ups, sales that followed one, look-ups per sale, and "watch" when that is AlertRatio times the peers'.</summary>
    public static (int Views, int Sales, double PerSale, string Status) PriceNumbers(Store store, Employee e, DateOnly from, DateOnly to)
    {
        (int v, int s) Of(Guid id)
        {
            var list = store.PriceViews.Where(v => v.EmployeeId == id && v.Allowed && In(v.At, from, to)).ToList();
            return (list.Count, list.Count(v => v.FollowedBySale != null));
        }
        var (views, sales) = Of(e.Id);
        var perSale = sales == 0 ? views : (double)views / sales;
        var peers = store.Employees.Where(x => x.CompanyId == e.CompanyId && x.Id != e.Id).Select(x => Of(x.Id)).Where(x => x.v > 0).ToList();
        var peersPerSale = peers.Count == 0 ? 0 : (double)peers.Sum(p => p.v) / Math.Max(1, peers.Sum(p => p.s));
        var outside = store.PriceViews.Any(v => v.EmployeeId == e.Id && !v.Allowed && In(v.At, from, to));
        var status = views >= 10 && peersPerSale > 0 && perSale >= WatchEndpoints.AlertRatio * peersPerSale ? "watch" : outside ? "outside" : "normal";
        return (views, sales, Math.Round(perSale, 1), status);
    }

    public static string Initials(string name)
    {
        var p = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return p.Length == 0 ? "" : p.Length == 1 ? p[0][..1] : $"{p[0][0]}{p[^1][0]}";
    }

    /// <summary>The employee's activity between two days, from the records: check in/out, look-ups, counts, requests.</summary>
    public static List<ActivityDto> Activity(Store store, Employee e, DateOnly from, DateOnly to)
    {
        var list = new List<ActivityDto>();
        foreach (var a in store.Attendance.Where(a => a.EmployeeId == e.Id && a.Date >= from && a.Date <= to))
        {
            if (a.CheckIn is { } i)
                list.Add(new ActivityDto { Type = "check_in", Group = "attendance", Title = a.Manual ? "دخول (يدوي)" : "تسجيل الدخول",
                    At = new DateTimeOffset(a.Date.ToDateTime(i), Store.Zone), Inside = a.DistanceMeters != null ? true : null, DistanceMeters = a.DistanceMeters });
            if (a.CheckOut is { } o)
                list.Add(new ActivityDto { Type = "check_out", Group = "attendance", Title = "تسجيل الخروج", At = new DateTimeOffset(a.Date.ToDateTime(o), Store.Zone) });
        }
        foreach (var v in store.PriceViews.Where(v => v.EmployeeId == e.Id && In(v.At, from, to)))
        {
            var item = v.ItemId is { } id ? store.Item(id) : null;
            list.Add(new ActivityDto
            {
                Id = v.Id, Type = v.Allowed ? "price_view" : "price_denied", Group = "prices", At = v.At, Alert = !v.Allowed,
                Title = v.Allowed ? $"اطلع على سعر {item?.Name ?? v.Query}" : "محاولة اطلاع من خارج المحل · رُفضت",
                Detail = v.FollowedBySale is { } sale ? "تلاه بيع " + sale : null, Inside = v.Inside, DistanceMeters = v.DistanceMeters,
            });
        }
        foreach (var c in store.CountWorks.Where(c => c.EmployeeId == e.Id && In(c.At, from, to)))
            list.Add(new ActivityDto { Type = "count", Group = "counts", At = c.At, Title = c.Title, Detail = $"{c.Items} صنفاً · {c.Errors} أخطاء" });
        foreach (var q in store.StaffRequests.Where(q => q.R.EmployeeId == e.Id && In(q.R.CreatedAt, from, to)))
            list.Add(new ActivityDto { Type = "request", Group = "requests", At = q.R.CreatedAt, Title = "طلب " + q.R.TypeLabel, Detail = q.R.Reason ?? q.R.Title });
        var n = 0L;
        foreach (var a in list.Where(a => a.Id == 0)) a.Id = ++n;
        return list.OrderBy(a => a.At).ToList();
    }
}
