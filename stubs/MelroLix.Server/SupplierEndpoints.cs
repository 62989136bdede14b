// Stand-in of the program's server: suppliers (list with search and filters, the statement page by page, create, edit).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class SupplierEndpoints
{
    public static RouteGroupBuilder MapSuppliers(this RouteGroupBuilder api)
    {
        api.MapGet("suppliers", (Session s, Store store, string? q, string? filter) =>
        {
            lock (store.Sync)
            {
                var t = (q ?? "").Trim();
                return store.Suppliers.Where(x => x.CompanyId == s.CompanyId)
                    .Where(x => t.Length == 0 || new[] { x.Name, x.Code, x.Phone, x.Rc, x.Nif }.Any(v => v != null && v.Contains(t, StringComparison.OrdinalIgnoreCase)))
                    .Select(store.SupplierDto)
                    .Where(x => filter switch { "owed" => x.Balance > 0, "year" => x.PurchasedYear > 0, _ => true })
                    .OrderBy(x => x.Name).ToList();
            }
        });

        api.MapGet("suppliers/{id:guid}", (Guid id, Session s, Store store, int? page, int? size, string? kind) =>
        {
            lock (store.Sync)
                return store.Supplier(id) is { } sup && sup.CompanyId == s.CompanyId
                    ? Results.Ok(File(store, sup, Math.Max(1, page ?? 1), size is > 0 ? size.Value : 20, kind))
                    : Err.NotFound("المورد غير موجود.");
        });

        api.MapPost("suppliers", (SaveSupplierRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (string.IsNullOrWhiteSpace(req.Name)) return Err.Bad("no_name", "اكتب اسم المورد.");
                var sup = new Supplier { Id = Guid.NewGuid(), CompanyId = s.CompanyId, Code = $"F{store.Suppliers.Count(x => x.CompanyId == s.CompanyId) + 1:D2}" };
                Fill(sup, req);
                store.Suppliers.Add(sup);
                if (req.OpeningBalance != 0)
                {
                    store.SupplierMoves.Add(new SupplierLedgerMove { SupplierId = sup.Id, Date = store.Today, Kind = "Opening", No = "رصيد سابق", Credit = req.OpeningBalance, Seq = store.SupplierMoves.Count });
                    sup.Balance = req.OpeningBalance;
                }
                return Results.Ok(File(store, sup, 1, 20, null));
            }
        }).Need("purchases.manage");

        api.MapPut("suppliers/{id:guid}", (Guid id, SaveSupplierRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (store.Supplier(id) is not { } sup || sup.CompanyId != s.CompanyId) return Err.NotFound("المورد غير موجود.");
                if (string.IsNullOrWhiteSpace(req.Name)) return Err.Bad("no_name", "اكتب اسم المورد.");
                Fill(sup, req);
                return Results.Ok(File(store, sup, 1, 20, null));
            }
        }).Need("purchases.manage");
        return api;
    }

    private static void Fill(Supplier sup, SaveSupplierRequest req)
    {
        static string? Opt(string v) => string.IsNullOrWhiteSpace(v) ? null : v.Trim();
        sup.Name = req.Name.Trim(); sup.Phone = Opt(req.Phone); sup.Address = Opt(req.Address);
        sup.Rc = Opt(req.Rc); sup.Nif = Opt(req.Nif); sup.Category = Opt(req.Category);
    }

    /// <summary>The statement newest first, each move with the balance after it; kind (Purchase, Return, Payment) keeps one kind.</summary>
    internal static SupplierFile File(Store store, Supplier sup, int page, int size, string? kind)
    {
        var all = store.SupplierMoves.Where(m => m.SupplierId == sup.Id).OrderBy(m => m.Date).ThenBy(m => m.Seq).ToList();
        var balance = 0m;
        var moves = new List<SupplierMove>();
        foreach (var m in all)
        {
            balance += m.Credit - m.Debit;
            moves.Add(new SupplierMove
            {
                Date = m.Date.ToString("yyyy-MM-dd"), Kind = m.Kind, Status = m.Status, No = m.No, Legacy = m.Legacy, DocId = m.DocId,
                Credit = m.Credit, Debit = m.Debit, Balance = balance,
            });
        }
        moves.Reverse();
        var shown = string.IsNullOrEmpty(kind) ? moves : moves.Where(m => m.Kind == kind).ToList();
        return new SupplierFile
        {
            Supplier = store.SupplierDto(sup),
            PurchasesCount = all.Count(m => m.Kind == "Purchase"), ReturnsCount = all.Count(m => m.Kind == "Return"), PaymentsCount = all.Count(m => m.Kind == "Payment"),
            Moves = shown.Skip((page - 1) * size).Take(size).ToList(), Page = page, MovesTotal = shown.Count,
        };
    }
}
