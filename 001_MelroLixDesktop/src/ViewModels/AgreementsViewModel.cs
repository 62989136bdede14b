/*
 * Backs the agreements screen. It holds the agreement list, an edit panel for the chosen
 * agreement, and the default sale settings. LoadAsync fetches the setup bundle and the agreements
 * through the shell's Api, then rebuilds the shop picks, duration picks, settings fields and rows.
 * Pick and New fill the panel. SaveAsync and ToggleAsync validate the panel, POST or PUT it, and
 * reload. SaveSettingsAsync validates the settings fields and writes them back from the server's
 * reply. Failures inside RunAsync come back through the shared Error property, which each save
 * moves into its own error field.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.Services;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// ملف الاتفاقيات: القائمة، ولوحة المختار، والإعدادات الافتراضية.
/// </summary>
public partial class AgreementsViewModel : ViewModelBase
{
    // نفاق لتوسيع القائمة الجانبية المشتركة بلا تبديل الملف الثابت.
    public static string NavIcon
    {
        get
        {
            // Adds the icon path to the shared table only when the key is missing, so repeated
            // reads never overwrite it. The getter then returns just the key.
            if (!IconData.Paths.ContainsKey("handshake"))
                IconData.Paths["handshake"] =
                    "M11 17 l 2 2a1 1 0 1 0 3-3 M14 14 l 2.5 2.5a1 1 0 1 0 3-3l-3.88-3.88a3 3 0 0 0-4.24 0l-.88.88a1 1 0 1 1-3-3l2.81-2.81a5.79 5.79 0 0 1 7.06-.87l.47.28a2 2 0 0 0 1.42.25L21 4 M21 3 l 1 11h-2 M3 3 2 14l6.5 6.5a1 1 0 1 0 3-3 M3 4h8";
            return "handshake";
        }
    }

    /// <summary>
    /// Supplies Api for requests and permission checks, and Push for opening other screens.
    /// </summary>
    private readonly ShellViewModel shell;

    public ObservableCollection<AgreementRow> Agreements { get; } = [];

    /// <summary>كل محلات النظام للاختيار بينها في لوحة المختار.</summary>
    public ObservableCollection<ShopPick> Shops { get; } = [];

    /// <summary>مدد التقسيط المعروضة في الإعدادات.</summary>
    public ObservableCollection<DurationPick> Durations { get; } = [];

    [ObservableProperty] private string toast;
    [ObservableProperty] private AgreementRow selected;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(PanelTitle))]
    private string formName = "";

    [ObservableProperty] private string formPayer = "";
    [ObservableProperty] private string formNotes = "";

    /// <summary>
    /// Four display properties derive from this flag, so they are notified whenever it changes.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(ToggleText), nameof(ToggleIcon), nameof(FormStatus), nameof(FormStatusText))]
    private bool formActive = true;

    [ObservableProperty] private string formError;

    // الإعدادات الافتراضية.
    [ObservableProperty] private string discountPct = "";
    [ObservableProperty] private string recentSaleMonths = "";
    [ObservableProperty] private string deductionDay = "";
    [ObservableProperty] private string settingsError;

    /// <summary>
    /// Stays false until the first load finishes, so IsEmpty does not report an empty list while
    /// data is still on its way.
    /// </summary>
    private bool loaded;

    public AgreementsViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // Starts loading without awaiting, because a constructor cannot await.
        _ = LoadAsync();
    }

    public bool CanManage => shell.Api.Can("settings.manage");
    public bool CanRecord => shell.Api.Can("payments.create");
    public bool ReadOnlySettings => !CanManage;

    public bool IsNew => Selected is null;
    public bool IsEditing => Selected is not null;

    /// <summary>
    /// A new agreement gets a fixed title. When editing, the typed name is shown, falling back to
    /// the stored name while the name box is blank.
    /// </summary>
    public string PanelTitle => IsNew
        ? "اتفاقية جديدة"
        : !string.IsNullOrWhiteSpace(FormName) ? FormName : Selected!.Dto.Name;

    public string ToggleText => FormActive ? "إيقاف" : "تفعيل";
    public string ToggleIcon => FormActive ? "pause" : "play";
    public string FormStatus => FormActive ? "Matched" : "Cancelled";
    public string FormStatusText => FormActive ? "مفعّلة" : "موقوفة";
    public string SaveText => IsNew ? "إضافة الاتفاقية" : "حفظ";

    public bool IsEmpty => loaded && Agreements.Count == 0;
    /// <summary>
    /// Formats the counts with Fmt.Count. For example, 2 active agreements out of 3 give "2 مفعّلة
    /// من 3"; an empty list gives an empty string.
    /// </summary>
    public string CountText => Agreements.Count == 0
        ? ""
        : Fmt.Count(Agreements.Count(a => a.Dto.IsActive)) + " مفعّلة من " + Fmt.Count(Agreements.Count);

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        // The selected id is remembered before the rows are rebuilt, because Clear discards the
        // old row objects and the selection can only be found again by id.
        var keep = Selected?.Dto.Id;
        var setup = await shell.Api.GetAsync<SetupBundle>("api/setup");
        var all = await shell.Api.GetAsync<List<AgreementDto>>("api/agreements");

        Shops.Clear();
        foreach (var s in setup.Shops.OrderBy(s => s.Code))
            Shops.Add(new ShopPick(s));

        ApplySettings(setup.Sale);

        Agreements.Clear();
        foreach (var a in all)
            Agreements.Add(new AgreementRow(a));
        loaded = true;
        // These values are computed from the collection, so they are raised by hand after it is
        // refilled.
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(CountText));

        // أول تحميل: نعرض تفاصيل أول اتفاقية بدل لوحة فارغة.
        // وبعد الحفظ نبقي المختار كما هو. وحين لا صلاحية للتحرير تُكتفى القائمة.
        var row = Agreements.FirstOrDefault(r => r.Dto.Id == keep) ?? Agreements.FirstOrDefault();
        // Only users who can manage get the panel filled: with the kept row, else the first row,
        // else a blank new form. Other users see only the list.
        if (row is not null && CanManage)
            Pick(row);
        else if (CanManage)
            New();
    });

    private void ApplySettings(SaleSettingsDto s)
    {
        // "0.##" drops trailing zeros: 10 gives "10" and 12.5 gives "12.5". All three values use
        // the invariant culture.
        DiscountPct = s.DiscountPct.ToString("0.##", AgreementText.Inv);
        RecentSaleMonths = s.RecentSaleMonths.ToString(AgreementText.Inv);
        DeductionDay = s.DeductionDay.ToString(AgreementText.Inv);
        // نُبقي المدة المعطّلة لو كانت مفروضة سابقاً: إخفاؤها يعطّل فاتورتها.
        Durations.Clear();
        // The standard months are merged with the saved ones. Saved {12, 36} gives 6, 9, 12, 15,
        // 18, 24, 36, with only 12 and 36 switched on.
        var pool = new[] { 6, 9, 12, 15, 18, 24 }.Union(s.Durations).OrderBy(m => m);
        foreach (var m in pool)
            Durations.Add(new DurationPick(m, s.Durations.Contains(m), CanManage));
    }

    [RelayCommand]
    private void Pick(AgreementRow row)
    {
        if (row is null) return;
        // Exactly one row is marked selected; every other row is cleared.
        foreach (var r in Agreements) r.IsSelected = r == row;
        Selected = row;

        var a = row.Dto;
        FormName = a.Name;
        FormPayer = a.Payer;
        FormNotes = a.Notes ?? "";
        FormActive = a.IsActive;
        FormError = null;
        foreach (var w in Shops)
            w.IsChecked = a.ShopIds.Contains(w.Shop.Id);
        // IsNew, IsEditing and SaveText depend on Selected and are not raised automatically.
        PanelChanged();
    }

    [RelayCommand]
    private void New()
    {
        foreach (var r in Agreements) r.IsSelected = false;
        Selected = null;
        FormName = FormPayer = FormNotes = "";
        FormActive = true;
        FormError = null;
        foreach (var w in Shops)
            w.IsChecked = false;
        PanelChanged();
    }

    private void PanelChanged()
    {
        OnPropertyChanged(nameof(IsNew));
        OnPropertyChanged(nameof(IsEditing));
        OnPropertyChanged(nameof(PanelTitle));
        OnPropertyChanged(nameof(SaveText));
    }

    /// <summary>
    /// Trims the text fields, turns blank notes into null, and sends the ids of the checked shops
    /// only.
    /// </summary>
    private SaveAgreementRequest Request(bool active) => new()
    {
        Name = FormName.Trim(),
        Payer = FormPayer.Trim(),
        Notes = string.IsNullOrWhiteSpace(FormNotes) ? null : FormNotes.Trim(),
        IsActive = active,
        ShopIds = [.. Shops.Where(s => s.IsChecked).Select(s => s.Shop.Id)],
    };

    [RelayCommand]
    private Task SaveAsync() => SaveCoreAsync(FormActive);

    /// <summary>
    /// Saves the whole form with the status flipped, so unsaved edits to the other fields are sent
    /// as well.
    /// </summary>
    [RelayCommand]
    private Task ToggleAsync() => SaveCoreAsync(!FormActive);

    private async Task SaveCoreAsync(bool active)
    {
        FormError = null;
        if (string.IsNullOrWhiteSpace(FormName))
        {
            FormError = "اكتب اسم الاتفاقية.";
            return;
        }
        if (!Shops.Any(s => s.IsChecked))
        {
            FormError = "اختر المحلات التي تُتاح فيها الاتفاقية.";
            return;
        }

        var req = Request(active);
        // Selected is captured before the await. Null means the form is sent with POST, otherwise
        // with PUT to the agreement's id.
        var editing = Selected;
        string? saved = null;
        await RunAsync(async () =>
        {
            if (editing is null)
            {
                var id = await shell.Api.PostAsync<Guid>("api/agreements", req);
                // A placeholder row that carries only the new id lets the reload below find and
                // select the created agreement.
                Selected = new AgreementRow(new AgreementDto { Id = id });
                saved = "أُضيفت الاتفاقية «" + req.Name + "»";
            }
            else
            {
                await shell.Api.PutAsync<object?>("api/agreements/" + editing.Dto.Id, req);
                // The toast is chosen by comparing the sent status with the stored one: unchanged
                // means a plain save, otherwise the agreement was activated or stopped.
                saved = active == editing.Dto.IsActive
                    ? "حُفظت الاتفاقية «" + req.Name + "»"
                    : active
                        ? "فُعّلت الاتفاقية «" + req.Name + "»: تظهر للبائعين في محلاتها"
                        : "أُوقفت الاتفاقية «" + req.Name + "»: لا تظهر في البيع الجديد";
            }
        });
        // saved is still null when the request did not complete. The shared Error is then shown in
        // the form and cleared.
        if (saved is null)
        {
            FormError = Error;
            Error = null;
            return;
        }
        // The reload runs before the toast, so the message appears over the refreshed list.
        await LoadAsync();
        Toast = saved;
    }

    [RelayCommand]
    private void RecordCheque()
    {
        var all = Agreements.Select(a => a.Dto).Where(a => a.IsActive).ToList();
        // Preselects only an active agreement, because the list passed to the cheque screen
        // contains active agreements only.
        var keep = Selected?.Dto?.IsActive == true ? Selected.Dto.Id : (Guid?)null;
        shell.Push(new AgreementChequeViewModel(shell, all, keep));
    }

    [RelayCommand]
    private async Task SaveSettingsAsync()
    {
        SettingsError = null;
        // "%" is removed first, so "15%" parses. A value that cannot be parsed gives null and
        // fails the range check.
        var pct = Num.Parse(DiscountPct?.Replace("%", ""));
        if (pct is null or < 0 or > 100)
        {
            SettingsError = "نسبة التخفيض بين 0 و100.";
            return;
        }
        // Months must be an invariant-culture integer from 0 to 36.
        if (!int.TryParse(RecentSaleMonths?.Trim(), NumberStyles.Integer, AgreementText.Inv, out var months)
            || months is < 0 or > 36)
        {
            SettingsError = "مدة التنبيه بين 0 و36 شهراً.";
            return;
        }
        // The day must be an integer from 1 to 31.
        if (!int.TryParse(DeductionDay?.Trim(), NumberStyles.Integer, AgreementText.Inv, out var day)
            || day is < 1 or > 31)
        {
            SettingsError = "يوم الاقتطاع بين 1 و31.";
            return;
        }

        var durations = Durations.Where(d => d.IsOn).Select(d => d.Months).ToList();
        if (durations.Count == 0)
        {
            SettingsError = "اختر مدة تقسيط واحدة على الأقل.";
            return;
        }

        SaleSettingsDto? res = null;
        await RunAsync(async () => res = await shell.Api.PutAsync<SaleSettingsDto>("api/settings/sale",
            new SaveSaleSettingsRequest
            {
                DiscountPct = pct!.Value,
                RecentSaleMonths = months,
                DeductionDay = day,
                Durations = durations,
            }));
        // A null result means the PUT failed. The shared Error moves to SettingsError.
        if (res is null)
        {
            SettingsError = Error;
            Error = null;
            return;
        }
        // The server's reply is applied, so the fields and duration picks show what was actually
        // stored.
        ApplySettings(res);
        Toast = "حُفظت إعدادات البيع والتحصيل. تظهر في شاشة البيع الجديد من الطلب التالي.";
    }
}
