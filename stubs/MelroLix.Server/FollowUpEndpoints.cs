// Stand-in of the program's server: late customers (api/followup/late, its .xlsx export and printed call list) and
// their follow-up cases, computed from the store's overdue instalments and payments.
using ClosedXML.Excel;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class FollowUpEndpoints
{
    /// <summary>One late customer with what the filters and the row need.</summary>
    private record Late(LateCustomerDto Dto, int DaysLate, string Bucket, string ReasonKey, FollowUpCase? Case);

    private static readonly (string Key, string Label, int From)[] Buckets =
        { ("lt90", "أقل من 90 يوماً", 0), ("90-180", "90 إلى 180 يوماً", 90), ("gt180", "أكثر من 180 يوماً", 181) };

    private static readonly Dictionary<string, (string Title, string Who, string WhoKind, string Detail)> Reasons = new()
    {
        ["rejected"] = ("رفض البريد: لا رصيد في الحساب", "العميل", "customer", "لم يُقتطع شيء من القسط المستحق"),
        ["short"] = ("اقتُطع أقل من القسط", "الشركة", "company", "الاقتطاع لم يغطّ القسط كاملاً"),
    };

    public static RouteGroupBuilder MapFollowUp(this RouteGroupBuilder api)
    {
        api.MapGet("followup/late", (Session s, Store store, string? bucket, string? stage, string? reason, string? q, Guid? postalId, int? page) =>
        {
            lock (store.Sync)
            {
                var all = LateCustomers(store, s.CompanyId, postalId);
                var searched = all.Where(l => Matches(l, q)).ToList();
                var shown = searched.Where(l => Filter(l, bucket, stage, reason)).ToList();
                var today = store.Today;
                var awaiting = store.Customers.Where(c => c.CompanyId == s.CompanyId && OfPostal(store, c, postalId) && store.CustomerOverdue(c.Id) > 0
                    && all.All(l => l.Dto.CustomerAccountId != c.Id)).ToList();
                var lastDeduction = store.Payments.Where(p => p.CompanyId == s.CompanyId && p.Source == "Deduction")
                    .Select(p => p.Date).DefaultIfEmpty().Max();
                return Results.Ok(new LateOverview
                {
                    Count = all.Count,
                    Overdue = all.Sum(l => l.Dto.Overdue),
                    OpenCases = all.Count(l => l.Case != null),
                    Threshold = Store.LateThresholdMonths,
                    AwaitingCustomers = awaiting.Count,
                    AwaitingAmount = awaiting.Sum(c => store.CustomerOverdue(c.Id)),
                    NextResultDate = new DateOnly(today.Year, today.Month, 1).AddMonths(1).AddDays(-1).ToString("yyyy-MM-dd"),
                    ReasonsUntil = lastDeduction == default ? null : lastDeduction.ToString("yyyy-MM"),
                    PostFileLate = lastDeduction < new DateOnly(today.Year, today.Month, 1).AddMonths(-1),
                    PostalAccounts = store.PostalAccounts.Where(p => p.CompanyId == s.CompanyId).Select(p => new PostalAccountDto { Id = p.Id, Name = p.Name }).ToList(),
                    Reasons = Reasons.Select(r => new LateReasonCount
                    {
                        Key = r.Key, Label = r.Value.Title, WhoKind = r.Value.WhoKind,
                        Count = searched.Count(l => l.ReasonKey == r.Key), Amount = searched.Where(l => l.ReasonKey == r.Key).Sum(l => l.Dto.Overdue),
                    }).ToList(),
                    Buckets = Buckets.Select(b => new LateBucket
                    {
                        Key = b.Key, Label = b.Label, Count = searched.Count(l => l.Bucket == b.Key),
                        Amount = searched.Where(l => l.Bucket == b.Key).Sum(l => l.Dto.Overdue),
                    }).ToList(),
                    Stages = Store.CaseStages.Select(st => new LateStageCount { Stage = st, Count = searched.Count(l => l.Case?.Stage == st) }).ToList(),
                    Page = new PagedResult<LateCustomerDto>
                    {
                        Total = shown.Count,
                        Items = shown.OrderByDescending(l => l.DaysLate).Skip((Math.Max(page ?? 1, 1) - 1) * 40).Take(40).Select(l => l.Dto).ToList(),
                    },
                });
            }
        }).Need("followup.manage");

        api.MapGet("followup/late/export", (Session s, Store store, string? bucket, string? stage, string? reason, string? q, Guid? postalId) =>
        {
            List<Late> rows;
            lock (store.Sync)
                rows = LateCustomers(store, s.CompanyId, postalId).Where(l => Matches(l, q) && Filter(l, bucket, stage, reason))
                    .OrderByDescending(l => l.DaysLate).ToList();
            using var book = new XLWorkbook();
            var sheet = book.Worksheets.Add("المتأخرات");
            sheet.RightToLeft = true;
            var head = new[] { "رقم الحساب", "العميل", "الهاتف", "المتأخر", "الرصيد", "أيام التأخر", "السبب", "المرحلة", "آخر دفع" };
            for (var i = 0; i < head.Length; i++) sheet.Cell(1, i + 1).Value = head[i];
            var r = 2;
            foreach (var l in rows)
            {
                var d = l.Dto;
                sheet.Cell(r, 1).Value = d.AccountNo; sheet.Cell(r, 2).Value = d.FullName; sheet.Cell(r, 3).Value = d.Phone ?? "";
                sheet.Cell(r, 4).Value = d.Overdue; sheet.Cell(r, 5).Value = d.Balance; sheet.Cell(r, 6).Value = l.DaysLate;
                sheet.Cell(r, 7).Value = d.Reason?.Title ?? ""; sheet.Cell(r, 8).Value = d.Stage ?? "دون ملف"; sheet.Cell(r, 9).Value = d.LastPaymentDate ?? "";
                r++;
            }
            using var ms = new MemoryStream();
            book.SaveAs(ms);
            return Results.File(ms.ToArray(), "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "late.xlsx");
        }).Need("followup.manage");

        api.MapGet("followup/cases/{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
                return Find(store, s, id) is { } c ? Results.Ok(Dto(store, c)) : Err.NotFound("ملف المتابعة غير موجود.");
        }).Need("followup.manage");

        api.MapPost("followup/cases", (OpenCaseRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var customer = store.Customer(req.CustomerAccountId);
                if (customer == null || customer.CompanyId != s.CompanyId) return Err.NotFound("العميل غير موجود.");
                var c = store.FollowUpCases.FirstOrDefault(x => x.CustomerId == customer.Id && !x.Closed);
                if (c == null)
                {
                    store.FollowUpCases.Add(c = new FollowUpCase { Id = Guid.NewGuid(), CompanyId = s.CompanyId, CustomerId = customer.Id, Stage = Store.CaseStages[0] });
                    c.Notes.Add(new CaseNoteDto { Kind = "stage", Text = "فُتح الملف في مرحلة «" + c.Stage + "»", At = store.Now, By = s.User.FullName });
                }
                return Results.Ok(Dto(store, c));
            }
        }).Need("followup.manage");

        api.MapPost("followup/cases/{id:guid}/notes", (Guid id, CaseNoteRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (Find(store, s, id) is not { } c) return Err.NotFound("ملف المتابعة غير موجود.");
                if (c.Closed) return Err.Of(409, "case_closed", "هذا الملف مغلق.");
                if (req.Kind == "promise" && (!DateOnly.TryParse(req.PromiseDate, out _) || req.PromiseAmount is not > 0))
                    return Err.Bad("bad_promise", "للوعد تاريخ ومبلغ.");
                if (req.Kind != "promise" && string.IsNullOrWhiteSpace(req.Text)) return Err.Bad("no_text", "اكتب نص الملاحظة.");
                c.Notes.Add(new CaseNoteDto { Kind = req.Kind, Text = req.Text.Trim(), At = store.Now, By = s.User.FullName,
                    PromiseDate = req.Kind == "promise" ? req.PromiseDate : null, PromiseAmount = req.Kind == "promise" ? req.PromiseAmount : null });
                return Results.Ok(Dto(store, c));
            }
        }).Need("followup.manage");

        api.MapPost("followup/cases/{id:guid}/stage", (Guid id, CaseStageRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (Find(store, s, id) is not { } c) return Err.NotFound("ملف المتابعة غير موجود.");
                if (c.Closed) return Err.Of(409, "case_closed", "هذا الملف مغلق.");
                if (req.Close)
                {
                    c.Closed = true;
                    c.Stage = "مغلق";
                    c.Notes.Add(new CaseNoteDto { Kind = "close", Text = string.IsNullOrWhiteSpace(req.Note) ? "أُغلق الملف" : req.Note.Trim(), At = store.Now, By = s.User.FullName });
                }
                else
                {
                    if (!Store.CaseStages.Contains(req.Stage)) return Err.Bad("bad_stage", "مرحلة غير معروفة.");
                    c.Stage = req.Stage!;
                    c.Notes.Add(new CaseNoteDto { Kind = "stage", Text = "انتقل إلى «" + c.Stage + "»", At = store.Now, By = s.User.FullName });
                }
                return Results.Ok(Dto(store, c));
            }
        }).Need("followup.manage");

        PrintPages.Kinds["calls"] = (store, s, _, query) =>
        {
            var f = Microsoft.AspNetCore.WebUtilities.QueryHelpers.ParseQuery(query ?? "");
            string? Get(string k) => f.TryGetValue(k, out var v) ? v.ToString() : null;
            var rows = LateCustomers(store, s.CompanyId, Guid.TryParse(Get("postalId"), out var pid) ? pid : null).Where(l => Matches(l, Get("q")) && Filter(l, Get("bucket"), Get("stage"), Get("reason")))
                .OrderByDescending(l => l.DaysLate).ToList();
            return $"<h2>قائمة الاتصال بالمتأخرين · {store.Today:yyyy-MM-dd}</h2>" + PrintPages.Table(
                new[] { "العميل", "رقم الحساب", "الهاتف", "المتأخر", "أيام التأخر", "المرحلة", "آخر ملاحظة", "النتيجة" },
                rows.Select(l => new object?[] { l.Dto.FullName, l.Dto.AccountNo, l.Dto.Phone, $"{l.Dto.Overdue:#,0.00} DA", l.DaysLate,
                    l.Dto.Stage ?? "دون ملف", l.Case?.Notes.LastOrDefault()?.Text, "" }));
        };
        return api;
    }

    private static FollowUpCase? Find(Store store, Session s, Guid id) =>
        store.FollowUpCases.FirstOrDefault(c => c.Id == id && c.CompanyId == s.CompanyId);

    private static bool Matches(Late l, string? q) => string.IsNullOrWhiteSpace(q)
        || l.Dto.FullName.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) || l.Dto.AccountNo.Contains(q.Trim())
        || (l.Dto.Phone?.Replace(" ", "").Contains(q.Replace(" ", "")) ?? false);

    private static bool Filter(Late l, string? bucket, string? stage, string? reason) =>
        (string.IsNullOrEmpty(bucket) || l.Bucket == bucket)
        && (string.IsNullOrEmpty(stage) || (stage == "none" ? l.Case == null : l.Case?.Stage == stage))
        && (string.IsNullOrEmpty(reason) || l.ReasonKey == reason);

    private static bool OfPostal(Store store, Customer c, Guid? postalId) =>
        postalId == null || store.CustomerPostalAccount.GetValueOrDefault(c.Id) == postalId;

    /// <summary>Customers (of one postal account, if given) with instalments due and unpaid and no payment for
    /// LateThresholdMonths months.</summary>
    private static List<Late> LateCustomers(Store store, Guid company, Guid? postalId)
    {
        var today = store.Today;
        var list = new List<Late>();
        foreach (var c in store.Customers.Where(c => c.CompanyId == company && OfPostal(store, c, postalId)))
        {
            var due = store.Invoices.Where(i => i.CustomerId == c.Id && !i.Cancelled).SelectMany(i => i.Installments)
                .Where(x => x.DueDate < today && x.Remaining > 0).OrderBy(x => x.DueDate).ToList();
            if (due.Count == 0) continue;
            var lastPaid = store.Payments.Where(p => p.CustomerId == c.Id).Select(p => p.Date).DefaultIfEmpty().Max();
            if (lastPaid > today.AddMonths(-Store.LateThresholdMonths)) continue;
            var days = today.DayNumber - due[0].DueDate.DayNumber;
            var bucket = Buckets.Last(b => days >= b.From).Key;
            var key = due[0].Paid > 0 ? "short" : "rejected";
            var r = Reasons[key];
            var open = store.FollowUpCases.FirstOrDefault(x => x.CustomerId == c.Id && !x.Closed);
            var all = store.Invoices.Where(i => i.CustomerId == c.Id && !i.Cancelled).SelectMany(i => i.Installments).ToList();
            list.Add(new Late(new LateCustomerDto
            {
                CustomerAccountId = c.Id, AccountNo = c.AccountNo, FullName = c.FullName, Phone = c.Phone,
                Overdue = due.Sum(x => x.Remaining), Balance = store.CustomerBalance(c.Id),
                Reason = new LateReasonDto { Key = key, Title = r.Title, Who = r.Who, Detail = r.Detail, Description = r.Detail },
                RecentMonths = Enumerable.Range(0, 6).Select(i =>
                {
                    var m = today.AddMonths(i - 5);
                    var ins = all.Where(x => x.DueDate.Year == m.Year && x.DueDate.Month == m.Month && x.DueDate <= today).ToList();
                    return ins.Count == 0 ? "none" : ins.All(x => x.Remaining == 0) ? "ok" : ins.Any(x => x.Paid > 0) ? "partial" : "rejected";
                }).ToList(),
                LastPaymentDate = lastPaid == default ? null : lastPaid.ToString("yyyy-MM-dd"),
                CaseId = open?.Id, Stage = open?.Stage,
            }, days, bucket, key, open));
        }
        return list;
    }

    private static FollowUpCaseDto Dto(Store store, FollowUpCase c) => new()
    {
        Id = c.Id, CustomerAccountId = c.CustomerId, CustomerName = store.Customer(c.CustomerId)?.FullName ?? "", Stage = c.Stage,
        Notes = c.Notes.OrderByDescending(n => n.At).ToList(),
    };
}
