/*
 * Holds the point, zoom and radius being picked on a map, together with a place search that fills
 * a list of hits. Lat and Lng change when the user types into LatText and LngText or picks a hit,
 * and the map view can also bind to them. Save reports the current latitude, longitude and radius
 * through the callback given at construction, and Cancel calls the other callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Json;
using MelroLix.Desktop.Services;
using System.Globalization;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A place found by the map search.</summary>
public record PlaceHit(string Name, string Detail, double Lat, double Lng);

/// <summary>
/// Picking a shop's or warehouse's point and attendance radius on a map. Save hands back
/// (lat, lng, radius); Cancel closes without change.
/// </summary>
public partial class MapPickerViewModel : ViewModelBase
{
    private readonly Action<double, double, double> onSave;
    private readonly Action onCancel;

    public MapPickerViewModel(string title, double lat, double lng, double radius,
        Action<double, double, double> onSave, Action onCancel)
    {
        Title = title;
        // The backing fields are set directly, so no change notice is raised during construction.
        this.lat = lat;
        this.lng = lng;
        radiusMeters = radius;
        this.onSave = onSave;
        this.onCancel = onCancel;
    }

    public string Title { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LatText))]
    private double lat;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LngText))]
    private double lng;

    /// <summary>
    /// Starts at 16 and stays between 3 and 19 through ZoomIn and ZoomOut; at 19, ZoomIn leaves it
    /// at 19.
    /// </summary>
    [ObservableProperty] private int zoom = 16;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(RadiusLabel))]
    private double radiusMeters;

    /// <summary>
    /// Rounded to whole meters, e.g. 150.4 shows as "150 م".
    /// </summary>
    public string RadiusLabel => $"{RadiusMeters:0} م";

    /// Typed coordinates move the marker once they parse; anything else is left as it was.
    public string LatText
    {
        get => Lat.ToString("0.000000", W.Inv);
        // Text that fails to parse, e.g. "abc", leaves Lat unchanged, and typed text is read with
        // the same provider used to format it.
        set { if (double.TryParse(value, NumberStyles.Float, W.Inv, out var v)) Lat = v; }
    }

    public string LngText
    {
        get => Lng.ToString("0.000000", W.Inv);
        set { if (double.TryParse(value, NumberStyles.Float, W.Inv, out var v)) Lng = v; }
    }

    [ObservableProperty] private string query = "";
    [ObservableProperty] private bool isSearching;

    public ObservableCollection<PlaceHit> Hits { get; } = new();
    /// <summary>
    /// Computed from Hits, so every change to the list raises it by hand.
    /// </summary>
    public bool HasHits => Hits.Count > 0;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSearchMessage))]
    private string? searchMessage;

    public bool HasSearchMessage => !string.IsNullOrEmpty(SearchMessage);

    /// <summary>
    /// One client shared by all pickers, with a 10-second limit per request.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(10) };

    /// <summary>Asks the geocoder (the map address in the settings: {MapBase}/search?q=) for places by name.</summary>
    [RelayCommand]
    private async Task Search()
    {
        var q = Query.Trim();
        // The old hits and message are cleared before the query is checked, so a query that is too
        // short leaves an empty list and only its own message.
        CloseHits();
        SearchMessage = null;
        if (q.Length < 2) { SearchMessage = "اكتب حرفين على الأقل من اسم المكان."; return; }
        // Any failure, including a timeout or bad JSON, ends in the single connection message; the
        // finally block always clears IsSearching.
        IsSearching = true;
        try
        {
            var url = AppSettings.Load().MapBase() + "/search?q=" + Uri.EscapeDataString(q);
            // A null reply counts as no places found.
            var found = await Http.GetFromJsonAsync<List<PlaceHit>>(url, ApiClient.Json) ?? new();
            foreach (var h in found) Hits.Add(h);
            OnPropertyChanged(nameof(HasHits));
            if (found.Count == 0) SearchMessage = $"لم نجد «{q}». جرّب اسماً آخر أو اضغط على المكان في الخريطة.";
        }
        catch (Exception) { SearchMessage = "تعذّر البحث: لا اتصال بخدمة الخريطة."; }
        finally { IsSearching = false; }
    }

    [RelayCommand]
    private void CloseHits()
    {
        Hits.Clear();
        OnPropertyChanged(nameof(HasHits));
    }

    [RelayCommand]
    private void PickHit(PlaceHit hit)
    {
        // Moving the marker to the picked hit also closes the list.
        Lat = hit.Lat;
        Lng = hit.Lng;
        CloseHits();
    }

    [RelayCommand] private void ZoomIn() => Zoom = Math.Min(19, Zoom + 1);
    [RelayCommand] private void ZoomOut() => Zoom = Math.Max(3, Zoom - 1);

    [RelayCommand] private void Save() => onSave(Lat, Lng, RadiusMeters);
    [RelayCommand] private void Cancel() => onCancel();
}
