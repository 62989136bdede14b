using MelroLix.Desktop.Services;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace MelroLix.Desktop.ViewModels;

/// <summary>محولات مشتركة تُستعمَل في واجهات XAML.</summary>
public static class Conv
{
    /// <summary>يطابق القيمة مع المعامل.</summary>
    public static readonly IValueConverter Is =
        new FuncValueConverter<string?, string?, bool>((v, p) => v == p);

    /// <summary>حدّ بسماكة 2 حين تكون القيمة صحيحة، وإلا فلا حدّ.</summary>
    public static readonly IValueConverter DueBorder =
        new FuncValueConverter<bool, Avalonia.Thickness>(v => v ? new Avalonia.Thickness(2) : new Avalonia.Thickness(0));

    /// <summary>العدد ليس صفراً.</summary>
    public static readonly IValueConverter NotZero =
        new FuncValueConverter<int, bool>(v => v != 0);

    /// <summary>يحوّل القيمة إلى حالة داخلية: مطابق أو متأخر.</summary>
    public static readonly IValueConverter OkStatus =
        new FuncValueConverter<bool, string>(v => v ? "Matched" : "Late");

    /// <summary>الدقائق مكتوبةً دقائق، أو ساعات ودقائق من ساعة فما فوق.</summary>
    public static readonly IValueConverter Minutes =
        new FuncValueConverter<int, string>(v => v <= 0 ? "—"
            : v < 60 ? $"{v} د" : $"{v / 60}س {v % 60}د");

    /// <summary>الدقائق مكتوبةً ساعات ودقائق.</summary>
    public static readonly IValueConverter Hours =
        new FuncValueConverter<int, string>(v => v <= 0 ? "0" : $"{v / 60}س {v % 60}د");

    /// <summary>عدد الأشهر نصاً.</summary>
    public static readonly IValueConverter MonthsText =
        new FuncValueConverter<int, string>(v => v switch { 1 => "شهر", 2 => "شهران", _ => Fmt.Months(v) });

    /// <summary>حالة الشراء.</summary>
    public static readonly IValueConverter PurchaseStatus = new FuncValueConverter<string?, string>(v => v switch
    {
        "Draft" => "مسودة", "Approved" => "مستلمة", "Cancelled" => "ملغاة", _ => v ?? ""
    });

    /// <summary>الحالة قيد الانتظار.</summary>
    public static readonly IValueConverter IsPending =
        new FuncValueConverter<string?, bool>(v => v == "Pending");

    /// <summary>المبلغ، أو فراغ إن كان صفراً.</summary>
    public static readonly IValueConverter MoneyOrBlank = new FuncValueConverter<decimal, string?>(v => v == 0 ? "" : Fmt.Money(v));

    /// <summary>المبلغ مختصراً في حقل صغير.</summary>
    public static readonly IValueConverter ShortMoney =
        new FuncValueConverter<decimal, string>(v => Fmt.Short(v));

    /// <summary>
    /// This always formats, zero included. Use MoneyOrBlank where a zero amount should show
    /// nothing.
    /// </summary>
    public static readonly IValueConverter Money =
        new FuncValueConverter<decimal, string>(v => Fmt.Money(v));

    /// <summary>
    /// True dims the element to 0.45 opacity; false leaves it fully opaque.
    /// </summary>
    public static readonly IValueConverter Faded =
        new FuncValueConverter<bool, double>(v => v ? 0.45 : 1.0);
}
