// Stand-in of the program's server: the sale-clip queue as the customer file sees it (ask for a sale's clip, list a
// customer's clips, keep, retry, delete, fetch a ready clip's file).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class ClipEndpoints
{
    public static VideoClipDto Dto(Store store, SaleClip c) => new()
    {
        Id = c.Id, Kind = c.Kind, Status = c.Status,
        StatusLabel = c.Status switch { "ready" => "جاهز", "failed" => "تعذّر القص", "cutting" => "جارٍ القص", _ => "بانتظار جهاز التسجيل" },
        ShopId = c.ShopId, ShopName = store.Shop(c.ShopId)?.Name ?? "", CustomerAccountId = c.CustomerId, InvoiceId = c.InvoiceId,
        InvoiceNo = store.Invoice(c.InvoiceId ?? Guid.Empty)?.No ?? "", Title = "مقطع البيع", UserName = c.UserName ?? "", CameraName = c.CameraName,
        MomentAt = c.MomentAt, StartAt = c.MomentAt.AddSeconds(-c.Before), EndAt = c.MomentAt.AddSeconds(c.After), DurationSeconds = c.Before + c.After,
        Quality = "720p", SizeBytes = c.File?.Length ?? 0, Attempts = c.Attempts, Error = c.Error ?? "", Keep = c.Keep, IsTest = c.Kind == "test",
    };

    public static RouteGroupBuilder MapCustomerClips(this RouteGroupBuilder api)
    {
        // A watch case's clips (the staff area) are fetched and kept through the same routes.
        WatchClip? WatchClip(Store store, Session s, Guid id) =>
            store.WatchClips.FirstOrDefault(x => x.Id == id && store.Shop(x.ShopId)?.CompanyId == s.CompanyId);
        SaleClip Find(Store store, Session s, Guid id) =>
            store.SaleClips.FirstOrDefault(c => c.Id == id && c.CompanyId == s.CompanyId) ?? throw new ApiProblem(404, "not_found", "المقطع غير موجود.");

        api.MapPost("videos/sale", (SaleClipRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (store.Shop(req.ShopId) is not { } shop || shop.CompanyId != s.CompanyId) return Err.NotFound("المحل غير موجود.");
                if (store.Customer(req.CustomerAccountId)?.CompanyId != s.CompanyId) return Err.NotFound("العميل غير موجود.");
                var clip = new SaleClip
                {
                    Id = Guid.NewGuid(), CompanyId = s.CompanyId, ShopId = shop.Id, CustomerId = req.CustomerAccountId, InvoiceId = req.InvoiceId,
                    UserName = s.User.FullName, MomentAt = req.PrintedAt ?? store.Now,
                };
                store.SaleClips.Add(clip);
                return Results.Ok(Dto(store, clip));
            }
        });

        api.MapGet("videos", (Guid customerId, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.SaleClips.Where(c => c.CompanyId == s.CompanyId && c.CustomerId == customerId)
                    .OrderByDescending(c => c.MomentAt).Select(c => Dto(store, c)).ToList();
        }).Need("videos.view");

        api.MapPost("videos/{id:guid}/keep", (Guid id, bool keep, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (WatchClip(store, s, id) is { } w) { w.Keep = keep; return Results.Ok(WatchEndpoints.ClipDto(store, w)); }
                var c = Find(store, s, id); c.Keep = keep; return Results.Ok(Dto(store, c));
            }
        }).Need("videos.view");

        api.MapPost("videos/{id:guid}/retry", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = Find(store, s, id);
                if (c.Status != "failed") return Err.Of(409, "not_failed", "المقطع لم يفشل.");
                c.Status = "pending";
                c.Error = null;
                return Results.Ok(Dto(store, c));
            }
        }).Need("videos.view");

        api.MapDelete("videos/{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync) { store.SaleClips.Remove(Find(store, s, id)); return Results.NoContent(); }
        }).Need("videos.view");

        api.MapGet("videos/{id:guid}/file", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (WatchClip(store, s, id) is { } w)
                    return w.Bytes == null ? Err.Of(409, "not_ready", "المقطع لم يصل بعد.") : Results.File(w.Bytes, "video/mp4", $"{w.Id:N}.mp4");
                var c = Find(store, s, id);
                return c.File == null ? Err.Of(409, "not_ready", "المقطع غير جاهز بعد.") : Results.File(c.File, "video/mp4", $"{c.Id:N}.mp4");
            }
        }).Need("videos.view");

        return api;
    }
}
