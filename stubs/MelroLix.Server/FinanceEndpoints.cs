// Stand-in of the program's server: cash boxes, vouchers, the journal and its periods (api/finance/...), and the
// customer and supplier pickers of the voucher form.
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class FinanceEndpoints
{
    public static RouteGroupBuilder MapFinance(this RouteGroupBuilder api)
    {
        api.MapGet("finance/boxes", (Session s, Store store) =>
        {
            lock (store.Sync) return Results.Ok(Summary(store, s));
        }).Need("vouchers.manage");

        api.MapGet("finance/vouchers", (Session s, Store store, string? kind, string? status, string? q, Guid? boxId, int? page, int? pageSize) =>
        {
            lock (store.Sync)
            {
                var list = store.Vouchers.Where(v => v.CompanyId == s.CompanyId
                        && (string.IsNullOrEmpty(kind) || v.Kind == kind) && (string.IsNullOrEmpty(status) || v.Status == status)
                        && (boxId == null || (v.CashBoxId == boxId || v.ToCashBoxId == boxId) && v.Status is "Approved" or "Pending"))
                    .Select(v => Dto(store, v)).ToList();
                if (!string.IsNullOrWhiteSpace(q))
                    list = list.Where(v => new[] { v.No, v.Category, v.Description, v.Party, v.CustomerName, v.CashBoxName }
                        .Any(x => x?.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) == true)).ToList();
                var size = pageSize is > 0 ? pageSize.Value : 40;
                return Results.Ok(new PagedResult<VoucherDto>
                {
                    Total = list.Count,
                    Items = list.OrderByDescending(v => store.Vouchers.First(x => x.Id == v.Id).At)
                        .Skip((Math.Max(page ?? 1, 1) - 1) * size).Take(size).ToList(),
                });
            }
        }).Need("vouchers.manage");

        api.MapPost("finance/vouchers", (CreateVoucherRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var box = store.Box(req.CashBoxId);
                if (box == null || box.CompanyId != s.CompanyId) return Err.Bad("no_box", "اختر الصندوق.");
                if (req.Kind is not ("Receipt" or "Payment" or "Transfer")) return Err.Bad("bad_kind", "نوع السند غير معروف.");
                if (req.Amount <= 0) return Err.Bad("bad_amount", "أدخل المبلغ.");
                if (!Store.VoucherCategories.ContainsKey(req.Kind + ":" + req.Category)) return Err.Bad("bad_category", "اختر الفئة.");
                var to = store.Box(req.ToCashBoxId);
                if (req.Kind == "Transfer" && (to == null || to.CompanyId != s.CompanyId || to.Id == box.Id))
                    return Err.Bad("no_box", "اختر الصندوق الذي يصله التحويل.");
                var customer = req.CustomerAccountId is Guid cid ? store.Customer(cid) : null;
                if (req.CustomerAccountId != null && customer?.CompanyId != s.CompanyId) return Err.NotFound("العميل غير موجود.");
                var supplier = req.SupplierId is Guid sid ? store.Supplier(sid) : null;
                if (req.SupplierId != null && supplier?.CompanyId != s.CompanyId) return Err.NotFound("المورد غير موجود.");
                if (req.Category is "تحصيل قسط" or "إرجاع سحب زائد" && customer == null) return Err.Bad("no_customer", "اختر العميل.");
                if (store.IsLocked(s.CompanyId, store.Today))
                    return Err.Of(409, "period_locked", "الشهر الحالي مقفل: لا يُسجَّل فيه سند قبل إعادة فتحه.");
                var v = new Voucher
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, No = store.NextVoucherNo(req.Kind), Kind = req.Kind, Status = "Pending",
                    CashBoxId = box.Id, ToCashBoxId = req.Kind == "Transfer" ? to!.Id : null, Amount = req.Amount,
                    Rate = req.Rate is > 0 ? req.Rate.Value : box.Rate, ToAmount = req.Kind == "Transfer" ? req.ToAmount : null,
                    Category = req.Category, Method = req.Method is "Cheque" or "Transfer" ? req.Method : "Cash",
                    ChequeNo = req.Method == "Cheque" ? req.ChequeNo : null, CustomerId = customer?.Id, SupplierId = supplier?.Id,
                    Party = req.Party ?? supplier?.Name, Description = req.Description, Date = store.Today, At = store.Now,
                    CreatedBy = s.User.FullName,
                };
                store.Vouchers.Add(v);
                // A supplier's payment shows on its statement as waiting until it is approved.
                if (v.Kind == "Payment" && supplier != null)
                    store.SupplierMoves.Add(new SupplierLedgerMove
                    {
                        SupplierId = supplier.Id, Date = v.Date, Kind = "Payment", Status = "Pending", No = v.No, DocId = v.Id,
                        Amount = v.AmountDzd, Seq = store.SupplierMoves.Count,
                    });
                // A receipt is money in hand: recorded at once. Payments and transfers wait for the finance manager.
                if (v.Kind == "Receipt") Approve(store, v, s.User.FullName);
                return Results.Ok(Dto(store, v));
            }
        }).Need("vouchers.manage");

        api.MapPost("finance/vouchers/{id:guid}/{decision}", (Guid id, string decision, DecisionRequest? req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var v = store.Vouchers.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId);
                if (v == null) return Err.NotFound("السند غير موجود.");
                switch (decision)
                {
                    case "approve" or "reject" when v.Status != "Pending":
                        return Err.Of(409, "not_pending", "هذا السند ليس بانتظار الاعتماد.");
                    case "approve":
                        if (v.Kind != "Receipt" && store.BoxBalance(store.Box(v.CashBoxId)!) < v.Amount)
                            return Err.Of(409, "no_funds", "رصيد الصندوق لا يكفي لهذا السند.");
                        Approve(store, v, s.User.FullName);
                        break;
                    case "reject":
                        v.Status = "Rejected"; v.Note = req?.Note;
                        store.SupplierMoves.RemoveAll(m => m.DocId == v.Id);
                        break;
                    case "cancel":
                        if (v.Status != "Approved") return Err.Of(409, "not_approved", "لا يُلغى إلا سند معتمد.");
                        if (string.IsNullOrWhiteSpace(req?.Note)) return Err.Bad("no_reason", "اكتب سبب الإلغاء.");
                        store.PostVoucher(v, s.User.FullName, reverse: true);
                        foreach (var e in store.Journal.Where(e => e.VoucherId == v.Id && !e.Description.StartsWith("إلغاء"))) e.Status = "Cancelled";
                        store.Unallocate(v);
                        if (v.Kind == "Payment" && store.Supplier(v.SupplierId ?? Guid.Empty) is { } sup) sup.Balance += v.AmountDzd;
                        store.SupplierMoves.RemoveAll(m => m.DocId == v.Id);
                        v.Status = "Cancelled"; v.Note = req.Note;
                        break;
                    default:
                        return Err.NotFound();
                }
                return Results.Ok(Dto(store, v));
            }
        }).Need("vouchers.approve");

        api.MapGet("finance/journal", (Session s, Store store, string? month, string? source, int? page) =>
        {
            lock (store.Sync)
            {
                var m = string.IsNullOrEmpty(month) ? store.Today.ToString("yyyy-MM") : month;
                var inMonth = store.Journal.Where(e => e.CompanyId == s.CompanyId && e.Date.ToString("yyyy-MM") == m).ToList();
                var shown = inMonth.Where(e => string.IsNullOrEmpty(source) || e.Source == source)
                    .OrderByDescending(e => e.Date).ThenByDescending(e => e.No).ToList();
                var names = Accounts(store, s.CompanyId).ToDictionary(a => a.Code, a => a.Name);
                return Results.Ok(new JournalPage
                {
                    Total = shown.Count,
                    Entries = shown.Skip((Math.Max(page ?? 1, 1) - 1) * 30).Take(30).Select(e => new JournalEntryDto
                    {
                        No = e.No, Date = e.Date.ToString("yyyy-MM-dd"), Description = e.Description, CreatedBy = e.CreatedBy, Status = e.Status,
                        SourceLabel = e.Source switch { "voucher" => "سند", "deduction" => "اقتطاع", _ => "يدوي" },
                        Total = e.Lines.Sum(l => l.Debit),
                        Lines = e.Lines.Select(l => new JournalLineDto { AccountCode = l.Code, AccountName = names.GetValueOrDefault(l.Code, ""), Debit = l.Debit, Credit = l.Credit }).ToList(),
                    }).ToList(),
                    Trial = inMonth.SelectMany(e => e.Lines).GroupBy(l => l.Code).OrderBy(g => g.Key).Select(g => new TrialRow
                    {
                        Code = g.Key, Name = names.GetValueOrDefault(g.Key, ""), Debit = g.Sum(l => l.Debit), Credit = g.Sum(l => l.Credit),
                    }).ToList(),
                    Accounts = Accounts(store, s.CompanyId),
                    Periods = Enumerable.Range(0, 6).Select(i => store.Today.AddMonths(-5 + i).ToString("yyyy-MM")).Select(pm =>
                    {
                        var p = store.Periods.FirstOrDefault(x => x.CompanyId == s.CompanyId && x.Month == pm);
                        return new PeriodDto { Month = pm, Locked = p?.Locked == true, By = p?.By ?? "", Reason = p?.Reason,
                            Entries = store.Journal.Count(e => e.CompanyId == s.CompanyId && e.Date.ToString("yyyy-MM") == pm) };
                    }).ToList(),
                });
            }
        }).Need("journals.manage");

        api.MapPost("finance/journal", (CreateJournalRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var codes = Accounts(store, s.CompanyId).Select(a => a.Code).ToHashSet();
                if (string.IsNullOrWhiteSpace(req.Description)) return Err.Bad("no_description", "اكتب بيان القيد.");
                if (req.Lines.Count < 2 || req.Lines.Any(l => !codes.Contains(l.AccountCode) || l.Debit < 0 || l.Credit < 0 || (l.Debit > 0) == (l.Credit > 0)))
                    return Err.Bad("bad_lines", "لكل سطر حساب ومبلغ واحد: مدين أو دائن.");
                var diff = req.Lines.Sum(l => l.Debit) - req.Lines.Sum(l => l.Credit);
                if (diff != 0) return Err.Bad("unbalanced", $"القيد غير متوازن: الفرق {Math.Abs(diff):#,0.00} DA.");
                var e = store.PostEntry(s.CompanyId, store.Today, "manual", req.Description.Trim(), s.User.FullName, null,
                    req.Lines.Select(l => (l.AccountCode, l.Debit, l.Credit)).ToArray());
                return Results.Ok(new { e.No });
            }
        }).Need("journals.manage");

        api.MapPost("finance/periods", (PeriodRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (!DateOnly.TryParseExact(req.Month + "-01", "yyyy-MM-dd", out _)) return Err.Bad("bad_month", "الشهر غير صالح.");
                if (!req.Lock && string.IsNullOrWhiteSpace(req.Reason)) return Err.Bad("no_reason", "اكتب سبب إعادة فتح الشهر.");
                var p = store.Periods.FirstOrDefault(x => x.CompanyId == s.CompanyId && x.Month == req.Month);
                if (p == null) store.Periods.Add(p = new Period { CompanyId = s.CompanyId, Month = req.Month });
                p.Locked = req.Lock;
                p.By = s.User.FullName;
                if (!string.IsNullOrWhiteSpace(req.Reason)) p.Reason = req.Reason.Trim();
                return Results.Ok(new PeriodDto { Month = p.Month, Locked = p.Locked, By = p.By, Reason = p.Reason,
                    Entries = store.Journal.Count(e => e.CompanyId == s.CompanyId && e.Date.ToString("yyyy-MM") == p.Month) });
            }
        }).Need("periods.close");

        PrintPages.Kinds["voucher"] = (store, s, id, _) =>
        {
            var v = store.Vouchers.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId);
            if (v == null) return null;
            var d = Dto(store, v);
            return $"<h2>{PrintPages.H(d.KindLabel)} رقم {PrintPages.H(d.No)}</h2>" + PrintPages.Table(new[] { "البيان", "القيمة" }, new object?[][]
            {
                new object?[] { "التاريخ", d.Date }, new object?[] { "الحالة", PrintPages.StatusWord(d.Status) }, new object?[] { "الصندوق", d.CashBoxName + (d.ToCashBoxName is { } t ? " ← " + t : "") },
                new object?[] { "الفئة", d.Category }, new object?[] { "الطرف", d.CustomerName ?? d.Party }, new object?[] { "المبلغ", $"{d.Amount:#,0.00} {d.Currency}" },
                new object?[] { "الطريقة", d.MethodLabel + (d.ChequeNo is { } c ? " " + c : "") }, new object?[] { "الوصف", d.Description }, new object?[] { "حرّره", d.CreatedBy },
            });
        };
        return api;
    }

    /// <summary>Minimal customer search and supplier list for the voucher form's pickers.</summary>
    private static void Approve(Store store, Voucher v, string by)
    {
        store.PostVoucher(v, by, reverse: false);
        v.Status = "Approved";
        if (v.Kind == "Receipt" && v.CustomerId != null && v.Category == "تحصيل قسط") store.Allocate(v, by);
        if (v.Kind == "Payment" && store.Supplier(v.SupplierId ?? Guid.Empty) is { } sup) sup.Balance -= v.AmountDzd;
        if (store.SupplierMoves.FirstOrDefault(m => m.DocId == v.Id) is { } move) { move.Status = "Approved"; move.Debit = v.AmountDzd; }
    }

    private static List<LedgerAccountDto> Accounts(Store store, Guid company) =>
        store.CashBoxes.Where(b => b.CompanyId == company).Select(b => new LedgerAccountDto { Code = b.Code, Name = b.Name })
            .Concat(Store.LedgerNames.Select(kv => new LedgerAccountDto { Code = kv.Key, Name = kv.Value }))
            .OrderBy(a => a.Code).ToList();

    private static CashSummary Summary(Store store, Session s)
    {
        var today = store.Today;
        var month = today.ToString("yyyy-MM");
        var vouchers = store.Vouchers.Where(v => v.CompanyId == s.CompanyId).ToList();
        var boxes = store.CashBoxes.Where(b => b.CompanyId == s.CompanyId).Select(b =>
        {
            var balance = vouchers.Sum(v => Store.Effect(v, b.Id));
            var todays = vouchers.Where(v => v.Date == today).Select(v => Store.Effect(v, b.Id)).ToList();
            return new CashBoxDto
            {
                Id = b.Id, Name = b.Name, Kind = b.Kind, KindLabel = Store.BoxKindLabel(b.Kind), Currency = b.Currency, AccountNo = b.AccountNo,
                ShopName = store.Shop(b.ShopId)?.Name, Balance = balance, BalanceDzd = Math.Round(balance * b.Rate, 2),
                InToday = todays.Where(x => x > 0).Sum(), OutToday = -todays.Where(x => x < 0).Sum(),
                PendingCount = vouchers.Count(v => v.Status == "Pending" && (v.CashBoxId == b.Id || v.ToCashBoxId == b.Id)),
            };
        }).ToList();
        var approvedThisMonth = vouchers.Where(v => v.Status == "Approved" && v.Date.ToString("yyyy-MM") == month).ToList();
        var pending = vouchers.Where(v => v.Status == "Pending").ToList();
        return new CashSummary
        {
            Boxes = boxes,
            Categories = Store.VoucherCategories.Keys.ToList(),
            PendingApproval = pending.Count,
            PendingAmount = pending.Sum(v => v.AmountDzd),
            TotalDzd = boxes.Sum(b => b.BalanceDzd),
            ReceiptsMonth = approvedThisMonth.Where(v => v.Kind == "Receipt").Sum(v => v.AmountDzd),
            PaymentsMonth = approvedThisMonth.Where(v => v.Kind == "Payment").Sum(v => v.AmountDzd),
        };
    }

    private static VoucherDto Dto(Store store, Voucher v)
    {
        var box = store.Box(v.CashBoxId)!;
        return new VoucherDto
        {
            Id = v.Id, No = v.No, Kind = v.Kind, KindLabel = Store.KindLabel(v.Kind), Status = v.Status, Currency = box.Currency,
            Amount = v.Amount, AmountDzd = v.AmountDzd, Rate = v.Rate, ToAmount = v.ToAmount, Category = v.Category, Description = v.Description,
            Date = v.Date.ToString("yyyy-MM-dd"), MethodLabel = Store.MethodLabel(v.Method), ChequeNo = v.ChequeNo, CreatedBy = v.CreatedBy,
            CashBoxId = v.CashBoxId, CashBoxName = box.Name, ToCashBoxName = store.Box(v.ToCashBoxId)?.Name,
            CustomerAccountId = v.CustomerId, CustomerName = store.Customer(v.CustomerId ?? Guid.Empty)?.FullName, Party = v.Party,
        };
    }
}
