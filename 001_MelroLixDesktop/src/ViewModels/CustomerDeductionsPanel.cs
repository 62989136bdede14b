/*
 * Builds the view model for a customer's deductions panel: one API call loads a deductions
 * summary, which is then wrapped into order cards, twelve-month cells, a colour strip and per-file
 * attempt rows, each exposing ready-to-bind text and brushes. The static palette maps status,
 * reason and actor keys to hex colours and icon names, with a fallback for any unknown or null
 * key, and all row classes draw their colours from it. The panel must be constructed, then
 * LoadAsync run; ShowMore only widens the attempt list afterwards. Data is the shared state that
 * every computed property reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Collections;
using Avalonia.Data.Converters;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A text colour and its background (hex); Ink and Soft are the other names callers read.</summary>
public record struct Hue(string Fg, string Bg)
{
    /// <summary>
    /// The implicit conversion from a tuple lets the switch arms below return plain (text,
    /// background) pairs as Hue values.
    /// </summary>
    public static implicit operator Hue((string fg, string bg) t) => new(t.fg, t.bg);
    public string Ink => Fg;
    public string Soft => Bg;
}

/// <summary>
/// ألوان وأشكال لوحة استقطاع العميل — C في mockup_deductions.jsx.
/// موحَّدة لكي تتطابق الدائرة والشارة والفاتورة على كل الشاشة.
/// </summary>
public static class Ded
{
    // ── الدرجات (قيم computeDedStatus) ─────────────────────────────
    public const string Ok = "#15803D";            // ok
    public const string OkBg = "#E5F4EA";          // retry — خلفية الدائرة
    public const string OkSoft = "#9BD3AE";        // retry — الحافة
    public const string Late = "#CF3A2C";          // rejected
    public const string LateBg = "#FCEAE7";
    public const string LateSoft = "#F5CFC9";
    public const string Part = "#B8740B";          // partial
    public const string PartBg = "#FBF1DE";
    public const string PartSoft = "#EBCB8F";
    public const string Resch = "#7C3AED";         // other
    public const string ReschBg = "#F0E9FE";
    public const string ReschSoft = "#DCCDFB";
    public const string Gold = "#E2B13C";          // noorder
    public const string Gold600 = "#B8862A";
    public const string Gold100 = "#FBF1D6";
    public const string Due = "#2563EB";           // waiting — قسط مستحق الآن
    public const string DueBg = "#E7EEFD";
    public const string DueSoft = "#B6C8F5";
    public const string Idle = "#97A1B3";          // none / future
    public const string IdleBg = "#EEF1F5";
    public const string Line = "#E3E7EF";
    public const string Line2 = "#EEF1F6";
    public const string Muted = "#7A8498";
    public const string Primary = "#14417E";
    public const string Blue500 = "#2A5FA8";
    public const string Blue100 = "#E7EDF8";
    public const string Blue50 = "#F3F6FC";
    public const string Surface2 = "#F8FAFD";

    /// <summary>
    /// A single shared list returned by RecentDash and CellDash, so changing its contents changes
    /// every dashed outline at once.
    /// </summary>
    public static readonly AvaloniaList<double> Dashed = new() { 3d, 2d };

    /// <summary>
    /// Parses the hex text on each call and caches nothing, so every property read below yields a
    /// brush from a fresh parse.
    /// </summary>
    public static IBrush B(string hex) => Brush.Parse(hex);

    /// <summary>خلفية المربع الأساسية، موحّدة مع الدائرة في قائمة الأشهر الحديثة.</summary>
    public static string Fill(string? s) => s switch
    {
        "ok" => Ok,
        "retry" => OkSoft,
        "partial" => PartSoft,
        "rejected" => Late,
        "other" => Resch,
        "none" => "#FFFFFF",
        "waiting" => DueSoft,
        _ => Line2
    };

    /// <summary>لون عام late|part|gold|resch|blue|ok → لون نص + خلفية.</summary>
    public static Hue Tone(string? tone) => tone switch
    {
        "late" => (Late, LateBg),
        "part" => (Part, PartBg),
        "gold" => (Gold600, Gold100),
        "resch" => (Resch, ReschBg),
        "blue" => (Primary, Blue100),
        "ok" => (Ok, OkBg),
        _ => (Muted, IdleBg)
    };

    /// <summary>سبب التأخر (مفتاح) → لونه — مطابق reasonVariant.</summary>
    public static string ReasonTone(string? key) => key switch
    {
        "rejected" => "late",
        "short" => "part",
        "noorder" => "gold",
        "other" => "resch",
        _ => "blue"
    };

    /// <summary>
    /// Keys match ReasonTone's cases, so a reason's icon and colour agree; a null or unknown key
    /// gets the same default as the blue tone.
    /// </summary>
    public static string ReasonIcon(string? key) => key switch
    {
        "rejected" => "ban",
        "short" => "trending-down",
        "noorder" => "file-question",
        "other" => "circle-help",
        _ => "hand-coins"
    };

    /// <summary>من يتصرف في السبب (مفتاح) → أيقونته — مطابق toneIcon في C.</summary>
    public static string WhoIcon(string? key) => key switch
    {
        "rejected" => "user",
        "short" => "pencil",
        "noorder" => "send",
        "other" => "landmark",
        _ => "store"
    };

    /// <summary>نوع الجهة المتصرفة → (لون النص، خلفية الدائرة) — من C في mockup_deductions.jsx.</summary>
    public static Hue WhoTone(string? kind) => kind switch
    {
        "customer" => (Late, LateBg),
        "company" => (Gold600, Gold100),
        "post" => (Resch, ReschBg),
        _ => (Primary, Blue50)
    };

    // ── تنسيق البطاقات (نسخة C في mockup_deductions.jsx) ─────────────

    /// <summary>شعار مختصر للدرج — A.shortCat.</summary>
    public static string ShortReason(string? key, string label) => key switch
    {
        "rejected" => "رفض: لا رصيد",
        "short" => "أقل من القسط",
        "noorder" => "لا أمر اقتطاع",
        "other" => "رمز آخر",
        "cash" => "نقداً",
        _ => label
    };

    /// <summary>آخر يوم في الشهر (yyyy-MM) بصيغة dd/MM/yyyy.</summary>
    public static string MonthEnd(string? yyyyMM)
    {
        // Needs at least seven characters with the year in the first four and the month in
        // characters six and seven; the separator is not checked. For example, "2024-02" gives
        // 29/02/2024, and anything unparsable gives an empty string.
        if (yyyyMM is null || yyyyMM.Length < 7 || !int.TryParse(yyyyMM.Substring(0, 4), out var y)
            || !int.TryParse(yyyyMM.Substring(5, 2), out var m) || m < 1 || m > 12) return "";
        return new DateTime(y, m, DateTime.DaysInMonth(y, m)).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
    }

    /// <summary>الشهر التالي بصيغة yyyy-MM.</summary>
    public static string NextMonth(string yyyyMM)
    {
        // Unlike MonthEnd there is no guard, so the input must be exactly yyyy-MM or ParseExact
        // throws; for example, "2024-12" becomes "2025-01".
        var d = DateTime.ParseExact(yyyyMM + "-01", "yyyy-MM-dd", CultureInfo.InvariantCulture).AddMonths(1);
        return d.ToString("yyyy-MM", CultureInfo.InvariantCulture);
    }

    // ── قوالب ربط قابلة لإعادة الاستخدام ─────────────────────────────
    public static readonly IValueConverter RecentFill = new FuncValueConverter<string?, IBrush>(
        s => Ded.B(Ded.Fill(s)));

    /// <summary>
    /// Only an empty ("none") month gets an outline; paired with RecentDash and Fill's white, it
    /// draws as a white circle with a dashed grey rim.
    /// </summary>
    public static readonly IValueConverter RecentStroke = new FuncValueConverter<string?, IBrush?>(
        s => s == "none" ? Ded.B(Ded.Idle) : null);

    public static readonly IValueConverter RecentDash = new FuncValueConverter<string?, AvaloniaList<double>?>(
        s => s == "none" ? Ded.Dashed : null);

    /// <summary>
    /// Null and empty dates both fall back to the not-yet-deducted text, matching DateFg's muted
    /// colour for the same case.
    /// </summary>
    public static readonly IValueConverter DateOrNever = new FuncValueConverter<string?, string>(
        s => s is { Length: > 0 } ? Fmt.Date(s) : "لم يُقتطع");

    public static readonly IValueConverter DateFg = new FuncValueConverter<string?, IBrush>(
        s => Ded.B(s is { Length: > 0 } ? "#3A465B" : Ded.Muted));

    /// <summary>
    /// A null reason has a null key, which ReasonTone maps to blue, so the text is then Primary.
    /// </summary>
    public static readonly IValueConverter ReasonFg = new FuncValueConverter<LateReasonDto?, IBrush>(
        r => Ded.B(Ded.Tone(Ded.ReasonTone(r?.Key)).Fg));
}

/// <summary>
/// لوحة «استقطاع العميل» — شرائح الملفات، الأشهر (12)، محاولات كل ملف، السجل — C.
/// </summary>
public partial class CustomerDeductionsPanel : ViewModelBase
{
    /// <summary>
    /// The number of distinct attempt months listed before the user asks for the rest.
    /// </summary>
    private const int FirstMonths = 6; // C يعرض أحدث 6 ثم «عرض الشهور السابقة».

    private readonly ShellViewModel _shell;
    private readonly Guid _id;

    /// <summary>
    /// The collections are created once and afterwards only cleared and refilled, so views bound to
    /// them stay attached across reloads.
    /// </summary>
    public CustomerDeductionsPanel(ShellViewModel shell, Guid id)
    {
        _shell = shell;
        _id = id;
        Orders = new ObservableCollection<DeductionOrderCard>();
        Months = new ObservableCollection<DeductionMonthCell>();
        Attempts = new ObservableCollection<DeductionAttemptRow>();
        Mini = new ObservableCollection<IBrush>();
    }

    [ObservableProperty] private CustomerDeductionsDto? data;
    [ObservableProperty] private bool showAll;
    public ObservableCollection<DeductionOrderCard> Orders { get; }
    public ObservableCollection<DeductionMonthCell> Months { get; }
    public ObservableCollection<DeductionAttemptRow> Attempts { get; }

    /// <summary>شريط الأداء بالأشهر — لون كل شهر بحسب حالته.</summary>
    public ObservableCollection<IBrush> Mini { get; }

    /// <summary>
    /// On success it rebuilds every collection from the new Data; on failure Data and the
    /// collections keep their previous contents.
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            // If this call throws, nothing below runs, so stale cards from an earlier load remain
            // visible.
            Data = await _shell.Api.GetAsync<CustomerDeductionsDto>($"api/customers/{_id}/deductions");
            Orders.Clear();
            foreach (var o in Data.Orders) Orders.Add(new DeductionOrderCard(o));
            Months.Clear();
            Mini.Clear();
            foreach (var m in Data.Months)
            {
                Months.Add(new DeductionMonthCell(m));
                // A "none" month uses the Line grey here rather than Fill's white, so an empty
                // month still shows as a visible segment on the strip.
                Mini.Add(Ded.B(m.Status == "none" ? Ded.Line : Ded.Fill(m.Status)));
            }
            // Must follow the assignment of Data, because FillAttempts filters Data.Attempts using
            // ShowAll.
            FillAttempts();
        }
        catch (ApiException apiEx) { Error = apiEx.Message; }
        catch (Exception) { /* الشاشة تبقى مفتوحة */ }
        // An empty name tells bindings that every property changed, so all computed getters below
        // are re-read; it runs after failures too.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>
    /// Distinct months in the order the attempts arrive, so Take keeps the first six in that order.
    /// </summary>
    private List<string> AttemptMonths =>
        Data?.Attempts.Select(a => a.Month).Distinct().ToList() ?? new();

    private void FillAttempts()
    {
        Attempts.Clear();
        if (Data is null) return;
        // With nine attempts across months A through G, keep holds A through F and the rows for G
        // are skipped until ShowAll is set.
        var keep = ShowAll ? null : new HashSet<string>(AttemptMonths.Take(FirstMonths));
        foreach (var a in Data.Attempts.Where(a => keep is null || keep.Contains(a.Month)))
            Attempts.Add(new DeductionAttemptRow(a));
    }

    /// <summary>
    /// The generated ShowMoreCommand is what the view binds to; nothing in this class resets
    /// ShowAll, so the full list stays until a new panel is made.
    /// </summary>
    [RelayCommand]
    private void ShowMore()
    {
        ShowAll = true;
        FillAttempts();
        // HasMore is computed, and the generated ShowAll setter raises no change for it, so it is
        // raised here.
        OnPropertyChanged(nameof(HasMore));
    }

    public bool Loaded => Data is not null;
    public bool HasData => Data?.HasData == true;
    public bool NoData => Data is not null && Data.HasData == false;
    public bool HasOrders => Orders.Count > 0;
    /// <summary>
    /// A null Data makes the lifted comparison false, so this is false before loading.
    /// </summary>
    public bool HasAttempts => Data?.Attempts.Count > 0;
    /// <summary>
    /// True when results exist but this customer has no order and no attempt; HasHistory is its
    /// complement within HasData.
    /// </summary>
    public bool NotInFiles => HasData && Orders.Count == 0 && !HasAttempts;
    public bool HasHistory => HasData && !NotInFiles;
    public bool HasMore => !ShowAll && AttemptMonths.Count > FirstMonths;
    /// <summary>
    /// Only meaningful while HasMore is true; with nine distinct months it shows 3.
    /// </summary>
    public string MoreText => $"عرض الشهور السابقة ({AttemptMonths.Count - FirstMonths})";

    // ── شريط تنبيهي C: لماذا لم يكتمل قسط هذا الشهر ────────────────
    public string Year => Data?.Year.ToString(CultureInfo.InvariantCulture) ?? "";
    /// <summary>
    /// Year is empty before loading, so this text is only shown once Data is set.
    /// </summary>
    public string NotInFilesText =>
        $"لم يظهر هذا العميل في أي ملف من ملفات البريد لسنة {Year}. إن كان يدفع بالاقتطاع، تأكد من رقم حسابه البريدي.";
    public string NoDataText => "لم تُرفع نتائج البريد بعد";
    public string NoDataNote =>
        "عند رفع ملفات «رزلطة» الشهرية في «الاقتطاع والمطابقة» تظهر هنا نتيجة كل أمر اقتطاع لهذا العميل شهراً بشهر.";

    /// <summary>
    /// All reason properties below key off Reason.Key, and a missing reason or unknown key falls
    /// back to the blue styling.
    /// </summary>
    public LateReasonDto? Reason => Data?.Reason;
    public bool HasReason => Reason is not null;
    public string ReasonTitle => Reason is null ? "" : $"سبب التأخر: {Reason.Title}";
    public string ReasonIcon => Ded.ReasonIcon(Reason?.Key);
    public IBrush ReasonFg => Ded.B(Ded.Tone(Ded.ReasonTone(Reason?.Key)).Fg);
    public IBrush ReasonBg => Ded.B(Ded.Tone(Ded.ReasonTone(Reason?.Key)).Bg);
    /// <summary>
    /// Keys without a Soft constant in the palette use literal hex values here.
    /// </summary>
    public IBrush ReasonBorder => Ded.B(Reason?.Key switch
    {
        "rejected" => Ded.LateSoft, "short" => Ded.PartSoft,
        "noorder" => "#EFD9A6", "other" => Ded.ReschSoft, _ => "#C9D7EE"
    });
    public IBrush ReasonInk => Ded.B(Reason?.Key switch
    {
        "rejected" => "#8F2418", "short" => "#7A4D07",
        "noorder" => "#7A5A1C", "other" => "#5B28B5", _ => "#0F3366"
    });
    /// <summary>«من يتصرف» — الجهة المتصرفة في سبب التأخر.</summary>
    public string ReasonWho => Reason is null ? "" : $"من يتصرف: {Reason.Who}";

    // ── بطاقة الملخّص + شريط الأداء C ───────────────────────────────
    public bool HasStats => HasData && (Data!.Stats.MonthsPresented > 0 || Orders.Count > 0);
    // «مقتطع في 2026» مع الرقم الكبير 17 / 16 ثم مبلغ الأشهر المقتطعة.

    public string MonthsCollectedText =>
        Data is null ? "" : $"{Data.Stats.MonthsCollected} / {Data.Stats.MonthsPresented}";
    /// <summary>
    /// The count reads collected over presented, for example "5 / 7".
    /// </summary>
    public string CollectedLabel => $"مقتطع في {Year}";
    public string CollectedText => Data is null ? "" : Fmt.Money(Data.Stats.CollectedAmount);
    // متوسط يوم الاستقطاع وآخر استقطاع ناجح.

    public string AverageDayText => Data?.Stats.AverageDay is int d ? $"اليوم {d}" : "—";
    public string LastSuccessText =>
        Data?.Stats.LastSuccess is { Length: > 0 } d2 ? Fmt.Date(d2) : "لم يُقتطع";
}

/// <summary>أمر استقطاع فعّال أو منتهٍ — بطاقة C.</summary>
public class DeductionOrderCard
{
    public DeductionOrderCard(DeductionOrderDto o) => O = o;
    public DeductionOrderDto O { get; }
    /// <summary>
    /// Carried takes precedence over the invoice; with no carried flag and an empty invoice the
    /// title is only the reference.
    /// </summary>
    public string Title => O.Carried ? $"أمر {O.Reference} · رصيد مرحّل"
        : (O.InvoiceNo is { Length: > 0 } inv ? $"أمر {O.Reference} · فاتورة {inv}" : $"أمر {O.Reference}");
    /// <summary>
    /// Empty parts are dropped before joining, so no doubled separators appear when the state, span
    /// or account name is missing.
    /// </summary>
    public string Meta => string.Join(" · ", new[] { O.StateLabel, Span, O.PostalAccountName }
        .Where(s => !string.IsNullOrEmpty(s)));
    /// <summary>«من MM/YYYY إلى MM/YYYY» — مطابق orderSpan في C.</summary>
    private string Span =>
        O.FirstMonth.Length < 7 || O.LastMonth.Length < 7 ? ""
        : $"من {MY(O.FirstMonth)} إلى {MY(O.LastMonth)}";
    /// <summary>
    /// Assumes yyyy-MM layout: "2024-03" becomes "03/2024". Span's length check prevents
    /// out-of-range substrings.
    /// </summary>
    private static string MY(string m) => $"{m.Substring(5, 2)}/{m.Substring(0, 4)}";
    public string Amount => Fmt.Money(O.MonthlyAmount);
    public string Icon => O.Active ? "file-check-2" : "file-x-2";
    /// <summary>
    /// Active decides the icon, icon colours, card background and amount colour together.
    /// </summary>
    public IBrush IconBg => Ded.B(O.Active ? Ded.Blue50 : Ded.IdleBg);   // C: var(--blue-50) | var(--ink-100)
    public IBrush IconFg => Ded.B(O.Active ? Ded.Primary : "#687387");   // C: var(--primary) | var(--ink-500)

    public IBrush CardBg => Ded.B(O.Active ? "#FFFFFF" : Ded.Surface2); // C: #FFFFFF | var(--surface-2)
    public IBrush AmountFg => Ded.B(O.Active ? "#0E1A2E" : Ded.Muted);
}

/// <summary>شهر من رقع 12 — دائرة + مبلغ + ملاحظة — C.</summary>
public class DeductionMonthCell
{
    public DeductionMonthCell(DeductionMonthCellDto m) => M = m;
    public DeductionMonthCellDto M { get; }
    public string Label => M.Label;
    private string S => M.Status;

    /// <summary>المبلغ — C: tMonth: المحصّل للدرجات المحصّلة/المستلمة، والمستحق للأخرى.</summary>
    public string Amount => S switch
    {
        "ok" or "retry" or "other" or "partial" or "rejected" => Fmt.Money(M.Collected),
        "waiting" or "future" or "none" => M.Expected > 0 ? Fmt.Money(M.Expected) : "—",
        _ => "—"
    };

    /// <summary>ملاحظة تحت الصف — ok/retry: يُضاف يوم الاقتطاع في سطر جديد.</summary>
    public string Caption
    {
        get
        {
            // Each " · " separator becomes a line break, so a caption "a · b" renders on two
            // lines.
            var c = (M.Caption ?? "").Replace(" · ", "\n");
            if (c == "—") c = S == "future" ? "قادم" : "لا قسط";
            // The pattern binds before &&, so the day is appended only for ok or retry with a
            // non-empty day; for example, "a · b" with day "12" gives three lines.
            if (S is "ok" or "retry" && M.Day is { Length: > 0 } d)
                c = c + "\n" + d;
            return c;
        }
    }
    public string Icon => S switch
    {
        "ok" or "retry" => "check", "partial" => "circle-dot", "rejected" => "x",
        "other" => "circle-help", "waiting" => "hourglass", "future" => "clock", _ => "minus"
    };
    /// <summary>
    /// The circle uses the lighter background shades for retry, partial and waiting, whereas Fill
    /// uses the Soft shades for the same statuses.
    /// </summary>
    public IBrush CircleBg => Ded.B(S switch
    {
        "ok" => Ded.Ok, "retry" => Ded.OkBg, "partial" => Ded.PartBg, "rejected" => Ded.Late,
        "other" => Ded.Resch, "waiting" => Ded.DueBg, "none" => "#FFFFFF",
        _ => Ded.Line2      // future / غير ذلك: دائرة محايدة
    });
    public IBrush CircleFg => Ded.B(S switch
    {
        "ok" or "rejected" or "other" => "#FFFFFF", "retry" => Ded.Ok,
        "partial" => Ded.Part, "waiting" => Ded.Due,
        _ => Ded.Idle
    });
    /// <summary>
    /// Only retry, partial and none get a visible rim; all others get a fully transparent brush.
    /// </summary>
    public IBrush CircleBorder => Ded.B(S switch
    {
        "retry" => Ded.OkSoft, "partial" => Ded.PartSoft, "none" => "#97A1B3",
        _ => "#00000000"      // شفاف
    });
    public IBrush CellBg => Ded.B(S switch
    {
        "rejected" => "#FFF8F7", "other" => "#FAF7FF", "future" or "idle" => Ded.Surface2,
        _ => "#FFFFFF"
    });
    public IBrush CellStroke => Ded.B(S switch
    {
        "rejected" => Ded.LateSoft, "other" => Ded.ReschSoft, "waiting" => Ded.DueSoft,
        "none" or "future" => "#C3CAD6", "idle" => Ded.Line2,
        _ => Ded.Line
    });
    /// <summary>
    /// Pending, future and empty months get a dashed cell border from the shared Dashed list.
    /// </summary>
    public Avalonia.Collections.AvaloniaList<double>? CellDash =>
        S is "waiting" or "future" or "none" ? Ded.Dashed : null;
    public IBrush AmountFg => Ded.B(S switch
    {
        "rejected" => Ded.Late, "other" => Ded.Resch, "waiting" => Ded.Due,
        "future" or "idle" or "none" => Ded.Muted, _ => "#0E1A2E"
    });
    /// <summary>
    /// Marks the month whose instalment is currently due.
    /// </summary>
    public bool IsNow => S == "waiting";
}

/// <summary>صف «محاولات الاستقطاع حسب الملف» — C.</summary>
public class DeductionAttemptRow
{
    public DeductionAttemptRow(DeductionAttemptDto a) => A = a;
    public DeductionAttemptDto A { get; }
    public string Month => A.MonthLabel;
    public string Reference => A.Reference ?? "—";
    public string Amount => Fmt.Money(A.Amount);
    /// <summary>
    /// Any outcome other than collected or rejected is shown as "other".
    /// </summary>
    public string BadgeStatus => A.Outcome switch
    {
        "collected" => "collected", "rejected" => "rejected", _ => "other"
    };
    public string BadgeText => A.Outcome switch { "collected" => "مقتطع", "rejected" => "مرفوض", _ => "أخرى" };
    public string Day => A.DeductedOn is { Length: > 0 } d ? Fmt.Date(d) : "—";
    public bool InAccounts => A.InAccounts;
    /// <summary>
    /// Exactly one of InAccounts, NotInAccounts and NoAccounts is true; the last two differ only by
    /// whether AccountsLabel is empty.
    /// </summary>
    public bool NotInAccounts => !A.InAccounts && A.AccountsLabel.Length > 0;
    public bool NoAccounts => !A.InAccounts && A.AccountsLabel.Length == 0;
    public string File => A.FileName;
    /// <summary>
    /// A count badge appears only for more than one copy, for example "×3".
    /// </summary>
    public bool HasCopies => A.Copies > 1;
    public string Copies => $"×{A.Copies.ToString(CultureInfo.InvariantCulture)}";
}
