// Stand-in of the program's server: staff records (attendance, requests with their approval route, counting work,
// price look-ups, watch cases and the clips they queue), their seed, and the rules the staff endpoints share.
using MelroLix.Contracts;

namespace MelroLix.Server;

public class AttendanceRecord
{
    public Guid EmployeeId { get; set; }
    public DateOnly Date { get; set; }
    public TimeOnly? CheckIn { get; set; }
    public TimeOnly? CheckOut { get; set; }
    /// <summary>Entered by hand (a manual-attendance request), not by the app.</summary>
    public bool Manual { get; set; }
    public int? DistanceMeters { get; set; }
}

/// <summary>A shop's attendance rule: late after GraceMinutes past the shift start, overtime after OvertimeAfterMinutes past its end.</summary>
public class AttendanceRule
{
    public Guid ShopId { get; set; }
    public int GraceMinutes { get; set; } = 10;
    public int OvertimeAfterMinutes { get; set; } = 30;
}

/// <summary>An employee's request; R is what the program reads, Route the approval steps it has to pass.</summary>
public class StaffRequest
{
    public Guid CompanyId { get; set; }
    public Guid? ShopId { get; set; }
    public EmployeeRequestDto R { get; set; } = new();
    /// <summary>Who decides, in order: shop_manager, finance (employee for an assignment).</summary>
    public List<string> Route { get; set; } = new();
    public int Stage { get; set; }
    public List<ApprovalStep> Done { get; set; } = new();
    public byte[]? Attachment { get; set; }
}

/// <summary>One stocktake session an employee counted.</summary>
public class CountWork
{
    public Guid EmployeeId { get; set; }
    public DateTimeOffset At { get; set; }
    public int Items { get; set; }
    public int Errors { get; set; }
    public string Title { get; set; } = "";
}

public class PriceView
{
    public long Id { get; set; }
    public Guid EmployeeId { get; set; }
    public DateTimeOffset At { get; set; }
    public Guid? ItemId { get; set; }
    public string Query { get; set; } = "";
    public bool Allowed { get; set; } = true;
    public bool Inside { get; set; } = true;
    public int? DistanceMeters { get; set; }
    public bool InShift { get; set; } = true;
    public string? FollowedBySale { get; set; }
    public string? Verdict { get; set; }
    public string? VerdictNote { get; set; }
}

public class WatchCase
{
    public Guid Id { get; set; }
    public Guid EmployeeId { get; set; }
    public string Status { get; set; } = "open";
    public string From { get; set; } = "";
    public string To { get; set; } = "";
    public int BeforeSeconds { get; set; }
    public int AfterSeconds { get; set; }
    public string? Outcome { get; set; }
    public string? OutcomeNote { get; set; }
}

public partial class Store
{
    /// <summary>The shops' time zone: the program shows every time at UTC+1 (W.Local), and the seeds' times of day are in it.</summary>
    public static readonly TimeSpan Zone = TimeSpan.FromHours(1);
    public List<AttendanceRecord> Attendance { get; } = new();
    public List<AttendanceRule> AttendanceRules { get; } = new();
    public List<StaffRequest> StaffRequests { get; } = new();
    public List<CountWork> CountWorks { get; } = new();
    public List<PriceView> PriceViews { get; } = new();
    public List<WatchCase> WatchCases { get; } = new();
    /// <summary>Employee app settings by employee id (absent = prices on, screenshots off).</summary>
    public Dictionary<Guid, (bool AllowScreenshots, bool CanViewPrices)> AppSettings { get; } = new();

    public AttendanceRule Rule(Guid? shopId) =>
        AttendanceRules.FirstOrDefault(r => r.ShopId == shopId) ?? new AttendanceRule();

    public static readonly Dictionary<string, string> RequestTypeLabels = new()
    {
        ["leave"] = "إجازة", ["exit"] = "إذن", ["mission"] = "مهمة", ["assignment"] = "تكليف", ["advance"] = "سلفة",
        ["custody"] = "عهدة", ["manual_attendance"] = "إعفاء بصمة", ["visitor"] = "تسجيل زائر", ["other"] = "متنوع",
    };

    /// <summary>Who decides a request of that type, in order (a visitor is recorded at once).</summary>
    public static List<string> RouteOf(string type) => type switch
    {
        "advance" or "custody" => new() { "shop_manager", "finance" },
        "assignment" => new() { "employee" },
        "visitor" => new(),
        _ => new() { "shop_manager" },
    };

    public static string StepLabel(string who) => who switch
    {
        "shop_manager" => "مدير المحل", "finance" => "المالية", "employee" => "الموظف", _ => who,
    };

    /// <summary>The request's WaitingFor and Steps, from its route and stage.</summary>
    public void Refresh(StaffRequest q)
    {
        var pending = q.R.Status == "Pending";
        q.R.WaitingFor = pending && q.Stage < q.Route.Count ? q.Route[q.Stage] : "none";
        q.R.Steps = q.Done.Select(s => s).Concat(q.Route.Skip(q.Done.Count).Select((w, i) => new ApprovalStep
        {
            Label = StepLabel(w),
            State = q.R.Status == "Rejected" && i == 0 ? "rejected" : pending && i == 0 ? "current" : "waiting",
            By = q.R.Status == "Rejected" && i == 0 ? q.R.DecidedBy : null,
        })).ToList();
        if (q.R.Type == "advance" && q.R.Amount is { } a && q.R.Months is > 0)
            q.R.MonthlyDeduction = Math.Round(a / q.R.Months.Value);
    }

    /// <summary>Whether that user may decide the request at its current step (the program's CanDecide rule).</summary>
    public static bool CanDecide(User u, StaffRequest q)
    {
        if (q.R.Status != "Pending" || q.R.EmployeeId == u.EmployeeId) return false;
        bool can(string p) => u.Permissions.Contains(p);
        return q.R.WaitingFor switch
        {
            "shop_manager" => can("requests.approve") || (can("advances.manage") && can("scope.all_shops")),
            "finance" => can("advances.manage") && can("scope.all_shops"),
            _ => false,
        };
    }

    public StaffRequest AddRequest(Employee e, string type, DateTimeOffset at, Action<EmployeeRequestDto> fill)
    {
        var q = new StaffRequest
        {
            CompanyId = e.CompanyId, ShopId = e.ShopId, Route = RouteOf(type),
            R = new EmployeeRequestDto
            {
                Id = Guid.NewGuid(), Type = type, TypeLabel = RequestTypeLabels.GetValueOrDefault(type, type), Status = "Pending",
                CreatedAt = at, EmployeeId = e.Id, EmployeeName = e.FullName, JobTitle = e.JobTitle, ShopName = Shop(e.ShopId)?.Name,
            },
        };
        fill(q.R);
        if (q.Route.Count == 0) q.R.Status = "Approved";
        Refresh(q);
        StaffRequests.Add(q);
        return q;
    }

    /// <summary>Approves the current step (the request moves to the next one, or is approved after the last) or rejects it.</summary>
    public void Decide(StaffRequest q, User u, bool approve, string? note)
    {
        q.Done.Add(new ApprovalStep { Label = StepLabel(q.Route[q.Stage]), State = approve ? "done" : "rejected", By = u.FullName, At = Now });
        q.R.DecidedBy = u.FullName;
        if (!approve) { q.R.Status = "Rejected"; q.R.RejectReason = note; }
        else if (++q.Stage >= q.Route.Count)
        {
            q.R.Status = "Approved";
            // An approved leave comes off the employee's balance.
            if (q.R.Type == "leave" && Employee(q.R.EmployeeId) is { } e) e.LeaveBalance -= q.R.Days ?? 0;
        }
        Refresh(q);
    }

    /// <summary>When the step was approved: the last done step's time, else the creation time.</summary>
    public static DateTimeOffset ApprovedAt(StaffRequest q) => q.Done.LastOrDefault(s => s.State == "done")?.At ?? q.R.CreatedAt;

    private void SeedStaff()
    {
        var c1 = SeedIds.Company1;
        var today = Today;
        var now = Now;
        Employees.Add(new Employee { Id = SeedIds.Id(5, 21), CompanyId = c1, FullName = "أمينة شريف", JobTitle = "بائعة", Role = "Seller", Phone = "0552 30 40 50", ShopId = SeedIds.ShopAlger, Salary = 43000, LeaveBalance = 14, ShiftStart = "09:00", ShiftEnd = "17:00" });
        Employees.Add(new Employee { Id = SeedIds.Id(5, 22), CompanyId = c1, FullName = "بلال عيساوي", JobTitle = "بائع", Role = "Seller", Phone = "0663 70 80 90", ShopId = SeedIds.ShopOran, Salary = 43000, LeaveBalance = 11 });
        AttendanceRules.Add(new AttendanceRule { ShopId = SeedIds.ShopAlger, GraceMinutes = 10, OvertimeAfterMinutes = 30 });
        AttendanceRules.Add(new AttendanceRule { ShopId = SeedIds.ShopOran, GraceMinutes = 15, OvertimeAfterMinutes = 30 });
        AppSettings[SeedIds.Id(5, 4)] = (false, false);

        E(2).ShiftStart = "08:30"; E(2).ShiftEnd = "16:30";
        // Attendance of the last five weeks, Fridays off: mostly on time, now and then late, absent or entered by hand.
        var staff = Employees.Where(e => e.CompanyId == c1).ToList();
        for (var d = 35; d >= 0; d--)
        {
            var day = today.AddDays(-d);
            if (day.DayOfWeek == DayOfWeek.Friday) continue;
            for (var i = 0; i < staff.Count; i++)
            {
                var e = staff[i];
                var start = TimeOnly.Parse(e.ShiftStart); var end = TimeOnly.Parse(e.ShiftEnd);
                var k = (d + i * 3) % 9;
                if (d == 0 && i == 1) k = 2;               // today: Samir is late
                if (d == 0 && i == 4) k = 0;               // today: Nadia is absent
                if (k == 0) continue;
                var rec = new AttendanceRecord
                {
                    EmployeeId = e.Id, Date = day, Manual = k == 5,
                    CheckIn = k == 2 ? start.AddMinutes(25) : start.AddMinutes(-5 - i),
                    DistanceMeters = e.ShopId == null ? null : 8 + i * 4,
                };
                if (d > 0) rec.CheckOut = end.AddMinutes(k == 3 ? 55 : 2);
                Attendance.Add(rec);
            }
        }

        var at = now.AddDays(-6);
        // Requests: pending ones at each step, approved advances and custody, a visitor, a rejected one.
        AddRequest(E(3), "leave", now.AddHours(-20), r => { r.Kind = "annual"; r.Date = Iso(today.AddDays(5)); r.EndDate = Iso(today.AddDays(7)); r.Days = 3; r.Reason = "زفاف أخي"; });
        var adv = AddRequest(E(2), "advance", now.AddDays(-2), r => { r.Amount = 30000; r.Months = 6; r.Reason = "مصاريف علاج"; });
        Decide(adv, new User { FullName = "مدير متجر الجزائر" }, true, null);   // the shop manager let it on to finance
        AddRequest(E(2), "exit", now.AddHours(-3), r => { r.Date = Iso(today); r.Time = "14:00"; r.TimeTo = "15:30"; r.Minutes = 90; r.Reason = "موعد طبي"; });
        var mis = AddRequest(E(22), "mission", now.AddHours(-5), r => { r.Reason = "توصيل ثلاجة لزبون"; r.Place = "حي السلام، وهران"; r.Date = Iso(today); r.Time = "11:00"; });
        mis.Attachment = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==");
        mis.R.AttachmentFileId = Guid.NewGuid();
        var admin = Users.First(u => u.Username == "admin");
        var cus = AddRequest(E(4), "custody", now.AddDays(-60), r => { r.CustodyItems = new() { "حاسوب محمول", "قارئ باركود" }; r.Amount = 85000; });
        Decide(cus, admin, true, null); Decide(cus, admin, true, null);
        cus.R.ReturnRequestedAt = now.AddDays(-1); cus.Done.ForEach(s => s.At = now.AddDays(-59));
        var cus2 = AddRequest(E(21), "custody", now.AddDays(-20), r => { r.CustodyItems = new() { "هاتف العمل" }; r.Amount = 25000; });
        Decide(cus2, admin, true, null); Decide(cus2, admin, true, null);
        var adv2 = AddRequest(E(3), "advance", now.AddMonths(-3), r => { r.Amount = 20000; r.Months = 4; r.Reason = "إيجار"; });
        Decide(adv2, admin, true, null); Decide(adv2, admin, true, null);
        adv2.Done.ForEach(s => s.At = now.AddMonths(-3));
        AddRequest(E(2), "visitor", now.AddHours(-1), r => { r.VisitorName = "مراد بن يوسف"; r.VisitorPhone = "0550 00 11 22"; r.VisitorOrg = "شركة الأطلس"; r.Kind = "تسليم بضاعة"; });
        var lv = AddRequest(E(21), "leave", now.AddDays(-4), r => { r.Kind = "sick"; r.Date = Iso(today.AddDays(-1)); r.EndDate = Iso(today.AddDays(1)); r.Days = 3; r.Reason = "وعكة صحية"; });
        Decide(lv, admin, true, null);
        Attendance.RemoveAll(a => StaffEndpoints.OnLeave(this, a.EmployeeId, a.Date));   // nobody checks in on leave
        var man = AddRequest(E(3), "manual_attendance", now.AddDays(-3), r => { r.Kind = "in"; r.Date = Iso(today.AddDays(-3)); r.Time = "08:05"; r.Reason = "الهاتف معطل"; });
        Decide(man, admin, false, "لا دليل على الحضور");
        foreach (var (who, late) in new[] { (4, false), (2, true), (3, false) })
        {
            var task = AddRequest(E(who), "assignment", at, r => { r.Title = "جرد رف المكيفات"; r.AssignedBy = "كريم بن علي"; r.DueAt = at.AddDays(1); });
            task.R.Status = "Approved"; task.R.AcceptedAt = at.AddHours(1); task.R.DoneAt = at.AddDays(late ? 2 : 0.5);
            Refresh(task);
        }
        // Counting work: sessions with the items counted and the lines found wrong.
        CountWorks.Add(new CountWork { EmployeeId = E(4).Id, At = now.AddDays(-2), Items = 120, Errors = 3, Title = "جرد المستودع المركزي" });
        CountWorks.Add(new CountWork { EmployeeId = E(4).Id, At = now.AddDays(-1).AddHours(-2), Items = 80, Errors = 0, Title = "جرد رف المكيفات" });
        CountWorks.Add(new CountWork { EmployeeId = E(2).Id, At = now.AddDays(-3), Items = 40, Errors = 4, Title = "جرد متجر الجزائر" });
        CountWorks.Add(new CountWork { EmployeeId = E(3).Id, At = now.AddHours(-4), Items = 35, Errors = 1, Title = "جرد متجر وهران" });

        // Price look-ups over two weeks: Samir looks much more than he sells, and tried twice from outside.
        var items = Items.Where(i => i.CompanyId == c1).ToList();
        long id = 1000;
        var sellers = new[] { (E(2), 6, 1), (E(3), 2, 2), (E(21), 2, 2), (E(22), 1, 2) };
        for (var d = 13; d >= 0; d--)
        {
            var day = today.AddDays(-d);
            if (day.DayOfWeek == DayOfWeek.Friday) continue;
            foreach (var (e, perDay, sales) in sellers)
                for (var n = 0; n < perDay; n++)
                {
                    var item = items[(d + n) % items.Count];
                    var t = new DateTimeOffset(day.ToDateTime(new TimeOnly(9 + (n * 2 + d) % 8, (7 * n + d) % 60)), Zone);
                    if (t > now) t = now.AddMinutes(-5 - n);
                    PriceViews.Add(new PriceView
                    {
                        Id = ++id, EmployeeId = e.Id, At = t, ItemId = item.Id, Query = item.Code,
                        DistanceMeters = 6 + n, FollowedBySale = n < sales && d % 2 == 0 ? $"F{day:yyMMdd}-{n + 1}" : null,
                    });
                }
        }
        foreach (var d in new[] { 4, 1 })
            PriceViews.Add(new PriceView { Id = ++id, EmployeeId = E(2).Id, At = now.AddDays(-d).AddHours(-1), Query = "TV-55", ItemId = items[2].Id, Allowed = false, Inside = false, DistanceMeters = 2400, InShift = false });
        PriceViews.Add(new PriceView { Id = ++id, EmployeeId = E(2).Id, At = new DateTimeOffset(today.AddDays(-2).ToDateTime(new TimeOnly(21, 10)), Zone), Query = "FR-350", ItemId = items[0].Id, InShift = false, DistanceMeters = 12 });
    }

    private Employee E(int n) => Employees.First(e => e.Id == SeedIds.Id(5, n));
    public static string Iso(DateOnly d) => d.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
}
