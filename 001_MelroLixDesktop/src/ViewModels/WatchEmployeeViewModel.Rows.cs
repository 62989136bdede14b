/*
 * Two row view-models turn DTOs into display text, colors and commands. ViewItem wraps one
 * price-view record and builds ClipTile rows for its video clips; ClipTile wraps one clip. Both
 * keep a reference to the owning WatchEmployeeViewModel and pass selection, playback and keep
 * actions back to it. Their properties are computed from the DTO on each read, so after the DTO's
 * verdict or keep flag changes, the owner must call Refresh for bound views to update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class ViewItem : ObservableObject
{
    private readonly WatchEmployeeViewModel parent;
    public ViewItem(PriceViewDto v, WatchEmployeeViewModel owner)
    {
        parent = owner;
        V = v;
    }

    public PriceViewDto V { get; }

    public string Time => W.Local(V.At, "HH:mm");
    /// <summary>
    /// Day shifts At to a fixed UTC+1 offset before taking the day name, while the time parts go
    /// through W.Local.
    /// </summary>
    public string Day => Fmt.DayName(V.At.ToOffset(TimeSpan.FromHours(1)).DateTime);
    public string Item => V.ItemCode is null ? V.Query : $"{V.ItemCode} · {V.ItemName}";
    /// <summary>
    /// A refused attempt takes precedence. For allowed views, a following sale wins over the
    /// in-shift check.
    /// </summary>
    public string Sub => V.Allowed
        ? (V.FollowedBySale is null ? (V.InShift ? "كل الأسعار" : "خارج وقت العمل") : "تلاه بيع")
        : "محاولة · رُفضت";

    public bool HasCameras => V.Allowed && V.Inside;

    public string Distance
    {
        get
        {
            var m = V.DistanceMeters ?? 0;
            // m is read before this check but only used after it. An outside distance of 2300
            // shows "خارج · 2.3 كم", while inside distances always stay in meters.
            if (V.DistanceMeters is null) return "—";
            if (!V.Inside) return m < 1000 ? $"خارج · {m} م" : $"خارج · {m / 1000.0:0.0} كم";
            return $"داخل · {m} م";
        }
    }
    public string DistanceKind => V.Inside ? "Matched" : "Late";

    /// <summary>
    /// Null and any unrecognised verdict show as empty text, but HasVerdict is still true for an
    /// unrecognised non-null value.
    /// </summary>
    public string Verdict => V.Verdict switch
    {
        "sound" => "سليم",
        "suspicious" => "مشبوه",
        _ => ""
    };
    public bool HasVerdict => V.Verdict is not null;
    public string VerdictKind => V.Verdict == "sound" ? "Matched" : "Late";

    public string Header => $"{Day} {W.Local(V.At, "dd/MM")} · {W.Local(V.At, "HH:mm:ss")} · {Item}";

    public string Followed => V.FollowedBySale is null ? "تلاه: لا بيع" : $"تلاه: {V.FollowedBySale}";
    public IBrush FollowedColor => W.B(V.FollowedBySale is null ? "#B8740B" : "#15803D");

    /// <summary>
    /// The owner's index is 0-based, so the first row shows "1 / n".
    /// </summary>
    public string Position => $"{parent.IndexOf(this) + 1} / {parent.Views.Count}";

    /// <summary>
    /// Each read builds new ClipTile objects, so tiles are not reused across reads.
    /// </summary>
    public List<ClipTile> Clips => V.Clips.Select(c => new ClipTile(c, parent)).ToList();
    public bool NoClips => HasCameras && V.Clips.Count == 0;

    public string ClipWindow
    {
        get
        {
            var first = V.Clips.FirstOrDefault();
            return first is null
                ? "اجلب التسجيلات لتظهر مقاطع الكاميرات هنا"
                : $"المقطع من {W.Local(first.StartAt, "HH:mm:ss")} إلى {W.Local(first.EndAt, "HH:mm:ss")} · {V.Clips.Count} كاميرات · صوت وصورة";
        }
    }

    public string Gps => V.Latitude is double lat && V.Longitude is double lng
        ? $"دقة {V.AccuracyMeters:0} م · {lat:0.00000}, {lng:0.00000}"
        : "—";

    /// <summary>
    /// Only the verdict-derived properties are re-announced. Other properties need their own
    /// notification.
    /// </summary>
    public void Refresh()
    {
        OnPropertyChanged(nameof(Verdict));
        OnPropertyChanged(nameof(HasVerdict));
        OnPropertyChanged(nameof(VerdictKind));
    }

    [ObservableProperty] private bool isSelected;

    [RelayCommand]
    private void Select() => parent.Selected = this;
}

public partial class ClipTile : ObservableObject
{
    private readonly WatchEmployeeViewModel parent;
    public ClipTile(VideoClipDto c, WatchEmployeeViewModel owner)
    {
        parent = owner;
        C = c;
    }

    public VideoClipDto C { get; }

    public string Name => $"{C.CameraName} · CAM {C.Channel}";
    public bool IsReady => C.Status == "Ready";
    public string State => IsReady
        ? W.Local(C.MomentAt, "HH:mm:ss")
        : C.Status switch
        {
            "Waiting" => "بانتظار جهاز المحل",
            "Pulling" => "يُسحب الآن",
            _ => C.StatusLabel
        };

    public string KeepIcon => "star";
    public IBrush KeepColor => W.B(C.Keep ? "#E2B13C" : "#8394B3");

    /// <summary>
    /// Only KeepColor is raised here. State and IsReady are not re-announced when the status
    /// changes.
    /// </summary>
    public void Refresh() => OnPropertyChanged(nameof(KeepColor));

    [RelayCommand]
    private Task Play() => parent.PlayAsync(this);

    [RelayCommand]
    private Task Keep() => parent.KeepAsync(this);
}
