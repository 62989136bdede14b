/*
 * Backs a customer file screen: it loads the customer's file from the API, builds a card for each
 * invoice that is not cancelled, and shows the installment schedule of one selected invoice. Apply
 * and SelectInvoice are the two entry points that refresh the screen. Apply runs after every load
 * and after every recorded payment, and SelectInvoice refills the schedule without a reload. Most
 * displayed values are computed properties over File, so they raise change notifications in bulk
 * rather than storing state. Three child panels (documents, videos, deductions) load on their own,
 * and callbacks from them update the tab counts and the review banner.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.ViewModels;

/// <summary>ملف العميل: هوية ثابتة + جدول أقساط لكل فاتورة</summary>
public partial class CustomerFileViewModel : ViewModelBase
{
    /// <summary>
    /// Used for navigation, printing, permission checks and every API call.
    /// </summary>
    private readonly ShellViewModel shell;
    /// <summary>
    /// The customer account id used in every API path, print of the statement and the payment
    /// request.
    /// </summary>
    private readonly Guid id;

    /// <summary>
    /// Null until the first load finishes; the dependent properties return empty text or a dash
    /// meanwhile.
    /// </summary>
    [ObservableProperty] private CustomerFile? file;
    public ObservableCollection<InstallmentRow> Installments { get; } = new();
    public ObservableCollection<InvoiceCard> Invoices { get; } = new();
    [ObservableProperty] private InvoiceSummary? selectedInvoice;

    /// <summary>
    /// Drives the four Tab* flags through OnTabChanged. Values other than the four known names
    /// leave every flag false.
    /// </summary>
    [ObservableProperty] private string tab = "schedule";
    public ObservableCollection<AfterSaleDto> Settlements { get; } = new();

    /// <summary>
    /// Shows the payment form; StartPayment sets it, and CancelPayment or a successful save clears
    /// it.
    /// </summary>
    [ObservableProperty] private bool paying;
    /// <summary>
    /// Kept as text and only parsed, with the invariant culture, when the payment is saved.
    /// </summary>
    [ObservableProperty] private string payAmount = "";
    [ObservableProperty] private string paySource = "Cash";
    [ObservableProperty] private string? payReference;
    [ObservableProperty] private string? toast;

    public CustomerFileViewModel(ShellViewModel shell, Guid id, string? tab = null)
    {
        this.shell = shell;
        this.id = id;
        // Writing the backing field skips OnTabChanged, which would call into Videos before it is
        // created. The videos case is handled at the end of the constructor instead.
        if (tab is not null) this.tab = tab;
        // A clip linked to a known invoice selects that invoice, unless it is cancelled and has no
        // card. Any clip returns the view to the schedule tab.
        Videos = new CustomerVideosPanel(shell, id, inv =>
        {
            if (inv is not null && File?.Invoices.FirstOrDefault(x => x.Id == inv && x.Status != "Cancelled") is { } i)
                SelectInvoice(i);
            Tab = "schedule";
        });
        Docs = new CustomerDocsPanel(shell, id, b =>
        {
            // The tab's count follows every upload and removal.
            OnPropertyChanged(nameof(DocsTabText));
            // مراجعة الإدارة تتغيّر من داخل تبويب الوثائق: انعكس الشريط والقفلُ فوراً.
            if (File is null || File.Review == b.Review) return;
            // The review fields are copied into the loaded file so the banner and CanSell read the
            // new state without a reload.
            File.Review = b.Review;
            File.ReviewLabel = b.ReviewLabel;
            File.ReviewNote = b.ReviewNote;
            OnReviewChanged();
        });
        Deductions = new CustomerDeductionsPanel(shell, id);
        // Not awaited, so the constructor returns while the file is still loading and File stays
        // null until then.
        LoadAsync();
        Deductions.LoadAsync();                 // جاهزة قبل فتح التبويب (الحساب يضمّها)
        // Same lazy load as OnTabChanged, for a view that opens directly on the videos tab.
        if (this.tab == "videos")
            Videos.EnsureLoadedAsync().ContinueWith(_ => Dispatcher.UIThread.Post(() =>
                OnPropertyChanged(nameof(VideosTabText))));
    }

    public CustomerDocsPanel Docs { get; }
    public CustomerVideosPanel Videos { get; }
    public CustomerDeductionsPanel Deductions { get; }

    public bool TabSchedule => Tab == "schedule";
    public bool TabDeductions => Tab == "deductions";
    public bool TabDocs => Tab == "docs";
    public bool TabVideos => Tab == "videos";

    /// <summary>
    /// Notifies all four flags because exactly one of them changes from true to false and another
    /// from false to true. Videos are fetched only when their tab is shown. The count update is
    /// posted to the UI thread because the continuation may run elsewhere.
    /// </summary>
    partial void OnTabChanged(string value)
    {
        OnPropertyChanged(nameof(TabSchedule));
        OnPropertyChanged(nameof(TabDocs));
        OnPropertyChanged(nameof(TabVideos));
        OnPropertyChanged(nameof(TabDeductions));
        if (value == "videos")
            Videos.EnsureLoadedAsync().ContinueWith(_ => Dispatcher.UIThread.Post(() =>
                OnPropertyChanged(nameof(VideosTabText))));
    }

    // فيديوهات العميل — ينتظر التشغيل (وتبويبٌ فارغ لا فائدة منه)
    public bool CanVideos => shell.Api.Can("videos.view") && !shell.Api.IsSoon("videos");
    /// <summary>
    /// Before the clips are loaded the count is zero, so the label shows no number.
    /// </summary>
    public string VideosTabText => Videos.Clips.Count > 0 ? $"الفيديوهات ({Videos.Clips.Count})" : "الفيديوهات";

    /// <summary>
    /// Prefers the loaded documents bundle, falls back to the count carried by the file, then 0.
    /// For example, with no bundle and DocumentsCount 3 it shows 3.
    /// </summary>
    public string DocsTabText =>
        $"الوثائق ({(Docs.Bundle?.Documents.Count ?? File?.DocumentsCount ?? 0)})";

    // شريط مراجعة الإدارة — لا شيء مذ يُعتمد
    public bool ReviewPending => File?.Review == "Pending";
    public bool ReviewNeedsInfo => File?.Review == "NeedsInfo";
    public bool ReviewRejected => File?.Review == "Rejected";
    public bool ShowReviewBanner => File is not null && File.Review != "Approved";
    public string ReviewBannerTitle => File?.Review switch
    {
        "Pending" => "ملف جديد في انتظار اعتماد الإدارة",
        "NeedsInfo" => "أعادت الإدارة الملف لاستكمال الوثائق",
        "Rejected" => "رفضت الإدارة هذا الملف",
        _ => ""
    };
    /// <summary>
    /// Pending always uses the fixed warning text. Any other state shows the review note, or empty
    /// text when there is none.
    /// </summary>
    public string ReviewBannerText =>
        File?.Review == "Pending"
            ? "لا يمكن البيع لهذا العميل قبل الاعتماد. تأكد من رفع كل الوثائق المطلوبة."
            : File?.ReviewNote ?? "";

    /// <summary>
    /// CanSell is included because selling is blocked until the file is approved.
    /// </summary>
    private void OnReviewChanged()
    {
        OnPropertyChanged(nameof(ReviewPending));
        OnPropertyChanged(nameof(ReviewNeedsInfo));
        OnPropertyChanged(nameof(ReviewRejected));
        OnPropertyChanged(nameof(ShowReviewBanner));
        OnPropertyChanged(nameof(ReviewBannerTitle));
        OnPropertyChanged(nameof(ReviewBannerText));
        OnPropertyChanged(nameof(DocsTabText));
        OnPropertyChanged(nameof(CanSell));
    }
    [RelayCommand] private void ShowDocs() => Tab = "docs";

    // الاتصال للاستيضاح
    public bool CanFollowUp => shell.Api.Can("followup.manage");
    /// <summary>
    /// Does nothing until the file is loaded.
    /// </summary>
    [RelayCommand] private void CallAboutReason() { if (File is not null) shell.OpenFollowUp(File, call: true); }
    [RelayCommand] private void FollowUpReason() { if (File is not null) shell.OpenFollowUp(File, call: false); }

    // === درجة العميل (الشريط على اليمين) ===
    public CustomerScore? Score => File?.Score;
    public bool HasScore => Score is { Score: not null };
    /// <summary>
    /// Both HasScore and NoScore are false while File is null, so neither the score nor its empty
    /// state shows before loading.
    /// </summary>
    public bool NoScore => File is not null && Score is not { Score: not null };
    public string ScoreText => Score?.Score?.ToString() ?? "—";
    public double ScoreValue => Score?.Score ?? 0;
    public string ScoreLabel => Score?.Label ?? "";
    /// <summary>
    /// The grade "new" is hidden like a missing grade.
    /// </summary>
    public string ScoreGrade => Score?.Grade is "new" or null ? "" : Score.Grade;
    /// <summary>
    /// Grades A to E each map to a fixed colour; any other value, null included, gets the last one.
    /// </summary>
    public Avalonia.Media.IBrush ScoreBrush => Avalonia.Media.Brush.Parse(Score?.Grade switch
    {
        "A" => "#15803D", "B" => "#2A5FA8", "C" => "#B8740B", "D" => "#D9480F",
        "E" => "#CF3A2C", _ => "#97A1B3"
    });
    public List<string> ScoreNotes => Score?.Notes ?? [];
    /// <summary>
    /// For example, 7 of 9 due installments paid on time gives "7/9". With no due installments it
    /// shows a dash.
    /// </summary>
    public string OnTimeText => Score is { DueCount: > 0 } s ? $"{s.OnTimeCount}/{s.DueCount}" : "—";
    /// <summary>
    /// Under one day counts as no delay; otherwise the "0" format rounds, so 3.6 days shows as 4.
    /// </summary>
    public string AvgDelayText => Score is { DueCount: > 0 } s
        ? s.AvgDelayDays < 1 ? "لا تأخر" : $"{s.AvgDelayDays:0} يوماً" : "—";
    public string PaidTotalText => Score is not null ? Fmt.Short(Score.TotalPaid) : "—";
    public string SinceText => File is not null ? $"عميل منذ {File.CustomerSinceYear}" : "";

    public bool CanGoBack => shell.CanGoBack;
    public bool CanPay => shell.Api.Can("payments.create");
    public bool CanSell => shell.Api.Can("orders.create") && File?.Review is null or "Approved";
    public string Initials => File is not null ? Fmt.Initials(File.FullName) : "";
    public string Balance => File is not null ? Fmt.Amount(File.Balance) : "";
    public string Overdue => File is not null ? Fmt.Amount(File.Overdue) : "";
    public bool HasAwaiting => File is { AwaitingPost: > 0 };
    public string AwaitingPost => File is not null ? Fmt.Amount(File.AwaitingPost) : "";
    public string AwaitingResult => File?.AwaitingResultDate is { } d ? "النتيجة ~ " + Fmt.Date(d) : "";
    /// <summary>
    /// Shown only when nothing is overdue but an amount is awaiting the post result.
    /// </summary>
    public string OverdueNote => File is { Overdue: 0 } && HasAwaiting ? "لا تأخر معروف" : "";
    public bool HasOverdue => File is { Overdue: > 0 };

    // قسطٌ بين يدي البريد لم تعلن نتيجته بعد
    private InstallmentDto? FirstAwaiting =>
        Installments.Select(r => r.I).FirstOrDefault(i => i.Status == "AwaitingPost");
    public bool HasAwaitingCallout => FirstAwaiting is not null;
    public string AwaitingTitle => FirstAwaiting is { } i
        ? $"القسط {i.Seq} قُدِّم للبريد يوم {Fmt.Date(i.PresentedOn)} ولم تصل نتيجته بعد"
        : "";
    public string AwaitingText => FirstAwaiting is { } i
        ? "البريد يعيد المحاولة كل يوم حتى يوم الاقتطاع التالي، ونعرف النتيجة مع ملف البريد القادم (حوالي "
          + Fmt.Date(i.ResultExpected) + "). لا يُحسب متأخراً قبل ذلك: إن اقتُطع خلال المحاولات يُسجَّل مسدداً في موعده، "
          + "وإن رُفض يصبح متأخراً منذ " + Fmt.Date(i.DueDate) + "."
        : "";
    /// <summary>
    /// Keeps only the first five characters of the formatted date.
    /// </summary>
    public string NextDue => File?.NextDueDate is { } d ? Fmt.Date(d)[..5] : "—";
    /// <summary>
    /// A 10-character number is grouped 4-2-2-2, so "0123456789" becomes "0123 45 67 89". Other
    /// lengths are shown as stored, and null shows a dash.
    /// </summary>
    public string Phone => File?.Phone is { Length: 10 } p ? p[..4] + " " + p[4..6] + " " + p[6..8] + " " + p[8..] : File?.Phone ?? "—";
    public string InvoiceHeader => SelectedInvoice is { } i
        ? $"· {i.Description} · {Fmt.Months(i.Months)}" : "";
    /// <summary>
    /// Counts every invoice in the file, cancelled ones included, unlike the cards.
    /// </summary>
    public string InvoicesCount => (File?.Invoices.Count ?? 0).ToString();
    public string PaymentsCount => (File?.RecentPayments.Count ?? 0).ToString();

    /// <summary>الحركات الأخيرة — معروضة في جدول السجل</summary>
    public List<PaymentRow> Payments => File?.RecentPayments.Select(p => new PaymentRow(p)).ToList() ?? [];
    public List<HistoryRow> History => File?.StatusHistory.Select(h => new HistoryRow(h)).ToList() ?? [];
    public bool HasSettlements => Settlements.Count > 0;

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        Apply(await shell.Api.GetAsync<CustomerFile>($"api/customers/{id}"));
        // Settlements are fetched only for users allowed to request after-sale changes; otherwise
        // the list keeps its previous contents.
        if (CanAfterSale)
        {
            var page = await shell.Api.GetAsync<AfterSalePage>($"api/aftersale?customerId={id}");
            // Cleared before refilling so that a reload does not duplicate rows.
            Settlements.Clear();
            foreach (var x in page.Items) Settlements.Add(x);
            OnPropertyChanged(nameof(HasSettlements));
        }
    });

    private void Apply(CustomerFile f)
    {
        // The id is read before File is replaced, because the new file holds new invoice objects.
        var keep = SelectedInvoice?.Id;
        File = f;
        Invoices.Clear();
        var shown = f.Invoices.Where(i => i.Status != "Cancelled").ToList();
        foreach (var i in shown) Invoices.Add(new InvoiceCard(i, this));
        // Reloads keep the previously selected invoice by id. If it is gone, the first invoice not
        // Completed is chosen, then the first of any status. A cancelled invoice has no card and is
        // never selected.
        var sel = shown.FirstOrDefault(i => i.Id == keep)                       // حساب التحديث لا يحرّك البؤرة
                  ?? shown.FirstOrDefault(i => i.Status != "Completed")
                  ?? shown.FirstOrDefault();
        SelectInvoice(sel);
        // An empty property name tells bindings that every property changed, which covers all the
        // computed properties over File.
        OnPropertyChanged(string.Empty);
    }

    /// <summary>تبديل البطاقة المعروضة في اليسار (بدون إعادة تحميل)</summary>
    /// <param name="inv">الفاتورة المراد عرض جدولها</param>
    public void SelectInvoice(InvoiceSummary? inv)
    {
        SelectedInvoice = inv;
        // Only the card whose invoice equals the selection is marked; passing null unmarks all of
        // them.
        foreach (var card in Invoices) card.IsSelected = card.Invoice == inv;
        Installments.Clear();
        if (inv is not null)
            foreach (var i in inv.Installments) Installments.Add(new InstallmentRow(i));
        // These notifications follow the refill because the awaiting callout reads Installments.
        OnPropertyChanged(nameof(InvoiceHeader));
        OnPropertyChanged(nameof(AwaitingTitle));
        OnPropertyChanged(nameof(AwaitingText));
        OnPropertyChanged(nameof(HasAwaitingCallout));
    }

    // طلب تسوية/تمديد ما بعد البيع
    public bool CanAfterSale => shell.Api.Can("aftersale.request") && !shell.Api.IsSoon("aftersale");
    public bool CanPrint => !shell.Api.IsSoon("print");
    /// <summary>
    /// The statement is printed for the customer id; the invoice and schedule prints below use the
    /// selected invoice id.
    /// </summary>
    [RelayCommand] private Task PrintStatement() => shell.PrintAsync("statement", id);
    [RelayCommand] private async Task PrintInvoice()
    {
        if (SelectedInvoice is null) return;
        await shell.PrintAsync("invoice", SelectedInvoice.Id);
        // Runs only after the print call completes.
        await shell.SaleClipAsync(id, SelectedInvoice.Id);        // إقفال مرحلة البيع تلقائياً
    }
    [RelayCommand] private async Task PrintSchedule()
    {
        if (SelectedInvoice is null) return;
        await shell.PrintAsync("schedule", SelectedInvoice.Id);
        await shell.SaleClipAsync(id, SelectedInvoice.Id);
    }
    [RelayCommand]
    private void AfterSale() => shell.OpenAfterSale(id, SelectedInvoice?.Id);
    [RelayCommand] private void SetTab(string t) => Tab = t;
    [RelayCommand] private void Back() => shell.Back();

    [RelayCommand] private void NewSale() => shell.NewSale(id);

    [RelayCommand]
    private void StartPayment()
    {
        // Prefills the first installment that still has a remaining amount, with no decimals, so a
        // remaining 300 becomes "300". When none is open, or no invoice is selected, the field is
        // empty.
        PayAmount = SelectedInvoice?.Installments.FirstOrDefault(i => i.Remaining > 0)?.Remaining.ToString("0") ?? "";
        Paying = true;
    }
    [RelayCommand] private void CancelPayment() => Paying = false;

    [RelayCommand]
    private Task SavePaymentAsync() => RunAsync(async () =>
    {
        // Rejects empty, non-numeric, zero and negative amounts before any request is sent.
        if (!decimal.TryParse(PayAmount, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
        {
            Error = "أدخل مبلغاً صحيحاً."; return;
        }
        // The server answers with the updated customer file, which is applied directly instead of
        // reloading. The date is today's local date, and InvoiceId is null when no invoice is
        // selected.
        var latestFile = await shell.Api.PostAsync<CustomerFile>("api/payments", new RecordPaymentRequest
        {
            CustomerAccountId = id,
            Amount = amount,
            Date = DateTime.Today.ToString("yyyy-MM-dd"),
            Source = PaySource,
            Reference = PayReference,
            // الدفعة على الفاتورة المفتوحة
            InvoiceId = SelectedInvoice?.Id
        });
        Paying = false;
        // Apply keeps the same invoice selected, so the schedule shows the payment's effect in
        // place.
        Apply(latestFile);
        Toast = "تم تسجيل دفعة " + Fmt.Money(amount) + " وتوزيعها على الأقساط";
    });
}
