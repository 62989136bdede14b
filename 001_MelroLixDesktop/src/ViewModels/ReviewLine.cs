/*
 * Wraps one count review line sent by the server and turns its state code, count entries and
 * serial lists into display text, brushes and flags. The approved quantity is kept as raw text for
 * editing and is checked against the saved value. The first and last entries stand for the two
 * counts. The owning CountReviewViewModel supplies the Editable flag and performs the recount
 * request for this line.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using MelroLix.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>سطر مراجعة جرد بحالته كما يرسلها الخادم.</summary>
public partial class ReviewLine : ObservableObject
{
    private readonly CountReviewViewModel owner;
    /// <summary>
    /// Holds the user's text as typed. It starts from the saved approved value, or empty when none
    /// is saved.
    /// </summary>
    [ObservableProperty] private string approved;

    public CountReviewLine L { get; }

    public ReviewLine(CountReviewLine l, CountReviewViewModel owner)
    {
        L = l; this.owner = owner;
        approved = l.Approved?.ToString() ?? "";
    }

    /// <summary>
    /// Gives null for empty, non-numeric or negative text. For example, "12" gives 12, while "-3"
    /// and "abc" give null.
    /// </summary>
    public int? ApprovedValue => int.TryParse(Approved, out var v) && v >= 0 ? v : null;

    /// <summary>تغيّر المقبول عن المحفوظ.</summary>
    public bool Changed => ApprovedValue is { } v && v != L.Approved;

    public CountEntryDto? First => L.Entries.FirstOrDefault();
    /// <summary>
    /// Takes the last entry rather than index 1, so with three entries the middle one is not shown.
    /// With a single entry this is null, so one count never appears in both columns.
    /// </summary>
    public CountEntryDto? Second => L.Entries.Count > 1 ? L.Entries[^1] : null;
    public bool HasFirst => First != null;
    public bool HasSecond => Second != null;
    public string FirstQty => First?.Quantity.ToString() ?? "";
    public string SecondQty => Second?.Quantity.ToString() ?? "";
    /// <summary>
    /// Keeps only the part of By before its first space, then a line break and the entry time.
    /// </summary>
    public string FirstWho => First is { } e ? $"{e.By.Split(' ')[0]}\n{W.Local(e.At,"HH:mm")}" : "";
    public string SecondWho => Second is { } e ? $"{e.By.Split(' ')[0]}\n{W.Local(e.At,"HH:mm")}" : "";
    public string FirstInitials => First?.Initials ?? "";
    public string SecondInitials => Second?.Initials ?? "";

    /// <summary>اختلاف العدّين يميّز الثاني بلون التنبيه كي لا يمرّ الاختلاف.</summary>
    public IBrush SecondColor => W.B(First != null && Second != null && First.Quantity != Second.Quantity ? "#B8740B" : "#0E1A2E");

    /// <summary>
    /// Shows a dash when nothing moved after the count, otherwise the move note, or empty if there
    /// is none.
    /// </summary>
    public string Moved => L.MovedAfter == 0 ? "—" : L.MovedNote ?? "";
    public bool HasMoved => L.MovedAfter != 0;

    // ——— حالة المطابقة ———
    public string DiffText => L.State switch
    {
        "match" => "مطابق",
        "short" => $"نقص {-L.Difference.GetValueOrDefault()}",
        "over" => $"زيادة {L.Difference}",
        "disagree" => "لم يُحدَّد",
        "not_counted" => "لم يُعدّ",
        _ => "لم يُحدَّد",
    };
    /// <summary>
    /// Every state other than match, short and over, including disagree and not_counted, maps to
    /// grey.
    /// </summary>
    public string DiffKind => L.State switch { "match" => "Matched", "short" => "Late", "over" => "blue", _ => "grey" };

    // ——— الملاحظة: اختلاف، لم يُعدّه أحد، أو طُلبت إعادة ———
    public string NoteText => L.State switch
    {
        "disagree" => "اختلاف",
        "not_counted" => "لم يعدّه أحد",
        _ when L.Recount => "طُلبت إعادة العدّ",
        _ when L.Entries.Count > 1 && L.Entries.Select(e => e.Quantity).Distinct().Count() == 1 => "العدّان متفقان",
        _ => (L.Entries.Select(e => e.Note).FirstOrDefault(n => !string.IsNullOrEmpty(n)) is { } n ? "«" + n + "»" : ""),
    };

    public bool IsDisagree => L.State == "disagree";
    /// <summary>
    /// A recount can be asked only while the owner is editable, and only for lines that disagree or
    /// were not counted.
    /// </summary>
    public bool CanAskRecount => owner.Editable && L.State is "disagree" or "not_counted";
    public IBrush RowBg => W.B(L.State == "disagree" ? "#FFF9EC" : "#FFFFFF");

    // ——— الأرقام التسلسلية ———
    public bool HasSerials => L.MissingSerials.Count > 0 || L.ExtraSerials.Count > 0;
    public string Missing => L.MissingSerials.Count == 0 ? "" : "المفقودة: " + string.Join("، ", L.MissingSerials);
    /// <summary>
    /// Each extra serial is followed by where it was seen, or by a fixed note when Where is null.
    /// </summary>
    public string Extra => L.ExtraSerials.Count == 0 ? "" :
        "زائدة: " + string.Join("، ", L.ExtraSerials.Select(s => s.Serial + (s.Where is {} w ? " (" + w + ")" : " (غير مسجلة في هذا المحل — ربما تحويل لم يُستلم)")));

    public bool HasMissing => L.MissingSerials.Count > 0;
    public bool HasExtra => L.ExtraSerials.Count > 0;

    public string Code => L.Code + (L.TracksSerial ? " · تسلسلي" : "");

    /// <summary>
    /// Passes this line to the owner, which sends the recount request.
    /// </summary>
    [RelayCommand] private Task AskRecount() => owner.RecountOneAsync(this);
}
