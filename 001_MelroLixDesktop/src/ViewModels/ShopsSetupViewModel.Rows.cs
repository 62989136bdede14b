/*
 * Row view models for the shops setup screen: one per shop or warehouse, one per camera channel,
 * and one per queued video clip. Each row keeps a reference to the owning ShopsSetupViewModel and
 * forwards its commands (select, make main, remove, retry) to it, so list and selection state
 * stays in the owner. Display text, icons and brushes are computed from the wrapped DTOs on each
 * read, with status strings mapped through switch expressions that fall back to a default for
 * unknown values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>صف في قائمة المحلات والمستودعات — عنصر يمكن ضبطه.</summary>
public partial class PlaceRow : ObservableObject
{
    public ShopSetupDto? Shop { get; }
    public WarehouseSetupDto Warehouse { get; }
    /// <summary>
    /// Shop values take priority; when Shop is null the row reads as a warehouse, using the
    /// warehouse's id and name.
    /// </summary>
    public Guid Id => Shop?.Id ?? Warehouse.Id;
    public string Name => Shop?.Name ?? Warehouse.Name;
    public string Icon => Shop == null ? "package" : "store";

    public string Meta
    {
        get
        {
            // Any DVR status other than ok, offline or unknown, including null, is shown as not
            // configured.
            if (Shop is { } s)
            {
                return s.DvrStatus switch
                {
                    "ok" => "الكاميرات متصلة",
                    "offline" => Short(s.DvrError) ?? "جهاز التسجيل غير متصل",
                    "unknown" => "الكاميرات لم تُختبر",
                    _ => "لم يُضبط جهاز التسجيل",
                };
            }
            // A warehouse without its own Latitude is described as sharing the shop's location.
            return Warehouse.Latitude == null ? "الموقع: نفس المحل" : "له موقع خاص";
        }
    }

    /// <summary>
    /// The first matching substring wins, so an error that mentions both the password text and the
    /// not-responding text yields the password message. Null or unmatched errors return null, so
    /// Meta falls back to the generic offline text.
    /// </summary>
    static string? Short(string? e) => e switch
    {
        { } x when x.Contains("كلمة مرور") => "كلمة مرور الجهاز خاطئة",
        { } x when x.Contains("لا يرد") => "جهاز التسجيل لا يرد",
        { } x when x.Contains("ffmpeg") || x.Contains("قارئ الفيديو") => "قارئ الفيديو غير موجود",
        { } x when x.Contains("لا يوجد تسجيل") => "لا تسجيل للكاميرا الأساسية",
        _ => null,
    };

    /// <summary>
    /// A warehouse row has no DvrStatus and reaches the default arm, where a warehouse without its
    /// own Latitude gets a separate colour from every other case.
    /// </summary>
    public IBrush Dot => W.B(Shop?.DvrStatus switch
    {
        "ok" => "#15803D",
        "offline" => "#CF3A2C",
        _ => Shop == null && Warehouse.Latitude == null ? "#B8740B" : "#97A1B3",
    });

    readonly ShopsSetupViewModel owner;

    [ObservableProperty] bool isSelected;

    public PlaceRow(ShopSetupDto shop, WarehouseSetupDto wh, ShopsSetupViewModel owner)
    {
        this.owner = owner;
        Shop = shop;
        Warehouse = wh;
    }

    /// <summary>
    /// Selection is held by the owner; this row only reports itself as the new choice.
    /// </summary>
    [RelayCommand]
    void Select() => owner.Selected = this;
}

/// <summary>صف كاميرا.</summary>
public partial class CameraRow : ObservableObject
{
    readonly ShopsSetupViewModel owner;

    /// <summary>القناة الفعلية على الجهاز.</summary>
    [ObservableProperty] int channel;
    [ObservableProperty] string name;
    [ObservableProperty] bool enabled;
    [ObservableProperty] bool isMain;

    /// <summary>
    /// Backing fields are set directly, so no property-change notifications fire while the row is
    /// being built.
    /// </summary>
    public CameraRow(int channel, string name, bool enabled, bool isMain, ShopsSetupViewModel owner)
    {
        this.owner = owner;
        this.channel = channel;
        this.name = name;
        this.enabled = enabled;
        this.isMain = isMain;
    }

    /// <summary>
    /// Shows the device channel number, for example channel 3 gives "CH 3".
    /// </summary>
    public string ChannelText => $"CH {Channel}";

    /// <summary>
    /// Both actions are delegated because the owner holds the camera list and decides which camera
    /// is main.
    /// </summary>
    [RelayCommand] void MakeMain() => owner.SetMain(this);
    [RelayCommand] void Remove() => owner.Remove(this);
}

/// <summary>صف في طابور المقاطع مع خياراته البشرية.</summary>
public partial class QueueRow : ObservableObject
{
    public VideoClipDto C { get; }
    readonly ShopsSetupViewModel owner;
    public QueueRow(VideoClipDto c, ShopsSetupViewModel owner) { (C, this.owner) = (c, owner); }

    /// <summary>
    /// The invoice number takes priority; otherwise "Watch" clips get a follow-up prefix before the
    /// camera name, and other kinds show the camera name alone.
    /// </summary>
    public string Title => C.InvoiceNo ?? (C.Kind == "Watch" ? "متابعة · " + C.CameraName : C.CameraName);

    /// <summary>
    /// A "Waiting" clip whose EndAt is already in the past shows a waiting-for-the-shop-program
    /// text instead of StatusLabel. The error is appended only when it is non-empty.
    /// </summary>
    public string Meta =>
        (C.Status == "Waiting" && C.EndAt < DateTimeOffset.UtcNow ? "بانتظار برنامج المحل" : C.StatusLabel)
        + " · " + W.Local(C.MomentAt, "dd/MM HH:mm")
        + (string.IsNullOrEmpty(C.Error) ? "" : " · " + C.Error);

    /// <summary>
    /// Statuses not listed, such as Waiting, get the clock icon.
    /// </summary>
    public string Icon => C.Status switch
    {
        "Failed" => "triangle-alert",
        "Unavailable" => "circle-x",
        "Pulling" => "download",
        _ => "clock",
    };

    public IBrush Color => W.B(C.Status switch
    {
        "Failed" or "Unavailable" => "#CF3A2C",
        "Pulling" => "#2563EB",
        _ => "#B8740B",
    });

    /// <summary>
    /// Retry is offered only for the two states that the Color property marks as errors.
    /// </summary>
    public bool CanRetry => C.Status is "Failed" or "Unavailable";

    /// <summary>
    /// Returns the owner's task, so the generated command runs asynchronously and reports while the
    /// retry is running.
    /// </summary>
    [RelayCommand] Task Retry() => owner.RetryAsync(C);
}
