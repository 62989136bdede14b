// Stand-in of the program's server: after-sale requests (discount, fee, write-off and its exit, reschedule, return),
// their approval by the financial manager, and their print page.
using System.Globalization;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class AfterSaleEndpoints
{
    static readonly Dictionary<string, string> Kinds = new()
    {
        ["Discount"] = "تخفيض", ["Fee"] = "أتعاب", ["WriteOff"] = "إعدام دين", ["WriteOffExit"] = "إلغاء الإعدام",
        ["Reschedule"] = "إعادة جدولة", ["Return"] = "مردود",
    };

    static string M(decimal v) => v.ToString("#,0.##", CultureInfo.InvariantCulture) + " دج";

    static string Effect(Store store, AfterSale a)
    {
        var inv = store.Invoice(a.InvoiceId ?? Guid.Empty);
        return a.Kind switch
        {
            "Discount" => $"يُخصم {M(a.Amount)} من آخر أقساط الفاتورة {inv?.No}.",
            "Fee" => $"يُضاف قسط بـ {M(a.Amount)} مستحق اليوم على الفاتورة {inv?.No}.",
            "WriteOff" => "يصنَّف العميل دَيناً معدوماً.",
            "WriteOffExit" => "يعود العميل للمتابعة العادية.",
            "Reschedule" => $"يوزَّع المتبقي {M(inv?.Installments.Sum(i => i.Remaining) ?? 0)} على {a.Months} أقساط.",
            _ => $"يعود الصنف إلى المخزن ويُنقص {M(a.Amount)} من آخر الأقساط.",
        };
    }

    static AfterSaleDto Dto(Store store, AfterSale a)
    {
        var c = store.Customer(a.CustomerId);
        var inv = store.Invoice(a.InvoiceId ?? Guid.Empty);
        return new AfterSaleDto
        {
            Id = a.Id, No = a.No, Kind = a.Kind, KindLabel = Kinds[a.Kind], Status = a.Status, CustomerAccountId = a.CustomerId,
            CustomerName = c?.FullName ?? "", AccountNo = c?.AccountNo, InvoiceNo = inv?.No, ItemName = inv?.Lines.FirstOrDefault(l => l.Id == a.LineId)?.ItemName,
            Amount = a.Amount, Months = a.Months, Reason = a.Reason, CreatedBy = a.CreatedBy, DecidedBy = a.DecidedBy,
            Effect = Effect(store, a), Result = a.Result,
        };
    }

    /// <summary>Takes an amount off the invoice's last unpaid instalments; answers what could not be taken.</summary>
    static decimal TakeFromLast(Invoice inv, decimal amount)
    {
        foreach (var ins in inv.Installments.Where(i => i.Remaining > 0).OrderByDescending(i => i.Seq))
        {
            var part = Math.Min(amount, ins.Remaining);
            ins.Amount -= part;
            amount -= part;
            if (amount <= 0) break;
        }
        return amount;
    }

    static string Apply(Store store, AfterSale a)
    {
        var inv = store.Invoice(a.InvoiceId ?? Guid.Empty);
        switch (a.Kind)
        {
            case "Discount":
                var left = TakeFromLast(inv!, a.Amount);
                return $"خُصم {M(a.Amount - left)} من آخر الأقساط.";
            case "Fee":
                inv!.Installments.Add(new Installment { Seq = inv.Installments.Max(i => i.Seq) + 1, DueDate = store.Today, Amount = a.Amount });
                return $"أضيف قسط {M(a.Amount)} مستحق اليوم.";
            case "WriteOff":
                store.BadDebts.Add(a.CustomerId);
                return "صُنّف العميل دَيناً معدوماً.";
            case "WriteOffExit":
                store.BadDebts.Remove(a.CustomerId);
                return "عاد العميل للمتابعة.";
            case "Reschedule":
                var rest = inv!.Installments.Sum(i => i.Remaining);
                var months = a.Months ?? 1;
                foreach (var i in inv.Installments) i.Amount = i.Paid;
                inv.Installments.RemoveAll(i => i.Amount == 0);
                var first = a.FirstDue ?? store.Today.AddMonths(1);
                var each = Math.Round(rest / months);
                var seq = inv.Installments.Count == 0 ? 0 : inv.Installments.Max(i => i.Seq);
                for (var n = 0; n < months; n++)
                    inv.Installments.Add(new Installment { Seq = ++seq, DueDate = first.AddMonths(n), Amount = n < months - 1 ? each : rest - each * (months - 1) });
                return $"وُزّع {M(rest)} على {months} أقساط من {first:dd/MM/yyyy}.";
            default:
                var line = inv!.Lines.First(l => l.Id == a.LineId);
                line.Returned = true;
                if (store.Item(line.ItemId) is { } item && store.Shop(inv.ShopId)?.WarehouseId is { } w)
                    item.Stock[w] = item.Stock.GetValueOrDefault(w) + line.Quantity;
                var refund = TakeFromLast(inv, a.Amount);
                return refund > 0 ? $"عاد الصنف للمخزن، ويُرد للعميل {M(refund)}." : $"عاد الصنف للمخزن ونقص {M(a.Amount)} من آخر الأقساط.";
        }
    }

    public static RouteGroupBuilder MapAfterSale(this RouteGroupBuilder api)
    {
        PrintPages.Kinds["aftersale"] = (store, s, id, _) =>
        {
            var a = store.AfterSales.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId);
            if (a == null) return null;
            var d = Dto(store, a);
            return $"<h1>طلب ما بعد البيع {PrintPages.H(d.No)}</h1>" + PrintPages.Table(new[] { "البند", "القيمة" }, new[]
            {
                new object?[] { "النوع", d.KindLabel }, new object?[] { "العميل", $"{d.CustomerName} ({d.AccountNo})" },
                new object?[] { "الفاتورة", d.InvoiceNo }, new object?[] { "الصنف", d.ItemName }, new object?[] { "المبلغ", M(d.Amount) },
                new object?[] { "السبب", d.Reason }, new object?[] { "الحالة", PrintPages.StatusWord(d.Status) }, new object?[] { "طلبه", d.CreatedBy },
                new object?[] { "قرّره", d.DecidedBy }, new object?[] { "النتيجة", d.Result ?? d.Effect },
            });
        };

        api.MapGet("aftersale", (string? status, Guid? customerId, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var mine = store.AfterSales.Where(a => a.CompanyId == s.CompanyId).ToList();
                var pending = mine.Where(a => a.Status == "Pending").ToList();
                return new AfterSalePage
                {
                    Items = mine.Where(a => (string.IsNullOrEmpty(status) || a.Status == status) && (customerId == null || a.CustomerId == customerId))
                        .OrderByDescending(a => a.CreatedAt).Select(a => Dto(store, a)).ToList(),
                    PendingCount = pending.Count, PendingTotal = pending.Sum(a => a.Amount),
                };
            }
        });

        api.MapPost("aftersale", (CreateAfterSaleRequest req, Session s, Store store) =>
        {
            if (!Kinds.ContainsKey(req.Kind)) return Err.Bad("bad_kind", "نوع الطلب غير معروف.");
            if (string.IsNullOrWhiteSpace(req.Reason)) return Err.Bad("reason_required", "اذكر سبب الطلب.");
            lock (store.Sync)
            {
                var c = store.Customers.FirstOrDefault(x => x.Id == req.CustomerAccountId && x.CompanyId == s.CompanyId);
                if (c == null) return Err.NotFound("العميل غير موجود.");
                var inv = store.Invoices.FirstOrDefault(i => i.Id == req.InvoiceId && i.CustomerId == c.Id && !i.Cancelled);
                if (req.Kind is "Discount" or "Fee" or "Reschedule" or "Return" && inv == null) return Err.Bad("invoice_required", "اختر الفاتورة.");
                var line = inv?.Lines.FirstOrDefault(l => l.Id == req.InvoiceLineId && !l.Returned);
                if (req.Kind == "Return" && line == null) return Err.Bad("line_required", "اختر الصنف المردود.");
                var amount = req.Kind == "Return" ? req.Amount ?? line!.UnitPrice * line.Quantity
                    : req.Kind == "Reschedule" ? inv!.Installments.Sum(i => i.Remaining)
                    : req.Kind is "Discount" or "Fee" ? req.Amount ?? 0
                    : store.Invoices.Where(i => i.CustomerId == c.Id && !i.Cancelled).SelectMany(i => i.Installments).Sum(i => i.Remaining);
                if (req.Kind is "Discount" or "Fee" && amount <= 0) return Err.Bad("bad_amount", "أدخل مبلغاً أكبر من صفر.");
                if (req.Kind == "Discount" && amount > inv!.Installments.Sum(i => i.Remaining)) return Err.Bad("too_much", "التخفيض أكبر من المتبقي على الفاتورة.");
                if (req.Kind == "Reschedule" && req.Months is not > 0) return Err.Bad("bad_months", "أدخل عدد الأقساط.");
                var a = new AfterSale
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, No = $"AS-{store.Next("aftersale." + s.CompanyId):D4}", Kind = req.Kind, CustomerId = c.Id,
                    InvoiceId = inv?.Id, LineId = line?.Id, Amount = amount, Months = req.Kind == "Reschedule" ? req.Months : null,
                    FirstDue = DateOnly.TryParse(req.FirstDue, CultureInfo.InvariantCulture, out var fd) ? fd : null,
                    Reason = req.Reason.Trim(), CreatedBy = s.User.FullName, CreatedAt = store.Now,
                };
                store.AfterSales.Add(a);
                return Results.Ok(Dto(store, a));
            }
        }).Need("aftersale.request");

        api.MapPost("aftersale/{id:guid}/{decision}", (Guid id, string decision, Session s, Store store) =>
        {
            if (decision is not ("approve" or "reject")) return Err.NotFound();
            lock (store.Sync)
            {
                var a = store.AfterSales.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId);
                if (a == null) return Err.NotFound("الطلب غير موجود.");
                if (a.Status != "Pending") return Err.Of(409, "decided", "قُرّر هذا الطلب من قبل.");
                a.Result = decision == "approve" ? Apply(store, a) : null;
                a.Status = decision == "approve" ? "Approved" : "Rejected";
                a.DecidedBy = s.User.FullName;
                store.CustomerEvents.Add(new CustomerEvent
                { CustomerId = a.CustomerId, Label = $"{Kinds[a.Kind]} {a.No}: " + (a.Status == "Approved" ? "معتمد" : "مرفوض"), At = store.Now, Reason = a.Reason, By = s.User.FullName });
                return Results.Ok(Dto(store, a));
            }
        }).Need("vouchers.approve");

        return api;
    }
}
