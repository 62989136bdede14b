/*
 * Backs the stock-count screens: a task list with progress, worker and state labels for each task,
 * and a review screen for one task where approved quantities are edited, recounts are requested
 * and the count is approved. Pick and CountTaskItem call back into their owning
 * CountTasksViewModel when toggled or when review is opened. The review model loads its task's
 * review on construction, keeps the latest server reply in Data, and rebuilds Lines through Fill
 * after each reply using the current filter. Save and approve first send only the lines whose
 * decisions changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public sealed partial class Pick : ObservableObject
{
    readonly CountTasksViewModel _owner;

    /// <summary>
    /// Assigns the backing field rather than the On property, so building a Pick does not call the
    /// owner's Changed.
    /// </summary>
    public Pick(Guid id, string name, bool on, CountTasksViewModel owner, string? meta = null)
    {
        _owner = owner;
        Id = id;
        Name = name;
        Meta = meta;
        _on = on;
    }

    public Guid Id { get; }
    public string Name { get; }
    public string? Meta { get; }

    [ObservableProperty]
    private bool _on;

    partial void OnOnChanged(bool value) => _owner.Changed();
}

/// <summary>One counting task, for the store's track list.</summary>
public sealed partial class CountTaskItem : ObservableObject
{
    readonly CountTasksViewModel _owner;

    public CountTaskItem(CountTaskDto t, CountTasksViewModel owner)
    {
        _owner = owner;
        T = t;
    }

    public CountTaskDto T { get; }

    /// <summary>
    /// Any kind other than "Auto" or "Manual", including "Desk", takes the default label.
    /// </summary>
    public string Kind => T.Kind switch
    {
        "Auto" => "تلقائي · السبت",
        "Manual" => "يدوي · " + T.SentBy,
        _ => "مكتبي",
    };

    public string KindIcon =>
        T.Kind == "Auto" ? "refresh-cw" : T.Kind == "Manual" ? "send" : "monitor";

    /// <summary>
    /// An empty category list means the task covers every item; the item total is appended in both
    /// cases.
    /// </summary>
    public string Scope =>
        T.Categories.Count == 0
            ? $"كل الأصناف ({T.Items})"
            : $"{string.Join("، ", T.Categories)} ({T.Items})";

    /// <summary>
    /// Guards against a zero item count; for example, 7 counted of 20 gives 35.
    /// </summary>
    public double Progress => T.Items == 0 ? 0 : 100.0 * T.Counted / T.Items;
    public string ProgressText => $"{T.Counted}/{T.Items}";

    /// <summary>
    /// Shows the first word of up to three worker names, then a "+N" suffix, so five workers give
    /// three names and " +2".
    /// </summary>
    public string Workers =>
        T.Workers.Count == 0
            ? "لم يبدأ أحد"
            : string.Join("، ", T.Workers.Take(3).Select(w => w.FullName.Split(' ')[0]))
              + (T.Workers.Count > 3 ? $" +{T.Workers.Count - 3}" : "");

    public string Due => T.Deadline is { } d ? W.Local(d, "dd/MM HH:mm") : "—";
    public IBrush DueColor => W.B(T.Late ? "#CF3A2C" : "#3A465B");

    /// <summary>
    /// The late check comes first, so a late task that is fully counted still shows as late. A task
    /// with 10 of 10 counted that is not late goes to review, and a task with zero items is never
    /// treated as ready for review.
    /// </summary>
    public string StateText => T.Status switch
    {
        "Open" when T.Late => "متأخر",
        "Open" when T.Counted >= T.Items && T.Items > 0 => "للمراجعة",
        "Open" when T.Counted > 0 => "جارٍ",
        "Open" => "لم يبدأ",
        "Approved" => "معتمد",
        "Cancelled" => "ملغى",
        _ => T.Status,
    };

    public string StateKind => T.Status switch
    {
        "Open" when T.Late => "Late",
        "Open" when T.Counted >= T.Items && T.Items > 0 => "blue",
        "Open" when T.Counted > 0 => "Pending",
        "Open" => "grey",
        "Approved" => "Approved",
        _ => "grey",
    };

    /// <summary>
    /// Only "Desk" tasks hide the review command.
    /// </summary>
    public bool CanReview => T.Kind != "Desk";

    [RelayCommand]
    private void Review() => _owner.OpenReview(T);
}

public sealed partial class CountReviewViewModel : ViewModelBase
{
    readonly ShellViewModel _shell;
    readonly Guid _id;

    public ObservableCollection<ReviewLine> Lines { get; } = [];

    [ObservableProperty]
    private CountReviewDto? _data;

    [ObservableProperty]
    private string _filter = "all";

    [ObservableProperty]
    private string? _toast;

    public CountReviewViewModel(ShellViewModel shell, Guid id)
    {
        _shell = shell;
        _id = id;
        // Starts the load without awaiting it, so Data is null until the reply arrives and the
        // bound properties fall back to empty values.
        LoadAsync();
    }

    /// <summary>
    /// DateTime.ParseExact throws if the task date is not in exactly yyyy-MM-dd form.
    /// </summary>
    public string Title => Data == null
        ? ""
        : $"مراجعة جرد: {Data.Task.Branch} · {Fmt.DayName(DateTime.ParseExact(Data.Task.Date, "yyyy-MM-dd", W.Inv))} {Fmt.Date(Data.Task.Date)}";

    public string Sub => Data == null
        ? ""
        : $"{Data.Task.Title} · عدّه "
          + string.Join(" و", Data.Task.Workers.Select(w => w.FullName))
          + (Data.Task.Workers.Count == 0 ? "لا أحد بعد" : "");

    public bool IsOpen => Data?.Task.Status == "Open";
    /// <summary>
    /// Approval needs an open task and a user whose role is not "Storekeeper".
    /// </summary>
    public bool CanApprove => IsOpen && _shell.User.Role != "Storekeeper";

    public bool Blocked => Data?.BlockReason != null && IsOpen;

    /// <summary>
    /// Counts only the lines that pass the current filter, not every line in Data.
    /// </summary>
    public int RecountCount => Lines.Count(l => l.L.State is "disagree" or "not_counted");
    public bool HasUnknown => Data?.Unknown.Count > 0;

    public List<UnknownRow> Unknown =>
        Data?.Unknown.Select(u => new UnknownRow(u, this)).ToList() ?? [];

    public Task OpenPhotoAsync(CountReportDto u) => RunAsync(async () =>
        TempFiles.Open(
            await _shell.Api.GetBytesAsync($"api/counts/reports/{u.Id}/photo"),
            $"melrolix-barcode-{u.Id:N}"));

    [RelayCommand]
    private void SetFilter(string f) => Filter = f;

    /// <summary>
    /// Every filter change rebuilds Lines from the data already loaded, with no server call.
    /// </summary>
    partial void OnFilterChanged(string value) => Fill();

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        Data = await _shell.Api.GetAsync<CountReviewDto>($"api/counts/{_id}/review");
        Fill();
    });

    void Fill()
    {
        Lines.Clear();
        if (Data == null) return;
        // "diff" keeps lines whose state is not "match", "twice" keeps lines with more than one
        // entry, and any other value keeps everything.
        foreach (var l in Data.Lines.Where(l => Filter switch
        {
            "diff" => l.State != "match",
            "twice" => l.Entries.Count > 1,
            _ => true,
        }))
            Lines.Add(new ReviewLine(l, this));
        // An empty property name raises a change for every property, so the derived values and the
        // Unknown rows are read again.
        OnPropertyChanged(string.Empty); // RecountCount, HasUnknown
    }

    public bool Editable => IsOpen;

    /// <summary>
    /// Relies on each changed line having ApprovedValue set. It does not call Fill, so each caller
    /// rebuilds Lines after it.
    /// </summary>
    async Task SaveDecisionsAsync()
    {
        var changed = Lines.Where(l => l.Changed)
            .Select(l => new CountDecision { LineId = l.L.LineId, Approved = l.ApprovedValue!.Value })
            .ToList();
        if (changed.Count == 0) return;
        Data = await _shell.Api.PutAsync<CountReviewDto>(
            $"api/counts/{_id}/decisions", new CountDecisionRequest { Lines = changed });
    }

    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        await SaveDecisionsAsync();
        Data = await _shell.Api.GetAsync<CountReviewDto>($"api/counts/{_id}/review");
        Fill();
        Toast = "حُفظت الكميات المعتمدة";
    });

    [RelayCommand]
    private Task RecountAsync() => RunAsync(async () =>
    {
        // Takes its candidates from the filtered Lines, so lines hidden by the current filter are
        // not sent for recount.
        var ids = Lines.Where(l => l.L.State is "disagree" or "not_counted")
            .Select(l => l.L.LineId).ToList();
        if (ids.Count == 0) return;

        Data = await _shell.Api.PostAsync<CountReviewDto>(
            $"api/counts/{_id}/recount", new CountRecountRequest { LineIds = ids });
        Fill();
        Toast = $"طُلبت إعادة عدّ {ids.Count} أصناف. تظهر للعمال في هواتفهم أولاً.";
    });

    public Task RecountOneAsync(ReviewLine l) => RunAsync(async () =>
    {
        Data = await _shell.Api.PostAsync<CountReviewDto>(
            $"api/counts/{_id}/recount",
            new CountRecountRequest { LineIds = [l.L.LineId] });
        Fill();
        Toast = "طُلبت إعادة عدّ " + l.L.Name;
    });

    [RelayCommand]
    private Task ApproveAsync() => RunAsync(async () =>
    {
        // Saves pending decisions before approving, so edits made on screen are part of the
        // approval.
        await SaveDecisionsAsync();
        Data = await _shell.Api.PostAsync<CountReviewDto>($"api/counts/{_id}/approve-review", null);
        Fill();
        Toast = $"اعتُمد الجرد وسُوّي المخزون: نقص {Data.Short} أصناف، وزيادة {Data.Over}.";
    });

    [RelayCommand]
    private void Back() => _shell.Back();
}
