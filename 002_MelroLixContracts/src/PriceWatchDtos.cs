using System;
using System.Collections.Generic;

namespace MelroLix.Contracts
{
    /// <summary>The price watch page — "مراقبة البيع".</summary>
    public class PriceWatchPage
    {
        public string From { get; set; } = "";
        public string To { get; set; } = "";
        public int TotalViews { get; set; }
        public int TotalViewsPrev { get; set; }
        public double AverageViews { get; set; }
        public int Employees { get; set; }
        public int OutsideAttempts { get; set; }
        public int OutsideAttemptEmployees { get; set; }
        public int OffHours { get; set; }
        public double AlertRatio { get; set; }
        public List<PriceWatchRow> Rows { get; set; } = new();
        public List<PriceWatchAlert> Alerts { get; set; } = new();
        public List<HourRow> Hours { get; set; } = new();
    }

    public class PriceWatchRow
    {
        public Guid EmployeeId { get; set; }
        public string FullName { get; set; } = "";
        public string JobTitle { get; set; }
        public string ShopName { get; set; }
        public int Views { get; set; }
        public int Sales { get; set; }
        /// <summary>
        /// A double so fractions survive. For example, 7 views over 2 sales gives 3.5 rather than
        /// 3.
        /// </summary>
        public double PerSale { get; set; }
        public double VsPeers { get; set; }
        public int Outside { get; set; }
        public int OffHours { get; set; }
        public DateTimeOffset? LastView { get; set; }
        /// <summary>normal / watch / alert.</summary>
        public string Status { get; set; } = "normal";
    }

    public class PriceWatchAlert
    {
        public Guid EmployeeId { get; set; }
        public string FullName { get; set; } = "";
        public string ShopName { get; set; }
        public string Title { get; set; } = "";
        public string Detail { get; set; } = "";
    }

    public class HourRow
    {
        public string FullName { get; set; } = "";
        public List<int> Counts { get; set; } = new();
    }

    /// <summary>One price check — the row a manager reads.</summary>
    public class PriceViewDto
    {
        public long Id { get; set; }
        public DateTimeOffset At { get; set; }
        public string ItemCode { get; set; }
        public string ItemName { get; set; }
        public string Query { get; set; } = "";
        /// <summary>False: the employee searched but wasn't allowed to see that price.</summary>
        public bool Allowed { get; set; }
        public string DeniedReason { get; set; }
        /// <summary>
        /// A plain bool, so a check made with no position still reads as inside or outside. The
        /// nullable distance and coordinates are what tell a missing fix apart.
        /// </summary>
        public bool Inside { get; set; }
        public int? DistanceMeters { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? AccuracyMeters { get; set; }
        public bool InShift { get; set; }
        public string FollowedBySale { get; set; }
        /// <summary>
        /// How this check was judged: follow_up / no_follow_up / suspicious / void.
        /// Null until judged — absence of judgement, not a fourth kind.
        /// </summary>
        public string Verdict { get; set; }
        public string VerdictNote { get; set; }
        public List<VideoClipDto> Clips { get; set; } = new();
    }

    /// <summary>One employee's page in the price watch — what happened and the video.</summary>
    public class WatchEmployeePage
    {
        public Guid EmployeeId { get; set; }
        public string FullName { get; set; } = "";
        public string JobTitle { get; set; }
        public string ShopName { get; set; }
        /// <summary>The shop's position, so the page can draw where each camera is looking.</summary>
        public double ShopLatitude { get; set; }
        public double ShopLongitude { get; set; }
        public int ShopRadius { get; set; }
        public string From { get; set; } = "";
        public string To { get; set; } = "";
        public int Views { get; set; }
        public int Sales { get; set; }
        public double PerSale { get; set; }
        public double PeersPerSale { get; set; }
        public int Outside { get; set; }
        public int CameraCount { get; set; }
        /// <summary>
        /// Lets the page see which checks are old enough that the recorder may find no footage,
        /// which is reported as ClipFailRequest.Unavailable.
        /// </summary>
        public int DvrRetentionDays { get; set; }
        /// <summary>
        /// The closing report for this window, if the employee was opened
        /// for observation — null for an ordinary look at the period.
        /// </summary>
        public WatchCaseDto Case { get; set; }
        public List<PriceViewDto> Items { get; set; } = new();
    }

    /// <summary>
    /// Open someone for observation — the close supervision borrowed from
    /// finance (قفل العهدة), applied to price looking instead.
    /// </summary>
    public class OpenWatchRequest
    {
        public Guid EmployeeId { get; set; }
        public string From { get; set; } = "";
        public string To { get; set; } = "";
        /// <summary>Seconds of video before each price check (default 60).</summary>
        public int BeforeSeconds { get; set; } = 60;
        /// <summary>Seconds after each price check — the sale, if any (default 120).</summary>
        public int AfterSeconds { get; set; } = 120;
    }

    public class WatchCaseDto
    {
        public Guid Id { get; set; }
        public string Status { get; set; } = ""; // open / closed
        public string From { get; set; } = "";
        public string To { get; set; } = "";
        /// <summary>
        /// Copied from the OpenWatchRequest that opened the case. With 60 and 120, a check at
        /// 10:00:00 gives a clip from 09:59:00 to 10:02:00, 180 seconds.
        /// </summary>
        public int BeforeSeconds { get; set; }
        public int AfterSeconds { get; set; }
        /// <summary>Clips asked for — and of them, how many came out.</summary>
        public int ClipsWanted { get; set; }
        public int ClipsReady { get; set; }
        public int ClipsFailed { get; set; }
        /// <summary>clean / noted / issue. Null while open.</summary>
        public string Outcome { get; set; }
        public string OutcomeNote { get; set; }
    }

    /// <summary>Mark one price check — what the reviewer saw of it.</summary>
    public class WatchMarkRequest
    {
        /// <summary>follow_up / no_follow_up / suspicious.</summary>
        public string Verdict { get; set; } = "";
        public string Note { get; set; }
        /// <summary>
        /// The listed marks leave out void, which PriceViewDto.Verdict can also hold. Void is
        /// therefore not a value a reviewer sends through this request.
        /// </summary>
        public long PriceViewId { get; set; }
    }

    public class CloseWatchRequest
    {
        /// <summary>clean / noted / issue.</summary>
        public string Outcome { get; set; } = "";
        public string Note { get; set; }
    }

    /// <summary>
    /// Cut the clips of one sale — called by the app the moment an invoice
    /// or order comes out, so the clip is right there when someone asks
    /// "how did this sale happen?".
    /// </summary>
    public class SaleClipRequest
    {
        /// <summary>
        /// Both ids are nullable, because a clip can hang on an invoice, an order, or neither.
        /// </summary>
        public Guid? InvoiceId { get; set; }
        public Guid? OrderId { get; set; }
        public Guid CustomerAccountId { get; set; }
        public Guid ShopId { get; set; }
        /// <summary>When it was printed — the moment the clip is centred on.</summary>
        public DateTimeOffset? PrintedAt { get; set; }
    }

    public class VideoClipDto
    {
        public Guid Id { get; set; }
        /// <summary>Sale / Watch / Test.</summary>
        public string Kind { get; set; } = "";
        /// <summary>Waiting / Pulling / Ready / Failed / Unavailable.</summary>
        public string Status { get; set; } = "";
        public string StatusLabel { get; set; } = "";
        public Guid ShopId { get; set; }
        public string ShopName { get; set; } = "";
        public Guid? CustomerAccountId { get; set; }
        public Guid? InvoiceId { get; set; }
        public string InvoiceNo { get; set; }
        public string Title { get; set; }
        /// <summary>Who is on the clip.</summary>
        public string UserName { get; set; }
        public int Channel { get; set; }
        public string CameraName { get; set; } = "";
        public DateTimeOffset MomentAt { get; set; }
        public DateTimeOffset StartAt { get; set; }
        public DateTimeOffset EndAt { get; set; }
        /// <summary>
        /// With MomentAt at 10:00:00, 60 seconds before and 120 after, StartAt is 09:59:00, EndAt
        /// is 10:02:00 and the clip runs 180 seconds.
        /// </summary>
        public int DurationSeconds { get; set; }
        public bool Audio { get; set; }
        public string Quality { get; set; } = "";
        public long SizeBytes { get; set; }
        /// <summary>
        /// The recorder receives the same count on ClipJob.Attempts, so a retried job knows how
        /// often it has already been tried.
        /// </summary>
        public int Attempts { get; set; }
        public string Error { get; set; }
        public bool Keep { get; set; }
        /// <summary>The price check that cut this clip — for clips kept to watch.</summary>
        public long? PriceViewId { get; set; }
        public bool IsTest { get; set; }
        /// <summary>'Recorder only' — from the live feed, not a recording.</summary>
        public bool Direct { get; set; }
        public string PlaceName { get; set; }
        /// <summary>What each open's OSD showed for this channel, most recent first.</summary>
        public List<string> Seen { get; set; } = new();
    }

    /// <summary>One clip to cut, as the recorder PC receives it.</summary>
    public class ClipJob
    {
        public Guid Id { get; set; }
        public string Kind { get; set; } = ""; // sale | watch
        public int Channel { get; set; }
        public DateTimeOffset StartAt { get; set; }
        public DateTimeOffset EndAt { get; set; }
        public bool Audio { get; set; }
        public string Quality { get; set; } = "480p"; // 240p / 480p / 720p / 1080p
        public int Attempts { get; set; }
    }

    /// <summary>The recorder's work in one reply — the clips and the DVR to cut them from.</summary>
    public class ClipJobsResponse
    {
        public List<ClipJob> Jobs { get; set; } = new();
        public DvrConfig Dvr { get; set; }
    }

    /// <summary>
    /// Everything the recorder PC needs to connect to one DVR — the central
    /// copy of the DVR credentials.
    /// </summary>
    public class DvrConfig
    {
        public string Brand { get; set; } = "";
        public string Host { get; set; } = "";
        /// <summary>
        /// 554 is the port registered for RTSP. ShopCamerasRequest defaults DvrPort to the same
        /// value.
        /// </summary>
        public int Port { get; set; } = 554;
        public string User { get; set; } = "";
        public string Password { get; set; } = "";
        /// <summary>
        /// Sent with every job list so the recorder can line StartAt and EndAt up with the DVR's
        /// own clock. The test windows on the settings page are how this offset gets checked.
        /// </summary>
        public int TimeOffsetMinutes { get; set; }
    }

    /// <summary>
    /// 'Test clips' on the DVR settings page: cut a clip from one or more
    /// cameras/windows on the recorder without tying it to a sale, play it
    /// back, and delete anything that doesn't look right.
    /// </summary>
    public class TestClipsRequest
    {
        /// <summary>What the page had highlighted at the time.</summary>
        public string Place { get; set; } = "shop"; // shop | warehouse
        public Guid PlaceId { get; set; }
        public bool SavedRecorder { get; set; } = true;
        public List<ShopCameraDto> Cameras { get; set; } = new();
        /// <summary>
        /// eg 10:30–11:00 and 18:00–18:30 in one test. What the camera OSD
        /// shows around those windows is what decides whether the recorder
        /// reads the same time the same way.
        /// </summary>
        public List<TestWindow> Windows { get; set; } = new();
        /// <summary>
        /// Something real to hang a sale clip to while testing;
        /// when absent the tests are labelled manually.
        /// </summary>
        public Guid? CustomerAccountId { get; set; }
        public Guid? InvoiceId { get; set; }
        /// <summary>Record sound as well.</summary>
        public bool Audio { get; set; } = true;
        /// <summary>480p / 720p / 1080p — what the settings page had highlighted.</summary>
        public string Quality { get; set; } = "480p";
        /// <summary>'Simulate failure' — deliberately can't connect.</summary>
        public bool Simulate { get; set; }
    }

    public class TestWindow
    {
        public DateTimeOffset StartAt { get; set; }
        public DateTimeOffset EndAt { get; set; }
    }

    /// <summary>What the server created in answer to a test — the page waits on these.</summary>
    public class TestClipsResponse
    {
        public DvrConfig Dvr { get; set; }
        public List<ClipJob> Jobs { get; set; } = new();
        public List<VideoClipDto> Clips { get; set; } = new();
    }

    /// <summary>
    /// A clip the recorder could not cut. Unavailable means the shop's DVR
    /// holds no footage for that time.
    /// </summary>
    public class ClipFailRequest
    {
        public string Error { get; set; } = "";
        /// <summary>
        /// True separates a gap in the DVR's footage from a connection or cutting error. Error
        /// holds the text in both cases.
        /// </summary>
        public bool Unavailable { get; set; }
    }

    public class VideoStorageDto
    {
        public long UsedBytes { get; set; }
        /// <summary>0 = no quota configured — storage usage is then unlimited.</summary>
        public long QuotaBytes { get; set; }
        public int Clips { get; set; }
        public int SaleClips { get; set; }
        public int WatchClips { get; set; }
        /// <summary>Average over cut clips — the basis for the capacity estimate.</summary>
        public long AverageClipBytes { get; set; }
        /// <summary>How many sales fit in the free space left.</summary>
        public int CapacitySales { get; set; }
        /// <summary>How many days of sale video the free space is likely enough for.</summary>
        public int CapacityDays { get; set; }
        public int DeletedLast30Days { get; set; }
        public List<VideoClipDto> Queue { get; set; } = new();
        public int TestClips { get; set; }
        public long TestBytes { get; set; }
    }

    /// <summary>Where sale videos go (settings screen).</summary>
    public class ShopSetupDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = "";
        public string Code { get; set; } = "";
        public string Wilaya { get; set; } = "";
        public bool IsActive { get; set; }

        // Radius geofence — a coordinate plus a wifi code.
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int RadiusMeters { get; set; }
        public string WifiSsid { get; set; }
        public bool AutoCheckIn { get; set; }
        public bool AllowManualCheckIn { get; set; }
        public bool PricesInsideOnly { get; set; }
        public int ExitQuestionMinutes { get; set; }

        // DVR.
        public string DvrBrand { get; set; }
        public string DvrHost { get; set; }
        /// <summary>
        /// Defaults to 0 here, unlike the 554 in ShopCamerasRequest, so an unsaved DVR reads as
        /// port 0.
        /// </summary>
        public int DvrPort { get; set; }
        public string DvrUser { get; set; }
        /// <summary>
        /// The settings page only learns whether a password is stored. The password itself comes in
        /// through ShopCamerasRequest.DvrPassword and goes out to the recorder in DvrConfig.
        /// </summary>
        public bool DvrHasPassword { get; set; }
        public int MainCameraChannel { get; set; }
        public List<ShopCameraDto> Cameras { get; set; } = new();
        public int ClipBeforeSeconds { get; set; }
        public int ClipAfterSeconds { get; set; }
        public bool ClipAudio { get; set; }
        public string ClipQuality { get; set; } = "480p";
        public int DvrRetentionDays { get; set; }

        /// <summary>Recorder health for this DVR — not-set / ok / not-seen / failing.</summary>
        public string DvrStatus { get; set; } = "not_set";
        public DateTimeOffset? DvrSeenAt { get; set; }
        public string DvrError { get; set; }
        public int DvrTimeOffsetMinutes { get; set; }

        public int Employees { get; set; }
        public int InsideNow { get; set; }
        public int OnMissionNow { get; set; }

        /// <summary>The warehouses counted by this branch, with their own geofences.</summary>
        public List<WarehouseSetupDto> Warehouses { get; set; } = new();
    }

    public class WarehouseSetupDto
    {
        public Guid Id { get; set; }
        public Guid ShopId { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Nullable, unlike the shop's own coordinates, because a warehouse may have no geofence
        /// position of its own yet.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public int RadiusMeters { get; set; }
    }

    public class ShopCameraDto
    {
        public int Channel { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// A camera added without setting this flag counts as enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }

    public class ShopLocationRequest
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// This has no default, so a body that leaves it out arrives as 0.
        /// </summary>
        public int RadiusMeters { get; set; }

        /// <summary>SSID of the shop's WiFi — the second geofence signal. Optional.</summary>
        public string WifiSsid { get; set; }

        /// <summary>Punch in by itself when the employee walks in and wifi confirms.</summary>
        public bool AutoCheckIn { get; set; }

        /// <summary>Allow punching in by hand, inside the radius.</summary>
        public bool AllowManualCheckIn { get; set; }

        /// <summary>Hide prices unless the employee is at the shop.</summary>
        public bool PricesInsideOnly { get; set; }

        /// <summary>0 to turn stepping-out questions off.</summary>
        public int ExitQuestionMinutes { get; set; }
    }

    /// <summary>The shop's DVR and cameras, as the settings page saves them.</summary>
    public class ShopCamerasRequest
    {
        public string DvrBrand { get; set; }
        public string DvrHost { get; set; }
        public int DvrPort { get; set; } = 554;
        public string DvrUser { get; set; }
        public string DvrPassword { get; set; }
        public int DvrTimeOffsetMinutes { get; set; }
        public List<ShopCameraDto> Cameras { get; set; } = new();
        /// <summary>
        /// Defaults to channel 1.
        /// </summary>
        public int MainCameraChannel { get; set; } = 1;
        /// <summary>
        /// Per-shop clip window around a sale moment. With these defaults a print at 14:00:00 asks
        /// for 13:59:00 to 14:04:00, five minutes in all. This differs from the 60 and 120 seconds
        /// that OpenWatchRequest defaults to.
        /// </summary>
        public int ClipBeforeSeconds { get; set; } = 60;
        public int ClipAfterSeconds { get; set; } = 240;
        public bool ClipAudio { get; set; } = true;
        public string ClipQuality { get; set; } = "480p";
        public int DvrRetentionDays { get; set; } = 14;
    }

    public class WarehouseLocationRequest
    {
        // Nullable: 'take my current location' only SETS the coordinates —
        // omitting them must not detach this warehouse from the branch geofence.
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        /// <summary>
        /// The default of 80 only applies when the body leaves the radius out. WarehouseSetupDto
        /// itself defaults to 0.
        /// </summary>
        public int RadiusMeters { get; set; } = 80;
    }

    /// <summary>The recorder's report on reaching a DVR.</summary>
    public class DvrPingRequest
    {
        public bool Ok { get; set; }
        public string Error { get; set; }
    }

    public class EmployeeAppSettingsRequest
    {
        /// <summary>Allow taking screenshots.</summary>
        public bool AllowScreenshots { get; set; }

        /// <summary>
        /// Every employee — and everyone assigned to a warehouse — may see
        /// prices unless turned off. The app defaults to showing them.
        /// </summary>
        public bool CanViewPrices { get; set; } = true;

        /// <summary>Warehouse every employee catalogues into.</summary>
        public Guid? WarehouseId { get; set; }
    }

    /// <summary>One stocktake order — a branch task or a Friday full count.</summary>
    public class CountTaskDto
    {
        public Guid Id { get; set; }
        public string No { get; set; } = "";
        /// <summary>branch / friday / custom.</summary>
        public string Kind { get; set; } = "";
        public string Title { get; set; } = "";
        public string Branch { get; set; } = "";
        public Guid WarehouseId { get; set; }
        /// <summary>scheduled / counting / closed / cancelled.</summary>
        public string Status { get; set; } = "";
        public string Date { get; set; } = "";
        public DateTimeOffset? Deadline { get; set; }
        public string Note { get; set; }
        public string SentBy { get; set; }
        public List<string> Categories { get; set; } = new();
        public List<CountWorker> Workers { get; set; } = new();
        public int Items { get; set; }
        /// <summary>
        /// For example, Items 120 with Counted 90 leaves 30 not yet counted.
        /// </summary>
        public int Counted { get; set; }
        /// <summary>
        /// Depends on who is asking, so the same task gives different values to different counters.
        /// </summary>
        public int CountedByMe { get; set; }
        public int CountedTwice { get; set; }
        public int Recount { get; set; }
        public bool Late { get; set; }
    }

    public class CountWorker
    {
        public Guid EmployeeId { get; set; }
        public string FullName { get; set; } = "";
        public int Items { get; set; }
    }

    /// <summary>One item as the counter sees it.</summary>
    public class CountItemDto
    {
        public Guid ItemId { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        public string Category { get; set; }
        public string Barcode { get; set; }
        public bool TracksSerial { get; set; }
        /// <summary>
        /// todo / by_me / elsewhere / recount — mine, somebody else's, or sent
        /// back. "Elsewhere" means two people walking the same shelf.
        /// </summary>
        public string State { get; set; } = "todo";
        public List<PriorCount> Prior { get; set; } = new();
        public bool Recount { get; set; }
    }

    public class PriorCount
    {
        public string By { get; set; } = "";
        public bool Mine { get; set; }
        public DateTimeOffset At { get; set; }
    }

    public class CountLookupRequest
    {
        /// <summary>The barcode as scanned, or the code/name as typed.</summary>
        public string Query { get; set; } = "";
        /// <summary>How to match the query; barcode by default.</summary>
        public string By { get; set; } = "barcode";
    }

    public class CountLookupResult
    {
        public CountItemDto Item { get; set; }
        /// <summary>Nothing like it in the stock at all — own, handwritten or a smudged print.</summary>
        public bool Unknown { get; set; }
        /// <summary>In the stock, but not in this task (different category) — the counter is told, not steered into counting it here.</summary>
        public bool NotInTask { get; set; }
        /// <summary>Several candidates — the counter picks.</summary>
        public List<CountItemDto> Matches { get; set; } = new();
    }

    public class CountEntryRequest
    {
        public Guid ItemId { get; set; }
        public int Quantity { get; set; }
        /// <summary>Required by the server when the count is short — the app asks after saving.</summary>
        public string Note { get; set; }
        /// <summary>Taken on the phone with no signal — the counter's own id, so a resend adds nothing.</summary>
        public string ClientId { get; set; }
        /// <summary>When it was counted on the phone, not when the upload arrived.</summary>
        public DateTimeOffset? CountedAt { get; set; }
        /// <summary>IMEI / serial numbers. Anything already seen in THIS task is kept but flagged.</summary>
        public List<string> Serials { get; set; } = new();
    }

    public class CountEntryResult
    {
        public bool Saved { get; set; }
        public CountItemDto Item { get; set; } = new();
        /// <summary>The same ClientId already saved (no-signal resend) — nothing added, nothing judged.</summary>
        public bool Duplicate { get; set; }
        public int CountedByMe { get; set; }
        public int Remaining { get; set; }
        /// <summary>Serials already counted on this same task — now on two lines, so one short and one over.</summary>
        public List<string> RepeatedSerials { get; set; } = new();
    }

    public class CountUnknownRequest
    {
        public string Barcode { get; set; } = "";
        /// <summary>
        /// Defaults to 1 when the counter sends no number.
        /// </summary>
        public int Quantity { get; set; } = 1;
        public string Note { get; set; }
        public Guid? PhotoFileId { get; set; }
    }

    public class CreateCountOrderRequest
    {
        /// <summary>
        /// One order can cover several warehouses — e.g. the branch port plus
        /// its stock rooms. Employees are free to wander across these.
        /// </summary>
        public List<Guid> WarehouseIds { get; set; } = new();
        /// <summary>
        /// Stock categories to count. Broader than the item type — empty
        /// means the whole list: boxed phones, used phones, panes, pouches,
        /// accessories.
        /// </summary>
        public List<string> Categories { get; set; } = new();
        public List<Guid> EmployeeIds { get; set; } = new();
        /// <summary>Same-day orders leave this unset — counted immediately in any case.</summary>
        public DateTimeOffset? Deadline { get; set; }
        public string Note { get; set; }
    }

    /// <summary>Weekly automatic order — what the settings page reads and writes.</summary>
    public class CountScheduleDto
    {
        public bool Enabled { get; set; }
        /// <summary>0 Sunday – 6 Saturday (branch standard).</summary>
        public int Day { get; set; } = 6;
        /// <summary>
        /// Clock times are kept as strings. The zone named here applies to both Start and Deadline.
        /// </summary>
        public string Start { get; set; } = "08:00"; // Africa/Algiers
        public string Deadline { get; set; } = "12:00";
        public List<Guid> WarehouseIds { get; set; } = new();
        public int Branches { get; set; }
        public string NextRun { get; set; }
    }

    /// <summary>One card of the reconciliation — the manager's gate.</summary>
    public class CountReviewDto
    {
        public CountTaskDto Task { get; set; } = new();
        public List<CountReviewLine> Lines { get; set; } = new();
        /// <summary>Barcodes nobody could match to the stock.</summary>
        public List<CountReportDto> Unknown { get; set; } = new();
        public int Matching { get; set; }
        public int Short { get; set; }
        public int Over { get; set; }
        public int Twice { get; set; }
        public int Disagree { get; set; }
        public int NotCounted { get; set; }
        /// <summary>No line at Disagree — Approve is allowed only then.</summary>
        public bool CanApprove { get; set; }
        public string BlockReason { get; set; }
    }

    public class CountReviewLine
    {
        public Guid LineId { get; set; }
        public Guid ItemId { get; set; }
        public string Code { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>What the stock said WHEN the order was sent — the counter's reference.</summary>
        public int ExpectedAtCount { get; set; }
        /// <summary>Sales that left the expected. Printed on the line, never hidden.</summary>
        public int MovedAfter { get; set; }
        public string MovedNote { get; set; }
        /// <summary>Each counter's own attempt.</summary>
        public List<CountEntryDto> Entries { get; set; } = new();
        public bool TracksSerial { get; set; }
        public List<string> MissingSerials { get; set; } = new();
        /// <summary>Serials that showed up somewhere the system never placed them — a bad scan reads as found, and Approve would silently take the count at its word unless this is said.</summary>
        public List<SerialWhere> ExtraSerials { get; set; } = new();
        /// <summary>
        /// Match / Short / Over / Disagree. Disagree is the only state that
        /// blocks Approve — a short line is shortage, not an error.
        /// </summary>
        public string State { get; set; } = "";
        /// <summary>What the manager approved. Only this posts.</summary>
        public int? Approved { get; set; }
        public int? Difference { get; set; }
        /// <summary>Asked to be counted again — the row reopens, the old attempt stays in the history.</summary>
        public bool Recount { get; set; }
    }

    public class SerialWhere
    {
        public string Serial { get; set; } = "";
        /// <summary>Where it was already seen ("branch" / "warehouse") — the manager rules.</summary>
        public string Where { get; set; }
    }

    public class CountEntryDto
    {
        public Guid Id { get; set; }
        public string By { get; set; } = "";
        public string Initials { get; set; } = "";
        public int Quantity { get; set; }
        public DateTimeOffset At { get; set; }
        public string Note { get; set; }
    }

    public class CountReportDto
    {
        public Guid Id { get; set; }
        public string By { get; set; } = "";
        public string Barcode { get; set; } = "";
        public int Quantity { get; set; }
        public string Note { get; set; }
        public DateTimeOffset At { get; set; }
        public Guid? PhotoFileId { get; set; }
    }

    /// <summary>What the manager decides on one line — approve a number, or nothing and say why.</summary>
    public class CountDecisionRequest
    {
        public List<CountDecision> Lines { get; set; } = new();
    }

    public class CountDecision
    {
        public Guid LineId { get; set; }
        public int? Approved { get; set; }
    }

    /// <summary>Send lines back to be counted again — no counterarguing, history kept.</summary>
    public class CountRecountRequest
    {
        public List<Guid> LineIds { get; set; } = new();
    }

    /// <summary>
    /// What an employee did or reported in their timeline — attendance,
    /// mission start/end, stepping out/in, old-address attempts, client
    /// reviews, screenshots.
    /// </summary>
    public class ActivityDto
    {
        public long Id { get; set; }
        /// <summary>attendance / mission / outside / outside_report / issue / client_review / screenshot.</summary>
        public string Type { get; set; } = "";
        public string Title { get; set; } = "";
        public string Group { get; set; } = "";
        public DateTimeOffset At { get; set; }
        public string Detail { get; set; }
        public int? DistanceMeters { get; set; }
        /// <summary>
        /// Nullable here, unlike PriceViewDto.Inside, because not every activity type carries a
        /// position.
        /// </summary>
        public bool? Inside { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public bool Alert { get; set; }
    }
}
