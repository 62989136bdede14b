using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MelroLix.Desktop.ViewModels;

/// <summary>فترة مختارة: اليوم أو الأسبوع أو الشهر.</summary>
public partial class PeriodSwitch : ObservableObject
{
    /// <summary>
    /// Any value other than "today" or "month" falls back to the week starting Saturday. Every
    /// period ends today.
    /// </summary>
    [ObservableProperty]
    private string period = "week";

    /// <summary>بداية الفترة (yyyy-MM-dd).</summary>
    public string From => Period switch
    {
        "today" => W.Today,
        "month" => W.Iso(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1)),
        _ => W.Iso(W.WeekStart),
    };

    /// <summary>نهاية الفترة.</summary>
    public string To => W.Today;
}

/// <summary>حقل بسيط في بطاقة تفاصيل.</summary>
public record FieldRow(string Key, string Value);

/// <summary>نوع طلب.</summary>
public record RequestType(string Code, string Label, string Icon);
