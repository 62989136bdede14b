// Stand-in of the program's server: the customer file, payments, new customers, documents with their reading and
// review, the review queue and the deductions tab; print kinds statement, invoice and schedule are the shell's.
using System.Globalization;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class CustomerEndpoints
{
    static readonly Dictionary<string, string> ReviewLabels = new()
    {
        ["Pending"] = "بانتظار الاعتماد", ["NeedsInfo"] = "أُعيد لاستكمال الوثائق", ["Rejected"] = "مرفوض", ["Approved"] = "معتمد",
    };

    public static string SourceLabel(string source) => source switch
    {
        "Cash" => "نقداً", "Deduction" => "اقتطاع بريدي", "Transfer" => "تحويل", "Cheque" => "صك", "Agreement" => "شيك اتفاقية", _ => source,
    };

    static readonly string[] MonthNames = { "جانفي", "فيفري", "مارس", "أفريل", "ماي", "جوان", "جويلية", "أوت", "سبتمبر", "أكتوبر", "نوفمبر", "ديسمبر" };

    static string InstallmentStatus(Store store, Installment i) =>
        i.Remaining <= 0 ? "Paid" : i.DueDate < store.Today ? "Late" : i.Paid > 0 ? "PartiallyPaid" : "Due";

    static InvoiceSummary Invoice(Store store, Invoice inv)
    {
        var ins = inv.Installments.Select(i =>
        {
            var last = store.InstallmentPayments.TryGetValue((inv.Id, i.Seq), out var p) ? p : default;
            return new InstallmentDto
            {
                Seq = i.Seq, DueDate = i.DueDate.ToString("yyyy-MM-dd"), Amount = i.Amount, Paid = i.Paid, Remaining = i.Remaining,
                Status = InstallmentStatus(store, i), LastPaymentDate = last.Source == null ? null : last.Date.ToString("yyyy-MM-dd"),
                LastPaymentSource = last.Source == null ? null : SourceLabel(last.Source),
            };
        }).ToList();
        // Only the first not-yet-due instalment is "Due"; later ones are upcoming.
        foreach (var later in ins.Where(i => i.Status == "Due").Skip(1)) later.Status = "Upcoming";
        var remaining = inv.Installments.Sum(i => i.Remaining);
        return new InvoiceSummary
        {
            Id = inv.Id, No = inv.No, Description = string.Join(" + ", inv.Lines.Select(l => l.ItemName)),
            ShopName = store.Shop(inv.ShopId)?.Name ?? "", Date = inv.Date.ToString("yyyy-MM-dd"), Months = inv.Months,
            Status = inv.Cancelled ? "Cancelled" : remaining <= 0 ? "Completed" : ins.Any(i => i.Status == "Late") ? "Late" : "Regular",
            Total = inv.Installments.Sum(i => i.Amount) + inv.DownPayment, Paid = inv.Installments.Sum(i => i.Paid) + inv.DownPayment,
            Remaining = remaining, PaidCount = inv.Installments.Count(i => i.Remaining <= 0), InstallmentCount = inv.Installments.Count,
            Installments = ins,
            Lines = inv.Lines.Select(l => new InvoiceLineDto
            { Id = l.Id, ItemName = l.ItemName, Quantity = l.Quantity, UnitPrice = l.UnitPrice, Serial = l.Serial, Returned = l.Returned }).ToList(),
        };
    }

    /// <summary>The customer file as the program shows it, computed from the store. Call under the lock.</summary>
    public static CustomerFile File(Store store, Customer c)
    {
        var invoices = store.Invoices.Where(i => i.CustomerId == c.Id).OrderByDescending(i => i.Date).ToList();
        var summaries = invoices.Select(i => Invoice(store, i)).ToList();
        var open = invoices.Where(i => !i.Cancelled).SelectMany(i => i.Installments).ToList();
        var overdue = open.Where(i => i.DueDate < store.Today).Sum(i => i.Remaining);
        var badDebt = store.BadDebts.Contains(c.Id);
        var due = open.Where(i => i.DueDate < store.Today).ToList();
        var onTime = due.Count(i => i.Remaining <= 0);
        int? score = due.Count == 0 ? null : (int)Math.Round(100.0 * onTime / due.Count);
        var grade = score switch { null => "new", >= 90 => "A", >= 75 => "B", >= 60 => "C", >= 40 => "D", _ => "E" };
        var payments = store.Payments.Where(p => p.CustomerId == c.Id).ToList();
        var pa = store.CustomerPostalAccount.TryGetValue(c.Id, out var pid) ? store.PostalAccounts.FirstOrDefault(p => p.Id == pid) : null;
        var status = badDebt ? "BadDebt" : overdue > 0 ? "Late" : "Regular";
        return new CustomerFile
        {
            Id = c.Id, FullName = c.FullName, AccountNo = c.AccountNo, Phone = c.Phone?.Replace(" ", ""), Status = status,
            StatusLabel = status switch { "BadDebt" => "دين معدوم", "Late" => "متأخر", _ => "منتظم" },
            EmployerName = c.EmployerName, PostalAccountName = pa?.Name,
            Balance = open.Sum(i => i.Remaining), Overdue = overdue,
            NextDueDate = open.Where(i => i.Remaining > 0 && i.DueDate >= store.Today).OrderBy(i => i.DueDate).FirstOrDefault()?.DueDate.ToString("yyyy-MM-dd"),
            CustomerSinceYear = c.CreatedAt.Year, Review = c.Review, ReviewLabel = ReviewLabels.GetValueOrDefault(c.Review), ReviewNote = c.ReviewNote,
            DocumentsCount = store.CustomerDocs.Count(d => d.CustomerId == c.Id),
            Score = new CustomerScore
            {
                Score = score, Grade = grade, DueCount = due.Count, OnTimeCount = onTime, TotalPaid = payments.Sum(p => p.Amount),
                Label = score == null ? "عميل جديد" : $"{onTime} من {due.Count} أقساط سُددت",
                AvgDelayDays = due.Count == 0 ? 0 : due.Where(i => i.Remaining > 0).Sum(i => store.Today.DayNumber - i.DueDate.DayNumber) / (double)due.Count,
                Notes = due.Where(i => i.Remaining > 0).Select(i => $"القسط {i.Seq} مستحق منذ {i.DueDate:dd/MM/yyyy}").ToList(),
            },
            Invoices = summaries,
            RecentPayments = payments.OrderByDescending(p => p.Date).Take(10).Select(p => new PaymentDto
            { Id = p.Id, Date = p.Date.ToString("yyyy-MM-dd"), Amount = p.Amount, Source = p.Source, SourceLabel = SourceLabel(p.Source), Reference = p.Reference }).ToList(),
            StatusHistory = store.CustomerEvents.Where(e => e.CustomerId == c.Id).OrderByDescending(e => e.At)
                .Select(e => new StatusHistoryDto { StatusLabel = e.Label, ChangedAt = e.At, Reason = e.Reason, ChangedBy = e.By }).ToList(),
        };
    }

    static Customer Find(Store store, Session s, Guid id) =>
        store.Customers.FirstOrDefault(c => c.Id == id && c.CompanyId == s.CompanyId) ?? throw new ApiProblem(404, "not_found", "العميل غير موجود.");

    // ── documents ─────────────────────────────────────────────
    static CustomerDocsBundle Docs(Store store, Customer c)
    {
        var docs = store.CustomerDocs.Where(d => d.CustomerId == c.Id).OrderBy(d => d.UploadedAt).ToList();
        var reqs = Store.DocRules.Select(r => new DocRequirement
        { Key = r.Key, Label = r.Label, Hint = r.Hint, Kinds = r.Kinds.ToList(), Done = docs.Any(d => r.Kinds.Contains(d.Kind)) }).ToList();
        var reviewed = store.Reviews.TryGetValue(c.Id, out var rv) ? rv : default;
        var analysis = store.Analyses.GetValueOrDefault(c.Id);
        if (analysis != null) analysis.Outdated = store.DocsChangedAt.GetValueOrDefault(c.Id) > analysis.CreatedAt;
        return new CustomerDocsBundle
        {
            Review = c.Review, ReviewLabel = ReviewLabels.GetValueOrDefault(c.Review), ReviewNote = c.ReviewNote,
            ReviewedBy = reviewed.By, ReviewedAt = reviewed.By == null ? null : reviewed.At, AiEnabled = store.DocsAiEnabled,
            Complete = reqs.All(r => r.Done), Requirements = reqs, Analysis = analysis,
            Documents = docs.Select(d => new CustomerDocDto
            { Id = d.Id, Kind = d.Kind, FileName = d.FileName, ContentType = d.ContentType, Size = d.Content.Length, UploadedAt = d.UploadedAt, UploadedBy = d.UploadedBy }).ToList(),
        };
    }

    static string Label(string kind) => kind switch
    {
        "SalarySlip" => "كشف الراتب", "WorkCertificate" => "شهادة العمل", "RetirementCertificate" => "شهادة التقاعد",
        "BirthCertificate" => "شهادة الميلاد", "NationalId" => "بطاقة التعريف", "ResidenceCertificate" => "شهادة الإقامة",
        "CrossedCheque" => "صك بريدي مشطوب", "PostalStatement" => "كشف الحساب البريدي", _ => kind,
    };

    static readonly string[] Readable = { "application/pdf", "image/jpeg", "image/png", "image/webp" };

    /// <summary>The stand-in's reading of the documents on file: what is there, what is missing, what may not read.</summary>
    static CustomerAnalysisDto Analyze(Store store, Customer c, Session s)
    {
        var docs = store.CustomerDocs.Where(d => d.CustomerId == c.Id).ToList();
        var a = new CustomerAnalysisDto { Succeeded = true, CreatedAt = store.Now, RequestedBy = s.User.FullName };
        foreach (var r in Store.DocRules)
        {
            var present = docs.Where(d => r.Kinds.Contains(d.Kind)).ToList();
            if (present.Count == 0) a.Indicators.Add(new AiIndicator { Level = "high", Title = "وثيقة ناقصة: " + r.Label, Detail = r.Hint });
            else a.Indicators.Add(new AiIndicator { Level = "ok", Title = r.Label + " موجودة", Detail = string.Join("، ", present.Select(d => d.FileName)) });
        }
        foreach (var d in docs)
        {
            var readable = Readable.Contains(d.ContentType) && d.Content.Length >= 1024;
            if (!readable)
                a.Indicators.Add(new AiIndicator { Level = "medium", Title = "ملف قد لا يُقرأ: " + d.FileName, Detail = $"{d.ContentType} · {d.Content.Length} بايت" });
            a.Documents.Add(new AiDocReading
            {
                DocumentId = d.Id, Title = Label(d.Kind), Readable = readable, MatchesKind = Readable.Contains(d.ContentType),
                Notes = readable ? "" : "الملف صغير جداً أو من نوع لا يُقرأ.",
                Fields = { new AiFact { Label = "اسم الملف", Value = d.FileName }, new AiFact { Label = "الحجم", Value = $"{d.Content.Length / 1024.0:0.#} ك.ب" } },
            });
        }
        foreach (var dup in docs.GroupBy(d => d.FileName).Where(g => g.Count() > 1))
            a.Indicators.Add(new AiIndicator { Level = "medium", Title = "ملف مكرر: " + dup.Key, Detail = $"رُفع {dup.Count()} مرات" });
        a.Profile.Add(new AiFact { Label = "الاسم", Value = c.FullName });
        if (c.NationalId != null) a.Profile.Add(new AiFact { Label = "رقم التعريف", Value = c.NationalId });
        if (c.EmployerName != null) a.Profile.Add(new AiFact { Label = "جهة العمل", Value = c.EmployerName });
        a.Profile.Add(new AiFact { Label = "عدد الوثائق", Value = docs.Count.ToString(CultureInfo.InvariantCulture) });
        var missing = Store.DocRules.Count(r => !docs.Any(d => r.Kinds.Contains(d.Kind)));
        a.Summary = $"قُرئت {docs.Count} وثيقة: {Store.DocRules.Length - missing} من {Store.DocRules.Length} مطلوبة موجودة"
            + (missing > 0 ? $"، و{missing} ناقصة." : ".");
        return a;
    }

    // ── deductions tab ────────────────────────────────────────
    static CustomerDeductionsDto Deductions(Store store, Customer c, int year)
    {
        var months = Enumerable.Range(1, 12).Select(m => $"{year}-{m:D2}").ToList();
        var orders = store.DeductionOrders.Where(o => o.CustomerId == c.Id).ToList();
        // The lines of the post's files imported in the deductions area stand for their month.
        var fromFiles = store.DeductionBatches.Where(b => b.CompanyId == c.CompanyId).SelectMany(b => b.Lines.Where(l => l.CustomerId == c.Id)
            .Select(l => new DeductionAttempt
            {
                CustomerId = c.Id, Reference = l.Reference ?? "", Month = b.Month, Expected = l.Amount, Outcome = l.Outcome,
                Amount = l.Outcome == "collected" ? l.Amount : 0, InAccounts = l.Applied, FileName = b.FileName,
                DeductedOn = DateOnly.TryParse(l.DeductedOn, out var on) ? on : null,
            })).ToList();
        var attempts = store.DeductionAttempts.Where(a => a.CustomerId == c.Id && fromFiles.All(f => f.Month != a.Month))
            .Concat(fromFiles).OrderByDescending(a => a.Month).ToList();
        var inYear = attempts.Where(a => a.Month.StartsWith(year + "-")).ToList();
        var now = store.Today.ToString("yyyy-MM");
        var dto = new CustomerDeductionsDto { Year = year, HasData = store.DeductionAttempts.Any(a => a.Month.StartsWith(year + "-"))
            || store.DeductionBatches.Any(b => b.Month.StartsWith(year + "-")) };
        foreach (var o in orders)
        {
            var inv = store.Invoice(o.InvoiceId ?? Guid.Empty);
            var active = inv != null && inv.Installments.Any(i => i.Remaining > 0);
            dto.Orders.Add(new DeductionOrderDto
            {
                Reference = o.Reference, InvoiceNo = inv?.No, Carried = inv == null, Active = active, StateLabel = active ? "ساري" : "منتهٍ",
                PostalAccountName = store.PostalAccounts.FirstOrDefault(p => p.Id == o.PostalAccountId)?.Name,
                FirstMonth = o.FirstMonth, LastMonth = o.LastMonth, MonthlyAmount = o.MonthlyAmount,
            });
        }
        foreach (var m in months)
        {
            var expected = orders.Where(o => string.CompareOrdinal(o.FirstMonth, m) <= 0 && string.CompareOrdinal(o.LastMonth, m) >= 0).Sum(o => o.MonthlyAmount);
            var tries = inYear.Where(a => a.Month == m).ToList();
            var collected = tries.Sum(a => a.Amount);
            var status = tries.Count > 0
                ? collected >= expected && expected > 0 ? (tries.Any(t => t.Outcome == "rejected") ? "retry" : "ok")
                  : collected > 0 ? "partial" : tries.Any(t => t.Outcome == "rejected") ? "rejected" : "other"
                : expected == 0 ? "idle" : string.CompareOrdinal(m, now) > 0 ? "future" : m == now ? "waiting" : "none";
            var day = tries.FirstOrDefault(t => t.DeductedOn != null)?.DeductedOn;
            dto.Months.Add(new DeductionMonthCellDto
            {
                Label = MonthNames[int.Parse(m[5..]) - 1], Status = status, Collected = collected, Expected = expected,
                Caption = tries.Count == 0 ? "—" : string.Join(" · ", tries.Select(t => t.Outcome switch { "collected" => "مقتطع", "rejected" => "مرفوض", _ => "جزئي" })),
                Day = day?.Day.ToString(CultureInfo.InvariantCulture),
            });
        }
        foreach (var a in attempts)
            dto.Attempts.Add(new DeductionAttemptDto
            {
                Month = a.Month, MonthLabel = MonthNames[int.Parse(a.Month[5..]) - 1] + " " + a.Month[..4], Reference = a.Reference, Amount = a.Amount, Outcome = a.Outcome,
                DeductedOn = a.DeductedOn?.ToString("yyyy-MM-dd"), InAccounts = a.InAccounts, AccountsLabel = a.InAccounts ? "مسجل في الحسابات" : "",
                FileName = a.FileName, Copies = a.Copies,
            });
        var presented = inYear.Select(a => a.Month).Distinct().ToList();
        var ok = inYear.Where(a => a.Amount > 0).ToList();
        dto.Stats = new DeductionStatsDto
        {
            MonthsPresented = presented.Count, MonthsCollected = ok.Select(a => a.Month).Distinct().Count(), CollectedAmount = ok.Sum(a => a.Amount),
            AverageDay = ok.Count == 0 ? null : (int)Math.Round(ok.Average(a => a.DeductedOn!.Value.Day)),
            LastSuccess = ok.Select(a => a.DeductedOn).Max()?.ToString("yyyy-MM-dd"),
        };
        if (attempts.FirstOrDefault() is { Outcome: "rejected" })
            dto.Reason = new LateReasonDto { Key = "rejected", Title = "رفض البريد الاقتطاع", Who = "العميل", Detail = "لا رصيد كافٍ في الحساب يوم الاقتطاع." };
        return dto;
    }

    public static RouteGroupBuilder MapCustomers(this RouteGroupBuilder api)
    {
        api.MapGet("customers/{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(File(store, Find(store, s, id)));
        });

        api.MapPost("customers", (CreateCustomerRequest req, Session s, Store store) =>
        {
            if (string.IsNullOrWhiteSpace(req.FullName)) return Err.Bad("name_required", "اكتب اسم العميل الكامل.");
            var nid = req.NationalId?.Trim();
            if (!string.IsNullOrEmpty(nid) && (nid.Length != 18 || !nid.All(char.IsAsciiDigit))) return Err.Bad("bad_nid", "رقم التعريف الوطني من 18 رقماً.");
            lock (store.Sync)
            {
                if (!string.IsNullOrEmpty(nid) && store.Customers.Any(c => c.CompanyId == s.CompanyId && c.NationalId == nid))
                    return Err.Of(409, "duplicate", "يوجد عميل بنفس رقم التعريف الوطني.");
                string? Look(Guid? lid, string kind) => store.Lookups.FirstOrDefault(l => l.Id == lid && l.Kind == kind && l.CompanyId == s.CompanyId)?.Name;
                var c = new Customer
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, AccountNo = $"{store.Next("account." + s.CompanyId) + 10000}", FullName = req.FullName.Trim(),
                    NationalId = string.IsNullOrEmpty(nid) ? null : nid, Phone = req.Phone, Address = req.Address,
                    EmployerName = Look(req.EmployerId, "employer"), AreaName = Look(req.AreaId, "area"), DeductionAccountNumber = req.DeductionAccountNumber,
                    ShopId = req.ShopId ?? s.ShopId, Review = s.Can("customers.approve") ? "Approved" : "Pending", CreatedAt = store.Now, CreatedBy = s.User.FullName,
                };
                store.Customers.Add(c);
                if (store.PostalAccounts.FirstOrDefault(p => p.Id == req.PostalAccountId && p.CompanyId == s.CompanyId) is { } pa) store.CustomerPostalAccount[c.Id] = pa.Id;
                store.CustomerEvents.Add(new CustomerEvent { CustomerId = c.Id, Label = "فتح الملف", At = store.Now, By = s.User.FullName });
                return Results.Ok(File(store, c));
            }
        }).Need("customers.edit");

        api.MapPost("payments", (RecordPaymentRequest req, Session s, Store store) =>
        {
            if (req.Amount <= 0) return Err.Bad("bad_amount", "المبلغ يجب أن يكون أكبر من صفر.");
            lock (store.Sync)
            {
                var c = Find(store, s, req.CustomerAccountId);
                var inv = store.Invoices.FirstOrDefault(i => i.CustomerId == c.Id && !i.Cancelled && (req.InvoiceId == null ? i.Installments.Any(x => x.Remaining > 0) : i.Id == req.InvoiceId));
                if (inv == null) return Err.NotFound("الفاتورة غير موجودة.");
                var left = inv.Installments.Sum(i => i.Remaining);
                if (req.Amount > left) return Err.Bad("too_much", $"المبلغ أكبر من المتبقي على الفاتورة ({left:0.##} دج).");
                var date = DateOnly.TryParse(req.Date, CultureInfo.InvariantCulture, out var d) ? d : store.Today;
                var rest = req.Amount;
                foreach (var ins in inv.Installments.Where(i => i.Remaining > 0).OrderBy(i => i.DueDate))
                {
                    var part = Math.Min(rest, ins.Remaining);
                    ins.Paid += part;
                    rest -= part;
                    store.InstallmentPayments[(inv.Id, ins.Seq)] = (date, req.Source);
                    if (rest <= 0) break;
                }
                store.Payments.Add(new Payment
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, CustomerId = c.Id, InvoiceId = inv.Id, Date = date, Amount = req.Amount,
                    Source = string.IsNullOrEmpty(req.Source) ? "Cash" : req.Source, By = s.User.FullName,
                    Reference = string.IsNullOrWhiteSpace(req.Reference) ? null : req.Reference.Trim(),
                });
                return Results.Ok(File(store, c));
            }
        }).Need("payments.create");

        api.MapGet("customers/{id:guid}/documents", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(Docs(store, Find(store, s, id)));
        });

        api.MapPost("customers/{id:guid}/documents", async (Guid id, Session s, Store store, HttpRequest http) =>
        {
            if (!http.HasFormContentType) return Err.Bad("no_file", "أرفق ملفاً.");
            var form = await http.ReadFormAsync();
            var kind = form["kind"].ToString();
            var file = form.Files["file"];
            if (file == null || file.Length == 0) return Err.Bad("no_file", "أرفق ملفاً.");
            if (!Store.DocRules.Any(r => r.Kinds.Contains(kind))) return Err.Bad("bad_kind", "نوع الوثيقة غير معروف.");
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            var ext = Path.GetExtension(file.FileName).ToLowerInvariant();
            lock (store.Sync)
            {
                var c = Find(store, s, id);
                store.CustomerDocs.Add(new CustomerDoc
                {
                    Id = Guid.NewGuid(), CustomerId = c.Id, Kind = kind, FileName = file.FileName, Content = ms.ToArray(), UploadedAt = store.Now, UploadedBy = s.User.FullName,
                    ContentType = ext switch { ".pdf" => "application/pdf", ".jpg" or ".jpeg" => "image/jpeg", ".png" => "image/png", ".webp" => "image/webp", _ => "application/octet-stream" },
                });
                store.DocsChangedAt[c.Id] = store.Now;
                return Results.Ok(Docs(store, c));
            }
        }).Need("customers.edit");

        api.MapGet("customers/{id:guid}/documents/{docId:guid}/file", (Guid id, Guid docId, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = Find(store, s, id);
                var d = store.CustomerDocs.FirstOrDefault(x => x.Id == docId && x.CustomerId == c.Id);
                if (d != null) return Results.File(d.Content, d.ContentType, d.FileName);
                // The statement files of the customer's orders are among the customer's documents too.
                return store.Orders.Where(o => o.CustomerId == c.Id).SelectMany(o => o.Statement).FirstOrDefault(f => f.Id == docId) is { } f
                    ? Results.File(f.Content, f.ContentType, f.FileName) : Err.NotFound("الوثيقة غير موجودة.");
            }
        });

        api.MapPost("customers/{id:guid}/documents/{docId:guid}/remove", (Guid id, Guid docId, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = Find(store, s, id);
                if (store.CustomerDocs.RemoveAll(x => x.Id == docId && x.CustomerId == c.Id) == 0) return Err.NotFound("الوثيقة غير موجودة.");
                store.DocsChangedAt[c.Id] = store.Now;
                return Results.Ok(Docs(store, c));
            }
        }).Need("customers.edit");

        api.MapPost("customers/{id:guid}/analyze", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = Find(store, s, id);
                if (!store.CustomerDocs.Any(d => d.CustomerId == c.Id)) return Err.Bad("no_docs", "لا وثائق لقراءتها.");
                store.Analyses[c.Id] = Analyze(store, c, s);
                return Results.Ok(Docs(store, c));
            }
        }).Need("customers.edit");

        api.MapPost("customers/{id:guid}/review", (Guid id, ReviewDecisionRequest req, Session s, Store store) =>
        {
            var review = req.Decision switch { "Approve" => "Approved", "NeedsInfo" => "NeedsInfo", "Reject" => "Rejected", _ => null };
            if (review == null) return Err.Bad("bad_decision", "قرار غير معروف.");
            if (review != "Approved" && string.IsNullOrWhiteSpace(req.Note)) return Err.Bad("note_required", "اكتب سبب القرار في الملاحظة.");
            lock (store.Sync)
            {
                var c = Find(store, s, id);
                c.Review = review;
                c.ReviewNote = string.IsNullOrWhiteSpace(req.Note) ? null : req.Note.Trim();
                store.Reviews[c.Id] = (s.User.FullName, store.Now);
                store.CustomerEvents.Add(new CustomerEvent { CustomerId = c.Id, Label = ReviewLabels[review], At = store.Now, Reason = c.ReviewNote, By = s.User.FullName });
                return Results.Ok(Docs(store, c));
            }
        }).Need("customers.approve");

        api.MapGet("customers/review", (string? status, Session s, Store store) =>
        {
            lock (store.Sync)
                return Results.Ok(store.Customers
                    .Where(c => c.CompanyId == s.CompanyId && (c.Review is "Pending" or "NeedsInfo" || status == "all" && (c.Review != "Approved" || store.Reviews.ContainsKey(c.Id))))
                    .OrderBy(c => c.Review is "Pending" or "NeedsInfo" ? 0 : 1).ThenBy(c => c.CreatedAt)
                    .Select(c =>
                    {
                        var b = Docs(store, c);
                        return new ReviewQueueItem
                        {
                            Id = c.Id, FullName = c.FullName, Review = c.Review, ReviewLabel = b.ReviewLabel, ReviewNote = c.ReviewNote, ShopName = store.Shop(c.ShopId)?.Name, CreatedBy = c.CreatedBy, CreatedAt = c.CreatedAt,
                            DocsDone = b.Requirements.Count(r => r.Done), DocsRequired = b.Requirements.Count, Analyzed = b.Analysis != null,
                            High = b.Analysis?.Indicators.Count(i => i.Level == "high") ?? 0, Medium = b.Analysis?.Indicators.Count(i => i.Level == "medium") ?? 0,
                        };
                    }).ToList());
        }).Need("customers.approve");

        api.MapGet("customers/review/count", (Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(store.Customers.Count(c => c.CompanyId == s.CompanyId && c.Review is "Pending" or "NeedsInfo"));
        }).Need("customers.approve");

        api.MapGet("customers/{id:guid}/deductions", (Guid id, int? year, Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(Deductions(store, Find(store, s, id), year ?? store.Today.Year));
        });

        return api;
    }
}
