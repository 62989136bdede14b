/*
 * Row-level view models for the requests screen. TypeChip is one filter chip per request type.
 * RequestItem wraps one request and produces both its compact list text and its detail panel:
 * payment plan, field rows, approval steps and action flags. StepRow turns one approval step into
 * a label, meta text, brushes and a font weight. Chips and items keep a reference to
 * RequestsViewModel and read counts, the current type and decision rights from it. They also hand
 * selection back to it. Because a chip cannot observe its owner, the owner has to call Refresh
 * after counts or the chosen type change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

public partial class TypeChip : ObservableObject
{
    /// <summary>
    /// Every chip value is read live from this owner, not stored in the chip.
    /// </summary>
    private readonly RequestsViewModel _owner;
    public TypeChip(RequestType t, RequestsViewModel owner) { _owner = owner; T = t; }

    public RequestType T { get; }
    /// <summary>
    /// Count and HasCount each call the owner separately, so a single refresh queries the count
    /// twice.
    /// </summary>
    public string Count => _owner.Count(T.Code).ToString();
    public bool HasCount => _owner.Count(T.Code) > 0;
    public bool IsOn => _owner.Type == T.Code;

    /// <summary>
    /// Raises changes for the three owner-derived properties, so bindings read them again.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(Count));
        OnPropertyChanged(nameof(HasCount));
        OnPropertyChanged(nameof(IsOn));
    }

    /// <summary>
    /// Only the owner's type changes here; IsOn on each chip updates when the owner calls Refresh.
    /// </summary>
    [RelayCommand] private void Pick() => _owner.SetType(T.Code);
}

public partial class RequestItem : ObservableObject
{
    private readonly RequestsViewModel _owner;
    [ObservableProperty] private bool isSelected;

    public RequestItem(EmployeeRequestDto r, RequestsViewModel owner) { _owner = owner; R = r; }
    public EmployeeRequestDto R { get; }

    /// <summary>
    /// Looks up the static type list by code. A code not found in the list falls back to the
    /// "inbox" icon.
    /// </summary>
    public string Icon => RequestsViewModel.Types.FirstOrDefault(t => t.Code == R.Type)?.Icon ?? "inbox";
    public string Initials => Fmt.Initials(R.EmployeeName);
    /// <summary>الوظيفة · المحل.</summary>
    public string Who => string.Join(" · ", new[] { R.JobTitle, R.ShopName }.Where(x => !string.IsNullOrEmpty(x)));
    /// <summary>تفاصيل الطلب المختصرة في القائمة — تفرق بين طلب وآخر من نفس النوع.</summary>
    public string Details => R.Type switch
    {
        "advance" => $"{Fmt.Money(R.Amount ?? 0)} · خصم على {R.Months} أشهر · {R.Reason}",
        "custody" => string.Join(" + ", R.CustodyItems) + (R.ReturnRequestedAt is not null && R.ReturnedAt is null ? " · طلب إرجاع"
                                                          : R.ReturnedAt is not null ? " · أُرجعت" : " · استلام"),
        "leave" => $"{LeaveKind} · {R.Days} أيام من {Fmt.Date(R.Date)}" + (string.IsNullOrEmpty(R.Reason) ? "" : " · " + R.Reason),
        "exit" => $"{R.Time}–{R.TimeTo} · {R.Reason}",
        "manual_attendance" => $"{(R.Kind == "out" ? "خروج" : "دخول")} {Fmt.Date(R.Date)} الساعة {R.Time} · {R.Reason}",
        "visitor" => $"{R.VisitorName}" + (string.IsNullOrEmpty(R.VisitorOrg) ? "" : " · " + R.VisitorOrg)
                     + $" · {R.Kind}" + (R.VisitorOutAt is { } o ? $" · خرج {W.Local(o, "HH:mm")}" : ""),
        "mission" => string.Join(" · ", new[] { R.Reason, R.Place, R.Time }.Where(x => !string.IsNullOrEmpty(x))),
        "assignment" => $"{R.Title}" + (R.AssignedBy is not null ? " · من " + R.AssignedBy : ""),
        _ => string.Join(" · ", new[] { R.Title, R.Note }.Where(x => !string.IsNullOrEmpty(x))),
    };
    /// <summary>
    /// Any kind other than sick or exceptional, including null, is shown with the annual-leave
    /// label. Details and Fields both use this.
    /// </summary>
    private string LeaveKind => R.Kind switch { "sick" => "مرضية", "exceptional" => "استثنائية", _ => "سنوية" };
    public string When => W.Local(R.CreatedAt, "dd/MM HH:mm");
    /// <summary>أين الطلب الآن.</summary>
    public string Stage => R.Status switch
    {
        "Pending" =>
              R.WaitingFor == "finance" ? "المالية"
            : R.WaitingFor == "employee" ? "الموظف"
            : /* manager */ "مدير المحل",
        "Approved" => R.Type == "visitor" ? "مسجّل"
                    : R.Type == "assignment" && R.DoneAt is not null ? "أُنجز" : "معتمد",
        "Rejected"  => "مرفوض",
        "Cancelled" => "ملغى",
        _ => R.Status,
    };

    /// <summary>لون شريحة الحالة في القائمة.</summary>
    public string StageStatus => R.Status switch
    {
        "Pending"   => "Pending",
        "Approved"  => "Approved",
        "Rejected"  => "Late",
        _           => "grey",
    };

    public string Title => "طلب " + R.TypeLabel;
    /// <summary>
    /// Takes the first eight characters of the id's text and upper-cases them. For example, an id
    /// whose text begins "3f2a9c1b" shows as "3F2A9C1B".
    /// </summary>
    public string Ref => R.Id.ToString()[..8].ToUpperInvariant() + " · من التطبيق";

    public bool IsAdvance => R.Type == "advance";
    public string Amount => Fmt.Money(R.Amount ?? 0);
    /// <summary>
    /// Shows a dash when the request carries no monthly deduction.
    /// </summary>
    public string Monthly => R.MonthlyDeduction is { } m ? Fmt.Money(m) : "—";

    /// <summary>خطة السداد شهرًا بشهر — اسم الشهر والقسط.</summary>
    public List<string> Plan
    {
        get
        {
            // The pattern "is not > 0" covers a null month count as well as zero or negative ones.
            // In each of those cases, and for non-advance requests, the plan is empty.
            if (R.Type != "advance" || R.Months is not > 0) return new();
            // Makes one line for each month after the current one, each with the same instalment.
            // For example, Months = 3 yields the next three month names, wrapping past the year
            // end, each followed by the formatted monthly deduction.
            return Enumerable.Range(1, R.Months.Value)
                .Select(i => { var d = DateTime.Today.AddMonths(i); return $"{Fmt.MonthName(d.Month)}  {Monthly}"; })
                .ToList();
        }
    }

    /// <summary>حقول الطلب كما هي — مفتاح وقيمة لكل نوع.</summary>
    public List<FieldRow> Fields
    {
        get
        {
            var f = new List<FieldRow>();
            // Type-specific rows come first. Unknown types show only the title.
            switch (R.Type)
            {
                case "advance":
                    Add("السبب", R.Reason);
                    break;
                case "custody":
                    Add("العهدة", string.Join("، ", R.CustodyItems));
                    Add("القيمة", R.Amount is { } cv ? Fmt.Money(cv) : null);
                    Add("طلب الإرجاع", R.ReturnRequestedAt is { } rr ? W.Local(rr, "dd/MM HH:mm") : null);
                    Add("أُرجعت", R.ReturnedAt is { } da ? W.Local(da, "dd/MM HH:mm") : null);
                    break;
                case "leave":
                    Add("النوع", LeaveKind);
                    Add("من", Fmt.Date(R.Date));
                    // A leave with no end date is treated as a single day ending on its start
                    // date.
                    Add("إلى", Fmt.Date(R.EndDate ?? R.Date));
                    Add("الأيام", R.Days?.ToString());
                    Add("السبب", R.Reason);
                    break;
                case "exit":
                    Add("اليوم", Fmt.Date(R.Date));
                    Add("من – إلى", $"{R.Time} – {R.TimeTo}");
                    Add("المدة", R.Minutes is { } mn ? $"{mn} دقيقة" : null);
                    Add("السبب", R.Reason);
                    break;
                case "manual_attendance":
                    Add("اليوم", Fmt.Date(R.Date));
                    Add("البصمة", R.Kind == "out" ? "خروج" : "دخول");
                    Add("الوقت", R.Time);
                    Add("السبب", R.Reason);
                    break;
                case "visitor":
                    Add("الزائر", R.VisitorName);
                    Add("الهاتف", R.VisitorPhone);
                    Add("الجهة", R.VisitorOrg);
                    Add("سبب الزيارة", R.Kind);
                    Add("الدخول", W.Local(R.CreatedAt, "HH:mm"));
                    // Uses a placeholder text when the visitor has not left, so this row is always
                    // shown.
                    Add("الخروج", R.VisitorOutAt is { } vo ? W.Local(vo, "HH:mm") : "لم يخرج بعد");
                    break;
                case "mission":
                    Add("المهمة", R.Reason);
                    Add("المكان", R.Place);
                    Add("اليوم", Fmt.Date(R.Date));
                    Add("الوقت", R.Time);
                    break;
                case "assignment":
                    Add("المطلوب", R.Title);
                    Add("من", R.AssignedBy);
                    Add("الموعد", R.DueAt is { } du ? W.Local(du, "dd/MM HH:mm") : null);
                    Add("قبِله", R.AcceptedAt is { } aa ? W.Local(aa, "dd/MM HH:mm") : null);
                    Add("أنجزه", R.DoneAt is { } dd ? W.Local(dd, "dd/MM HH:mm") : null);
                    break;
                default:
                    Add("العنوان", R.Title);
                    break;
            }
            // The note and the rejection reason are added for every type, after the type-specific
            // rows, so they appear last.
            Add("ملاحظة", R.Note);
            Add("سبب الرفض", R.RejectReason);
            return f;

            void Add(string k, string? v)
            {
                // Null or empty values are skipped, so optional fields disappear instead of
                // showing blank rows.
                if (!string.IsNullOrEmpty(v)) f.Add(new FieldRow(k, v));
            }
        }
    }

    public bool HasEvidence => !string.IsNullOrEmpty(R.Evidence);
    public bool HasAttachment => R.AttachmentFileId is not null;

    /// <summary>مسار الاعتماد بصريًا.</summary>
    public List<StepRow> Steps => R.Steps.Select(s => new StepRow(s)).ToList();
    /// <summary>
    /// Reads the DTO's step count directly, without building StepRow wrappers.
    /// </summary>
    public bool HasSteps => R.Steps.Count > 0;

    /// <summary>هل أدوار الاعتماد تتيح للمسؤول البتّ فيه.</summary>
    public bool CanDecide => _owner.CanDecide(R);

    /// <summary>
    /// True only for a visitor whose exit time is not yet recorded.
    /// </summary>
    public bool CanVisitorOut => R.Type == "visitor" && R.VisitorOutAt is null;
    /// <summary>
    /// Uses the same condition as the return-requested suffix that Details adds to custody rows: a
    /// return has been asked for but is not yet recorded as returned.
    /// </summary>
    public bool CanConfirmReturn => R.Type == "custody" && R.ReturnRequestedAt is not null && R.ReturnedAt is null;

    /// <summary>
    /// Selection is held by the owner; this only hands the item over to it.
    /// </summary>
    [RelayCommand] private void Select() => _owner.Selected = this;
}

/// <summary>خانة في مسار الاعتماد — دائرة وخط وصلة.</summary>
public class StepRow
{
    private readonly ApprovalStep _s;
    public StepRow(ApprovalStep s) { _s = s; }

    public string Label => _s.Label;

    /// <summary>
    /// For a done step, joins the approver and the time, leaving out whichever is missing. A
    /// rejected step adds the approver only when it is known. Any other state has no meta text.
    /// </summary>
    public string Meta => _s.State switch
    {
        "done"     => string.Join(" · ", new[] { _s.By, _s.At is { } a ? W.Local(a, "dd/MM HH:mm") : null }
                              .Where(x => !string.IsNullOrEmpty(x))),
        "current"  => "الآن",
        "rejected" => "رُفض" + (_s.By is null ? "" : " · " + _s.By),
        _ => "",
    };

    /// <summary>
    /// Unknown or pending states get the neutral ring colour.
    /// </summary>
    public IBrush Ring => W.B(_s.State switch
    {
        "done"     => "#15803D",
        "current"  => "#E2B13C",
        "rejected" => "#CF3A2C",
        _ => "#CBD2DE",
    });
    /// <summary>
    /// The current step falls through to the white fill, so it stands out only by its ring colour
    /// and bold label.
    /// </summary>
    public IBrush Fill => W.B(_s.State switch
    {
        "done"     => "#15803D",
        "rejected" => "#CF3A2C",
        _ => "#FFFFFF",
    });
    public bool Done => _s.State == "done";
    /// <summary>
    /// Only the current step's label is bold.
    /// </summary>
    public FontWeight Weight => _s.State == "current" ? FontWeight.Bold : FontWeight.Normal;
}
