/*
 * Drives a page for test-pulling recorder clips: the user picks a shop, warehouse or office, picks
 * a recorder and cameras, and adds time windows. Start asks the server to create clip jobs, then
 * pulls each clip on this computer through RecorderAgent's ffmpeg and TestClipRow.PullAsync. Shop
 * setup is loaded once into a cached list, and changing the place kind, place or recorder mode
 * rebuilds the place and camera lists in that order. Results are reloaded from the server after
 * each action, and in-flight rows are kept. A simulated print can start a temporary recorder agent
 * and a 20-second poll, and both stop once the shell shows another page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class CamTestViewModel : ViewModelBase
{
    /// <summary>
    /// Owner page: supplies the API client, navigation, the current page and the resident recorder
    /// agent.
    /// </summary>
    private readonly ShellViewModel shell;
    /// <summary>
    /// Shop id to preselect; it is read only once, in LoadAsync.
    /// </summary>
    private readonly Guid? startShop;
    /// <summary>
    /// Cancels the sequential pull loop in StartAsync; StopBackground triggers it.
    /// </summary>
    private CancellationTokenSource? run;
    /// <summary>
    /// Cached result of api/setup/shops; FillPlaces and RetryAsync read it, and only LoadAsync
    /// replaces it.
    /// </summary>
    private List<ShopSetupDto> setup = [];

    [ObservableProperty] private string placeKind = "shop"; // shop | warehouse | office
    [ObservableProperty] private PlaceChoice? place;
    [ObservableProperty] private bool savedRecorder = true;
    // typed recorder
    [ObservableProperty] private string brand = "hikvision";
    [ObservableProperty] private string host = "";
    [ObservableProperty] private string port = "554";
    [ObservableProperty] private string user = "admin";
    [ObservableProperty] private string password = "";
    /// <summary>
    /// Starts at the first entry of OffsetOption.All; Typed() copies its Minutes into the recorder
    /// config, or 0 when null.
    /// </summary>
    [ObservableProperty] private OffsetOption offset = OffsetOption.All[0];
    // cameras
    [ObservableProperty] private string otherChannel = "";
    // person / invoice
    [ObservableProperty] private string customerQuery = "";
    [ObservableProperty] private CustomerListItem? customer;
    [ObservableProperty] private InvoiceChoice? invoice;
    // state
    [ObservableProperty] private bool running;
    [ObservableProperty] private string? toast;
    [ObservableProperty] private VideoStorageDto? storage;
    [ObservableProperty] private bool confirmDelete;

    public ObservableCollection<PlaceChoice> Places { get; } = [];
    public ObservableCollection<CamChoice> Cameras { get; } = [];
    public ObservableCollection<TimeRow> Times { get; } = [];
    public ObservableCollection<CustomerListItem> CustomerResults { get; } = [];
    public ObservableCollection<InvoiceChoice> Invoices { get; } = [];
    public ObservableCollection<TestClipRow> Results { get; } = [];

    public List<string> Brands { get; } = ["hikvision", "dahua", "rtsp"];
    public List<OffsetOption> Offsets { get; } = OffsetOption.All;
    public List<DayChoice> Days { get; } = DayChoice.Last(14);

    /// <summary>
    /// Runs the customer search from OnCustomerQueryChanged through this helper, not directly on
    /// every keystroke change.
    /// </summary>
    private readonly Typing typing = new(200);

    public CamTestViewModel(ShellViewModel shell, Guid? shopId)
    {
        this.shell = shell;
        startShop = shopId;
        // Seeds one time window so a fresh page already has a nonzero ClipCount once a camera is
        // chosen.
        Times.Add(new TimeRow(this, DateTimeOffset.UtcNow.AddMinutes(-12), 2));
        // Loading is started without awaiting, so the constructor returns before the setup request
        // finishes.
        _ = LoadAsync();
    }

    /// <summary>
    /// Each hook cascades: a new kind rebuilds Places, which sets Place, which rebuilds Cameras;
    /// Notify refreshes the derived flags after each step.
    /// </summary>
    partial void OnPlaceKindChanged(string value) { FillPlaces(); Notify(); }
    partial void OnPlaceChanged(PlaceChoice? value) { FillCameras(); Notify(); }
    partial void OnSavedRecorderChanged(bool value) { FillCameras(); Notify(); }
    partial void OnRunningChanged(bool value) => OnPropertyChanged(nameof(StartLabel));
    partial void OnStorageChanged(VideoStorageDto? value) { OnPropertyChanged(nameof(SavedTests)); OnPropertyChanged(nameof(HasSavedTests)); }

    public bool IsShop => PlaceKind == "shop";
    public bool IsWarehouse => PlaceKind == "warehouse";
    public bool IsOffice => PlaceKind == "office";
    /// <summary>
    /// Warehouse places still carry their parent shop, so the kind check stops a warehouse from
    /// borrowing that shop's recorder.
    /// </summary>
    public bool CanUseSaved => Place?.Shop is { DvrHost.Length: > 0 } && PlaceKind != "warehouse";
    /// <summary>
    /// Falls back to typed settings whenever no saved recorder is usable, even if SavedRecorder is
    /// still true.
    /// </summary>
    public bool UseTyped => !SavedRecorder || !CanUseSaved;
    public string SavedText => Place?.Shop is { DvrHost.Length: > 0 } s
        ? $"{Brand2(s.DvrBrand)} · {s.DvrHost}:{s.DvrPort} · {s.Cameras.Count} كاميرات"
        : PlaceKind == "warehouse" ? "المخازن ليس لها جهاز تسجيل محفوظ" : "لم يُضبط جهاز تسجيل لهذا المكان";
    private static string Brand2(string b) => b switch { "dahua" => "Dahua", "rtsp" => "RTSP عام", _ => "Hikvision" };

    public bool HasCustomerResults => CustomerResults.Count > 0 && Customer is null;
    public bool HasCustomer => Customer is not null;
    public string CustomerTitle => Customer is null ? "" : $"{Customer.FullName} · {Customer.AccountNo}";

    /// <summary>
    /// Every checked camera is pulled for every time window, e.g. 3 cameras and 2 windows give 6
    /// clips.
    /// </summary>
    public int ClipCount => Cameras.Count(c => c.IsChecked) * Times.Count;
    public string Summary
    {
        get
        {
            var cams = Cameras.Count(c => c.IsChecked);
            var minutes = Times.Sum(t => t.Minutes) * cams;
            // Sizes are estimated at 1.4 MB per recorded minute and never show below 1: with 3
            // cameras and windows totalling 5 minutes, minutes is 15 and mb is 21; with no camera
            // checked, mb shows 1.
            var mb = Math.Max(1, (int)Math.Round(minutes * 1.4));
            return $"{ClipCount} مقاطع ({cams} كاميرات × {Times.Count} أوقات) · {minutes} دقيقة تسجيل · ≈ {mb} MB";
        }
    }

    public string StartLabel => Running ? "جارٍ السحب…" : "ابدأ التجربة";
    public string ResultsBadge => Results.Count == 0 ? "" : $"{Results.Count(r => r.C.Status == "Ready")} من {Results.Count} جاهز";
    public bool HasResults => Results.Count > 0;
    public string SavedTests => Storage is null ? "" : $"مقاطع التجربة المحفوظة: {Storage.TestClips} · {W.Size(Storage.TestBytes)}";
    public bool HasSavedTests => (Storage?.TestClips ?? 0) > 0;

    /// <summary>
    /// The computed properties above have no backing fields, so the bindings only refresh when
    /// these names are raised here.
    /// </summary>
    private void Notify()
    {
        foreach (var p in new[] { "IsShop", "IsWarehouse", "IsOffice", "CanUseSaved", "UseTyped", "SavedText" })
            OnPropertyChanged(p);
        Recount();
    }

    /// <summary>
    /// Called by child rows as well as by this class whenever cameras, times or results change.
    /// </summary>
    public void Recount()
    {
        OnPropertyChanged(nameof(Summary));
        OnPropertyChanged(nameof(ClipCount));
        OnPropertyChanged(nameof(ResultsBadge));
        OnPropertyChanged(nameof(HasResults));
    }

    [RelayCommand] private void SetPlaceKind(string k) => PlaceKind = k;
    /// <summary>
    /// Any argument other than "saved" selects the typed recorder.
    /// </summary>
    [RelayCommand] private void UseSaved(string v) => SavedRecorder = v == "saved";
    [RelayCommand] private void Back() => shell.Back();

    private Task LoadAsync() => RunAsync(async () =>
    {
        setup = await shell.Api.GetAsync<List<ShopSetupDto>>("api/setup/shops");
        var start = startShop is { } id ? setup.FirstOrDefault(s => s.Id == id) : null;
        // PlaceKind may already be "shop", and then the setter raises no change, so FillPlaces is
        // called explicitly on the next line.
        PlaceKind = start is not null && IsOfficeName(start.Name) ? "office" : "shop";
        FillPlaces();
        // Falls back to the place FillPlaces chose when the start shop is not in the filtered
        // list.
        if (start is not null) Place = Places.FirstOrDefault(p => p.Id == start.Id) ?? Place;
        await LoadResultsAsync();
    });

    /// <summary>
    /// A shop counts as an office when its name contains any of four fixed substrings; this both
    /// filters places and picks the starting kind.
    /// </summary>
    private static bool IsOfficeName(string n) => n.Contains("رئيسي") || n.Contains("الادارة") || n.Contains("الإدارة") || n.Contains("المقر");

    private void FillPlaces()
    {
        // Remembers the selection so that rebuilding the list keeps the same place when it is
        // still offered.
        var keep = Place?.Id;
        Places.Clear();
        if (PlaceKind == "warehouse")
        {
            // Warehouse entries come from every shop's warehouses, skipping unnamed ones and ones
            // named the same as their shop.
            foreach (var s in setup)
                foreach (var w in s.Warehouses.Where(w => w.Name.Length > 0 && w.Name != s.Name))
                    Places.Add(new PlaceChoice(w.Id, w.Name, "warehouse", s));
        }
        else
        {
            var pool = setup.Where(s => PlaceKind == "office" ? IsOfficeName(s.Name) : !IsOfficeName(s.Name)).ToList();
            // If the office or shop filter leaves nothing, every shop is offered instead of an
            // empty list.
            if (pool.Count == 0) pool = setup;
            // Shops with a recorder host come first (true sorts before false when descending), and
            // then they are ordered by name.
            foreach (var s in pool.OrderByDescending(s => s.DvrHost is { Length: > 0 }).ThenBy(s => s.Name))
                Places.Add(new PlaceChoice(s.Id, s.Name, PlaceKind, s));
        }
        Place = Places.FirstOrDefault(p => p.Id == keep) ?? Places.FirstOrDefault();
    }

    private void FillCameras()
    {
        Cameras.Clear();
        // Typed mode ignores saved cameras, and only enabled saved cameras are listed.
        var list = UseTyped ? [] : Place?.Shop?.Cameras.Where(c => c.Enabled).ToList() ?? [];
        // With no usable camera list, channels 1 to 4 are offered by default.
        if (list.Count == 0) for (var i = 1; i <= 4; i++) list.Add(new ShopCameraDto { Channel = i, Name = i == 1 ? "الكاميرا 1" : $"الكاميرا {i}" });
        // The fourth CamChoice argument is true only for the shop's main channel, or channel 1
        // when none is known.
        var main = Place?.Shop?.MainCameraChannel ?? 1;
        foreach (var c in list) Cameras.Add(new CamChoice(this, c.Channel, c.Name, c.Channel == main));
        Recount();
    }

    [RelayCommand]
    private void AddChannel()
    {
        // Accepts channels 1 to 128 only; anything else sets Error and leaves the input text
        // unchanged.
        if (!int.TryParse(OtherChannel.Trim(), out var ch) || ch <= 0 || ch > 128) { Error = "اكتب رقم القناة، مثل 5 أو 33."; return; }
        // A duplicate channel is not added again, but the input is still cleared.
        if (Cameras.All(c => c.Channel != ch)) Cameras.Add(new CamChoice(this, ch, $"القناة {ch}", true));
        OtherChannel = "";
        Recount();
    }

    [RelayCommand] private void AddTime() { Times.Add(new TimeRow(this, DateTimeOffset.UtcNow.AddMinutes(-10), 2)); Recount(); }
    [RelayCommand] private void LastTwoMinutes() { Times.Add(new TimeRow(this, DateTimeOffset.UtcNow.AddMinutes(-2), 2)); Recount(); }
    public void RemoveTime(TimeRow t) { Times.Remove(t); Recount(); }

    private async Task SearchAsync(string q)
    {
        // Skips a search when the text equals the chosen customer's full name.
        if (Customer is not null && q == Customer.FullName) return;
        // Fewer than two non-space characters clears the results instead of querying.
        if (q.Trim().Length < 2) { CustomerResults.Clear(); OnPropertyChanged(nameof(HasCustomerResults)); return; }
        try
        {
            var page = await shell.Api.GetAsync<PagedResult<CustomerListItem>>("api/customers?pageSize=6&q=" + Uri.EscapeDataString(q.Trim()));
            // Drops a response whose query no longer matches the current text, so a slow earlier
            // search cannot overwrite a newer one.
            if (q != CustomerQuery) return;
            CustomerResults.Clear();
            foreach (var c in page.Items) CustomerResults.Add(c);
            OnPropertyChanged(nameof(HasCustomerResults));
        }
        catch (ApiException e) { Error = e.Message; }
    }

    [RelayCommand]
    private void PickCustomer(CustomerListItem c) { Customer = c; CustomerResults.Clear(); OnPropertyChanged(nameof(HasCustomerResults)); }
    [RelayCommand] private void ClearCustomer() { Customer = null; CustomerQuery = ""; }

    partial void OnCustomerQueryChanged(string value) => typing.Run(_ => SearchAsync(CustomerQuery));

    partial void OnCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(HasCustomer));
        OnPropertyChanged(nameof(CustomerTitle));
        OnPropertyChanged(nameof(HasCustomerResults));
        Invoices.Clear();
        // The null "no invoice" entry stays at index 0 and is selected before the customer's
        // invoices are appended asynchronously; if loading fails, only this entry remains.
        Invoices.Add(new InvoiceChoice(null, "بلا فاتورة"));
        Invoice = Invoices[0];
        if (value is not null) _ = LoadInvoicesAsync(value.Id);
    }

    private async Task LoadInvoicesAsync(Guid customerId)
    {
        try
        {
            var file = await shell.Api.GetAsync<CustomerFile>($"api/customers/{customerId}");
            foreach (var i in file.Invoices) Invoices.Add(new InvoiceChoice(i.Id, $"فاتورة {i.No} · {i.Description}"));
        }
        catch { }
    }

    private async Task LoadResultsAsync()
    {
        var rows = await shell.Api.GetAsync<List<VideoClipDto>>("api/videos/test");
        // Keep the rows that are still in flight.
        var old = Results.ToDictionary(r => r.C.Id);
        Results.Clear();
        foreach (var c in rows)
            Results.Add(old.TryGetValue(c.Id, out var mine) && mine.Busy ? mine : new TestClipRow(this, c));
        // A failed storage request keeps the previous Storage value.
        try { Storage = await shell.Api.GetAsync<VideoStorageDto>("api/videos/storage"); } catch { }
        Recount();
    }

    private DvrConfig? Typed()
    {
        if (Host.Trim().Length == 0) { Error = "اكتب عنوان جهاز التسجيل للتجربة."; return null; }
        return new DvrConfig
        {
            Brand = Brand,
            Host = Host.Trim(),
            Port = int.TryParse(Port, out var p) ? p : 554,
            User = User.Trim(),
            Password = Password,
            TimeOffsetMinutes = Offset?.Minutes ?? 0,
        };
    }

    [RelayCommand]
    private Task StartAsync() => RunAsync(async () =>
    {
        // Ignored while a pull is running or before any place is chosen.
        if (Running || Place is null) return;
        if (ClipCount == 0) { Error = "اختر كاميرا واحدة ووقتاً واحداً على الأقل."; return; }
        var typed = UseTyped ? Typed() : null;
        if (UseTyped && typed is null) return;
        var ffmpeg = RecorderAgent.FindFfmpeg();
        if (ffmpeg is null) { Error = "قارئ الفيديو (ffmpeg) غير موجود بجانب البرنامج على هذا الكمبيوتر. أعد تثبيت البرنامج."; return; }

        var request = new TestClipsRequest
        {
            Place = PlaceKind,
            PlaceId = Place.Id,
            SavedRecorder = !UseTyped,
            Cameras = Cameras.Where(c => c.IsChecked).Select(c => new ShopCameraDto { Channel = c.Channel, Name = c.Name }).ToList(),
            Windows = Times.Select(t => new TestWindow { StartAt = t.Start, EndAt = t.End }).ToList(),
            CustomerAccountId = Customer?.Id,
            InvoiceId = Invoice?.Id,
            Audio = true,
            Quality = "480p",
        };
        // The server creates the clip jobs; for a saved recorder its response carries the recorder
        // config, and typed settings take priority over it.
        var res = await shell.Api.PostAsync<TestClipsResponse>("api/videos/test", request);

        var cfg = typed ?? res.Dvr;
        if (cfg is null) { Error = "تعذّر الحصول على إعدادات جهاز التسجيل."; return; }
        // Reloads first so that rows exist for the new job ids; a job without a row is skipped.
        await LoadResultsAsync();

        Running = true;
        run = new CancellationTokenSource();
        var ct = run.Token;
        try
        {
            // Jobs are pulled one after another, and cancellation is only checked between jobs and
            // passed into each pull.
            foreach (var job in res.Jobs)
            {
                if (ct.IsCancellationRequested) break;
                var row = Results.FirstOrDefault(r => r.C.Id == job.Id);
                if (row is not null) await row.PullAsync(ffmpeg, cfg, job, ct);
            }
        }
        finally { Running = false; }
        await LoadResultsAsync();
        Toast = "انتهت التجربة. المقاطع الجاهزة محفوظة على الخادم" + (Customer is not null ? " وتظهر في ملف العميل بعلامة «تجريبي»." : ".");
    });

    /// <summary>Pulls one clip again, then refreshes the report.</summary>
    public Task RetryAsync(TestClipRow row) => RunAsync(async () =>
    {
        var ffmpeg = RecorderAgent.FindFfmpeg();
        if (ffmpeg is null) { Error = "قارئ الفيديو (ffmpeg) غير موجود على هذا الكمبيوتر."; return; }
        var shop = setup.FirstOrDefault(s => s.Id == row.C.ShopId);
        var typed = UseTyped ? Typed() : null;
        // Without typed settings, the config is fetched for the clip's own shop, and only when
        // that shop has a recorder host in the cached setup.
        if (typed is null && shop?.DvrHost is { Length: > 0 })
            typed = await shell.Api.GetAsync<DvrConfig>($"api/videos/dvr?shopId={shop.Id}");
        if (typed is null) { Error ??= "اكتب عنوان جهاز التسجيل لإعادة المحاولة."; return; }
        Running = true;
        try
        {
            var job = new ClipJob
            {
                Id = row.C.Id, Channel = row.C.Channel, StartAt = row.C.StartAt, EndAt = row.C.EndAt, Audio = row.C.Audio,
                Quality = row.C.Quality,
            };
            // Uses no cancellation token, so StopBackground does not interrupt a retry.
            await row.PullAsync(ffmpeg, typed, job, CancellationToken.None);
        }
        finally { Running = false; }
        await LoadResultsAsync();
    });

    [RelayCommand]
    private Task SimulateAsync() => RunAsync(async () =>
    {
        var shop = Place?.Shop;
        // Simulation needs a saved recorder, which warehouses never have.
        if (shop is not { DvrHost.Length: > 0 } || PlaceKind == "warehouse")
        { Error = "محاكاة الطباعة تحتاج محلاً جهاز تسجيله مضبوط ومحفوظ."; return; }
        await shell.Api.PostAsync<TestClipsResponse>("api/videos/test", new TestClipsRequest
        {
            Place = PlaceKind,
            PlaceId = shop.Id,
            SavedRecorder = true,
            Simulate = true,
            CustomerAccountId = Customer?.Id,
            InvoiceId = Invoice?.Id,
        });
        // Make sure this computer is pulling this shop's clips while the page is open.
        if (shell.Recorder?.ShopId != shop.Id && tempAgent?.ShopId != shop.Id)
        {
            tempAgent?.Dispose();
            tempAgent = new RecorderAgent(shell.Api, shop.Id);
            tempAgent.Start();
        }
        // Integer division in whole minutes: 90+90 seconds gives 3, and 30+60 gives 1.
        var minutes = (shop.ClipBeforeSeconds + shop.ClipAfterSeconds) / 60;
        Toast = $"حُوكيت طباعة الآن في {shop.Name}. المقطع ({minutes} دقائق حول هذه اللحظة) يُسحب بالطريقة العادية بعد انتهاء مدته، ويبقى هذا الكمبيوتر يسحبه ما دامت الصفحة مفتوحة.";
        await LoadResultsAsync();
        // Polling keeps the report current while the temporary agent pulls the simulated clip in
        // the background.
        StartPolling();
    });

    private DispatcherTimer? poll;
    private RecorderAgent? tempAgent;

    private void StartPolling()
    {
        // Only one timer runs; later simulations reuse it.
        if (poll is not null) return;
        poll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
        poll.Tick += async (_, _) =>
        {
            // Once the shell shows another page, the poll, the temporary agent and any running
            // pull are all stopped from here.
            if (shell.Page != this) { StopBackground(); return; }
            try { await LoadResultsAsync(); } catch { }
        };
        poll.Start();
    }

    private void StopBackground()
    {
        poll?.Stop(); poll = null;
        tempAgent?.Dispose(); tempAgent = null;
        run?.Cancel();
    }

    public void OpenCustomer(TestClipRow r)
    {
        // Rows without a customer account do nothing.
        if (r.C.CustomerAccountId is { } id) shell.OpenCustomer(id, "videos");
    }

    public Task DeleteAsync(TestClipRow r) => RunAsync(async () =>
    {
        await shell.Api.DeleteAsync<object>($"api/videos/{r.C.Id}");
        await LoadResultsAsync();
    });

    [RelayCommand]
    private Task DeleteAllAsync() => RunAsync(async () =>
    {
        // Two-step confirm: the first call only raises ConfirmDelete, and the next call deletes
        // every test clip.
        if (!ConfirmDelete) { ConfirmDelete = true; return; }
        ConfirmDelete = false;
        await shell.Api.DeleteAsync<object>("api/videos/test");
        Toast = "حُذفت كل مقاطع التجربة.";
        await LoadResultsAsync();
    });

    [RelayCommand] private void CancelDelete() => ConfirmDelete = false;

    // ---------------------------------------------------------------------- reporting

    internal Task ApiFail(Guid id, string error, bool gone) =>
        shell.Api.PostAsync<object>($"api/videos/{id}/fail", new ClipFailRequest { Error = error, Unavailable = gone });

    /// <summary>
    /// Uploads a pulled clip's bytes as video/mp4 to the clip's file endpoint; the method above
    /// reports a failed pull with its error and the Unavailable flag.
    /// </summary>
    internal Task ApiUpload(Guid id, byte[] data) =>
        shell.Api.PutBytesAsync($"api/videos/{id}/file", data, "video/mp4");
}
