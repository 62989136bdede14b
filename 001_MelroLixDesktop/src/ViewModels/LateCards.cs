/*
 * Records that turn a late-reason count, a filter chip's state or a late account into display text
 * and brushes. Icons and tones are looked up through Ded by the reason key or WhoKind, and counts
 * and amounts are formatted through Fmt. The selected state changes only the colours and the
 * border width.
 */
using System;
using MelroLix.Desktop.Services;
using Avalonia.Media;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A late-reason card.</summary>
public record ReasonCard(
    MelroLix.Contracts.LateReasonCount R,
    bool Selected)
{
    public string Icon => Ded.ReasonIcon(R.Key);
    public IBrush  Fg        => Ded.B(Ded.Tone(Ded.ReasonTone(R.Key)).Ink);
    public string  Count     => Fmt.Count(R.Count);
    public string  Amount    => Fmt.Short(R.Amount) + " DA";
    public string   WhoIcon  => Ded.WhoIcon(R.Key);
    public IBrush   WhoFg    => Ded.B(Ded.WhoTone(R.WhoKind).Ink);
    public IBrush   WhoBg    => Ded.B(Ded.WhoTone(R.WhoKind).Soft);
    /// <summary>
    /// A selected card is outlined in its reason's ink tone with a width of 2; unselected cards use
    /// a fixed grey with a width of 1.
    /// </summary>
    public IBrush   Border   => Ded.B(
        Selected ? Ded.Tone(Ded.ReasonTone(R.Key)).Ink : "#E3E7EF");
    public Avalonia.Thickness BorderWidth => new(Selected ? 2 : 1);
}

/// <summary>Reason filter chip.</summary>
public record ReasonChip(
    string Key,                 // "" = all
    string Label,
    int    Count,
    bool   Selected)
{
    public string CountText => Fmt.Count(Count);
    /// <summary>
    /// The empty key marks the all-reasons chip, which uses the blue tone because it has no reason
    /// to look up.
    /// </summary>
    private string Tone => Key.Length == 0 ? "blue" : Ded.ReasonTone(Key);
    public IBrush Bg     => Ded.B(Selected ? Ded.Tone(Tone).Soft : "#FFFFFF");
    public IBrush Fg     => Ded.B(Selected ? Ded.Tone(Tone).Ink  : "#3A465B");
    public IBrush Border => Ded.B(Selected ? Ded.Tone(Tone).Ink  : "#E3E7EF");
    /// <summary>
    /// The count pill turns white on a selected chip so it stands out against the tinted chip
    /// background.
    /// </summary>
    public IBrush PillBg => Ded.B(Selected ? "#FFFFFF" : "#EEF1F6");
}

/// <summary>Late account shown in the dashboard's focus card.</summary>
public record LateFocus(
    Guid    Id,
    string  AccountNo,
    string  FullName,
    string? Phone,
    decimal Overdue,
    decimal Balance,
    bool    Call);
