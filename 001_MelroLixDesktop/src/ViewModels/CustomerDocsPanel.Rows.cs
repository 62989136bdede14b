using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>A slot is one DOCUMENT the customer must provide (دفتر تموين هو مستند
/// واحد، بغض النظر عن عدد الصفحات المرفقة). الملفات داخل المستند منفصلة.</summary>
public class DocSlot : ObservableObject
{
    private readonly CustomerDocsPanel owner;

    public DocRequirement Req { get; }
    public string Label => Req.Label;
    public string Hint => Req.Hint;
    public string Icon => DocKinds.Icon(Req.Key);
    public bool Done => Req.Done;

    public List<DocFileRow> Files { get; }
    public bool HasFiles => Files.Count > 0;

    /// <summary>One button + one drop zone per allowed KIND. For a single kind,
    /// the slot itself accepts the drop.</summary>
    public List<KindChoice> Choices { get; }

    public bool CanEdit => owner.CanEdit;

    public DocSlot(DocRequirement req, List<CustomerDocDto> files, CustomerDocsPanel owner)
    {
        this.owner = owner;
        Req = req;
        // The kind label is shown on a file only when the slot allows more than one kind; with a
        // single kind it would only repeat the slot.
        Files = files.Select(f => new DocFileRow(f, owner, showKind: req.Kinds.Count > 1)).ToList();
        // With several kinds each button names its kind; with one kind there is a single generic
        // add button.
        Choices = req.Kinds.Select(k => new KindChoice(this, k,
                  req.Kinds.Count > 1 ? "+ " + DocKinds.Label(k) : "+ إضافة ملف")).ToList();
    }

    /// <summary>Adds the given files of this kind to the slot (or lets the user
    /// pick them when none are given).</summary>
    public Task Add(string kind, IReadOnlyList<PickedFile>? files = null)
        => owner.AddFilesAsync(this, kind, files);

    /// <summary>The whole slot accepts the file only when there is one allowed
    /// kind; otherwise the drop zone inside the button of that kind does.</summary>
    public IAsyncRelayCommand<IReadOnlyList<PickedFile>>? DropCommand =>
        CanEdit && Req.Kinds.Count == 1
            ? new AsyncRelayCommand<IReadOnlyList<PickedFile>>(f => Add(Req.Kinds[0], f))
            : null;

    /// <summary>
    /// Follows the same one-kind rule as DropCommand, so the hint points to wherever the drop is
    /// actually accepted.
    /// </summary>
    public string DropText => Req.Kinds.Count == 1 ? "أفلت الملف هنا" : "أفلت الملف على الزر المناسب";
}

/// <summary>One allowed KIND of a slot: a button that picks files and a drop
/// zone inside it.</summary>
public class KindChoice
{
    public KindChoice(DocSlot slot, string kind, string text)
    {
        Text = text;
        AddCommand = new AsyncRelayCommand(() => slot.Add(kind));
        DropCommand =
            new AsyncRelayCommand<IReadOnlyList<PickedFile>>(f => slot.Add(kind, f));
    }

    public string Text { get; }
    public IAsyncRelayCommand AddCommand { get; }
    public IAsyncRelayCommand<IReadOnlyList<PickedFile>> DropCommand { get; }
}

/// <summary>One file inside a document.</summary>
public partial class DocFileRow : ObservableObject
{
    private CustomerDocsPanel owner;
    private bool showKind;
    public CustomerDocDto Doc { get; }
    public string Name => Doc.FileName;
    public string Meta =>
        (showKind ? DocKinds.Label(Doc.Kind) + " · " : "") +
        Size(Doc.Size) + " · " + Doc.UploadedAt.ToLocalTime().ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) +
        (Doc.UploadedBy != null ? " · " + Doc.UploadedBy : "");

    /// <summary>PDFs show a document icon; every other file an eye.</summary>
    public string Icon => Doc.ContentType == "application/pdf" ? "file-text" : "eye";

    public bool CanEdit => owner.CanEdit;

    public DocFileRow(CustomerDocDto doc, CustomerDocsPanel owner, bool showKind)
    {
        this.owner = owner;
        this.showKind = showKind;
        Doc = doc;
    }

    /// <summary>
    /// Under 1 MiB the size is in whole KB, rounded down and never below 1, so 0 or 500 bytes shows
    /// "1 ك.ب". From 1 MiB it shows one decimal in MB, e.g. 2,621,440 bytes is "2.5 م.ب".
    /// </summary>
    private static string Size(long b) => b < 1048576 ? Math.Max(1, b / 1024) + " ك.ب"
        : (b / 1048576.0).ToString("0.0", CultureInfo.InvariantCulture) + " م.ب";

    [RelayCommand]
    private Task Open() => owner.OpenAsync(Doc);

    [RelayCommand]
    private Task Remove() => owner.RemoveAsync(Doc);
}

/// <summary>One row of the "الملاحظات والمعلومات" panel: either a document mark
/// (فيه خلل / صورة غير واضحة / معلومة مهمة) or a cross-checking notice (تطابق
/// جيد / فرق يحتاج تحقّقاً). Built from the AI's indicator.</summary>
public class IndicatorRow
{
    /// <summary>
    /// Level is matched case-sensitively in every switch below, so "High" falls to the match
    /// branch.
    /// </summary>
    public IndicatorRow(AiIndicator i) { Level = i.Level; Title = i.Title; Detail = i.Detail; }

    public string Level { get; }
    public string Title { get; }
    public string? Detail { get; }

    /// <summary>The single visible signal: the label IS the judgement; any level
    /// other than high, medium or low reads as a match.</summary>
    public string LevelText => Level switch
    {
        "high" => "مهم", "medium" => "للتحقق", "low" => "ملاحظة", _ => "مطابق",
    };

    /// <summary>
    /// Unknown levels get the match icon and colours, the same fallback LevelText uses.
    /// </summary>
    public string Icon => Level switch
    {
        "high" => "triangle-alert", "medium" => "info", "low" => "info", _ => "circle-check",
    };

    public IBrush Fg => Avalonia.Media.Brush.Parse(Level switch
    {
        "high" => "#CF3A2C", "medium" => "#B8740B", "low" => "#687387", _ => "#15803D",
    });

    public IBrush Bg => Avalonia.Media.Brush.Parse(Level switch
    {
        "high" => "#FCEAE7", "medium" => "#FBF1DE", "low" => "#EEF1F5", _ => "#E5F4EA",
    });
}

/// <summary>One "قراءة المستندات" entry: what was read off one document — the
/// document, then the facts in a table, then a note whenever something needs
/// attention.</summary>
public class DocReadingRow
{
    private AiDocReading reading;
    public DocReadingRow(AiDocReading r, CustomerDocDto? doc)
    {
        reading = r;
        // Without a matching document the title has no kind prefix and FileName stays empty.
        Title = (doc == null ? "" : DocKinds.Label(doc.Kind) + " · ") + reading.Title;
        FileName = doc?.FileName ?? "";
        Fields = reading.Fields;
        Notes = reading.Notes;
        // A reading is a problem when it is unreadable or does not match its kind. When both are
        // true, "unreadable" is the text shown.
        Problem = !reading.Readable || !reading.MatchesKind;
        ProblemText = !reading.Readable ? "غير مقروءة" : !reading.MatchesKind ? "لا تطابق النوع" : "";
    }

    public string Title { get; }
    public string FileName { get; }
    public List<AiFact> Fields { get; }
    public string Notes { get; }
    /// <summary>
    /// Notes made only of whitespace count as no notes.
    /// </summary>
    public bool HasNotes => !string.IsNullOrWhiteSpace(reading.Notes);
    public bool Problem { get; }
    public string ProblemText { get; }
}
