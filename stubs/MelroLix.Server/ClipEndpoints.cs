// Stand-in of the program's server: the customer file's side of the clip queue (Store.Clips): ask for a printed sale's
// clip, list a customer's clips, keep a clip (the watch screen keeps its clips here too). Retry, delete and the file
// are the cameras area's routes (CameraEndpoints).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class ClipEndpoints
{
    public static RouteGroupBuilder MapCustomerClips(this RouteGroupBuilder api)
    {
        // A printed sale: the main camera's clip, pulled by the shop's agent once its time is over.
        api.MapPost("videos/sale", (SaleClipRequest req, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                if (store.Shop(req.ShopId) is not { } shop || shop.CompanyId != s.CompanyId) return Err.NotFound("المحل غير موجود.");
                if (store.Customer(req.CustomerAccountId)?.CompanyId != s.CompanyId) return Err.NotFound("العميل غير موجود.");
                var clips = store.QueueClips(s.CompanyId, shop.Id, req.PrintedAt ?? store.Now, "Sale", req.CustomerAccountId, req.InvoiceId, allCameras: false);
                return Results.Ok(clips.Select(c => CameraEndpoints.ClipDto(store, c)).ToList());
            }
        });

        api.MapGet("videos", (Guid customerId, Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Clips.Where(c => c.CompanyId == s.CompanyId && c.CustomerId == customerId)
                    .OrderByDescending(c => c.MomentAt).Select(c => CameraEndpoints.ClipDto(store, c)).ToList();
        }).Need("videos.view");

        api.MapPost("videos/{id:guid}/keep", (Guid id, bool keep, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = store.Clips.FirstOrDefault(x => x.Id == id && x.CompanyId == s.CompanyId) ?? throw new ApiProblem(404, "not_found", "المقطع غير موجود.");
                c.Keep = keep;
                return Results.Ok(CameraEndpoints.ClipDto(store, c));
            }
        }).Need("videos.view");

        return api;
    }
}
