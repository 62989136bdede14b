// Stand-in of the program's server: shops' locations and attendance rules, their DVR and cameras, the clip queue the
// shop computers pull from their DVR, and the place list the map search answers from.
using MelroLix.Contracts;

namespace MelroLix.Server;

/// <summary>A shop's point, attendance rules, DVR and cameras.</summary>
public class ShopSetup
{
    public Guid ShopId { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public int RadiusMeters { get; set; } = 80;
    public string? WifiSsid { get; set; }
    public bool AutoCheckIn { get; set; } = true;
    public bool AllowManualCheckIn { get; set; } = true;
    public bool PricesInsideOnly { get; set; } = true;
    public int ExitQuestionMinutes { get; set; } = 10;
    public string? DvrBrand { get; set; }
    public string? DvrHost { get; set; }
    public int DvrPort { get; set; } = 554;
    public string? DvrUser { get; set; }
    public string? DvrPassword { get; set; }
    public int DvrTimeOffsetMinutes { get; set; }
    public List<ShopCameraDto> Cameras { get; set; } = new();
    public int MainCameraChannel { get; set; } = 1;
    public int ClipBeforeSeconds { get; set; } = 60;
    public int ClipAfterSeconds { get; set; } = 240;
    public bool ClipAudio { get; set; } = true;
    public string ClipQuality { get; set; } = "480p";
    public int DvrRetentionDays { get; set; } = 14;
    /// <summary>ok / offline / unknown (saved, not yet heard from) / not_set.</summary>
    public string DvrStatus => DvrHost == null ? "not_set" : Health;
    public string Health { get; set; } = "unknown";
    public DateTimeOffset? DvrSeenAt { get; set; }
    public string? DvrError { get; set; }
}

/// <summary>A warehouse's own point; null coordinates mean it uses its shop's.</summary>
public class WarehouseSpot
{
    public Guid WarehouseId { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
    public int RadiusMeters { get; set; } = 80;
}

/// <summary>One clip cut from a shop's DVR. Status: Waiting, Pulling, Ready, Failed, Unavailable. Kind: Sale, Watch, Test.</summary>
public class Clip
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid CompanyId { get; set; }
    public string Kind { get; set; } = "Sale";
    public string Status { get; set; } = "Waiting";
    public Guid ShopId { get; set; }
    public string? PlaceName { get; set; }
    public Guid? CustomerId { get; set; }
    public Guid? InvoiceId { get; set; }
    public int Channel { get; set; }
    public string CameraName { get; set; } = "";
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset MomentAt { get; set; }
    public DateTimeOffset StartAt { get; set; }
    public DateTimeOffset EndAt { get; set; }
    public bool Audio { get; set; }
    public string Quality { get; set; } = "480p";
    public int Attempts { get; set; }
    public string? Error { get; set; }
    public bool IsTest { get; set; }
    /// <summary>Pulled by the page that asked for it, not queued for the shop's agent.</summary>
    public bool Direct { get; set; }
    public bool Keep { get; set; }
    public byte[]? Data { get; set; }
    /// <summary>The watch case and price look-up a Watch clip was queued for.</summary>
    public Guid? CaseId { get; set; }
    public long? PriceViewId { get; set; }
}

/// <summary>A named place the map search finds.</summary>
public record MapPlace(string Name, string Detail, double Lat, double Lng);

public partial class Store
{
    public List<ShopSetup> ShopSetups { get; } = new();
    public List<WarehouseSpot> WarehouseSpots { get; } = new();
    public List<Clip> Clips { get; } = new();
    public List<MapPlace> Places { get; } = new();
    /// <summary>Video space the company has on the server.</summary>
    public long VideoQuotaBytes { get; set; } = 10L * 1024 * 1024 * 1024;

    /// <summary>The shop's setup, made with defaults the first time it is asked for. Call under the lock.</summary>
    public ShopSetup SetupOf(Guid shopId)
    {
        var s = ShopSetups.FirstOrDefault(x => x.ShopId == shopId);
        if (s == null) ShopSetups.Add(s = new ShopSetup { ShopId = shopId, Cameras = { new() { Channel = 1, Name = "الصندوق" } } });
        return s;
    }

    /// <summary>The shop's DVR as its agent connects to it, or null when none is set. Call under the lock.</summary>
    public DvrConfig? DvrOf(Guid shopId) => SetupOf(shopId) is { DvrHost: { } host } s
        ? new DvrConfig { Brand = s.DvrBrand ?? "hikvision", Host = host, Port = s.DvrPort, User = s.DvrUser ?? "", Password = s.DvrPassword ?? "", TimeOffsetMinutes = s.DvrTimeOffsetMinutes }
        : null;

    /// <summary>
    /// Queues the clips of a moment in a shop for its agent: one a camera (every enabled one, or the main one),
    /// from ClipBeforeSeconds before to ClipAfterSeconds after. Sales (api/videos/sale) and watch cases queue theirs
    /// through here. Call under the lock.
    /// </summary>
    public List<Clip> QueueClips(Guid companyId, Guid shopId, DateTimeOffset moment, string kind, Guid? customerId, Guid? invoiceId,
        bool allCameras = true, bool isTest = false)
    {
        var s = SetupOf(shopId);
        var cams = s.Cameras.Where(c => c.Enabled && (allCameras || c.Channel == s.MainCameraChannel)).ToList();
        if (cams.Count == 0) cams = s.Cameras.Where(c => c.Channel == s.MainCameraChannel).DefaultIfEmpty(new ShopCameraDto { Channel = s.MainCameraChannel, Name = "CH " + s.MainCameraChannel }).ToList();
        var list = cams.Select(c => new Clip
        {
            CompanyId = companyId, Kind = kind, ShopId = shopId, CustomerId = customerId, InvoiceId = invoiceId,
            Channel = c.Channel, CameraName = c.Name, CreatedAt = Now, MomentAt = moment,
            StartAt = moment.AddSeconds(-s.ClipBeforeSeconds), EndAt = moment.AddSeconds(s.ClipAfterSeconds),
            Audio = s.ClipAudio, Quality = s.ClipQuality, IsTest = isTest,
        }).ToList();
        Clips.AddRange(list);
        return list;
    }

    private void SeedCameras()
    {
        // Points in the shops' towns; the Algiers shop's DVR is the stand-in DVR on this machine (stubs/dvr), its
        // port, user and password from the server's Dvr:* settings (ServerHost maps them over these defaults).
        (Guid Id, double Lat, double Lng)[] points =
        {
            (SeedIds.ShopAlger, 36.77370, 3.05880), (SeedIds.ShopOran, 35.69690, -0.63310), (SeedIds.ShopConstantine, 36.36500, 6.61470),
        };
        foreach (var (id, lat, lng) in points)
        {
            var s = SetupOf(id);
            s.Latitude = lat; s.Longitude = lng;
        }
        var alger = SetupOf(SeedIds.ShopAlger);
        alger.DvrBrand = "hikvision"; alger.DvrHost = "127.0.0.1"; alger.DvrPort = 8554; alger.DvrUser = "admin"; alger.DvrPassword = "dvr12345";
        alger.Cameras = new() { new() { Channel = 1, Name = "الصندوق" }, new() { Channel = 2, Name = "المدخل" }, new() { Channel = 3, Name = "المعرض", Enabled = false } };
        alger.WifiSsid = "Melrolix-Alger";

        Places.AddRange(new MapPlace[]
        {
            new("ساحة الشهداء", "الجزائر الوسطى، الجزائر", 36.78560, 3.06230),
            new("البريد المركزي", "الجزائر الوسطى، الجزائر", 36.77370, 3.05880),
            new("حي النور", "الوادي", 33.36830, 6.86740),
            new("ساحة أول نوفمبر", "وهران", 35.69690, -0.63310),
            new("جسر سيدي مسيد", "قسنطينة", 36.37180, 6.61380),
            new("سوق الفلاح", "باب الزوار، الجزائر", 36.72130, 3.18290),
        });
    }
}
