// Stand-in of the program's server: shops setup (locations, attendance rules, DVR and cameras), the clip queue and its
// files (api/videos/*), and a stand-in of the map's outside hosts: plainly drawn PNG tiles and a place search over the
// store's place list (api/maps/*, no token, as a tile server asks for none).
using System.IO.Compression;
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class CameraEndpoints
{
    public static RouteGroupBuilder MapCameras(this RouteGroupBuilder api)
    {
        // The seeded shop's DVR is the stand-in DVR; its port, user and password come from Dvr:* settings when given.
        var config = ((IEndpointRouteBuilder)api).ServiceProvider.GetRequiredService<IConfiguration>();
        var st = ((IEndpointRouteBuilder)api).ServiceProvider.GetRequiredService<Store>();
        lock (st.Sync)
        {
            var alger = st.SetupOf(SeedIds.ShopAlger);
            alger.DvrPort = config.GetValue("Dvr:Port", alger.DvrPort);
            alger.DvrUser = config["Dvr:User"] ?? alger.DvrUser;
            alger.DvrPassword = config["Dvr:Password"] ?? alger.DvrPassword;
        }

        var setup = api.MapGroup("setup").Need("shops.setup");
        setup.MapGet("shops", (Session s, Store store) =>
        {
            lock (store.Sync) return store.Shops.Where(x => x.CompanyId == s.CompanyId).Select(x => ShopDto(store, x)).ToList();
        });
        setup.MapPut("shops/{id:guid}/location", (Guid id, ShopLocationRequest r, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var shop = OwnShop(store, s, id);
                if (r.RadiusMeters < 10) return Err.Bad("radius", "نطاق الحضور أصغر من 10 م.");
                var x = store.SetupOf(id);
                (x.Latitude, x.Longitude, x.RadiusMeters, x.WifiSsid) = (r.Latitude, r.Longitude, r.RadiusMeters, r.WifiSsid);
                (x.AutoCheckIn, x.AllowManualCheckIn, x.PricesInsideOnly, x.ExitQuestionMinutes) = (r.AutoCheckIn, r.AllowManualCheckIn, r.PricesInsideOnly, r.ExitQuestionMinutes);
                return Results.Ok(ShopDto(store, shop));
            }
        });
        setup.MapPut("warehouses/{id:guid}/location", (Guid id, WarehouseLocationRequest r, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var w = store.Warehouse(id);
                if (w == null || w.CompanyId != s.CompanyId) return Err.NotFound("المخزن غير موجود.");
                var spot = SpotOf(store, id);
                (spot.Latitude, spot.Longitude, spot.RadiusMeters) = (r.Latitude, r.Longitude, r.RadiusMeters);
                return Results.Ok(WarehouseDto(store, w));
            }
        });
        setup.MapPut("shops/{id:guid}/cameras", (Guid id, ShopCamerasRequest r, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var shop = OwnShop(store, s, id);
                if (r.Cameras.GroupBy(c => c.Channel).Any(g => g.Count() > 1)) return Err.Bad("channel", "قناة مكررة في الكاميرات.");
                var x = store.SetupOf(id);
                var changed = x.DvrHost != r.DvrHost || x.DvrPort != r.DvrPort || x.DvrUser != r.DvrUser || r.DvrPassword != null;
                (x.DvrBrand, x.DvrHost, x.DvrPort, x.DvrUser) = (r.DvrBrand, r.DvrHost, r.DvrPort, r.DvrUser);
                if (r.DvrPassword != null) x.DvrPassword = r.DvrPassword;
                (x.Cameras, x.MainCameraChannel, x.DvrTimeOffsetMinutes) = (r.Cameras, r.MainCameraChannel, r.DvrTimeOffsetMinutes);
                (x.ClipBeforeSeconds, x.ClipAfterSeconds, x.ClipAudio, x.ClipQuality, x.DvrRetentionDays) =
                    (r.ClipBeforeSeconds, r.ClipAfterSeconds, r.ClipAudio, r.ClipQuality, r.DvrRetentionDays);
                // New connection details are not known to work until the shop computer says so.
                if (changed) { x.Health = "unknown"; x.DvrError = null; }
                return Results.Ok(ShopDto(store, shop));
            }
        });

        var v = api.MapGroup("videos");
        v.MapGet("dvr", (Guid shopId, Session s, Store store) =>
        {
            lock (store.Sync) { OwnShop(store, s, shopId); return Results.Json(store.DvrOf(shopId)); }
        });
        v.MapPost("ping", (Guid shopId, DvrPingRequest r, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                OwnShop(store, s, shopId);
                var x = store.SetupOf(shopId);
                (x.Health, x.DvrError, x.DvrSeenAt) = (r.Ok ? "ok" : "offline", r.Ok ? null : r.Error, store.Now);
                return Results.Ok();
            }
        });
        v.MapGet("jobs", (Guid shopId, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                OwnShop(store, s, shopId);
                var dvr = store.DvrOf(shopId);
                if (dvr == null) return new ClipJobsResponse();
                // Clips whose time is over and that no page pulls itself; handing one out marks it Pulling.
                var due = store.Clips.Where(c => c.ShopId == shopId && c.Status == "Waiting" && !c.Direct && c.EndAt <= store.Now).OrderBy(c => c.StartAt).ToList();
                foreach (var c in due) { c.Status = "Pulling"; c.Attempts++; }
                return new ClipJobsResponse { Dvr = dvr, Jobs = due.Select(Job).ToList() };
            }
        });
        v.MapPut("{id:guid}/file", async (Guid id, HttpRequest req, Session s, Store store) =>
        {
            // A clip of several minutes is larger than the server's default body limit.
            if (req.HttpContext.Features.Get<Microsoft.AspNetCore.Http.Features.IHttpMaxRequestBodySizeFeature>() is { IsReadOnly: false } limit)
                limit.MaxRequestBodySize = 1L << 30;
            using var ms = new MemoryStream();
            await req.Body.CopyToAsync(ms);
            lock (store.Sync)
            {
                var c = OwnClip(store, s, id);
                if (ms.Length == 0) return Err.Bad("empty", "الملف فارغ.");
                (c.Data, c.Status, c.Error) = (ms.ToArray(), "Ready", null);
                return Results.Ok(ClipDto(store, c));
            }
        });
        v.MapGet("{id:guid}/file", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = OwnClip(store, s, id);
                return c.Data == null ? Err.NotFound("المقطع لم يُسحب بعد.") : Results.Bytes(c.Data, "video/mp4");
            }
        });
        v.MapPost("{id:guid}/fail", (Guid id, ClipFailRequest r, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = OwnClip(store, s, id);
                (c.Status, c.Error) = (r.Unavailable ? "Unavailable" : "Failed", r.Error);
                return Results.Ok(ClipDto(store, c));
            }
        });
        v.MapPost("{id:guid}/retry", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var c = OwnClip(store, s, id);
                if (c.Status is not ("Failed" or "Unavailable")) return Err.Bad("state", "المقطع ليس فاشلاً.");
                (c.Status, c.Error) = ("Waiting", null);
                return Results.Ok(ClipDto(store, c));
            }
        });
        v.MapDelete("{id:guid}", (Guid id, Session s, Store store) =>
        {
            lock (store.Sync) { store.Clips.Remove(OwnClip(store, s, id)); return Results.Ok(); }
        });
        v.MapGet("storage", (Guid? shopId, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                var mine = store.Clips.Where(c => c.CompanyId == s.CompanyId).ToList();
                var kept = mine.Where(c => c.Data != null && !c.IsTest).ToList();
                long used = mine.Sum(c => (long)(c.Data?.Length ?? 0));
                long avg = kept.Count > 0 ? kept.Sum(c => (long)c.Data!.Length) / kept.Count : 6L * 1024 * 1024;
                // The page reads both per GB: "1 GB ≈ N sales ≈ D days".
                var sales = Math.Max(1, (int)Math.Ceiling(mine.Count(c => c.Kind == "Sale" && !c.IsTest && c.MomentAt > store.Now.AddDays(-30)) / 30.0));
                var capacity = (int)((1L << 30) / Math.Max(1, avg));
                return new VideoStorageDto
                {
                    UsedBytes = used, QuotaBytes = store.VideoQuotaBytes, Clips = kept.Count,
                    SaleClips = kept.Count(c => c.Kind == "Sale"), WatchClips = kept.Count(c => c.Kind == "Watch"),
                    AverageClipBytes = avg, CapacitySales = capacity, CapacityDays = capacity / sales,
                    Queue = mine.Where(c => !c.IsTest && c.Status != "Ready" && (shopId == null || c.ShopId == shopId))
                        .OrderBy(c => c.StartAt).Select(c => ClipDto(store, c)).ToList(),
                    TestClips = mine.Count(c => c.IsTest), TestBytes = mine.Where(c => c.IsTest).Sum(c => (long)(c.Data?.Length ?? 0)),
                };
            }
        });
        v.MapGet("test", (Session s, Store store) =>
        {
            lock (store.Sync)
                return store.Clips.Where(c => c.CompanyId == s.CompanyId && c.IsTest).OrderByDescending(c => c.CreatedAt).ThenBy(c => c.Channel)
                    .Select(c => ClipDto(store, c)).ToList();
        });
        v.MapPost("test", (TestClipsRequest r, Session s, Store store) =>
        {
            lock (store.Sync)
            {
                // A warehouse is tested through its shop's recorder; an office is a shop.
                var wh = r.Place == "warehouse" ? store.Warehouse(r.PlaceId) : null;
                var shop = OwnShop(store, s, wh?.ShopId ?? r.PlaceId);
                var dvr = r.SavedRecorder ? store.DvrOf(shop.Id) : null;
                if (r.SavedRecorder && dvr == null) return Err.Bad("no_dvr", "لم يُضبط جهاز تسجيل لهذا المكان.");
                if (r.Simulate)
                {
                    // A printed sale now: the shop's agent pulls it the usual way once its time is over.
                    var queued = store.QueueClips(s.CompanyId, shop.Id, store.Now, "Sale", r.CustomerAccountId, r.InvoiceId, allCameras: false, isTest: true);
                    return Results.Ok(new TestClipsResponse { Dvr = dvr, Clips = queued.Select(c => ClipDto(store, c)).ToList() });
                }
                if (r.Cameras.Count == 0 || r.Windows.Count == 0) return Err.Bad("empty", "اختر كاميرا واحدة ووقتاً واحداً على الأقل.");
                if (r.Windows.Any(w => w.EndAt <= w.StartAt)) return Err.Bad("window", "وقت النهاية قبل وقت البداية.");
                var clips = (from w in r.Windows
                             from cam in r.Cameras
                             select new Clip
                             {
                                 CompanyId = s.CompanyId, Kind = "Test", ShopId = shop.Id, PlaceName = wh?.Name ?? shop.Name,
                                 CustomerId = r.CustomerAccountId, InvoiceId = r.InvoiceId, Channel = cam.Channel, CameraName = cam.Name,
                                 CreatedAt = store.Now, MomentAt = w.StartAt, StartAt = w.StartAt, EndAt = w.EndAt,
                                 Audio = r.Audio, Quality = r.Quality, IsTest = true, Direct = true, Attempts = 1,
                             }).ToList();
                store.Clips.AddRange(clips);
                return Results.Ok(new TestClipsResponse { Dvr = dvr, Jobs = clips.Select(Job).ToList(), Clips = clips.Select(c => ClipDto(store, c)).ToList() });
            }
        });
        v.MapDelete("test", (Session s, Store store) =>
        {
            lock (store.Sync) store.Clips.RemoveAll(c => c.CompanyId == s.CompanyId && c.IsTest);
            return Results.Ok();
        });

        // The map's outside hosts (tiles, place search): no token.
        var maps = api.MapGroup("maps").AllowAnonymous();
        maps.MapGet("tiles/{z:int}/{x:int}/{y:int}.png", (int z, int x, int y, Store store) =>
        {
            List<(double, double)> dots;
            lock (store.Sync) dots = store.Places.Select(p => (p.Lat, p.Lng)).Concat(store.ShopSetups.Select(p => (p.Latitude, p.Longitude))).ToList();
            return Results.Bytes(Tile(z, x, y, dots), "image/png");
        });
        maps.MapGet("search", (string? q, Store store) =>
        {
            q = (q ?? "").Trim();
            if (q.Length == 0) return new List<MapPlace>();
            lock (store.Sync)
                return store.Places
                    .Concat(store.Shops.Select(sh => new MapPlace(sh.Name, sh.Wilaya ?? "", store.SetupOf(sh.Id).Latitude, store.SetupOf(sh.Id).Longitude)))
                    .Where(p => p.Name.Contains(q, StringComparison.OrdinalIgnoreCase) || p.Detail.Contains(q, StringComparison.OrdinalIgnoreCase))
                    .Take(8).ToList();
        });
        return api;
    }

    private static Shop OwnShop(Store store, Session s, Guid id) =>
        store.Shop(id) is { } shop && shop.CompanyId == s.CompanyId ? shop : throw new ApiProblem(404, "not_found", "المحل غير موجود.");

    private static Clip OwnClip(Store store, Session s, Guid id) =>
        store.Clips.FirstOrDefault(c => c.Id == id && c.CompanyId == s.CompanyId) ?? throw new ApiProblem(404, "not_found", "المقطع غير موجود.");

    private static WarehouseSpot SpotOf(Store store, Guid id)
    {
        var spot = store.WarehouseSpots.FirstOrDefault(w => w.WarehouseId == id);
        if (spot == null) store.WarehouseSpots.Add(spot = new WarehouseSpot { WarehouseId = id });
        return spot;
    }

    private static WarehouseSetupDto WarehouseDto(Store store, Warehouse w)
    {
        var spot = SpotOf(store, w.Id);
        return new() { Id = w.Id, ShopId = w.ShopId ?? Guid.Empty, Name = w.Name, Latitude = spot.Latitude, Longitude = spot.Longitude, RadiusMeters = spot.RadiusMeters };
    }

    private static ShopSetupDto ShopDto(Store store, Shop shop)
    {
        var x = store.SetupOf(shop.Id);
        return new ShopSetupDto
        {
            Id = shop.Id, Name = shop.Name, Code = shop.Code, Wilaya = shop.Wilaya ?? "", IsActive = true,
            Latitude = x.Latitude, Longitude = x.Longitude, RadiusMeters = x.RadiusMeters, WifiSsid = x.WifiSsid,
            AutoCheckIn = x.AutoCheckIn, AllowManualCheckIn = x.AllowManualCheckIn, PricesInsideOnly = x.PricesInsideOnly,
            ExitQuestionMinutes = x.ExitQuestionMinutes, DvrBrand = x.DvrBrand, DvrHost = x.DvrHost, DvrPort = x.DvrPort,
            DvrUser = x.DvrUser, DvrHasPassword = !string.IsNullOrEmpty(x.DvrPassword), MainCameraChannel = x.MainCameraChannel,
            Cameras = x.Cameras.Select(c => new ShopCameraDto { Channel = c.Channel, Name = c.Name, Enabled = c.Enabled }).ToList(),
            ClipBeforeSeconds = x.ClipBeforeSeconds, ClipAfterSeconds = x.ClipAfterSeconds, ClipAudio = x.ClipAudio,
            ClipQuality = x.ClipQuality, DvrRetentionDays = x.DvrRetentionDays, DvrStatus = x.DvrStatus, DvrSeenAt = x.DvrSeenAt,
            DvrError = x.DvrError, DvrTimeOffsetMinutes = x.DvrTimeOffsetMinutes,
            Employees = store.Employees.Count(e => e.ShopId == shop.Id),
            Warehouses = store.Warehouses.Where(w => w.ShopId == shop.Id).Select(w => WarehouseDto(store, w)).ToList(),
        };
    }

    private static ClipJob Job(Clip c) => new()
    {
        Id = c.Id, Kind = c.Kind.ToLowerInvariant(), Channel = c.Channel, StartAt = c.StartAt, EndAt = c.EndAt,
        Audio = c.Audio, Quality = c.Quality, Attempts = c.Attempts,
    };

    public static VideoClipDto ClipDto(Store store, Clip c)
    {
        var shop = store.Shop(c.ShopId);
        var invoice = c.InvoiceId is { } i ? store.Invoice(i) : null;
        return new VideoClipDto
        {
            Id = c.Id, Kind = c.Kind, Status = c.Status,
            StatusLabel = c.Status switch
            {
                "Ready" => "جاهز", "Pulling" => "يُسحب", "Failed" => "فشل السحب", "Unavailable" => "لا يوجد تسجيل", _ => "في الانتظار",
            },
            ShopId = c.ShopId, ShopName = shop?.Name ?? "", CustomerAccountId = c.CustomerId, InvoiceId = c.InvoiceId,
            InvoiceNo = invoice?.No, Title = c.CameraName, Channel = c.Channel, CameraName = c.CameraName,
            MomentAt = c.MomentAt, StartAt = c.StartAt, EndAt = c.EndAt, DurationSeconds = (int)(c.EndAt - c.StartAt).TotalSeconds,
            Audio = c.Audio, Quality = c.Quality, SizeBytes = c.Data?.Length ?? 0, Attempts = c.Attempts, Error = c.Error,
            Keep = c.Keep, IsTest = c.IsTest, Direct = c.Direct, PlaceName = c.PlaceName ?? shop?.Name,
        };
    }

    // ---- plain map tiles: a 256 px PNG, land colour, a grid, the tile's edge and a dot for each known place ----

    private static byte[] Tile(int z, int x, int y, List<(double Lat, double Lng)> dots)
    {
        const int n = 256;
        var px = new byte[n * n * 3];
        void Put(int i, int j, (byte R, byte G, byte B) c)
        {
            if (i < 0 || j < 0 || i >= n || j >= n) return;
            var o = (j * n + i) * 3;
            (px[o], px[o + 1], px[o + 2]) = c;
        }
        for (var j = 0; j < n; j++)
            for (var i = 0; i < n; i++)
                Put(i, j, i == 0 || j == 0 ? ((byte)200, (byte)196, (byte)186) : i % 64 == 0 || j % 64 == 0 ? ((byte)228, (byte)224, (byte)216) : ((byte)242, (byte)239, (byte)233));
        var scale = n * Math.Pow(2, z);
        foreach (var (lat, lng) in dots)
        {
            var gx = (lng + 180) / 360 * scale - x * n;
            var s = Math.Sin(lat * Math.PI / 180);
            var gy = (0.5 - Math.Log((1 + s) / (1 - s)) / (4 * Math.PI)) * scale - y * n;
            for (var dj = -4; dj <= 4; dj++)
                for (var di = -4; di <= 4; di++)
                    if (di * di + dj * dj <= 16) Put((int)gx + di, (int)gy + dj, (20, 65, 126));
        }
        return Png(n, n, px);
    }

    private static byte[] Png(int w, int h, byte[] rgb)
    {
        using var raw = new MemoryStream();
        using (var z = new ZLibStream(raw, CompressionLevel.Fastest, leaveOpen: true))
            for (var j = 0; j < h; j++) { z.WriteByte(0); z.Write(rgb, j * w * 3, w * 3); }
        using var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        var ihdr = new byte[13];
        BE(ihdr, 0, (uint)w); BE(ihdr, 4, (uint)h);
        ihdr[8] = 8; ihdr[9] = 2; // 8-bit RGB
        Chunk(png, "IHDR", ihdr);
        Chunk(png, "IDAT", raw.ToArray());
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    private static void BE(byte[] b, int at, uint v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

    private static void Chunk(Stream s, string type, byte[] data)
    {
        var head = new byte[8];
        BE(head, 0, (uint)data.Length);
        for (var i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
        s.Write(head);
        s.Write(data);
        var crc = 0xFFFFFFFFu;
        foreach (var b in head.Skip(4).Concat(data))
        {
            crc ^= b;
            for (var k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
        }
        var tail = new byte[4];
        BE(tail, 0, ~crc);
        s.Write(tail);
    }
}
