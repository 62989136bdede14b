/*
 * Drives the late-payers screen. It fetches a filtered, paged overview from the follow-up API,
 * then rebuilds the customer list and the bucket, stage and reason chips from it. It also lets the
 * user open a customer's case file, add notes, move the case between stages or close it. All
 * filters (bucket, stage, reason, search text, postal account) go into one query string, which
 * loading, export and printing share. Each filter change resets to page 1 and reloads. Search
 * typing is debounced, and a sequence counter drops replies from loads that a newer load has
 * replaced. Case actions replace File with the case the server returns, then reload so counts stay
 * current.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
///     Les clients qui ont fait défaut sur leurs traites : retard ou précontentieux.
///
///     Point de départ de la chasse au retard (CDC § 8.4) : pour chacun, on note pourquoi il a raté
///     et ce qu'il doit faire. L'écran est le poste d'appel.
/// </summary>
public partial class LateViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    /// <summary>
    /// With no focus, the full list loads. With a focus, the backing field of the search text is
    /// written directly, so the debounced reload in OnQueryChanged does not fire; FocusAsync then
    /// does the single load itself.
    /// </summary>
    public LateViewModel(ShellViewModel shell, LateFocus? focus = null)
    {
        this.shell = shell;
        if (focus is null)
            _ = LoadAsync();
        else
        {
            query = focus.AccountNo;
            _ = FocusAsync(focus);
        }
    }

    private async Task FocusAsync(LateFocus f)
    {
        await LoadAsync(); // la page de fond reste juste : bandeaux + totaux
        // The focused customer may not be on the loaded page, for example because of paging. In
        // that case a row is built from the focus data so the case panel can still open.
        Current = Items.FirstOrDefault(i => i.CustomerAccountId == f.Id)
           ?? new LateCustomerDto
           {
               CustomerAccountId = f.Id, AccountNo = f.AccountNo, FullName = f.FullName, Phone = f.Phone,
               Overdue = f.Overdue, Balance = f.Balance
           };
        await PickAsync(Current); // ouvre le dossier
        if (f.Call) NoteKind = "call"; // arrivé du bouton « Appeler », pas du poste d'appel
    }

    [ObservableProperty] LateOverview? data;
    [ObservableProperty] FollowUpCaseDto? @file;
    [ObservableProperty] LateCustomerDto? current;
    [ObservableProperty] string bucket = ""; // "" = tous
    [ObservableProperty] string stage = "";  // "" = partout
    [ObservableProperty] string reason = "";
    [ObservableProperty] string query = "";
    [ObservableProperty] int page = 1;
    public ObservableCollection<LateCustomerDto> Items { get; } = [];
    public ObservableCollection<BucketChip> Buckets { get; } = [];
    public ObservableCollection<StageChip> Stages { get; } = [];
    public ObservableCollection<ReasonCard> Reasons { get; } = [];
    /// <summary>Mêmes causes, en pastilles pour la barre de filtres.</summary>
    public ObservableCollection<ReasonChip> ReasonChips { get; } = [];

    // le dossier
    [ObservableProperty] string noteKind = "call";
    [ObservableProperty] string noteText = "";
    [ObservableProperty] string promiseDate = "";
    [ObservableProperty] string promiseAmount = "";
    [ObservableProperty] string toast = "";
    /// <summary>
    ///     La file d'un compte précis (Id vide = tous confondus).
    /// </summary>
    public ObservableCollection<PostalAccountDto> Postals { get; } = [];
    [ObservableProperty] PostalAccountDto? postal;
    bool fillingPostals; // pendant le remplissage, le choix du compte ne recharge pas
    CancellationTokenSource? debounce;
    int loadSeq; // une saisie décroche un appel : sa réponse ne doit pas écraser une recherche plus récente

    public bool CanGoBack => shell.CanGoBack; // barre d'outils : bouton retour

    [RelayCommand]
    void Back() => shell.Back();

    // Sans causes connues, le sous-titre retombe sur la règle du retard.
    public bool HasReasons => Data?.Reasons.Count > 0;
    public bool NoReasons => !HasReasons;
    public string Subtitle => HasReasons
        ? "لكل عميل متأخر سبب، من نتائج البريد الشهرية: ماذا حدث، ومن عليه أن يتصرّف."
        : Rule;
    public string ReasonsUntil => Data?.ReasonsUntil is { } m ? $"حتى آخر ملف بريد: {Ded.MonthEnd(m)}" : "";
    public string Count => Data is null ? "—" : Fmt.Count(Data.Count);
    public string Overdue => Data is null ? "—" : Fmt.Money(Data.Overdue);
    // Comptes en attente d'un résultat — « قيد الانتظار », pas « متأخرون ».
    public bool HasAwaiting => Data is { AwaitingCustomers: > 0 };
    public string AwaitingCount => Data is null ? "" : Fmt.Count(Data.AwaitingCustomers);
    public string AwaitingAmount => Data is null ? "" : Fmt.Money(Data.AwaitingAmount);
    public string AwaitingText => Data is { } o
        ? $"{Fmt.Count(o.AwaitingCustomers)} عميلاً قُدِّمت أقساطهم للبريد ولم تصل نتيجتها بعد. "
        + "البريد يعيد المحاولة كل يوم حتى يوم الاقتطاع التالي، فلا يظهرون في قائمة المتأخرين"
        + $"، ويُحسم أمرهم مع ملف البريد القادم{(o.NextResultDate is {} d ? " (حوالي " + Fmt.Date(d) + ")" : "")}."
        : "";
    public bool PostFileLate => Data is { PostFileLate: true };
    public string Rule => Data is null ? "" : $"المتأخر: من مرّ عليه {(Data.Threshold == 2 ? "شهران" : Fmt.Months(Data.Threshold))} دون أي اقتطاع وعليه أقساط مستحقة";
    /// <summary>
    /// The page size is 40. Example: Page 3 with 95 results gives "81 – 95", and a total of 0 gives
    /// "0 – 0".
    /// </summary>
    public string PageText => Data is null ? "" : $"{(Data.Page.Total == 0 ? 0 : (Page - 1) * 40 + 1)} – {Math.Min(Page * 40, Data.Page.Total)} من {Fmt.Count(Data.Page.Total)}";

    /// <summary>
    /// Stage and Query pass through Num.Q, while Bucket and Reason go in as they are. postalId is
    /// added only for a real account, because the "all accounts" entry carries Guid.Empty.
    /// </summary>
    string Filters() => $"bucket={Bucket}&stage={Num.Q(Stage)}&reason={Reason}&q={Num.Q(Query)}"
       + (Postal is { Id: var id } p && id != Guid.Empty ? $"&postalId={id}" : "");

    // Exporter ce que l'on regarde.
    [RelayCommand]
    Task ExportAsync() => RunAsync(async () =>
    {
        var file = await shell.Api.GetBytesAsync("api/followup/late/export?" + Filters());
        var path = await SaveDialog.SaveAsync($"المتأخرات {DateTime.Today:yyyy-MM-dd}.xlsx", file);
        // When the save dialog gives back no path, no toast is shown and nothing is opened.
        if (path is null) return;
        Toast = "حُفظ الملف: " + path;
        Csv.Open(path);
    });

    // La liste d'appels imprimée, avec les mêmes filtres que l'écran.
    [RelayCommand]
    Task PrintCallsAsync() => shell.PrintAsync("calls", Guid.Empty, Filters());

    // Pastilles : un second clic sur la même retire le filtre.
    [RelayCommand]
    void SetBucket(string b) => Bucket = Bucket == b ? "" : b;

    [RelayCommand]
    void SetStage(string s) => Stage = Stage == s ? "" : s;

    [RelayCommand]
    void SetReason(string r) => Reason = Reason == r ? "" : r;

    [RelayCommand]
    void SetNoteKind(string k) => NoteKind = k;

    [RelayCommand]
    Task LoadAsync() => RunAsync(async () =>
    {
        // Example: a keystroke starts load 1, then another starts load 2. If reply 1 arrives after
        // load 2 began, seq 1 differs from loadSeq 2, so that reply is discarded.
        var seq = ++loadSeq;
        var data = await shell.Api.GetAsync<LateOverview>($"api/followup/late?{Filters()}&page={Page}");
        if (seq != loadSeq) return;
        Data = data;
        // The postal picker is filled only once, on the first load that returns accounts. Entry 0
        // is the "all" entry. The flag stops the Postal assignment from reloading through
        // OnPostalChanged.
        if (Postals.Count == 0 && Data.PostalAccounts.Count > 0)
        {
            fillingPostals = true;
            Postals.Add(new PostalAccountDto { Id = Guid.Empty, Name = "كل الحسابات البريدية" });
            foreach (var ac in Data.PostalAccounts) Postals.Add(ac);
            Postal = Postals[0];
            fillingPostals = false;
        }
        Items.Clear();
        foreach (var c in Data.Page.Items) Items.Add(c);
        Buckets.Clear();
        // The chips are rebuilt on every load so their selected state follows the current filter
        // values.
        foreach (var b in Data.Buckets) Buckets.Add(new BucketChip(b, b.Key == Bucket));
        Stages.Clear();
        // The "none" chip counts late customers with no open case. Example: 50 late and 12 open
        // cases give 38.
        Stages.Add(new StageChip("none", "دون ملف", Data.Count - Data.OpenCases, Stage == "none"));
        foreach (var st in Data.Stages) Stages.Add(new StageChip(st.Stage, st.Stage, st.Count, st.Stage == Stage));
        Reasons.Clear(); ReasonChips.Clear();
        if (Data.Reasons.Count > 0)
        {
            // Reason chips appear only when the server returns reasons. The leading "all" chip
            // carries the total late count and is selected when no reason filter is set.
            ReasonChips.Add(new ReasonChip("", "الكل", Data.Count, Reason == ""));
            foreach (var r in Data.Reasons)
            {
                Reasons.Add(new ReasonCard(r, r.Key == Reason));
                // A reason with zero customers is hidden unless it is the active filter, so an
                // active filter keeps a chip the user can click to clear it.
                if (r.Count > 0 || r.Key == Reason)
                    ReasonChips.Add(new ReasonChip(r.Key, Ded.ShortReason(r.Key, r.Label), r.Count, r.Key == Reason));
            }
        }
        // An empty property name tells bindings that every property changed, so derived texts such
        // as Count, Rule and PageText refresh from the new Data.
        OnPropertyChanged(string.Empty);
    });

    [RelayCommand]
    Task Next() => Data is not { } d || Page * 40 >= d.Page.Total ? Task.CompletedTask : (Page++, LoadAsync()).Item2;

    [RelayCommand]
    Task Prev() => Page <= 1 ? Task.CompletedTask : (Page--, LoadAsync()).Item2;

    // Le dossier du client choisi.
    [RelayCommand]
    Task PickAsync(LateCustomerDto c) => RunAsync(async () =>
    {
        Current = c;
        // A customer with no CaseId has no file. File is then null and NoFile becomes true, so the
        // panel offers to open one.
        File = c.CaseId is { } cid ? await shell.Api.GetAsync<FollowUpCaseDto>($"api/followup/cases/{cid}") : null;
        OnPropertyChanged(string.Empty);
    });

    [RelayCommand]
    void ClosePanel()
    {
        Current = null;
        File = null;
        OnPropertyChanged(string.Empty);
    }

    [RelayCommand]
    Task OpenCaseAsync() => RunAsync(async () =>
    {
        // This needs a selected customer. After the list reloads, the customer is picked again
        // from the fresh rows so Current carries the new case; if the customer left the page, the
        // old row stays.
        File = await shell.Api.PostAsync<FollowUpCaseDto>("api/followup/cases", new OpenCaseRequest { CustomerAccountId = Current!.CustomerAccountId });
        Toast = $"فُتح ملف متابعة لـ {File.CustomerName} في مرحلة «{File.Stage}».";
        await LoadAsync(); // la liste se met à jour
        Current = Items.FirstOrDefault(i => i.CustomerAccountId == File.CustomerAccountId) ?? Current;
        OnPropertyChanged(string.Empty);
    });

    // ---- Le dossier : les notes et les étapes ----
    [RelayCommand]
    Task AddNoteAsync() => RunAsync(async () =>
    {
        // The promise fields are sent only when the note kind is "promise", and an empty date is
        // sent as null. Afterwards the text and promise fields are cleared, but the chosen kind is
        // kept.
        File = await shell.Api.PostAsync<FollowUpCaseDto>($"api/followup/cases/{File!.Id}/notes",
           new CaseNoteRequest { Kind = NoteKind, Text = NoteText,
              PromiseDate = IsPromise && PromiseDate.Length > 0 ? PromiseDate : null,
              PromiseAmount = IsPromise ? Num.Parse(PromiseAmount) : null });
        PromiseDate = PromiseAmount = NoteText = "";
    });

    [RelayCommand]
    Task MoveStageAsync(string stage) => RunAsync(async () =>
    {
        File = await shell.Api.PostAsync<FollowUpCaseDto>($"api/followup/cases/{File!.Id}/stage", new CaseStageRequest { Stage = stage });
        Toast = $"انتقل ملف {File.CustomerName} إلى «{File.Stage}».";
        await LoadAsync();
    });

    [RelayCommand]
    Task CloseCaseAsync() => RunAsync(async () =>
    {
        // Closing goes through the stage endpoint with Close set, and the note text currently
        // typed becomes the closing note.
        File = await shell.Api.PostAsync<FollowUpCaseDto>($"api/followup/cases/{File!.Id}/stage", new CaseStageRequest { Close = true, Note = NoteText });
        NoteText = ""; Toast = $"أُغلق ملف {File.CustomerName}.";
        await LoadAsync();
    });

    [RelayCommand]
    void OpenCustomer()
    {
        if (Current is not null) shell.OpenCustomer(Current.CustomerAccountId);
    }

    public bool HasPanel => Current is not null;
    public bool HasFile => File is not null;
    /// <summary>
    /// NoFile is true only when a customer is selected and has no case, and it drives the "open a
    /// case" state.
    /// </summary>
    public bool NoFile => Current is not null && File is null;

    public bool IsPromise => NoteKind == "promise";

    // Quand un filtre change, on revient à la première page.
    partial void OnBucketChanged(string value) { Page = 1; _ = LoadAsync(); }
    partial void OnStageChanged(string value) { Page = 1; _ = LoadAsync(); }
    partial void OnReasonChanged(string value) { Page = 1; _ = LoadAsync(); }

    // Une lettre de plus ne doit pas rebâtir la page.
    partial void OnQueryChanged(string value)
    {
        // Each change cancels the previous wait. Only after 300 ms with no further typing does the
        // continuation run, on the UI context, to reset the page and load. A cancelled delay never
        // reaches the continuation because of OnlyOnRanToCompletion.
        debounce?.Cancel();
        debounce = new CancellationTokenSource();
        var token = debounce.Token;
        Task.Delay(300, token).ContinueWith(
           _ => { Page = 1; return LoadAsync(); },
           token, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.FromCurrentSynchronizationContext());
    }

    /// <summary>
    /// IsPromise is computed from NoteKind, so it must be raised by hand for the promise fields to
    /// show or hide.
    /// </summary>
    partial void OnNoteKindChanged(string value) => OnPropertyChanged(nameof(IsPromise));

    /// <summary>
    ///     Changer de compte postal, c'est rouvrir SA file.
    /// </summary>
    partial void OnPostalChanged(PostalAccountDto? value)
    {
        if (fillingPostals) return;
        Page = 1; _ = LoadAsync();
    }

    /// <summary>
    /// The list holds the "all" entry plus the accounts, so the picker appears only when there are
    /// at least two real accounts.
    /// </summary>
    public bool HasPostals => Postals.Count > 2;
}
