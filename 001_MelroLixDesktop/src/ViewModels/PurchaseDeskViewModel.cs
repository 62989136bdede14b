/*
 * Holds shared helpers and state for the purchase desk. PWords formats amounts in invariant
 * culture, builds Arabic count phrases and ordinals, and supplies fixed brushes. PurchaseDesk
 * holds the open drafts as tabs, the current draft and the warehouse list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Avalonia.Media;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Desktop.Views;

namespace MelroLix.Desktop.ViewModels;

internal static class PWords
{
    /// <summary>
    /// Uses the invariant culture so output does not depend on the user's locale; 1234.5 gives
    /// 1,234.50.
    /// </summary>
    public static string Plain(decimal v) => v.ToString("#,0.00", Invariant);
    private static readonly System.Globalization.CultureInfo Invariant =
        System.Globalization.CultureInfo.InvariantCulture;
    private static readonly string[] Ordinals = { "الأول", "الثاني", "الثالث", "الرابع", "الخامس", "السادس", "السابع", "الثامن", "التاسع", "العاشر" };
    /// <summary>
    /// One and zero get their own forms, 2 to 10 take one plural ending and larger counts another,
    /// so 3 and 15 differ; negative counts fall to the last branch.
    /// </summary>
    public static string Items(int n) => n == 1 ? "صنف واحد" : n == 0 ? "—" : (n >= 2 && n <= 10) ? $"{n} أصناف" : $"{n} صنفاً";
    public static string Pieces(int n) => n == 1 ? "قطعة واحدة" : n == 0 ? "—" : (n >= 2 && n <= 10) ? $"{n} قطع" : $"{n} قطعة";
    /// <summary>
    /// Values 1 to 10 index the table at n-1; anything else, such as 12, prints as invariant
    /// digits.
    /// </summary>
    public static string Ordinal(int n) => (n >= 1 && n <= Ordinals.Length) ? Ordinals[n - 1] : n.ToString(Invariant);
    public static readonly IBrush OkBrush = Brush.Parse("#15803D");
    public static readonly IBrush PartBrush = Brush.Parse("#B8740B");
    public static readonly IBrush LateBrush = Brush.Parse("#CF3A2C");
    public static readonly IBrush InkBrush = Brush.Parse("#0E1A2E");
    public static readonly IBrush MutedBrush = Brush.Parse("#7A8498");
}

public class PurchaseDesk
{
    /// <summary>
    /// Nullable, so callers must handle having no active draft.
    /// </summary>
    public PurchaseDraft? Current { get; set; }
    public ObservableCollection<PurchaseDraft> Tabs { get; } = new();
    public List<WarehouseDto> Warehouses { get; } = new();

    public PurchaseDesk() { }
}
