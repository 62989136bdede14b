using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class ReviewQueueViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    [ObservableProperty] private bool showAll;

    public ObservableCollection<ReviewRow> Items { get; } = new();

    public ReviewQueueViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // The first load is not awaited; the queue fills after the constructor returns.
        _ = LoadAsync();
        // Coming back from a file reloads the queue, so a decision taken there shows here.
        shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(ShellViewModel.Page) && shell.Page == this) _ = LoadAsync(); };
    }

    /// <summary>
    /// Only Pending and NeedsInfo are counted. When ShowAll is set, rows with other statuses are
    /// listed but appear in neither count.
    /// </summary>
    public string Summary => Items.Count == 0
        ? "لا ملفات تنتظر المراجعة"
        : $"{Items.Count(i => i.Item.Review == "Pending")} ملف ينتظر الاعتماد · "
        + $"{Items.Count(i => i.Item.Review == "NeedsInfo")} أُعيد للمحل";

    /// <summary>
    /// Also depends on IsBusy, so it is re-raised once a load is over.
    /// </summary>
    public bool IsEmpty => Items.Count == 0 && !IsBusy;

    [RelayCommand]
    private async Task LoadAsync()
    {
        await RunAsync(async () =>
    {
        var rows = await shell.Api.GetAsync<System.Collections.Generic.List<ReviewQueueItem>>(
            $"api/customers/review?status={(ShowAll ? "all" : "open")}");
        Items.Clear();
        foreach (var r in rows) Items.Add(new ReviewRow(r, this));
        // Summary and IsEmpty are computed properties, so the view only learns of their new values
        // through these explicit notifications.
        OnPropertyChanged(nameof(Summary));
    });
        OnPropertyChanged(nameof(IsEmpty));
    }

    /// <summary>
    /// Turning ShowAll on or off refetches the queue with the matching status filter.
    /// </summary>
    partial void OnShowAllChanged(bool value) => _ = LoadAsync();

    public void Open(ReviewQueueItem i) =>
        shell.OpenCustomer(i.Id, "docs");
}

/// <summary>One card in the review board: who, uploaded complete or not, how many
/// red marks the AI found — and the head clerk sees it all before opening.</summary>
public class ReviewRow
{
    public ReviewRow(ReviewQueueItem i, ReviewQueueViewModel owner)
    {
        Item = i;
        OpenCommand = new RelayCommand(() => owner.Open(i));
    }

    public ReviewQueueItem Item { get; }
    public string Initials => Fmt.Initials(Item.FullName);
    public string Meta => $"{Item.ShopName ?? "—"} · {Item.CreatedBy ?? "—"} · {Item.CreatedAt.ToLocalTime():dd/MM/yyyy HH:mm}";
    public string Docs => $"{Item.DocsDone} / {Item.DocsRequired}";
    /// <summary>
    /// A file that requires no documents counts as complete.
    /// </summary>
    public bool DocsComplete => Item.DocsDone >= Item.DocsRequired;
    /// <summary>
    /// Guards against dividing by zero. For example, 3 of 4 documents gives 75; the value passes
    /// 100 when DocsDone exceeds DocsRequired.
    /// </summary>
    public double DocsProgress => Item.DocsRequired == 0 ? 0 : 100.0 * Item.DocsDone / Item.DocsRequired;
    public bool HasHigh => Item.High > 0;
    public bool HasMedium => Item.Medium > 0;
    /// <summary>
    /// A file that has not been analysed is never clean, even when its counts are zero.
    /// </summary>
    public bool Clean => Item.Analyzed && Item.High == 0 && Item.Medium == 0;
    public bool NotAnalyzed => !Item.Analyzed;
    public string HighText => $"{Item.High} مهم";
    public string MediumText => $"{Item.Medium} للتحقق";

    public IRelayCommand OpenCommand { get; }
}
