using System.Collections.ObjectModel;
using System.Linq;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Data.Converters;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>One returnable line. Non-tracked lines take a Qty; tracked
/// lines expose pieces whose check boxes decide it — so the count never
/// disagrees with the serials being sent.</summary>
public partial class ReturnLineVm : ObservableObject
{
    private readonly System.Action changed;

    public ReturnLineVm(ReturnableLine l, System.Action changed)
    {
        L = l;
        this.changed = changed;
        foreach (var p in l.Pieces)
            Pieces.Add(new ReturnPieceVm(p, this));
    }

    public ReturnableLine L { get; }
    public ObservableCollection<ReturnPieceVm> Pieces { get; } = new();

    /// <summary>
    /// The piece list shows only for serial-tracked lines that actually carry pieces. A tracked
    /// line with no pieces shows no list.
    /// </summary>
    public bool HasPieces => L.TracksSerial && Pieces.Count > 0;
    public string CodeText => L.TracksSerial ? L.Code : L.Code + " · بلا رقم تسلسلي";
    public string BoughtText => $"{L.Bought} · {L.Returned}";
    public string AvailableText => Fmt.Count(L.Available);
    public IBrush AvailableFg
        => L.Available > 0 ? PWords.InkBrush : PWords.LateBrush;
    public string CostText => Fmt.Money(L.LandedCost);
    /// <summary>Per-piece split behind the weighted average: purchase plus
    /// this line's own freight. Surfaced because an average alone hides
    /// which part the return returns.</summary>
    public string CostSplit
        => $"{Fmt.Count(L.UnitCost)} + {Fmt.Count(L.LandedCost - L.UnitCost)} نقل";
    public bool CanReturn => L.Available > 0;
    public bool AllGone => L.Available == 0;
    public string GoneText =>
        L.Returned >= L.Bought ? "رُدّ كله سابقاً" : "لا قطع في المخزن";

    /// <summary>Full return credits the stored rest-value (each piece's own
    /// landed cost, summed) rather than an average — averaging the carried
    /// stock over what it cost would re-price the already-carried part.
    /// Partial returns keep the average, where it is exact.</summary>
    public decimal Value => Qty > 0 && Qty == L.Bought - L.Returned
        ? L.RestValue
        : Qty * L.LandedCost;
    /// <summary>
    /// A zero or negative quantity shows a dash instead of a money value.
    /// </summary>
    public string ValueText => Qty <= 0 ? "—" : Fmt.Money(Value);

    public double RowOpacity => CanReturn ? 1.0 : 0.55;

    [ObservableProperty]
    private int qty;

    partial void OnQtyChanged(int value)
    {
        OnPropertyChanged(nameof(ValueText));
        // The owner is notified on every quantity change, including each recount from a toggled
        // piece. ValueText is raised by hand because it is computed from Qty.
        changed();
    }

    [RelayCommand]
    private void Inc()
    {
        // Inc never goes past what is available. On serial lines the quantity then follows from
        // the checked boxes.
        if (Qty >= L.Available) return;
        if (L.TracksSerial)
        {
            // Checking a box is the only way a serial lands on the return.
            var next = Pieces.FirstOrDefault(p => p.Selectable && !p.IsChecked);
            // When no in-stock piece is left unchecked, Inc does nothing.
            if (next != null) next.IsChecked = true;
        }
        else if (!L.TracksSerial) Qty++;
    }

    [RelayCommand]
    private void Dec()
    {
        // Dec never takes the quantity below zero.
        if (Qty <= 0) return;
        if (L.TracksSerial)
        {
            // Dec unchecks the most recently listed checked piece. Qty then drops through
            // PieceToggled.
            var last = Pieces.LastOrDefault(p => p.IsChecked);
            if (last != null) last.IsChecked = false;
        }
        else if (!L.TracksSerial) Qty--;
    }

    /// <summary>Serial lines are counted piece by piece, never typed.</summary>
    public void PieceToggled() => Qty = Pieces.Count(p => p.IsChecked);
}

public partial class ReturnPieceVm : ObservableObject
{
    private readonly ReturnLineVm line;

    public ReturnPieceVm(ReturnPiece p, ReturnLineVm line)
    {
        P = p;
        this.line = line;
        // Only pieces in the "InStock" state can be picked. Every other state is struck through
        // and labelled.
        Selectable = p.State == "InStock";
    }

    public ReturnPiece P { get; }
    public string Serial => P.Serial;

    public string StateText => P.State switch
    {
        "Returned" => "رُدّت",
        "Sold" => "بيعت",
        "Elsewhere" => "في مخزن آخر",
        _ => "",
    };
    public bool Struck => !Selectable;

    [ObservableProperty]
    private bool isChecked;

    [ObservableProperty]
    private bool selectable;

    /// <summary>
    /// Each toggle recounts every piece. For example, three checked boxes always give Qty 3,
    /// whatever the order of clicks.
    /// </summary>
    partial void OnIsCheckedChanged(bool value) => line.PieceToggled();
}

public static class PConv
{
    private static readonly IBrush Selected = Brush.Parse("#EEF3FB");

    public static readonly IValueConverter SelectedBg =
        new FuncValueConverter<bool, IBrush>(v => v ? Selected : Brushes.Transparent);

    public static readonly IValueConverter TabBg = new FuncValueConverter<bool, IBrush>(
        v => v ? Brushes.White : Brush.Parse("#F8FAFD"));

    public static readonly IValueConverter Strike =
        new FuncValueConverter<bool, TextDecorationCollection?>(
            v => v ? TextDecorations.Strikethrough : null);

    public static readonly IValueConverter OwedFg = new FuncValueConverter<decimal, IBrush>(
        v => v > 0.005m ? PWords.LateBrush : PWords.MutedBrush);
}
