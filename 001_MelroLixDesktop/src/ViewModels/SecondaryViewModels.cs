/*
 * View models for secondary desktop screens: quick search hits split for highlighting, a leave
 * prompt that keeps or discards a draft before navigating, and shop settings whose per-row toggle
 * is saved to the server. ShopSettingsViewModel loads shops from the API and wraps each in a
 * ShopSettingRow. When a row's toggle changes, the row calls back into SaveAsync, which sends a
 * PUT, copies the server's returned value into the row's ShopDto, and then calls Sync on the row.
 * Sync raises a flag so that setting the toggle from the stored value does not start another save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// نتيجة سريعة من البحث
public partial class QuickHit : ObservableObject
{
    public QuickHit(CustomerListItem c, string query = "") { C = c; _query = query; }
    public CustomerListItem C { get; }
    string _query;
    /// <summary>
    /// Finds the first case-insensitive match using the current culture, or -1 when the query is
    /// empty or not found. In that case the whole name goes to NamePre and the other two parts are
    /// empty. For example, FullName "Ali Omar" with query "om" gives At 4, so the parts are "Ali ",
    /// "Om" and "ar". NameHit keeps the name's own casing.
    /// </summary>
    int At => _query.Length == 0 ? -1 : C.FullName.IndexOf(_query, StringComparison.CurrentCultureIgnoreCase);
    public string NamePre => At >= 0 ? C.FullName.Substring(0, At) : C.FullName;
    public string NameHit => At >= 0 ? C.FullName.Substring(At, _query.Length) : "";
    public string NamePost => At >= 0 ? C.FullName.Substring(At + _query.Length) : "";
    /// <summary>
    /// AreaName is used when it is not null, otherwise EmployerName. Blank parts are dropped so no
    /// stray separators appear.
    /// </summary>
    public string SubText => string.Join(" · ", new[] { C.AreaName ?? C.EmployerName, C.Phone, C.AccountNo }.Where(x => !string.IsNullOrWhiteSpace(x)));
    public string BalanceText => Fmt.Money(C.Balance);
    [ObservableProperty] private bool isSelected;
}

public partial class PlaceholderViewModel : ViewModelBase
{
    public PlaceholderViewModel(string title) { Title = title; }
    public string Title { get; }
}

public partial class MobileAppsViewModel : ViewModelBase
{
    public string AndroidUrl => "https://downloads.example/apk";
    public string IphoneUrl => "https://downloads.example/ios";
}

public partial class LeavePromptViewModel : ObservableObject
{
    private readonly ShellViewModel _shell;
    private readonly ILeaveGuard _guard;
    private readonly Action _go;

    public LeavePromptViewModel(ShellViewModel shell, ILeaveGuard guard, Action go) { _shell = shell; _guard = guard; _go = go; }

    [ObservableProperty] private bool busy;
    [ObservableProperty] private string? error;

    [RelayCommand]
    private async Task Keep()
    {
        Busy = true; Error = null;
        // If the save fails, the prompt stays open with an error and no navigation happens.
        var ok = await _guard.KeepAsync();
        Busy = false;
        if (!ok) { Error = "تعذّر حفظ المسودة. تحقق من الاتصال ثم أعد المحاولة، أو تجاهل الطلب."; return; }
        _shell.LeavePrompt = null;
        _go();
    }

    [RelayCommand]
    private async Task Discard()
    {
        Busy = true;
        // The result of the discard is not checked. The prompt closes and navigation runs once the
        // call completes.
        await _guard.DiscardAsync();
        Busy = false;
        _shell.LeavePrompt = null;
        _go();
    }

    [RelayCommand]
    private void Stay() => _shell.LeavePrompt = null;
}

public partial class ShopSettingsViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    public ObservableCollection<ShopSettingRow> Shops { get; } = new();
    [ObservableProperty] private string? toast;

    /// <summary>
    /// Loading starts without being awaited, so Shops is empty until the first response arrives.
    /// </summary>
    public ShopSettingsViewModel(ShellViewModel shell) { this.shell = shell; _ = LoadAsync(); }

    // ملخّص قصير
    public string Summary
    {
        get
        {
            // The count is recomputed on every read. For example, 2 allowed shops out of 5 gives
            // the plural sentence "2 من 5". Anyone who changes Shops must raise a change
            // notification for Summary.
            var opt = Shops.Count(s => s.AllowWithoutStatement);
            return opt > 0
                ? opt + " من " + Shops.Count + (opt == 1 ? " محل مسموح له" : " محلات مسموح لها") + " بالإرسال دون كشف الحساب"
                : "كل المحلات (" + Shops.Count + ") ملزمة بإرفاق كشف الحساب مع طلب البيع";
        }
    }

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        var list = await shell.Api.GetAsync<List<ShopDto>>("api/shops");
        Shops.Clear();
        foreach (var s in list) Shops.Add(new ShopSettingRow(s, this));
        OnPropertyChanged(nameof(Summary));
    });

    public async Task SaveAsync(ShopSettingRow row, bool allow)
    {
        await RunAsync(async () =>
        {
            var dto = await shell.Api.PutAsync<ShopDto>("api/shops/" + row.Shop.Id + "/settings", new ShopSettingsRequest { AllowOrderWithoutStatement = allow });
            // Stores the value the server returned, not the one that was requested.
            row.Shop.AllowOrderWithoutStatement = dto.AllowOrderWithoutStatement;
            Toast = dto.AllowOrderWithoutStatement ? "محل " + dto.Name + ": يمكنه إرسال طلب البيع دون كشف الحساب" : "محل " + dto.Name + ": لا يُرسل طلب البيع إلا مع كشف الحساب";
        });
        // Sync runs after RunAsync returns, so the toggle shows whatever value is now held in
        // Shop.
        row.Sync();
        OnPropertyChanged(nameof(Summary));
    }
}

/// صف إعداد محل واحد.
public partial class ShopSettingRow : ObservableObject
{
    private readonly ShopSettingsViewModel owner;
    /// <summary>
    /// True only while Sync writes the loaded value, which blocks the change hook from saving it
    /// back.
    /// </summary>
    private bool syncing;

    public ShopSettingRow(ShopDto shop, ShopSettingsViewModel owner) { Shop = shop; this.owner = owner; Sync(); }
    public ShopDto Shop { get; }
    public string Title => Shop.Name ?? "";
    public string Meta => "رمز المحل " + Shop.Code + (string.IsNullOrEmpty(Shop.Wilaya) ? "" : " · " + Shop.Wilaya);
    public string Rule => AllowWithoutStatement ? "يُرسل الطلب دون كشف الحساب (الكشف اختياري)" : "كشف الحساب إلزامي قبل الإرسال، والحفظ كمسودة متاح";

    public string Initials => Fmt.Initials(Shop.Name);

    public void Sync()
    {
        syncing = true;
        AllowWithoutStatement = Shop.AllowOrderWithoutStatement;
        syncing = false;
        OnPropertyChanged(nameof(Rule));
    }

    [ObservableProperty] private bool allowWithoutStatement;

    partial void OnAllowWithoutStatementChanged(bool value)
    {
        OnPropertyChanged(nameof(Rule));
        // The save is not awaited. Changes made while syncing are ignored.
        if (!syncing) owner.SaveAsync(this, value);
    }
}

/// إصدار مع تاريخه وملاحظاته
public record ReleaseView(string Title, string DateText, List<string> Notes);
