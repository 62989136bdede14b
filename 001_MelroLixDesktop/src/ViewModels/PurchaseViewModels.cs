using System;
using System.Linq;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A line in the purchase being built; it references an existing item.</summary>
public partial class PurchaseLineVm : ObservableObject
{
    private readonly PurchaseDraft owner;

    [ObservableProperty] private int index;
    [ObservableProperty] private int qty = 1;
    [ObservableProperty] private string cost = "";
    [ObservableProperty] private string serialEntry = "";

    /// <summary>The serials recorded for this line, in entry order.</summary>
    public System.Collections.ObjectModel.ObservableCollection<string> Serials { get; } = new();

    public PurchaseLineVm(PurchaseDraft owner, Guid itemId, string name, string code, bool tracksSerial)
    {
        this.owner = owner;
        ItemId = itemId;
        Name = name;
        Code = code;
        TracksSerial = tracksSerial;
        Serials.CollectionChanged += (_, _) => Changed();
    }

    public Guid ItemId { get; }
    public string Name { get; }
    public string Code { get; }
    public bool TracksSerial { get; }

    public bool HasCode => Code.Length > 0;
    /// <summary>
    /// A cost that Num.Parse cannot read counts as zero. For example, Qty 3 with Cost "2.5" gives a
    /// Value of 7.5.
    /// </summary>
    public decimal CostValue => Num.Parse(Cost) ?? 0;
    public decimal Value => Qty * CostValue;
    public string ValueText => Fmt.Money(Value);

    /// <summary>For serialised items, how many serials are still missing
    /// before the purchase can be saved.</summary>
    public int Missing => TracksSerial ? Math.Max(0, Qty - Serials.Count) : 0;

    /// <summary>The scan/type box appears while serials remain to be entered
    /// — entry leaves the moment the last unit is recorded.</summary>
    public bool ShowSerialEntry => TracksSerial && Serials.Count < Qty;

    /// <summary>
    /// With 2 serials recorded, the hint names the third.
    /// </summary>
    public string NextSerialHint => "+ الرقم " + PWords.Ordinal(Serials.Count + 1);

    public bool NoSerial => !TracksSerial;

    private void Changed()
    {
        // These computed properties have no backing field, so their changes must be raised by
        // hand.
        foreach (var p in new[] { nameof(ValueText), nameof(Missing), nameof(ShowSerialEntry), nameof(NextSerialHint) })
            OnPropertyChanged(p);
        owner.Touch();
    }

    partial void OnQtyChanged(int value) => Changed();
    partial void OnCostChanged(string value) => Changed();

    /// <summary>Several serials at once, one scan: separated by spaces, commas,
    /// semicolons, tabs or new lines.</summary>
    [RelayCommand]
    public void AddSerial()
    {
        foreach (var raw in SerialEntry.Split(new[] { ' ', ',', '\n', '\r', '\t', ';' },
            StringSplitOptions.RemoveEmptyEntries))
        {
            // Upper-casing lets the duplicate check catch the same serial typed in another case.
            // The check also covers this line's own serials.
            var s = raw.Trim().ToUpperInvariant();
            if (s.Length == 0) continue;
            // A serial identifies one unit — it cannot be on two lines.
            if (owner.Lines.Any(l => l.Serials.Contains(s))) continue;
            Serials.Add(s);
        }
        // Scanning more serials than the quantity raises the quantity, so every recorded serial
        // counts as one unit and Missing stays at zero.
        if (Serials.Count > Qty) Qty = Serials.Count;
        // The box is cleared even when every serial was skipped as a duplicate.
        SerialEntry = "";
    }

    [RelayCommand]
    private void RemoveSerial(string s) => Serials.Remove(s);

    [RelayCommand]
    private void Inc() => Qty++;

    [RelayCommand]
    private void Dec() { if (Qty > 1) { Qty--; if (Serials.Count > Qty) Serials.RemoveAt(Serials.Count - 1); } }

    [RelayCommand]
    private void Remove() => owner.Remove(this);
}

/// <summary>A row of the inventory-search surface being browsed.</summary>
public partial class ItemHitRow : ObservableObject
{
    public ItemHitRow(MelroLix.Contracts.PurchaseItemHit h) { Hit = h; }

    public MelroLix.Contracts.PurchaseItemHit Hit { get; }
    public string Name => Hit.Name;
    public string CodeLine => string.IsNullOrEmpty(Hit.Barcode) ? Hit.Code : Hit.Code + " · " + Hit.Barcode;
    public string StockText => Hit.InStock <= 0 ? "نفدت" : PWords.Pieces(Hit.InStock);
    public IBrush StockFg => Hit.InStock <= 0 ? PWords.LateBrush : PWords.InkBrush;

    public string LastCostText => Hit.LastCost is { } c ? Fmt.Money(c) : "لم يُشترَ بعد";
    public string LastWhoText => Hit.LastDate is { } d ? Fmt.Date(d) + " · " + Hit.LastSupplier : "";

    [ObservableProperty] private bool isSelected;
}
