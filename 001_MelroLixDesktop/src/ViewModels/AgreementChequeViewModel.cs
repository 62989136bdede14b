/*
 * Lets the user record a cheque against an agreement and previews how its amount is spread over
 * the customers' installments before saving. Changes to the agreement, amount or month range go
 * through a single 450 ms debounce that calls the server preview endpoint. A version counter makes
 * sure only the newest response is shown. The returned lines are filtered locally by search text
 * and the review filter. Saving posts the cheque first and then uploads the optional image to the
 * new record's id, after which the form is reset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// «شيك اتفاقية»: اختيار الاتفاقية ومبلغ الشيك ثم الأشهر التي يغطيها، وتظهر معاينة للتوزيع قبل الحفظ: العملاء
/// والأقساط والمتوقع والفرق.
/// </summary>
public partial class AgreementChequeViewModel : ViewModelBase
{
    /// <summary>
    /// Supplies navigation (Back, CanGoBack) and the Api client used for preview, save and image
    /// upload.
    /// </summary>
    private readonly ShellViewModel shell;

    public AgreementChequeViewModel(ShellViewModel shell, List<AgreementDto> agreements, Guid? preselect)
    {
        this.shell = shell;
        Agreements = agreements;
        // Uses the preselected agreement if it is in the list, otherwise the only agreement when
        // there is exactly one, otherwise none. It assigns the backing field directly, so
        // OnAgreementChanged does not run and no preview is scheduled at construction.
        agreement = agreements.FirstOrDefault(a => a.Id == preselect) ?? (agreements.Count == 1 ? agreements[0] : null);
    }

    public List<AgreementDto> Agreements { get; }
    public bool CanGoBack => shell.CanGoBack;

    /// <summary>تفتح منتقي الملفات وتعيد الملف المختار، أو null إن أُلغي الاختيار.</summary>
    public Func<Task<PickedFile?>>? PickImage { get; set; }

    [RelayCommand]
    private void Back() => shell.Back();

    // ===============================================================
    //  صورة الشيك
    // ===============================================================
    //
    // دائماً اختيارية. تُرفع بعد إنشاء الشيك (راجع SaveAsync): فالسجل ينشأ في الخادم أولاً فيُعرف معرّفه، وعندها
    // فقط يُرفق الملف به في مساره المستقل. وتُهيّأ الصورة هنا بـ ImagePrep.Fit قبل رفعها.
    private PickedFile? image;

    /// <summary>
    /// Only supported image types get a thumbnail, so HasThumb can be false while HasImage is true.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasThumb))]
    private Bitmap? thumbnail;

    /// <summary>
    /// صحيح إن اختيرت صورة للشيك. لا يُضبط يدوياً: يتبع وجود الصورة ويُبلَّغ عنه في SetImage.
    /// </summary>
    public bool HasImage => image != null;
    public bool NoImage => image == null;
    public bool HasThumb => Thumbnail != null;
    public string ImageName => image?.Name ?? "";

    /// <summary>تختار صورة الشيك عبر PickImage.</summary>
    [RelayCommand]
    private async Task ChooseImageAsync()
    {
        // With no picker wired in, the command does nothing.
        if (PickImage == null) return;
        var f = await PickImage();
        if (f != null) SetImage(f);
    }

    /// <summary>تضع الملف في منطقة السحب كما يفعل الضغط على الزر، بالملف الأول إن سُحبت عدة ملفات.</summary>
    [RelayCommand]
    private void DropImage(IReadOnlyList<PickedFile>? files)
    {
        // A null or empty drop is ignored, and any files after the first are dropped silently.
        if (files is { Count: > 0 }) SetImage(files[0]);
    }

    /// <summary>تنزع صورة الشيك فيعود الحفظ لا يفعل شيئاً حيالها ويمكن اختيار أخرى.</summary>
    [RelayCommand]
    private void RemoveImage() => SetImage(null);

    /// <summary>
    /// تضبط الصورة ومعاينتها المصغّرة، وتبلّغ عن خصائص العرض.
    /// </summary>
    private void SetImage(PickedFile? f)
    {
        image = f;
        // The old bitmap is disposed only after the property is cleared, so the view never keeps a
        // disposed bitmap.
        var old = Thumbnail;
        Thumbnail = null;
        old?.Dispose();
        // Only jpg, jpeg, png and webp are decoded; other files, such as a PDF, stay attached with
        // no preview.
        if (f != null && Path.GetExtension(f.Name).ToLowerInvariant() is ".jpg" or ".jpeg" or ".png" or ".webp")
            try
            {
                using var s = new MemoryStream(f.Content);
                // A decode failure is swallowed, which leaves the file selected but with no
                // thumbnail.
                Thumbnail = Bitmap.DecodeToWidth(s, 640);
            }
            catch { }
        // HasImage, NoImage and ImageName are computed from a plain field, so they must be raised
        // here by hand.
        OnPropertyChanged(nameof(HasImage));
        OnPropertyChanged(nameof(NoImage));
        OnPropertyChanged(nameof(ImageName));
    }
    /// <summary>معرّفات حسابات العملاء المستثنين من التوزيع.</summary>
    private readonly HashSet<Guid> excluded = new();

    [ObservableProperty] private string? toast;
    [ObservableProperty] private AgreementDto? agreement;

    [ObservableProperty] private string chequeNo = "";
    /// <summary>
    /// The date and the month range start at today and the current month in the invariant culture.
    /// </summary>
    [ObservableProperty] private string chequeDate = DateTime.Today.ToString("dd/MM/yyyy", AgreementText.Inv);
    [ObservableProperty] private string bank = "";
    [ObservableProperty] private string amount = "";
    [ObservableProperty] private string fromMonth = DateTime.Today.ToString("MM/yyyy", AgreementText.Inv);
    [ObservableProperty] private string toMonth = DateTime.Today.ToString("MM/yyyy", AgreementText.Inv);

    [ObservableProperty] private string query = "";
    /// <summary>all أو review</summary>
    [ObservableProperty] private string filter = "all";
    /// <summary>true أثناء طلب المعاينة</summary>
    [ObservableProperty] private bool previewing;
    [ObservableProperty] private bool saving;

    /// <summary>المعاينة المعروضة. null يعني لم تحسب بعد أو البيانات غير مكتملة، وعندها تظهر الشواهد فارغة.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasPreview), nameof(NoPreview), nameof(CustomersText),
        nameof(InstallmentsText), nameof(ExpectedText), nameof(AmountText), nameof(DiffText), nameof(DiffMeaning),
        nameof(DiffFg), nameof(DiffBg), nameof(DiffBorder), nameof(DiffIcon), nameof(AllText), nameof(ReviewText),
        nameof(EmptyText))]
    private ChequePreview? preview;

    public ObservableCollection<ChequeLineRow> Lines { get; } = new();

    // ===============================================================
    //  المدخلات والمعاينة
    // ===============================================================
    //
    // تغيير الاتفاقية يصفّر الاستثناءات، وأي تغيير فيها أو في مبلغ الشيك أو الأشهر ينتظر 450 ملي ثانية قبل أن يطلب
    // المعاينة، كي لا تذهب طلبات متتالية في أثناء الكتابة. نسخة غير حديثة لا تعرض أبداً.

    private CancellationTokenSource? debounce;
    /// <summary>
    /// Every PreviewAsync call increments this counter. A response is applied only if the counter
    /// is unchanged when it arrives, so a slow, older request cannot overwrite a newer one.
    /// </summary>
    private int previewVersion;

    /// <summary>
    /// The "DA" text that formatting may add is stripped before parsing, so an amount that has been
    /// tidied can still be read back.
    /// </summary>
    private decimal? AmountValue => Num.Parse(Amount?.Replace("DA", ""));
    /// <summary>
    /// RangeMonths reads the year from characters 0–3 and the month from 5–6 of these strings. That
    /// shape makes an ordinal comparison match calendar order.
    /// </summary>
    private string? From => AgreementText.ParseMonth(FromMonth);
    private string? To => AgreementText.ParseMonth(ToMonth);

    partial void OnAgreementChanged(AgreementDto? value)
    {
        // Exclusions are customer account ids of the previous agreement, so they are dropped
        // before recalculating.
        excluded.Clear();
        InputsChanged();
    }

    /// <summary>
    /// The cheque number does not affect the distribution, so it only refreshes its display text
    /// and triggers no preview.
    /// </summary>
    partial void OnChequeNoChanged(string value) => OnPropertyChanged(nameof(ChequeNoText));
    partial void OnAmountChanged(string value) => InputsChanged();
    partial void OnFromMonthChanged(string value) => InputsChanged();
    partial void OnToMonthChanged(string value) => InputsChanged();
    /// <summary>
    /// Search and filter only refilter the current preview lines locally; they make no server call.
    /// </summary>
    partial void OnQueryChanged(string value) => FillLines();
    partial void OnFilterChanged(string value) => FillLines();
    partial void OnPreviewingChanged(bool value) => OnPropertyChanged(nameof(EmptyText));

    /// <summary>
    /// تُستدعى عند تغيّر الاتفاقية أو المبلغ أو الأشهر: تبلّغ عن النصوص المتأثرة ثم تجدول المعاينة.
    /// </summary>
    private void InputsChanged()
    {
        OnPropertyChanged(nameof(AmountText));
        OnPropertyChanged(nameof(MonthsText));
        OnPropertyChanged(nameof(EmptyText));
        SchedulePreview();
    }

    /// <summary>مؤقت واحد: كل تغيير يلغي ما قبله، فلا يُطلب إلا آخر معاينة.</summary>
    private void SchedulePreview()
    {
        // Typing "1", "12", "125" less than 450 ms apart cancels the first two delays, so only one
        // request is sent.
        debounce?.Cancel();
        var cts = debounce = new CancellationTokenSource();
        // The continuation runs on the thread pool and posts PreviewAsync to the UI thread,
        // because the observable state is bound to the view.
        Task.Delay(450, cts.Token).ContinueWith(t => { if (!t.IsCanceled) Avalonia.Threading.Dispatcher.UIThread.Post(() => _ = PreviewAsync()); }, TaskScheduler.Default);
    }

    [RelayCommand]
    private async Task PreviewAsync()
    {
        // The counter is bumped before validation, so invalid input also cancels the effect of any
        // request still in flight.
        var version = ++previewVersion;
        // Any missing input, or a start month after the end month, clears the preview instead of
        // calling the server.
        if (Agreement == null || AmountValue is not > 0 || From == null || To == null || string.CompareOrdinal(From, To) > 0)
        {
            Preview = null;
            Previewing = false;
            FillLines();
            return;
        }
        Previewing = true; Error = null;
        try
        {
            var p = await shell.Api.PostAsync<ChequePreview>("api/agreements/cheques/preview", new ChequePreviewRequest
            {
                AgreementId = Agreement.Id,
                Amount = AmountValue!.Value,
                FromMonth = From, ToMonth = To,
                Excluded = excluded.ToList(),
            });
            // A stale response is discarded silently, and its finally block leaves Previewing to
            // the newer request.
            if (version != previewVersion) return;
            Preview = p;
            FillLines();
        }
        catch (ApiException x)
        {
            // An API error clears the preview. Any other exception only sets the message and keeps
            // the last preview on screen.
            if (version == previewVersion) { Preview = null; FillLines(); Error = x.Message; }
        }
        catch (Exception x)
        {
            if (version == previewVersion) Error = "حدث خطأ غير متوقع: " + x.Message;
        }
        finally
        {
            if (version == previewVersion) Previewing = false;
        }
    }

    /// <summary>يستثني عميلاً من التوزيع أو يعيده، ثم يعيد المعاينة.</summary>
    public void SetIncluded(ChequeLineRow row, bool included)
    {
        // Toggling a row recalculates immediately, bypassing the debounce.
        if (included) excluded.Remove(row.Line.CustomerAccountId);
        else excluded.Add(row.Line.CustomerAccountId);
        _ = PreviewAsync();
    }

    [RelayCommand]
    private void SetFilter(string f) => Filter = f;

    private void FillLines()
    {
        Lines.Clear();
        // Matching uses string.Contains, which is ordinal and case-sensitive, against name,
        // account number and invoice number.
        var q = Query.Trim();
        foreach (var l in Preview?.Lines ?? new())
        {
            var row = new ChequeLineRow(l, this);
            // In "review" mode only rows whose NeedsLook is true are kept.
            if (Filter == "review" && !row.NeedsLook) continue;
            if (q.Length > 0 && !l.CustomerName.Contains(q) && !l.AccountNo.Contains(q) && !l.InvoiceNo.Contains(q)) continue;
            Lines.Add(row);
        }
        // These texts depend on the Lines count, which is not observable by itself.
        OnPropertyChanged(nameof(ShownText));
        OnPropertyChanged(nameof(EmptyText));
        OnPropertyChanged(nameof(HasNoLines));
    }

    // ===============================================================
    //  الشرائح والشواهد
    // ===============================================================

    public bool HasPreview => Preview != null;
    public bool NoPreview => !HasPreview;
    public string CustomersText => Preview != null ? Fmt.Count(Preview.Customers) : "—";
    /// <summary>
    /// From 11/2026 to 01/2027 spans three months, so the text joins the two months with "إلى"; a
    /// single month shows one name.
    /// </summary>
    public string MonthsText =>
        From != null && To != null
            ? RangeMonths switch
            {
                1 => "أقساط " + AgreementText.Month(From),
                2 => "أقساط " + AgreementText.Month(From) + " و " + AgreementText.Month(To),
                _ => "أقساط " + AgreementText.Month(From) + " إلى " + AgreementText.Month(To),
            }
            : "اختر الأشهر";
    /// <summary>
    /// For 11/2026 to 02/2027: (2027−2026)×12 + 2 − 11 + 1 = 4. A reversed or missing range gives
    /// 0.
    /// </summary>
    public int RangeMonths =>
        From != null && To != null && string.CompareOrdinal(From, To) <= 0
            ? (int.Parse(To.Substring(0, 4)) - int.Parse(From.Substring(0, 4))) * 12 + int.Parse(To.Substring(5, 2)) - int.Parse(From.Substring(5, 2)) + 1
            : 0;

    /// <summary>يُنسّق خانة المبلغ حين تُغادر. لا يفعل شيئاً إن كان المبلغ فارغاً أو غير صحيح.</summary>
    public void TidyAmount()
    {
        // For example, 1234.5 becomes "1,234.50". Setting Amount triggers InputsChanged again,
        // which reschedules the preview.
        if (AmountValue is > 0 and var v) Amount = v.ToString("#,0.00", AgreementText.Inv);
    }

    /// <summary>
    /// The Arabic plural form depends on the count: 1 uses the singular, 3 to 10 use the plural,
    /// and every other count uses the accusative form.
    /// </summary>
    public string InstallmentsText => Preview != null ? Fmt.Count(Preview.Installments) + " " + (Preview.Installments is 1 ? "قسط" : Preview.Installments is >= 3 and <= 10 ? "أقساط" : "قسطاً") : "";
    public string ExpectedText => Preview != null ? Fmt.Money(Preview.Expected) : "—";
    public string AmountText => AmountValue is { } v ? Fmt.Money(v) : "—";
    public string ChequeNoText => string.IsNullOrWhiteSpace(ChequeNo) ? "" : "رقم " + ChequeNo.Trim();

    /// <summary>
    /// The difference is shown with an explicit sign and the absolute amount; zero is shown as
    /// plain money.
    /// </summary>
    public string DiffText => Preview is { } p
        ? (p.Difference == 0 ? Fmt.Money(0) : (p.Difference > 0 ? "+ " : "- ") + Fmt.Money(Math.Abs(p.Difference)))
        : "—";
    public string DiffMeaning => Preview is { Difference: > 0 } ? "يُسجَّل على أول قسط قادم"
        : Preview is { Difference: < 0 } ? "أقل من المتوقع: تبقى آخر الأقساط غير مسددة"
        : Preview != null ? "مطابق تماماً للأقساط المتوقعة" : "";
    /// <summary>
    /// The three brushes share one rule: a neutral set for no preview or zero difference, one set
    /// for a surplus and another for a shortfall.
    /// </summary>
    public IBrush DiffFg => Brush.Parse(Preview is null or { Difference: 0 } ? "#0E1A2E" : Preview.Difference > 0 ? "#15803D" : "#B8740B");
    public IBrush DiffBg => Brush.Parse(Preview is null or { Difference: 0 } ? "#FFFFFF" : Preview.Difference > 0 ? "#F3FAF5" : "#FFFAF0");
    public IBrush DiffBorder => Brush.Parse(Preview is null or { Difference: 0 } ? "#E3E7EF" : Preview.Difference > 0 ? "#BFE3CB" : "#F0D9A8");
    public string DiffIcon => Preview is { Difference: < 0 } ? "triangle-alert" : "circle-check";

    /// <summary>
    /// Both tab counts use every preview line, not the filtered Lines, so they stay the same while
    /// searching.
    /// </summary>
    public string AllText => "الكل " + Fmt.Count(Preview?.Lines.Count ?? 0);
    public string ReviewText => "تحتاج نظرة " + Fmt.Count(Preview?.Lines.Count(l => ChequeLineRow.Looks(l)) ?? 0);
    /// <summary>
    /// For example, "12 of 40" when the search leaves 12 of 40 lines.
    /// </summary>
    public string ShownText => Preview != null ? Fmt.Count(Lines.Count) + " من " + Fmt.Count(Preview.Lines.Count) : "";
    public bool HasNoLines => Lines.Count == 0;

    public string EmptyText
    {
        get
        {
            // The checks run in input order, so the message names the first field that is still
            // missing.
            if (Agreement == null) return "اختر الاتفاقية ثم اكتب مبلغ الشيك والأشهر التي يغطيها";
            if (AmountValue is not > 0) return "اكتب مبلغ الشيك لعرض التوزيع المقترح";
            if (From == null || To == null) return "اكتب الأشهر التي يغطيها الشيك (مثال: 11/2026)";
            if (Preview == null) return Previewing ? "جارٍ حساب التوزيع…" : "";
            // When a preview has lines but none are shown, the search or filter must have removed
            // them all.
            return Preview.Lines.Count == 0 ? "لا أقساط مفتوحة لعملاء هذه الاتفاقية في هذه المدة" : "لا نتائج لهذا البحث";
        }
    }

    // ===============================================================
    //  الحفظ
    // ===============================================================

    [RelayCommand]
    private async Task SaveAsync()
    {
        // Validation stops at the first failing field and shows only that message.
        Error = null;
        if (Agreement == null) { Error = "اختر الاتفاقية."; return; }
        if (string.IsNullOrWhiteSpace(ChequeNo)) { Error = "اكتب رقم الشيك."; return; }
        if (AgreementText.ParseDate(ChequeDate) is not { } when) { Error = "اكتب تاريخ الشيك بالشكل يوم/شهر/سنة، مثل 28/11/2026."; return; }
        if (AmountValue is not > 0) { Error = "مبلغ الشيك غير صحيح."; return; }
        if (From == null || To == null || string.CompareOrdinal(From, To) > 0) { Error = "اختر الأشهر التي يغطيها الشيك."; return; }
        Saving = true;
        // saved stays null if the cheque request fails, which skips both the image upload and the
        // reset.
        AgreementPaymentDto? saved = null;
        string? imageProblem = null;
        try
        {
            saved = await shell.Api.PostAsync<AgreementPaymentDto>("api/agreements/cheques", new SaveChequeRequest
            {
                AgreementId = Agreement.Id,
                ChequeNo = ChequeNo.Trim(),
                Bank = string.IsNullOrWhiteSpace(Bank) ? null : Bank.Trim(),
                ChequeDate = when,
                Amount = AmountValue!.Value,
                FromMonth = From, ToMonth = To,
                Excluded = excluded.ToList(),
            });
            // الصورة تُرفق بعد الحفظ: بهذا الترتيب وحده يُعرف معرّف السجل.
            var pick = image;
            // The image upload is attempted only once the cheque exists.
            if (pick != null)
                try
                {
                    var (name, bytes) = ImagePrep.Fit(pick.Name, pick.Content);
                    // The multipart body is passed as a factory, so the Api client builds the form
                    // content itself.
                    await shell.Api.PostFormAsync<AgreementPaymentDto>(
                        $"api/agreements/cheques/{saved.Id}/image",
                        () => { var f = new MultipartFormDataContent(); var c = new ByteArrayContent(bytes); c.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(ContentType(name)); f.Add(c, "file", name); return f; });
                }
                catch (ApiException x)
                {
                    // An image failure does not undo the saved cheque. Any other exception thrown
                    // during upload falls to the outer catch, but the toast and reset still follow
                    // because saved is set.
                    imageProblem = x.Message;
                }
        }
        catch (ApiException x) { Error = x.Message; }
        catch (Exception x) { Error = "حدث خطأ غير متوقع: " + x.Message; }
        finally { Saving = false; }
        // On failure the form is left as it was so the user can retry.
        if (saved == null) return;
        // The customer count uses the plural form for 3 to 10 and the accusative form otherwise.
        Toast = "سُجّل شيك " + saved.AgreementName + " رقم " + saved.ChequeNo + " · " + Fmt.Money(saved.Amount)
              + " · وُزّع على " + Fmt.Count(saved.Customers) + " " + (saved.Customers is >= 3 and <= 10 ? "عملاء" : "عميلاً");
        if (imageProblem != null) Error = "حُفظ الشيك لكن تعذّر رفع صورته: " + imageProblem;
        // Reset runs even after an image error, and the error message stays shown.
        Reset();
    }

    /// <summary>
    /// Any unrecognised extension is sent as JPEG.
    /// </summary>
    private static string ContentType(string name) => Path.GetExtension(name).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".webp" => "image/webp",
        ".pdf" => "application/pdf",
        _ => "image/jpeg",
    };

    /// <summary>عقب حفظ الشيك: يفرّغ الاستثناءات والمعاينة والصورة والبحث، ويعيد التاريخ إلى اليوم ويُبقي الأشهر كما هي.</summary>
    private void Reset()
    {
        // The amount is cleared here, which schedules a new preview through InputsChanged. The
        // debounce is cancelled afterwards so that preview never runs.
        excluded.Clear();
        ChequeNo = ""; Bank = ""; Amount = "";
        ChequeDate = DateTime.Today.ToString("dd/MM/yyyy", AgreementText.Inv);
        Query = ""; Filter = "all";
        SetImage(null);
        debounce?.Cancel();
        // Bumping the version discards any preview request still in flight.
        previewVersion++;
        Preview = null;
        // Query is cleared before Preview is nulled, so this final call is the one that leaves
        // Lines empty.
        FillLines();
    }

}
