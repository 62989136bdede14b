/*
 * Drives the requests desk screen. It fetches a desk snapshot from the API, filtered by status and
 * type, and turns the snapshot's items into selectable rows narrowed by a name search. The user
 * can then approve, reject or act on the selected row. Changing Status or Type reloads the
 * snapshot through the generated change hooks, and each action reloads after posting so that rows
 * and chip counts stay current. A second tab fetches leave balances, and the assign panel loads
 * employees once and posts a new assignment. Permissions, the current user and navigation all come
 * from the shell.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Contracts;

namespace MelroLix.Desktop.ViewModels;

public partial class RequestsViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    public ObservableCollection<RequestItem> Items { get; } = new();
    public ObservableCollection<TypeChip> Chips { get; } = new();
    public ObservableCollection<EmployeeDto> Employees { get; } = new();
    public ObservableCollection<LeaveBalanceRow> Balances { get; } = new();

    public RequestsViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // The first chip carries an empty code, which Count reads as the pending total. One chip
        // per entry in Types follows, in list order.
        Chips.Add(new TypeChip(new RequestType("", "الكل", "inbox"), this));
        foreach (var t in Types)
            Chips.Add(new TypeChip(t, this));
        // The load is started without being awaited, so the constructor returns before the first
        // snapshot arrives.
        _ = LoadAsync();
    }

    /// <summary>
    /// Each entry pairs the code sent to the API and looked up by Count with its label. This order
    /// is also the chip order.
    /// </summary>
    public static readonly List<RequestType> Types = new()
    {
        new("leave", "إجازة", "calendar-days"),
        new("exit", "إذن", "clock"),
        new("mission", "مهمة", "briefcase"),
        new("assignment", "تكليف", "list-checks"),
        new("advance", "سلفة", "hand-coins"),
        new("custody", "عهدة", "package"),
        new("manual_attendance", "إعفاء بصمة", "fingerprint"),
        new("visitor", "تسجيل زائر", "user-plus"),
        new("other", "متنوع", "message-square"),
    };

    public bool CanAssign => shell.Api.Can("requests.approve");
    /// <summary>
    /// Needs either permission, and IsSoon("advances") must be false.
    /// </summary>
    public bool CanSeeAdvances => (shell.Api.Can("advances.manage") || shell.Api.Can("requests.approve")) && !shell.Api.IsSoon("advances");

    [ObservableProperty] private RequestsDesk? data;
    [ObservableProperty] private string status = "mine";
    [ObservableProperty] private string type = "";
    [ObservableProperty] private string tab = "list";
    [ObservableProperty] private RequestItem? selected;
    [ObservableProperty] private string rejectReason = "";
    [ObservableProperty] private string? toast;
    [ObservableProperty] private string search = "";

    [ObservableProperty] private bool assigning;
    [ObservableProperty] private EmployeeDto? assignEmployee;
    [ObservableProperty] private string assignTitle = "";
    [ObservableProperty] private string assignNote = "";
    [ObservableProperty] private string assignDue = "";

    public bool HasSelected => Selected != null;
    /// <summary>
    /// IsEmpty is not tied to Items change events, so it is raised by hand after each load and
    /// fill.
    /// </summary>
    public bool IsEmpty => !IsBusy && Items.Count == 0;
    public bool TabList => Tab == "list";
    public bool TabBalances => Tab == "balances";

    public string ListTitle => Status switch
    {
        "mine" => "بانتظار قرارك",
        "pending" => "كل المعلّقة",
        "done" => "المنتهية",
        _ => "كل الطلبات"
    };

    public string Footnote => "السلفة والعهدة تمر بالمالية بعد مدير المحل. الإجازة والإذن والمهمة يعتمدها مدير المحل. تسجيل الزوار يُحفظ مباشرة.";

    [RelayCommand] private void SetStatus(string s) => Status = s;
    [RelayCommand] private void SetTab(string t) => Tab = t;
    [RelayCommand] private void OpenAdvances() => shell.Navigate("advances");
    [RelayCommand] private void OpenLeave() => shell.Navigate("leave");

    public void SetType(string code) => Type = code;

    [RelayCommand]
    private async Task LoadAsync()
    {
        await RunAsync(async () =>
    {
        // Status and Type are read when the call is made, so the filters current at that moment
        // decide which snapshot is fetched.
        Data = await shell.Api.GetAsync<RequestsDesk>($"api/requests/desk?status={Status}&type={Type}");
        // Chips are refreshed only after Data is replaced, so they pick up the new counts through
        // Count.
        foreach (var c in Chips) c.Refresh();
        Fill();
    });
        OnPropertyChanged(nameof(IsEmpty));
    }

    private void Fill()
    {
        // Rows are rebuilt as new objects on every fill, so only the selected request's id can
        // carry the selection across.
        var keep = Selected?.R.Id;
        Items.Clear();
        if (Data == null) return;
        // The search is a case-insensitive substring match on the employee name only, and an empty
        // search keeps every item. For example, "ali" matches "Ali Hassan".
        foreach (var r in Data.Items.Where(r => Search.Length == 0 || r.EmployeeName.IndexOf(Search, StringComparison.OrdinalIgnoreCase) >= 0))
            Items.Add(new RequestItem(r, this));
        // Reselects the row with the same id if it is still listed, otherwise the first row, or
        // null when the list is empty. This in turn fires OnSelectedChanged.
        Selected = Items.FirstOrDefault(i => i.R.Id == keep) ?? Items.FirstOrDefault();
        OnPropertyChanged(nameof(IsEmpty));
        OnPropertyChanged(nameof(ListTitle));
    }

    private async Task LoadBalancesAsync()
    {
        await RunAsync(async () =>
        {
            // Balances come from a separate endpoint queried with status=Pending, and the list is
            // replaced each time the balances tab opens.
            var page = await shell.Api.GetAsync<RequestsPage>("api/staff/requests?status=Pending");
            Balances.Clear();
            foreach (var b in page.Balances) Balances.Add(b);
        });
    }

    public int Count(string code)
    {
        // An empty code means the all chip and returns Data.Pending. Otherwise the type's count is
        // returned, or 0 when Data is null or the code is missing. For example, TypeCounts {leave:
        // 3} gives 3 for "leave" and 0 for "exit".
        if (code.Length == 0) return Data?.Pending ?? 0;
        return Data?.TypeCounts.TryGetValue(code, out var n) == true ? n : 0;
    }

    public bool CanDecide(EmployeeRequestDto r)
    {
        // Only pending requests of other employees can be decided. At the shop-manager stage,
        // requests.approve is enough, or advances.manage together with scope.all_shops. The
        // finance stage requires the latter pair, and any other stage returns false.
        if (r.Status != "Pending" || r.EmployeeId == shell.User.EmployeeId) return false;
        if (r.WaitingFor == "shop_manager")
            return shell.Api.Can("requests.approve") || (shell.Api.Can("advances.manage") && shell.Api.Can("scope.all_shops"));
        if (r.WaitingFor == "finance")
            return shell.Api.Can("advances.manage") && shell.Api.Can("scope.all_shops");
        return false;
    }

    [RelayCommand] private Task ApproveAsync() => Decide(true);
    [RelayCommand] private Task RejectAsync() => Decide(false);

    private Task Decide(bool approve) => RunAsync(async () =>
    {
        var it = Selected; if (it == null) return;
        // A rejection needs a reason; a whitespace-only reason counts as empty and sets Error
        // without calling the API. Approvals send a null note.
        if (!approve && RejectReason.Trim().Length == 0)
        {
            Error = "اكتب سبب الرفض ليصل للموظف.";
            return;
        }
        await shell.Api.PostAsync<object>($"api/approvals/request/{it.R.Id}/{(approve ? "approve" : "reject")}",
            new DecisionRequest { Note = approve ? null : RejectReason.Trim() });
        // Approving an advance or custody request at the shop-manager stage without
        // advances.manage gets the message saying it moved on to finance; every other approval
        // gets the plain approved message.
        Toast = approve
            ? (it.R.Type is "advance" or "custody" && it.R.WaitingFor == "shop_manager" && !shell.Api.Can("advances.manage")
                ? $"وافقت على طلب {it.R.EmployeeName}، وانتقل إلى المالية"
                : $"اعتُمد طلب {it.R.TypeLabel} لـ {it.R.EmployeeName}")
            : $"رُفض طلب {it.R.EmployeeName}";
        await LoadAsync();
    });

    [RelayCommand]
    private Task VisitorOutAsync() => RunAsync(async () =>
    {
        var it = Selected; if (it == null) return;
        await shell.Api.PostAsync<EmployeeRequestDto>($"api/requests/{it.R.Id}/visitor-out", null);
        Toast = $"سُجّل خروج الزائر {it.R.VisitorName}";
        await LoadAsync();
    });

    [RelayCommand]
    private Task ConfirmReturnAsync() => RunAsync(async () =>
    {
        var it = Selected; if (it == null) return;
        await shell.Api.PostAsync<EmployeeRequestDto>($"api/requests/{it.R.Id}/return/confirm", null);
        Toast = "أُكّد استلام العهدة";
        await LoadAsync();
    });

    [RelayCommand]
    private Task OpenAttachmentAsync() => RunAsync(async () =>
    {
        // Does nothing when there is no selection or no attachment id. The bytes go to
        // TempFiles.Open under a name built from the request id in N format, without hyphens.
        var r = Selected?.R; if (r?.AttachmentFileId == null) return;
        var bytes = await shell.Api.GetBytesAsync($"api/requests/{r.Id}/attachment");
        TempFiles.Open(bytes, $"melrolix-request-{r.Id:N}");
    });

    [RelayCommand]
    private async Task StartAssign()
    {
        Assigning = true;
        AssignTitle = AssignNote = AssignDue = "";
        // Employees are fetched only while the list is empty, so later openings reuse the first
        // list. The ??= keeps an earlier choice and otherwise defaults to the first employee.
        if (Employees.Count == 0)
            await RunAsync(async () =>
            {
                foreach (var e in await shell.Api.GetAsync<List<EmployeeDto>>("api/employees"))
                    Employees.Add(e);
            });
        AssignEmployee ??= Employees.FirstOrDefault();
    }

    [RelayCommand] private void CancelAssign() => Assigning = false;

    [RelayCommand]
    private Task SendAssignAsync() => RunAsync(async () =>
    {
        if (AssignEmployee == null || AssignTitle.Trim().Length == 0)
        {
            Error = "اختر الموظف واكتب ما المطلوب.";
            return;
        }
        DateTimeOffset? due = null;
        if (AssignDue.Trim().Length > 0)
        {
            // The due date is optional, but a non-empty value must match one of the three exact
            // formats, with day first in the two slash forms.
            if (!DateTime.TryParseExact(AssignDue.Trim(), new[] { "dd/MM/yyyy HH:mm", "dd/MM/yyyy", "yyyy-MM-dd HH:mm" }, W.Inv, System.Globalization.DateTimeStyles.None, out var d))
            {
                Error = "اكتب الموعد بالشكل 25/11/2026 16:00";
                return;
            }
            // The parsed time gets a fixed one-hour offset whatever the machine's own time zone
            // is.
            due = new DateTimeOffset(d, TimeSpan.FromHours(1));
        }

        await shell.Api.PostAsync<EmployeeRequestDto>("api/requests/assign", new CreateAssignmentRequest
        {
            EmployeeId = AssignEmployee.Id,
            Title = AssignTitle.Trim(),
            Note = AssignNote.Trim().Length == 0 ? null : AssignNote.Trim(),
            DueAt = due,
        });
        Assigning = false;
        Toast = $"أُرسل التكليف إلى {AssignEmployee.FullName} وسيصله على هاتفه";
        // Switches the filter to "all" so the new assignment is listed; the change hook reloads
        // when the value actually differs.
        Status = "all";
        await LoadAsync();
    });

    /// <summary>
    /// Both hooks start LoadAsync without awaiting it, and a type change refreshes chip
    /// highlighting before the reload.
    /// </summary>
    partial void OnStatusChanged(string value) => LoadAsync();
    partial void OnTypeChanged(string value) { foreach (var c in Chips) c.Refresh(); LoadAsync(); }

    partial void OnTabChanged(string value)
    {
        OnPropertyChanged(nameof(TabList));
        OnPropertyChanged(nameof(TabBalances));
        // Switching to balances refetches every time; switching back to the list does not reload.
        if (value == "balances") _ = LoadBalancesAsync();
    }

    partial void OnSelectedChanged(RequestItem? value)
    {
        // Rows are matched by reference, so at most one row is flagged. The reject reason is
        // cleared so it never carries over to another request.
        foreach (var i in Items) i.IsSelected = ReferenceEquals(i, value);
        RejectReason = "";
        OnPropertyChanged(nameof(HasSelected));
    }

    /// <summary>
    /// Searching filters the existing Data locally and makes no new request.
    /// </summary>
    partial void OnSearchChanged(string value) => Fill();
}
