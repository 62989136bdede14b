/*
 * Row and picker view models for an agreements screen. AgreementRow wraps an AgreementDto and
 * derives its display strings and selection background from it, while ShopPick and DurationPick
 * hold check or toggle state for choosing shops and durations. Selection changes raise
 * notifications for the derived brushes so bound views repaint.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>سطر في جدول موحّد الإقرار بحسب العقد. أزرار الصفحة تعمل من التحديد.</summary>
public partial class AgreementRow : ObservableObject
{
    public AgreementRow(AgreementDto dto) => Dto = dto;

    public AgreementDto Dto { get; }
    /// <summary>
    /// Falls back to the agreement name when the payer is null, empty or whitespace.
    /// </summary>
    public string PayerText => "الجهة: " + (string.IsNullOrWhiteSpace(Dto.Payer) ? Dto.Name : Dto.Payer);

    /// <summary>
    /// Shows at most three shop names plus an overflow chip, so five shops give the first three and
    /// "+2". With three or fewer shops it returns the DTO's own list.
    /// </summary>
    public List<string> ShopChips => Dto.ShopNames.Count > 3
        ? Dto.ShopNames.Take(3).Concat(new[] { $"+{Dto.ShopNames.Count - 3}" }).ToList()
        : Dto.ShopNames;
    public string ShopsTip => string.Join("، ", Dto.ShopNames);

    public string Customers => Fmt.Count(Dto.ActiveCustomers);
    /// <summary>
    /// A dash appears only when both the amount due and the active customer count are zero. Zero
    /// due with customers still shows formatted money.
    /// </summary>
    public string Due => Dto.DueThisMonth == 0 && Dto.ActiveCustomers == 0 ? "—" : Fmt.Money(Dto.DueThisMonth);

    public bool HasCheque => Dto.LastChequeDate != null;
    public string ChequeDate => Fmt.Date(Dto.LastChequeDate);
    public string ChequeMonths => Dto.LastChequeMonths > 0 ? "· " + AgreementText.Months(Dto.LastChequeMonths) : "";
    public string NoCheque => Dto.IsActive ? "لم يصل بعد" : "—";

    public string Status => Dto.IsActive ? "Matched" : "Cancelled";
    public string StatusText => Dto.IsActive ? "مفعّلة" : "موقوفة";

    [ObservableProperty] private bool isSelected;
    /// <summary>
    /// RowBg is computed, so it must be announced here when selection changes or the background
    /// stays stale.
    /// </summary>
    partial void OnIsSelectedChanged(bool value) => OnPropertyChanged(nameof(RowBg));
    public IBrush RowBg => Brush.Parse(IsSelected ? "#F3F6FC" : "#00FFFFFF");
}

/// <summary>محل في مصفوفة اختيار المحلات داخل النافذة.</summary>
public partial class ShopPick : ObservableObject
{
    public ShopPick(ShopDto shop) => Shop = shop;

    public ShopDto Shop { get; }
    [ObservableProperty] private bool isChecked;
    /// <summary>
    /// Both brushes depend on IsChecked, so each is re-announced here.
    /// </summary>
    partial void OnIsCheckedChanged(bool value)
    {
        OnPropertyChanged(nameof(Border));
        OnPropertyChanged(nameof(Bg));
    }
    public IBrush Border => Brush.Parse(IsChecked ? "#2A5FA8" : "#E3E7EF");
    public IBrush Bg => Brush.Parse(IsChecked ? "#F3F6FC" : "#FFFFFF");
}

/// <summary>زر مدة في مصفوفة المدد.</summary>
public partial class DurationPick : ObservableObject
{
    public DurationPick(int months, bool on, bool editable)
    {
        Months = months;
        Label = months.ToString(CultureInfo.InvariantCulture);
        Editable = editable;
        // Sets the backing field directly, so construction raises no change notification.
        isOn = on;
    }
    public int Months { get; }
    public string Label { get; }
    public bool Editable { get; }
    [ObservableProperty] private bool isOn;
}
