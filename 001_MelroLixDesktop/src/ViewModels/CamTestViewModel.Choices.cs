/*
 * Defines the small choice types the camera-test view model binds to: place, invoice and day
 * pickers, per-channel checkboxes, and editable time rows. CamChoice and TimeRow keep a reference
 * to the owning CamTestViewModel and call its Recount when a checkbox or a from/to time changes.
 * TimeRow's Remove command passes the row to the owner's RemoveTime. TimeRow turns a UTC start
 * into HH:mm text on the recorder offset and takes its day from the owner's Days list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// One shop/area to pick.
public sealed record PlaceChoice(Guid Id, string Name, string Kind, ShopSetupDto Shop)
{
    public override string ToString() => Name;
}

public sealed record InvoiceChoice(Guid? Id, string Label)
{
    public override string ToString() => Label;
}

public sealed class DayChoice
{
    public DateTime Date { get; init; }

    /// "اليوم" · "أمس" · "25/07"
    public string Label { get; init; } = "";

    public override string ToString() => Label;

    /// Today first, then yesterday, and so on.
    public static List<DayChoice> Last(int days)
    {
        var today = RecorderPull.AlgeriaNow().Date;
        // Index 0 is labelled today and index 1 yesterday, and later days get dd/MM text, so
        // Last(3) gives today, yesterday and the day before yesterday as dd/MM; Last(0) gives an
        // empty list.
        return Enumerable.Range(0, days).Select(i =>
        {
            var d = today.AddDays(-i);
            return new DayChoice
            {
                Date = d,
                Label = i == 1 ? "أمس"
                    : i == 0 ? "اليوم"
                    : d.ToString("dd/MM", System.Globalization.CultureInfo.InvariantCulture),
            };
        }).ToList();
    }
}

public partial class CamChoice : ObservableObject
{
    private CamTestViewModel _owner;
    public CamChoice(CamTestViewModel owner, int channel, string name, bool isChecked)
    { _owner = owner; Channel = channel; Name = name; this.isChecked = isChecked; }
    public int Channel { get; }
    public string Name { get; }
    public string ChannelText => $"CH {Channel}";
    [ObservableProperty] private bool isChecked;
    /// <summary>
    /// Every toggle makes the owner recount, so totals follow the checkboxes.
    /// </summary>
    partial void OnIsCheckedChanged(bool value) => _owner.Recount();
}

/// One row of the timetable: a day, and a from and to time on it.
public partial class TimeRow : ObservableObject
{
    private readonly CamTestViewModel owner;
    public TimeRow(CamTestViewModel owner, DateTimeOffset startUtc, int minutes)
    {
        this.owner = owner;
        var local = startUtc.ToOffset(Rtsp.RecorderOffset);
        // If the start's local date is not among the owner's days, the row falls back to the first
        // entry, which Last makes today.
        day  = owner.Days.FirstOrDefault(d => d.Date == local.Date) ?? owner.Days[0];
        from = local.ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        // A range past midnight wraps: a 23:50 start with 20 minutes gives To 00:10, for which
        // Minutes reports 0.
        to   = local.AddMinutes(minutes).ToString("HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts trimmed text such as 9:05 or 09:05; anything else yields null.
    /// </summary>
    private static TimeSpan? Parse(string s) =>
        TimeSpan.TryParseExact(s.Trim(), new[] { "h\\:mm", "hh\\:mm" },
            System.Globalization.CultureInfo.InvariantCulture, out var t) ? t : null;
    private DateTimeOffset At(TimeSpan t) =>
        new DateTimeOffset((Day?.Date ?? RecorderPull.AlgeriaNow().Date) + t, Rtsp.RecorderOffset);

    /// <summary>
    /// Text that does not parse yields DateTimeOffset.MinValue.
    /// </summary>
    public DateTimeOffset Start => Parse(From) is { } f ? At(f) : DateTimeOffset.MinValue;
    public DateTimeOffset End   => Parse(To)   is { } t ? At(t) : DateTimeOffset.MinValue;
    /// <summary>
    /// From 10:00 to 10:45 gives 45; the result is 0 if either time fails to parse or To is not
    /// after From.
    /// </summary>
    public int Minutes => Parse(From) is { } a && Parse(To) is { } b && b > a
        ? (int)Math.Round((b - a).TotalMinutes) : 0;
    /// <summary>
    /// 0 gives the error text, 1 and 2 have their own words, 3 to 10 use one plural form and larger
    /// counts another.
    /// </summary>
    public string Duration => Minutes switch { 0 => "وقت غير صحيح", 1 => "دقيقة", 2 => "دقيقتان",
        <= 10 => $"{Minutes} دقائق",
        _ => $"{Minutes} دقيقة" };

    [ObservableProperty]
    private DayChoice? day;
    [ObservableProperty]
    private string from;
    [ObservableProperty]
    private string to;

    /// <summary>
    /// Duration is computed from From and To, so its change is raised here by hand.
    /// </summary>
    partial void OnFromChanged(string value) { OnPropertyChanged(nameof(Duration)); owner.Recount(); }
    partial void OnToChanged(string value)   { OnPropertyChanged(nameof(Duration)); owner.Recount(); }

    [RelayCommand] private void Remove() => owner.RemoveTime(this);
}
