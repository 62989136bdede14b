/*
 * Shows and edits one customer's document file. Every server call returns the whole
 * CustomerDocsBundle, and Apply rebuilds the slots, indicators, profile and readings from it, so
 * the latest response is the only source of displayed state. Run wraps each call: it sets IsBusy
 * and turns any exception into Error. The constructor starts the first load without awaiting it.
 * Uploads, removal, analysis and review decisions each post, then pass the returned bundle to
 * Apply.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A file handed over by the OS picker — name and raw bytes.</summary>
public record PickedFile(string Name, byte[] Content);

/// <summary>
/// Arabic labels and icon keys for the document kinds.
/// </summary>
public static class DocKinds
{
    /// <summary>
    /// Known kind codes map to Arabic names, and any other code is shown as itself, so "Passport"
    /// would display as "Passport".
    /// </summary>
    public static string Label(string kind) => kind switch
    {
        "SalarySlip" => "كشف الراتب",
        "WorkCertificate" => "شهادة العمل",
        "RetirementCertificate" => "شهادة التقاعد",
        "BirthCertificate" => "شهادة الميلاد",
        "NationalId" => "بطاقة التعريف",
        "ResidenceCertificate" => "شهادة الإقامة",
        "CrossedCheque" => "صك بريدي مشطوب",
        "PostalStatement" => "كشف الحساب البريدي",
        _ => kind,
    };

    /// <summary>
    /// These keys are not the kind codes above, and any unmatched key falls back to the generic
    /// "file-text" icon.
    /// </summary>
    public static string Icon(string key) => key switch
    {
        "salary" => "banknote",
        "work" => "building-2",
        "birth" => "file-text",
        "id" => "user",
        "residence" => "map-pin",
        "cheque" => "receipt",
        "statement" => "landmark",
        _ => "file-text",
    };
}

/// <summary>
/// The customer document portfolio: the checklist of kinds that complete the
/// file, the uploaded documents, and the AI indicators and profile read from
/// the file itself.
/// </summary>
public partial class CustomerDocsPanel : ObservableObject
{
    private readonly ShellViewModel shell;
    private readonly Guid customerId;
    /// <summary>
    /// Called at the end of every Apply with the new bundle, after all properties have been
    /// notified.
    /// </summary>
    private readonly Action<CustomerDocsBundle>? onChanged;

    public CustomerDocsPanel(ShellViewModel shell, Guid customerId, Action<CustomerDocsBundle>? onChanged = null)
    {
        this.shell = shell;
        this.customerId = customerId;
        this.onChanged = onChanged;
        // The load is not awaited, but Run catches every exception into Error, so a failed first
        // load shows as an error message rather than an unobserved fault.
        _ = LoadAsync();
    }

    /// <summary>Opens the native file picker; set by the view.</summary>
    public Func<Task<IReadOnlyList<PickedFile>>>? PickFiles { get; set; }

    /// <summary>
    /// Null until the first load completes, and the computed properties below read a null bundle as
    /// empty or false.
    /// </summary>
    [ObservableProperty] private CustomerDocsBundle? bundle;
    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool analyzing;
    [ObservableProperty] private string? error;
    [ObservableProperty] private string? toast;
    /// <summary>Label shown while an upload is in flight ("جارٍ رفع بطاقة التعريف (2 من 5)…").</summary>
    [ObservableProperty] private string? uploadingLabel;

    public ObservableCollection<DocSlot> Slots { get; } = [];
    public ObservableCollection<IndicatorRow> Indicators { get; } = [];
    public ObservableCollection<AiFact> Profile { get; } = [];
    public ObservableCollection<DocReadingRow> Readings { get; } = [];

    /// <summary>Editing needs the edit permission; an approved file is editable only by a reviewer.</summary>
    public bool CanEdit =>
        shell.Api.Can("customers.edit") && (Bundle?.Review != "Approved" || CanReview);

    /// <summary>Whoever holds the approve permission may approve, send back, or reject files.</summary>
    public bool CanReview => shell.Api.Can("customers.approve");
    public bool AiEnabled => Bundle?.AiEnabled ?? false;
    public bool HasAnalysis => Bundle?.Analysis is { Succeeded: true };
    public bool AnalysisFailed => Bundle?.Analysis is { Succeeded: false };
    public string? AnalysisError => Bundle?.Analysis?.Error;
    public bool AnalysisOutdated => Bundle?.Analysis is { Succeeded: true, Outdated: true };
    public bool NoAnalysis => Bundle is not null && Bundle.Analysis is null;
    /// <summary>
    /// With a null Bundle the lifted comparison null &gt; 0 is false, so analysis stays unavailable
    /// until a bundle with at least one document is loaded.
    /// </summary>
    public bool CanAnalyze => AiEnabled && CanEdit && Bundle?.Documents.Count > 0 && !Analyzing;
    public string Summary => Bundle?.Analysis?.Summary ?? "";
    public string AnalysisMeta => Bundle?.Analysis is { } a
        ? $"قُرئت {a.CreatedAt.ToLocalTime():dd/MM/yyyy} الساعة {a.CreatedAt.ToLocalTime():HH:mm}"
          + (a.RequestedBy is null ? "" : $" · بطلب من {a.RequestedBy}")
        : "";

    /// <summary>
    /// These counts are recomputed on each read and reach the view only through the blanket change
    /// notification in Apply.
    /// </summary>
    public int HighCount => Indicators.Count(i => i.Level == "high");
    public int MediumCount => Indicators.Count(i => i.Level == "medium");
    public int OkCount => Indicators.Count(i => i.Level == "ok");

    // How many of the required documents are in the file, and whether the
    // set is complete.
    public string DoneText => Bundle is null
        ? ""
        : $"{Bundle.Requirements.Count(r => r.Done)} من {Bundle.Requirements.Count}";
    /// <summary>
    /// Guards against zero requirements before dividing; for example, 3 of 8 done gives 100 × 3 / 8
    /// = 37.5.
    /// </summary>
    public double DoneProgress => Bundle is null || Bundle.Requirements.Count == 0
        ? 0
        : 100d * Bundle.Requirements.Count(r => r.Done) / Bundle.Requirements.Count;
    public bool Complete => Bundle?.Complete ?? false;

    // The review state and who decided it.
    public bool IsPending => Bundle?.Review == "Pending";
    public bool IsNeedsInfo => Bundle?.Review == "NeedsInfo";
    public bool IsRejected => Bundle?.Review == "Rejected";
    public bool IsApproved => Bundle?.Review == "Approved";
    /// <summary>The decision buttons hide once the file is approved.</summary>
    public bool ShowDecision => CanReview && !IsApproved;
    /// <summary>
    /// Stays empty unless both the reviewer and the review time are present.
    /// </summary>
    public string ReviewMeta => Bundle?.ReviewedBy is null || Bundle.ReviewedAt is null ? "" :
        $"{Bundle.ReviewedBy} · {Bundle.ReviewedAt.Value.ToLocalTime():dd/MM/yyyy HH:mm}";

    /// <summary>The reviewer's note sent with the next decision.</summary>
    [ObservableProperty] private string reviewNote = "";

    [RelayCommand]
    public Task LoadAsync() => Run(async () =>
        Apply(await shell.Api.GetAsync<CustomerDocsBundle>($"api/customers/{customerId}/documents")));

    /// <summary>
    /// Each requirement becomes a slot holding every document whose Kind is in its Kinds, so a
    /// document matching two requirements appears in both. The analysis lists are filled only when
    /// the analysis succeeded, and stay empty when it failed or is absent.
    /// </summary>
    private void Apply(CustomerDocsBundle b)
    {
        Bundle = b;
        Slots.Clear();
        foreach (var r in b.Requirements)
            Slots.Add(new DocSlot(r, b.Documents.Where(d => r.Kinds.Contains(d.Kind)).ToList(), this));
        Indicators.Clear();
        Profile.Clear();
        Readings.Clear();
        if (b.Analysis is { Succeeded: true } a)
        {
            foreach (var i in a.Indicators) Indicators.Add(new IndicatorRow(i));
            foreach (var f in a.Profile) Profile.Add(f);
            foreach (var d in a.Documents)
                Readings.Add(new DocReadingRow(d, b.Documents.FirstOrDefault(x => x.Id == d.DocumentId)));
        }
        // An empty property name tells bindings that every property changed, which is how computed
        // members such as CanEdit, Summary and the counts refresh.
        OnPropertyChanged(string.Empty);
        onChanged?.Invoke(b);
    }

    /// <summary>
    /// ApiException messages are shown as they are, while other exceptions get an "unexpected
    /// error" prefix. The finally block always clears IsBusy, and Run itself never throws.
    /// </summary>
    private async Task Run(Func<Task> work)
    {
        IsBusy = true;
        Error = null;
        try { await work(); }
        catch (ApiException ex) { Error = ex.Message; }
        catch (Exception ex) { Error = $"حدث خطأ غير متوقع: {ex.Message}"; }
        finally { IsBusy = false; }
    }

    /// <summary>
    /// Adds one or more files to a slot — the dropped files, or else those
    /// from the picker. Each file goes through ImagePrep.Fit on the way.
    /// Uploads happen in order, UploadingLabel reporting each one's place in
    /// the batch.
    /// </summary>
    public async Task AddFilesAsync(DocSlot slot, string kind, IReadOnlyList<PickedFile>? dropped = null)
    {
        if (!CanEdit) return;
        // Dropped files take precedence over the picker. With no picker set, or an empty pick, the
        // method returns before anything is sent.
        var files = dropped ?? (PickFiles is null ? null : await PickFiles());
        if (files is not { Count: > 0 }) return;

        await Run(async () =>
        {
            CustomerDocsBundle? latest = null;
            // Files upload one at a time in list order. If one throws, the loop stops and Apply is
            // skipped, so files already sent appear only after the next LoadAsync.
            for (int n = 0; n < files.Count; n++)
            {
                var file = files[n];
                UploadingLabel = files.Count > 1
                    ? $"جارٍ رفع {slot.Label} ({n + 1} من {files.Count})…"
                    : $"جارٍ رفع {slot.Label}…";
                // What is posted is the name and bytes returned by ImagePrep.Fit, not the picked
                // originals.
                var (name, bytes) = ImagePrep.Fit(file.Name, file.Content);
                latest = await shell.Api.PostFormAsync<CustomerDocsBundle>(
                    $"api/customers/{customerId}/documents",
                    () => new MultipartFormDataContent
                    {
                        { new StringContent(kind), "kind" },
                        { new ByteArrayContent(bytes), "file", name },
                    });
            }
            UploadingLabel = null;
            // Every response carries the whole bundle, so applying only the last one reflects all
            // uploads in the batch.
            if (latest is not null) Apply(latest);   // last response is the whole bundle
            Toast = files.Count == 1 ? $"أُضيف «{slot.Label}»" : $"أُضيفت {files.Count} ملفات إلى «{slot.Label}»";
        });
        // Clears the label again for the case where an upload threw before the reset inside Run
        // was reached.
        UploadingLabel = null;
    }

    public Task RemoveAsync(CustomerDocDto d) => Run(async () =>
    {
        var b = await shell.Api.PostAsync<CustomerDocsBundle>($"api/customers/{customerId}/documents/{d.Id}/remove", null);
        Apply(b);
        Toast = $"سُحب الملف «{d.FileName}» من الملف";
    });

    public Task OpenAsync(CustomerDocDto d) => Run(async () =>
    {
        var bytes = await shell.Api.GetBytesAsync($"api/customers/{customerId}/documents/{d.Id}/file");
        // Files land in a fixed temp folder, named by the document Id in N format plus the viewer
        // extension, so reopening the same document overwrites the same file.
        var dir = Path.Combine(Path.GetTempPath(), "MelroLix-Docs");
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, $"{d.Id:N}{TempFiles.ViewerExtension(d.FileName)}");
        File.WriteAllBytes(path, bytes);
        // Shell execution hands the file to the operating system's default application for its
        // extension.
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    });

    [RelayCommand]
    private async Task AnalyzeAsync()
    {
        // CanAnalyze is computed and has no change notification of its own, so it is raised
        // explicitly to disable analysis while the request runs.
        Analyzing = true;
        OnPropertyChanged(nameof(CanAnalyze));
        await Run(async () =>
        {
            var b = await shell.Api.PostAsync<CustomerDocsBundle>($"api/customers/{customerId}/analyze", null);
            Apply(b);
            // The toast appears only when the new analysis succeeded, and a failed reading shows
            // through AnalysisFailed instead.
            Toast = HasAnalysis ? "اكتملت قراءة الوثائق" : null;
        });
        // Always reached, because Run catches every failure.
        Analyzing = false;
        OnPropertyChanged(nameof(CanAnalyze));
    }

    // ----- the review decision ---------------------------------------------

    private Task Decide(string decision) => Run(async () =>
    {
        var b = await shell.Api.PostAsync<CustomerDocsBundle>(
            $"api/customers/{customerId}/review",
            new ReviewDecisionRequest { Decision = decision, Note = ReviewNote.Trim() });
        Apply(b);
        // Cleared only after a successful post. If the request throws, this line is skipped and
        // the note stays for a retry.
        ReviewNote = "";
        // Any decision other than Approve or Reject, which here means NeedsInfo, gets the
        // sent-back-for-documents message.
        Toast = decision switch
        {
            "Approve" => "اعتُمد ملف العميل، ويمكن البيع له الآن",
            "Reject" => "رُفض ملف العميل",
            _ => "أُعيد الملف إلى المحل لاستكمال الوثائق",
        };
        // After each successful decision the shell is asked to refresh its review count.
        shell.RefreshReviewCount();
    });

    /// <summary>
    /// All three commands share Decide. The decision strings are the values posted to the review
    /// endpoint.
    /// </summary>
    [RelayCommand] private Task Approve() => Decide("Approve");
    [RelayCommand] private Task NeedsInfo() => Decide("NeedsInfo");
    [RelayCommand] private Task Reject() => Decide("Reject");
}
