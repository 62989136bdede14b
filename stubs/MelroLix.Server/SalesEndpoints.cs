// Stand-in of the program's server: items for a sale, orders (preview, drafts, statement files, submit), their
// approval into invoices, agreements with their cheques, and the sale settings.
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class SalesEndpoints
{
    static bool Visible(Session s, Order o) => o.CompanyId == s.CompanyId
        && (s.Can("scope.all_shops") || s.ShopId == null || o.ShopId == s.ShopId)
        && (o.Status != "Draft" || o.CreatedById == s.User.Id);

    static Order Find(Store st, Session s, Guid id) =>
        st.Orders.FirstOrDefault(o => o.Id == id && Visible(s, o)) ?? throw new ApiProblem(404, "not_found", "الطلب غير موجود.");

    static Order Draft(Store st, Session s, Guid id) =>
        Find(st, s, id) is { Status: "Draft" } o ? o : throw new ApiProblem(409, "not_draft", "أُرسل هذا الطلب ولم يعد مسودة.");

    public static RouteGroupBuilder MapSales(this RouteGroupBuilder api)
    {
        Approvals.Sources["order"] = (st, s) => !s.Can("orders.approve") ? [] :
            st.Orders.Where(o => o.CompanyId == s.CompanyId && o.Status == "Pending").Select(o => new ApprovalItem
            {
                Kind = "order", Id = o.Id, Title = "طلب بيع " + o.No + " · " + st.Customer(o.CustomerId)?.FullName, Subtitle = o.CreatedBy,
                Amount = o.Total, ShopName = st.Shop(o.ShopId)?.Name, CreatedAt = o.CreatedAt,
                ProposedDiscount = o.ProposedDiscount > 0 ? o.ProposedDiscount : null,
            });

        api.MapGet("items", (Guid? shopId, int? months, string? q, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var warehouse = st.Shop(shopId)?.WarehouseId;
                return st.Items.Where(i => i.CompanyId == s.CompanyId)
                    .Where(i => shopId == null || warehouse != null && i.Stock.GetValueOrDefault(warehouse.Value) > 0)
                    .Where(i => months == null || (months == 0 ? i.CashPrice > 0 : i.Prices.Any(p => p.Months == months)))
                    .Where(i => string.IsNullOrWhiteSpace(q) || i.Name.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase) || i.Code.Contains(q.Trim(), StringComparison.OrdinalIgnoreCase))
                    .OrderBy(i => i.Name, StringComparer.Ordinal)
                    .Select(i => new ItemDto { Id = i.Id, Code = i.Code, Name = i.Name, Category = i.Category, TracksSerial = i.TracksSerial, CashPrice = i.CashPrice, Prices = i.Prices.ToList() })
                    .ToList();
            }
        });

        api.MapGet("orders", (string? status, Session s, Store st) =>
        {
            lock (st.Sync)
                return st.Orders.Where(o => Visible(s, o) && (string.IsNullOrEmpty(status) || o.Status == status))
                    .OrderByDescending(o => o.CreatedAt).Select(o => Sales.Dto(st, o)).ToList();
        });

        api.MapGet("orders/{id:guid}", (Guid id, Session s, Store st) =>
        {
            lock (st.Sync) return Sales.Dto(st, Find(st, s, id));
        });

        api.MapGet("orders/last-sale", (Guid customerId, Session s, Store st) =>
        {
            lock (st.Sync)
                return Sales.LastSale(st, customerId, s.CompanyId) is { } last ? Results.Ok(last) : Results.NoContent();
        });

        api.MapPost("orders/preview", (CreateOrderRequest r, Session s, Store st) =>
        {
            lock (st.Sync) return Sales.Figures(st, Sales.Build(st, s, r));
        }).Need("orders.create");

        api.MapPost("orders", (CreateOrderRequest r, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var o = Sales.Build(st, s, r);
                if (st.Customer(o.CustomerId)?.CompanyId != s.CompanyId) throw new ApiProblem(400, "bad_customer", "اختر العميل.");
                o.Status = r.Draft ? "Draft" : "Pending";
                if (!r.Draft) Sales.CheckSend(st, o);
                o.No = $"BC{st.Today.Year}-{st.Next("order"):D4}";
                st.Orders.Add(o);
                return Sales.Dto(st, o);
            }
        }).Need("orders.create");

        api.MapPut("orders/{id:guid}", (Guid id, CreateOrderRequest r, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var old = Draft(st, s, id);
                var o = Sales.Build(st, s, r);
                o.Id = old.Id; o.No = old.No; o.Status = old.Status; o.CreatedAt = old.CreatedAt;
                o.CreatedById = old.CreatedById; o.CreatedBy = old.CreatedBy; o.Statement = old.Statement;
                o.CustomerId = old.CustomerId;
                st.Orders[st.Orders.IndexOf(old)] = o;
                return Sales.Dto(st, o);
            }
        }).Need("orders.create");

        api.MapPost("orders/{id:guid}/submit", (Guid id, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var o = Draft(st, s, id);
                Sales.CheckSend(st, o);
                o.Status = "Pending";
                return Sales.Dto(st, o);
            }
        }).Need("orders.create");

        api.MapPost("orders/{id:guid}/delete", (Guid id, Session s, Store st) =>
        {
            lock (st.Sync) st.Orders.Remove(Draft(st, s, id));
            return Results.NoContent();
        }).Need("orders.create");

        api.MapPost("orders/{id:guid}/statement", async (Guid id, HttpRequest req, Session s, Store st) =>
        {
            Guid customer;
            lock (st.Sync) customer = Draft(st, s, id).CustomerId;
            var file = await Sales.ReadFileAsync(req, s, "PostalStatement", customer);
            lock (st.Sync)
            {
                var o = Draft(st, s, id);
                o.Statement.Add(file);
                return Sales.Dto(st, o);
            }
        }).Need("orders.create");

        api.MapPost("orders/{id:guid}/statement/{docId:guid}/remove", (Guid id, Guid docId, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var o = Draft(st, s, id);
                if (o.Statement.RemoveAll(f => f.Id == docId) == 0) throw new ApiProblem(404, "not_found", "الملف غير موجود.");
                return Sales.Dto(st, o);
            }
        }).Need("orders.create");

        api.MapPost("approvals/order/{id:guid}/approve", (Guid id, DecisionRequest r, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var o = Find(st, s, id);
                Sales.Approve(st, s, o, r.AcceptDiscount);
                o.DecisionNote = r.Note;
                return Sales.Dto(st, o);
            }
        }).Need("orders.approve");

        api.MapPost("approvals/order/{id:guid}/reject", (Guid id, DecisionRequest r, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var o = Find(st, s, id);
                if (o.Status != "Pending") throw new ApiProblem(409, "not_pending", "الطلب ليس بانتظار الاعتماد.");
                o.Status = "Rejected";
                o.DecidedBy = s.User.FullName;
                o.DecisionNote = r.Note;
                return Sales.Dto(st, o);
            }
        }).Need("orders.approve");

        // ---------------------------------------------------------------- agreements

        api.MapGet("agreements", (Session s, Store st) =>
        {
            lock (st.Sync)
                return st.Agreements.Where(a => a.CompanyId == s.CompanyId).OrderBy(a => a.Name, StringComparer.Ordinal).Select(a => Sales.Dto(st, a)).ToList();
        });

        api.MapPost("agreements", (SaveAgreementRequest r, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var a = new Agreement { Id = Guid.NewGuid(), CompanyId = s.CompanyId };
                Fill(st, s, a, r);
                st.Agreements.Add(a);
                return Results.Ok(a.Id);
            }
        }).Need("settings.manage");

        api.MapPut("agreements/{id:guid}", (Guid id, SaveAgreementRequest r, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                var a = st.Agreements.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId) ?? throw new ApiProblem(404, "not_found", "الاتفاقية غير موجودة.");
                Fill(st, s, a, r);
                return Results.NoContent();
            }
        }).Need("settings.manage");

        api.MapPost("agreements/cheques/preview", (ChequePreviewRequest r, Session s, Store st) =>
        {
            lock (st.Sync) return Sales.Allocate(st, s, r.AgreementId, r.FromMonth, r.ToMonth, r.Amount, r.Excluded).Preview;
        }).Need("payments.create");

        api.MapPost("agreements/cheques", (SaveChequeRequest r, Session s, Store st) =>
        {
            lock (st.Sync)
            {
                if (string.IsNullOrWhiteSpace(r.ChequeNo)) throw new ApiProblem(400, "cheque_no", "اكتب رقم الشيك.");
                if (!DateOnly.TryParseExact(r.ChequeDate, "yyyy-MM-dd", out _)) throw new ApiProblem(400, "cheque_date", "تاريخ الشيك غير صحيح.");
                if (st.AgreementCheques.Any(c => c.AgreementId == r.AgreementId && c.ChequeNo == r.ChequeNo.Trim()))
                    throw new ApiProblem(409, "duplicate_cheque", "سُجّل شيك بهذا الرقم لهذه الاتفاقية من قبل.");
                var (preview, shares) = Sales.Allocate(st, s, r.AgreementId, r.FromMonth, r.ToMonth, r.Amount, r.Excluded);
                Sales.Pay(st, s, shares, r.ChequeDate);
                var cheque = new AgreementCheque
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, AgreementId = r.AgreementId, ChequeNo = r.ChequeNo.Trim(), ChequeDate = r.ChequeDate,
                    Bank = r.Bank, FromMonth = r.FromMonth, ToMonth = string.IsNullOrEmpty(r.ToMonth) ? r.FromMonth : r.ToMonth, Amount = r.Amount,
                    Note = r.Note, Customers = preview.Lines.Count(l => l.Included && l.Allocated > 0), CreatedBy = s.User.FullName,
                };
                st.AgreementCheques.Add(cheque);
                return Sales.Dto(st, cheque);
            }
        }).Need("payments.create");

        api.MapPost("agreements/cheques/{id:guid}/image", async (Guid id, HttpRequest req, Session s, Store st) =>
        {
            var file = await Sales.ReadFileAsync(req, s, "Cheque", Guid.Empty);
            lock (st.Sync)
            {
                var c = st.AgreementCheques.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId) ?? throw new ApiProblem(404, "not_found", "الشيك غير موجود.");
                c.Image = file;
                return Sales.Dto(st, c);
            }
        }).Need("payments.create");

        api.MapGet("agreements/cheques/{id:guid}/image", (Guid id, Session s, Store st) =>
        {
            lock (st.Sync)
                return st.AgreementCheques.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId)?.Image is { } f
                    ? Results.File(f.Content, f.ContentType, f.FileName) : Err.NotFound("لا صورة لهذا الشيك.");
        });

        api.MapPut("settings/sale", (SaveSaleSettingsRequest r, Session s, Store st) =>
        {
            if (r.Durations.Count == 0 || r.Durations.Any(m => m is < 1 or > 60)) throw new ApiProblem(400, "durations", "اختر مدة تقسيط واحدة على الأقل.");
            if (r.DiscountPct is < 0 or > 100) throw new ApiProblem(400, "discount", "نسبة التخفيض بين 0 و100.");
            if (r.RecentSaleMonths is < 0 or > 36) throw new ApiProblem(400, "recent", "مدة التنبيه بين 0 و36 شهراً.");
            if (r.DeductionDay is < 1 or > 31) throw new ApiProblem(400, "day", "يوم الاقتطاع بين 1 و31.");
            lock (st.Sync)
                return st.SaleSettings[s.CompanyId] = new SaleSettingsDto
                {
                    Durations = r.Durations.Distinct().Order().ToList(), DiscountPct = r.DiscountPct, RecentSaleMonths = r.RecentSaleMonths, DeductionDay = r.DeductionDay,
                };
        }).Need("settings.manage");

        return api;
    }

    static void Fill(Store st, Session s, Agreement a, SaveAgreementRequest r)
    {
        if (string.IsNullOrWhiteSpace(r.Name)) throw new ApiProblem(400, "name", "اكتب اسم الاتفاقية.");
        if (r.ShopIds.Count == 0 || r.ShopIds.Any(id => st.Shop(id)?.CompanyId != s.CompanyId))
            throw new ApiProblem(400, "shops", "اختر المحلات التي تُتاح فيها الاتفاقية.");
        a.Name = r.Name.Trim();
        a.Payer = r.Payer.Trim();
        a.Notes = r.Notes;
        a.IsActive = r.IsActive;
        a.ShopIds = r.ShopIds.Distinct().ToList();
    }
}
