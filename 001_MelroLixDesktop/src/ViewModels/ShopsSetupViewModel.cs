/*
 * Backs an admin screen for setting up each shop and its warehouses: location and check-in rules,
 * recorder and camera settings, clip storage, and a per-shop rule toggle. LoadAsync pulls the
 * setup and rule lists from the API and rebuilds the shop and warehouse rows. Assigning Selected
 * triggers Fill, which copies the chosen row's stored values into the editable form fields and
 * refreshes storage. Each save command sends the form fields back through a PUT request and then
 * calls LoadAsync, which reselects the same row by Id and refills the form from the server's copy.
 * Many display properties are computed, so Notify and the change hooks raise their notifications
 * by hand.
 */
using System.Collections.ObjectModel;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// المسؤول يضبط كل محل: موقعه وشبكته وحدود GPS الخاصة به، وكامير​اته وجهاز التسجيل
/// والتصوير التلقائي. الهاتف يقرأ هذه القيم عند التسجيل ويطبّق ما وصله — فيعمل المحل
/// بها دون أي نص مثبّت في برنامج الهاتف.
/// </summary>
public partial class ShopsSetupViewModel : ViewModelBase
{
    /// <summary>
    /// Gives access to the API client, screen navigation through Push, and this computer's recorder
    /// agent through Recorder.
    /// </summary>
    private readonly ShellViewModel shell;
    [ObservableProperty] private PlaceRow? selected;
    /// <summary>
    /// Holds the tab key "loc", "cams" or "sale". It is read only through TabLoc, TabCams and
    /// TabSale, which also depend on whether a shop or a warehouse is selected.
    /// </summary>
    [ObservableProperty] private string tab = "loc";
    [ObservableProperty] private string? toast;
    [ObservableProperty] private VideoStorageDto? storage;

    public ObservableCollection<PlaceRow> Shops { get; } = new();
    public ObservableCollection<PlaceRow> Warehouses { get; } = new();
    public ObservableCollection<CameraRow> Cameras { get; } = new();

    // حقول موقع المحل وقواعده
    [ObservableProperty] private string lat = "", lng = "";
    /// <summary>
    /// Radius is a double so the slider and map picker can set it. Saves truncate it with an int
    /// cast.
    /// </summary>
    [ObservableProperty] private double radius = 80;
    [ObservableProperty] private string wifi = "";
    [ObservableProperty] private bool autoCheckIn = true;
    [ObservableProperty] private bool allowManual = true;
    [ObservableProperty] private bool pricesInside = true;
    [ObservableProperty] private int exitMinutes = 10;
    [ObservableProperty] private MapPickerViewModel? picker;
    [ObservableProperty] private bool ownLocation;

    // حقول جهاز التسجيل
    [ObservableProperty] private string brand = "hikvision";
    /// <summary>
    /// Port and Retention are text fields that saves parse, falling back to 554 and 14 when they
    /// don't parse. DvrPassword holds only a newly typed password and is emptied each time a shop
    /// is filled in.
    /// </summary>
    [ObservableProperty] private string host = "", port = "554", dvrUser = "", dvrPassword = "";
    /// <summary>
    /// The clip window is in whole minutes but stored in seconds, so Fill divides by 60 and
    /// SaveCamerasAsync multiplies back.
    /// </summary>
    [ObservableProperty] private int beforeMinutes = 1, afterMinutes = 4;
    [ObservableProperty] private bool audio = true;
    [ObservableProperty] private string quality = "480p", retention = "14";

    /// <summary>قوائم الاختيار — الدروب داون يحتاج قائمة صريحة.</summary>
    public List<int> ExitOptions { get; } = [5, 10, 15, 20, 30];
    public List<int> MinuteOptions { get; } = [0, 1, 2, 3, 4, 5, 6, 8, 10];
    public List<string> Brands { get; } = ["hikvision", "dahua", "rtsp"];
    public List<string> Qualities { get; } = ["480p", "720p"];

    public ShopsSetupViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // Starts the first load without waiting for it, so the lists stay empty until the API
        // answers.
        _ = LoadAsync();
    }

    [RelayCommand] private void SetTab(string t) => Tab = t;
    /// <summary>
    /// Marks at most one row across both lists as selected, or none when value is null, then
    /// refills the form from that row.
    /// </summary>
    partial void OnSelectedChanged(PlaceRow? value)
    {
        foreach (var p in Shops.Concat(Warehouses)) p.IsSelected = p == value;
        Fill();
    }
    /// <summary>
    /// The tab flags are computed, so a tab change must raise them through Notify.
    /// </summary>
    partial void OnTabChanged(string value) => Notify();

    [RelayCommand]
    private async Task LoadAsync() => await RunAsync(async () =>
    {
        // Remembers the current row's Id so the same place stays selected after the rows are
        // rebuilt.
        var keep = Selected?.Id;
        var all = await shell.Api.GetAsync<List<ShopSetupDto>>("api/setup/shops");
        // قواعد قبول طلب البيع بلا كشف حساب — تأتي من /api/shops (مصدر الكامل وحده يضبطها)
        try { shopRules = await shell.Api.GetAsync<List<ShopDto>>("api/shops"); } catch { }
        Shops.Clear();
        Warehouses.Clear();
        foreach (var s in all)
        {
            Shops.Add(new PlaceRow(s, null, this));
            // المخازن المستقلة التي لها موقع خاص تعرض كسجل مستقل. المخزن الذي يشارك موقع
            // محله لا يحتل صفاً مكرراً بنفس الاسم ولا ينشئ سجلاً تلقائياً؛ الاختيار أدناه
            // يبقيه مرتبطاً بموقع المحل حتى إذا كان له سجل قديم.
            foreach (var w in s.Warehouses.Where(w => w.Name.Length > 0 && w.Name != s.Name))
                Warehouses.Add(new PlaceRow(null, w, this));
        }
        // The rebuilt rows are matched by Id. If the remembered place is gone, the first shop is
        // chosen, or null when there are no shops.
        Selected = Shops.Concat(Warehouses).FirstOrDefault(p => p.Id == keep)
                   ?? Shops.FirstOrDefault();
        await LoadStorageAsync();
    });

    /// <summary>
    /// Caches the rule records from api/shops. Fill reads AllowOrderWithoutStatement from here, and
    /// SaveRuleAsync updates the matching entry after a save.
    /// </summary>
    private List<ShopDto> shopRules = [];

    // العرض
    public bool IsShop => Selected?.Shop != null;
    public bool IsWarehouse => Selected?.Warehouse != null;
    /// <summary>
    /// A warehouse has only the location tab, so TabLoc is true for it whatever Tab holds, while
    /// the camera and sale tabs need a shop. Example: Tab "cams" with a warehouse selected gives
    /// TabLoc true and TabCams false.
    /// </summary>
    public bool TabLoc => Tab == "loc" || IsWarehouse;
    public bool TabCams => Tab == "cams" && IsShop;
    public bool TabSale => Tab == "sale" && IsShop;

    public string Title => Selected?.Name ?? "";
    public string Subtitle
    {
        get
        {
            if (Selected?.Shop is { } s) return $"{s.Wilaya} · {s.Employees} موظفاً";
            if (Selected?.Warehouse is { } w)
            {
                // Finds the parent shop row by ShopId. If none matches, the name part is null and
                // the text ends after the prefix.
                var shop = Shops.FirstOrDefault(x => x.Shop.Id == w.ShopId);
                return "مخزن تابع لمحل " + shop?.Name;
            }
            return "";
        }
    }
    public string Presence =>
        Selected?.Shop is { } p ? $"{p.InsideNow} داخل النطاق الآن · {p.OnMissionNow} في مهمة" : "";

    public string BrandLabel(string b) => b switch
    {
        "hikvision" => "Hikvision",
        "dahua" => "Dahua",
        _ => "RTSP عام",
    };

    public string DvrStatusText => Selected?.Shop?.DvrStatus switch
    {
        "ok" => "متصل",
        "offline" => "غير متصل",
        "unknown" => "لم يُختبر بعد",
        _ => "لم يُضبط",
    };
    /// <summary>
    /// Maps the status to a style key. Anything other than ok or offline, null included, falls to
    /// grey.
    /// </summary>
    public string DvrStatusKind => Selected?.Shop?.DvrStatus switch
    {
        "ok" => "Matched",
        "offline" => "Late",
        _ => "grey",
    };
    public string DvrSeen => Selected?.Shop?.DvrSeenAt is { } t
        ? "آخر اتصال من جهاز المحل " + W.Local(t, "dd/MM HH:mm")
        : "يظهر الاتصال حين يعمل البرنامج على جهاز المحل";
    public bool HasPassword => Selected?.Shop?.DvrHasPassword ?? false;
    public string PasswordHint => HasPassword
        ? "•••••• محفوظة مشفّرة — اكتب كلمة جديدة لتغييرها"
        : "كلمة مرور جهاز التسجيل";

    public string RadiusText => $"{Radius:0} m";
    /// <summary>
    /// Parsed with the same format provider that Fill writes the fields with. Text that doesn't
    /// parse gives 0 rather than an error.
    /// </summary>
    public double MapLat => double.TryParse(Lat, System.Globalization.NumberStyles.Float, W.Inv, out var v) ? v : 0;
    public double MapLng => double.TryParse(Lng, System.Globalization.NumberStyles.Float, W.Inv, out var v) ? v : 0;

    private void Notify()
    {
        // These properties are computed from Selected and Tab and have no notifying setters, so
        // each selection or tab change raises them here.
        foreach (var n in new[]
        {
            nameof(IsShop), nameof(IsWarehouse), nameof(TabLoc), nameof(TabCams), nameof(TabSale),
            nameof(Title), nameof(Subtitle), nameof(Presence), nameof(DvrStatusText),
            nameof(DvrStatusKind), nameof(DvrSeen), nameof(HasPassword), nameof(PasswordHint),
            nameof(DvrErrorText), nameof(HasDvrError),
        }) OnPropertyChanged(n);
    }

    // ---- السعة والتخزين ----
    private async Task LoadStorageAsync()
    {
        try
        {
            // The shopId query is added only when a shop is selected. For a warehouse or no
            // selection, the request carries no filter.
            var s = await shell.Api.GetAsync<VideoStorageDto>(
                "api/videos/storage" + (Selected?.Shop is { } sh ? $"?shopId={sh.Id}" : ""));
            Storage = s;
        }
        catch { Storage = null; }
        // The storage-derived properties are computed, so they are raised after each attempt,
        // including a failed one that left Storage null.
        foreach (var n in new[] { nameof(UsedPct), nameof(UsedText), nameof(CapacityText),
                                  nameof(NearFull), nameof(Queue), nameof(HasQueue) })
            OnPropertyChanged(n);
    }

    /// <summary>
    /// The QuotaBytes &gt; 0 pattern avoids dividing by zero, and the result is capped at 100.
    /// Example: 9.5 GB used of a 10 GB quota gives 95, which makes NearFull true.
    /// </summary>
    public double UsedPct => Storage is { QuotaBytes: > 0 }
        ? Math.Min(100, 100.0 * Storage.UsedBytes / Storage.QuotaBytes) : 0;
    public string UsedText => Storage is null ? ""
        : $"{W.Size(Storage.UsedBytes)} من {W.Size(Storage.QuotaBytes)}";
    public string CapacityText => Storage is null ? "" :
        $"1 GB ≈ {Storage.CapacitySales} عملية بيع ≈ {Math.Min(Storage.CapacityDays, 999)} يوماً · {Storage.Clips} مقطعاً محفوظاً";
    public bool NearFull => UsedPct >= 90;
    /// <summary>الحجم المتوقع للمقطع الواحد حسب الجودة — حتى لا يفاجأ المسؤول بالمساحة.</summary>
    public string ClipSize => Quality == "720p" ? "≈ 12 MB لكل عملية بيع" : "≈ 6 MB لكل عملية بيع (موصى به)";
    public List<QueueRow> Queue => Storage?.Queue.Select(q => new QueueRow(q, this)).ToList() ?? [];
    /// <summary>
    /// With Storage null, the lifted comparison null &gt; 0 is false, so no queue is shown.
    /// </summary>
    public bool HasQueue => Storage?.Queue.Count > 0;

    private void Fill()
    {
        // Cameras are cleared for any selection, so a warehouse or an empty selection shows no
        // camera rows.
        Cameras.Clear();
        if (Selected?.Shop is { } s)
        {
            Lat = s.Latitude.ToString("0.00000", W.Inv);
            Lng = s.Longitude.ToString("0.00000", W.Inv);
            Radius = s.RadiusMeters; Wifi = s.WifiSsid ?? "";
            AutoCheckIn = s.AutoCheckIn; AllowManual = s.AllowManualCheckIn;
            PricesInside = s.PricesInsideOnly; ExitMinutes = s.ExitQuestionMinutes;
            Brand = s.DvrBrand ?? "hikvision"; Host = s.DvrHost ?? ""; Port = s.DvrPort.ToString(W.Inv);
            DvrUser = s.DvrUser ?? ""; DvrPassword = "";
            // Integer division drops leftover seconds: 90 stored seconds show as 1 minute, and the
            // next camera save writes 60.
            BeforeMinutes = s.ClipBeforeSeconds / 60; AfterMinutes = s.ClipAfterSeconds / 60;
            Audio = s.ClipAudio; Quality = s.ClipQuality;
            Retention = s.DvrRetentionDays.ToString(W.Inv);
            Offset = OffsetOption.For(s.DvrTimeOffsetMinutes);
            // اختبار اتصال مختلف لمحلّ آخر فلا تُعرض نتيجته هنا ولا يُسمح بأن تطابقه.
            if (Check?.ShopId != s.Id) Check = null;

            // A shop with no cameras gets one placeholder row on channel 1. That row is marked
            // main only if MainCameraChannel is 1.
            foreach (var c in s.Cameras.Count > 0 ? s.Cameras
                     : new List<ShopCameraDto> { new() { Channel = 1, Name = "الصندوق" } })
                Cameras.Add(new CameraRow(c.Channel, c.Name, c.Enabled, c.Channel == s.MainCameraChannel, this));

            // loadingRule stops OnAllowWithoutStatementChanged from sending a save while the
            // stored value is only being loaded. A shop missing from shopRules shows false.
            loadingRule = true;
            AllowWithoutStatement =
                shopRules.FirstOrDefault(r => r.Id == s.Id)?.AllowOrderWithoutStatement ?? false;
            loadingRule = false;
        }
        else if (Selected?.Warehouse is { } w)
        {
            // المخزن يتبع موقع محله — إن لم يكن له موقع خاص يعرض موقع المحل.
            OwnLocation = w.Latitude != null;
            // A warehouse without its own coordinates shows its parent shop's coordinates, or 0
            // when no parent row is found.
            var parent = Shops.FirstOrDefault(x => x.Shop.Id == w.ShopId)?.Shop;
            Lat = (w.Latitude ?? parent?.Latitude ?? 0).ToString("0.00000", W.Inv);
            Lng = (w.Longitude ?? parent?.Longitude ?? 0).ToString("0.00000", W.Inv);
            Radius = w.RadiusMeters;
        }

        Notify();
        _ = LoadStorageAsync();
    }

    [RelayCommand]
    private async Task SaveLocationAsync() => await RunAsync(async () =>
    {
        // Both coordinates must parse with the same format provider used to write them. Otherwise
        // Error is set and nothing is sent.
        if (!double.TryParse(Lat, System.Globalization.NumberStyles.Float, W.Inv, out var la)
            || !double.TryParse(Lng, System.Globalization.NumberStyles.Float, W.Inv, out var lo))
        { Error = "اكتب خط العرض والطول بأرقام، مثل 33.36830"; return; }

        if (Selected?.Warehouse is { } w)
        {
            // With OwnLocation off, null coordinates are sent, so the warehouse is saved without a
            // position of its own and only the radius is stored.
            await shell.Api.PutAsync<WarehouseSetupDto>($"api/setup/warehouses/{w.Id}/location",
                new WarehouseLocationRequest
                {
                    Latitude = OwnLocation ? la : null,
                    Longitude = OwnLocation ? lo : null,
                    RadiusMeters = (int)Radius,
                });
            Toast = OwnLocation ? $"حُفظ موقع {w.Name} ونطاقه {Radius:0} م" : w.Name + " يستعمل موقع المحل";
        }
        else if (Selected?.Shop is { } s)
        {
            // The int cast truncates Radius (80.7 becomes 80), and a Wi-Fi name made only of
            // spaces is sent as null.
            await shell.Api.PutAsync<ShopSetupDto>($"api/setup/shops/{s.Id}/location", new ShopLocationRequest
            {
                Latitude = la, Longitude = lo, RadiusMeters = (int)Radius,
                WifiSsid = Wifi.Trim().Length == 0 ? null : Wifi.Trim(),
                AutoCheckIn = AutoCheckIn, AllowManualCheckIn = AllowManual,
                PricesInsideOnly = PricesInside, ExitQuestionMinutes = ExitMinutes,
            });
            Toast = $"حُفظ موقع {s.Name} وقواعد الحضور. تصل للهواتف في التسجيل القادم.";
        }
        // The reload refills the form from what the server now holds.
        await LoadAsync();
    });

    [RelayCommand]
    private void AddCamera()
    {
        // The next channel is one above the highest existing channel, not the count: channels 1
        // and 3 give 4.
        var ch = Cameras.Count == 0 ? 1 : Cameras.Max(c => c.Channel) + 1;
        // Cameras.Count == 0 is evaluated before Add, so only the first camera added to an empty
        // list becomes main.
        Cameras.Add(new CameraRow(ch, $"كاميرا {ch}", true, Cameras.Count == 0, this));
    }
    public void SetMain(CameraRow row)
    {
        // Keeps a single main camera by clearing the flag on every other row.
        foreach (var c in Cameras) c.IsMain = c == row;
    }
    /// <summary>
    /// Removing the main camera leaves none marked, so saves and tests then fall back to the first
    /// row, or to channel 1 when the list is empty.
    /// </summary>
    public void Remove(CameraRow row) => Cameras.Remove(row);

    [RelayCommand]
    private async Task SaveCamerasAsync() => await RunAsync(async () =>
    {
        if (Selected?.Shop is not { } s) return;
        if (!int.TryParse(Port, out var p)) p = 554;
        if (!int.TryParse(Retention, out var ret)) ret = 14;
        var main = Cameras.FirstOrDefault(c => c.IsMain) ?? Cameras.FirstOrDefault();
        // With a blank host, both brand and host are sent as null. An empty password box is sent
        // as null rather than an empty string. AfterMinutes of 0 is raised to one minute, while
        // BeforeMinutes may stay 0.
        await shell.Api.PutAsync<ShopSetupDto>($"api/setup/shops/{s.Id}/cameras", new ShopCamerasRequest
        {
            DvrBrand = Host.Trim().Length == 0 ? null : Brand,
            DvrHost = Host.Trim().Length == 0 ? null : Host.Trim(),
            DvrPort = p,
            DvrUser = DvrUser.Trim(),
            DvrPassword = DvrPassword.Length == 0 ? null : DvrPassword,
            Cameras = Cameras.Select(c => new ShopCameraDto
            {
                Channel = c.Channel, Name = c.Name.Trim(), Enabled = c.Enabled,
            }).ToList(),
            MainCameraChannel = main?.Channel ?? 1,
            ClipBeforeSeconds = BeforeMinutes * 60,
            ClipAfterSeconds = Math.Max(1, AfterMinutes) * 60,
            ClipAudio = Audio,
            ClipQuality = Quality,
            DvrRetentionDays = ret,
            DvrTimeOffsetMinutes = Offset?.Minutes ?? 0,
        });
        Toast = "حُفظت إعدادات كاميرات " + s.Name;
        await LoadAsync();
    });

    /// <summary>
    /// Only storage is reloaded, since a retry changes the clip queue and not the shop setup.
    /// </summary>
    public Task RetryAsync(VideoClipDto c) => RunAsync(async () =>
    {
        await shell.Api.PostAsync<object>($"api/videos/{c.Id}/retry", null);
        await LoadStorageAsync();
    });

    /// <summary>اختبار يدوي — كاميرا كاميرا، بلا قاعدة ولا محل.</summary>
    [RelayCommand]
    private void OpenTestMode() => shell.Push(new CamTestViewModel(shell, Selected?.Shop?.Id));

    /// <summary>
    /// جهاز التسجيل كما هو في الخانات الآن. كلمة المرور المحفوظة مشفرة في الخادم ولا تقرأ
    /// بلا سبب، فتؤخذ منه حين لا يكتب المسؤول كلمة جديدة.
    /// </summary>
    private async Task<DvrConfig?> FormRecorderAsync(ShopSetupDto s)
    {
        if (Host.Trim().Length == 0) { Error = "اكتب عنوان جهاز التسجيل أولاً."; return null; }
        var pass = DvrPassword;
        // The stored password is fetched only when the box is empty and the server reports one.
        // Otherwise the typed value is used, or an empty one when nothing is stored.
        if (pass.Length == 0 && s.DvrHasPassword)
            pass = (await shell.Api.GetAsync<DvrConfig>(
                $"api/videos/dvr?shopId={s.Id}"))?.Password ?? "";
        return new DvrConfig
        {
            Brand = Brand,
            Host = Host.Trim(),
            Port = int.TryParse(Port, out var p) ? p : 554,
            User = DvrUser.Trim(),
            Password = pass,
            TimeOffsetMinutes = Offset?.Minutes ?? 0,
        };
    }

    /// <summary>لا يُسمح بتشغيل اختبارين متزامنين من زرين مختلفين.</summary>
    [ObservableProperty] private bool checking;

    [RelayCommand]
    private Task TestConnectionAsync() => RunAsync(async () =>
    {
        if (Selected?.Shop is not { } s || Checking) return;

        if (await FormRecorderAsync(s) is not { } cfg) return;

        var main = Cameras.FirstOrDefault(c => c.IsMain) ?? Cameras.FirstOrDefault();

        // Checking is set before the work, so a second trigger returns at the guard above. The
        // finally block clears it even when the check throws.
        Checking = true;
        Check = null;
        try
        {
            // Task.Run starts the check on the thread pool instead of the UI thread.
            var r = await Task.Run(() =>
                RecorderPull.CheckAsync(RecorderAgent.FindFfmpeg(), cfg, main?.Channel ?? 1));

            // Tagged with the shop Id, so Fill drops the result when another shop is selected but
            // keeps it across the reload below.
            Check = new ConnectionCheckView(s.Id, r, main?.Name ?? "");

            // ما هو محفوظ الآن يُحدَّث في السجل تلقائياً عند نجاح اختبار لم تتغير فيه
            // البيانات — وإلا لبقي جدول المحل يقول "غير متصل" رغم الاتصال، وتظل خطوة
            // التأهب تراه موقوفاً رغم أن الجهاز يعمل الآن.
            var saved = DvrPassword.Length == 0
                && cfg.Host == (s.DvrHost ?? "") && cfg.Port == s.DvrPort
                && cfg.User == (s.DvrUser ?? "") && cfg.Brand == (s.DvrBrand ?? "hikvision");
            if (saved)
            {
                try
                {
                    // The result is posted only when the tested values equal the stored ones. A
                    // failed post is ignored, so the test result still shows.
                    await shell.Api.PostAsync<object>($"api/videos/ping?shopId={s.Id}",
                        new DvrPingRequest { Ok = r.Ok, Error = r.Error });
                }
                catch { }
                // This computer's own recorder agent pulls what is queued now, not after its start-up pause.
                if (r.Ok && shell.Recorder?.ShopId == s.Id) _ = shell.Recorder.RunOnceAsync();
            }

            // A suggested offset changes only the form. It reaches the server when the cameras are
            // saved.
            if (r.SuggestedOffset is { } off)
            {
                Offset = OffsetOption.For(off);
                Toast = $"اخترنا «{Offset.Label}» في فرق توقيت الجهاز. اضغط «حفظ إعدادات الكاميرات» لاعتماده.";
            }

            // Reloads only after posting a result, so the shop's stored status on screen matches
            // what was sent.
            if (saved) await LoadAsync();
        }
        finally { Checking = false; }
    });

    public string CheckLabel => Checking ? "جارٍ الاختبار…" : "اختبار الاتصال";

    [ObservableProperty] private OffsetOption? offset;
    [ObservableProperty] private ConnectionCheckView? check;
    public List<OffsetOption> Offsets { get; } = OffsetOption.All;

    /// <summary>
    /// An error text is exposed only while the stored status is offline.
    /// </summary>
    public string? DvrErrorText =>
        Selected?.Shop is { DvrStatus: "offline" } s ? s.DvrError : null;
    public bool HasDvrError => DvrErrorText != null;

    public bool HasCheck => Check != null;

    // ---- قبول طلب البيع بلا كشف حساب ----
    [ObservableProperty] private bool allowWithoutStatement;
    private bool loadingRule;

    partial void OnAllowWithoutStatementChanged(bool value)
    {
        if (loadingRule) return;
        // With no shop selected, the change is not saved.
        if (Selected?.Shop is { } s) _ = SaveRuleAsync(s.Id, value);
    }

    /// <summary>
    /// يحدّث الخادم فوراً. الخادم يعيد القيمة المخزنة بعد الحفظ، فلا تبقى لوحة الإدارة
    /// على قيمة قديمة حتى يُعاد فتحها.
    /// </summary>
    private Task SaveRuleAsync(Guid shopId, bool allow) => RunAsync(async () =>
    {
        var r = await shell.Api.PutAsync<ShopDto>(
            $"api/shops/{shopId}/settings", new ShopSettingsRequest { AllowOrderWithoutStatement = allow });
        // The cached copy takes the value the server returned, so reselecting this shop shows what
        // was stored.
        var local = shopRules.FirstOrDefault(x => x.Id == shopId);
        if (local != null) local.AllowOrderWithoutStatement = r.AllowOrderWithoutStatement;
        Toast = r.AllowOrderWithoutStatement
            ? $"محل {r.Name}: يمكنه إرسال طلب البيع دون كشف الحساب"
            : $"محل {r.Name}: لا يُرسل طلب البيع إلا مع كشف الحساب";
    });

    [RelayCommand]
    private void PickOnMap()
    {
        if (Selected is not { } s) return;
        // The picker opens at MapLat and MapLng, which are 0 when the fields don't parse.
        Picker = new MapPickerViewModel(s.Name, MapLat, MapLng, Radius,
            (la, lo, r) =>
            {
                // Coordinates picked on the map are written with six decimals, while Fill writes
                // five.
                Lat = la.ToString("0.000000", W.Inv);
                Lng = lo.ToString("0.000000", W.Inv);
                Radius = Math.Round(r);
                if (Selected?.Warehouse != null) OwnLocation = true; // اختار النقطة يعني أنه ينفرد بموقعه.
                Picker = null;
                // The picker is closed first, then the location is saved at once without a
                // separate save click.
                SaveLocationCommand.Execute(null);
            },
            () => Picker = null);
    }

    /// <summary>
    /// MapLat, MapLng, RadiusText, ClipSize, HasCheck and CheckLabel are computed, so each is
    /// raised when the field it reads changes.
    /// </summary>
    partial void OnLatChanged(string value) => OnPropertyChanged(nameof(MapLat));
    partial void OnLngChanged(string value) => OnPropertyChanged(nameof(MapLng));
    partial void OnRadiusChanged(double value) => OnPropertyChanged(nameof(RadiusText));
    partial void OnQualityChanged(string value) => OnPropertyChanged(nameof(ClipSize));
    partial void OnCheckChanged(ConnectionCheckView? value) => OnPropertyChanged(nameof(HasCheck));
    partial void OnCheckingChanged(bool value) => OnPropertyChanged(nameof(CheckLabel));
}
