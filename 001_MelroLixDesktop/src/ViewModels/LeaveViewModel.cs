/*
 * Shows staff requests fetched from the API, filtered by status and type, and lets users with the
 * approve permission approve or reject pending ones. Changing Filter or Type reloads the list, and
 * each load rebuilds Items as RequestRow wrappers that hold a reference back to this view model. A
 * decision posts to the API, sets a toast message, then reloads.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

/* ============================================================
 * شاشة الإجازات والطلبات. سجلّ الطلبات بحالاتها وموافقة/رفض
 * (تُخصم الإجازة المعتمدة من الرصيد).
 * ============================================================ */
namespace MelroLix.Desktop.ViewModels;

public partial class LeaveViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    public LeaveViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // The first load starts without being awaited, so Items can still be empty when the view
        // first binds.
        LoadAsync();
    }

    public bool CanApprove => shell.Api.Can("requests.approve");

    [ObservableProperty] private RequestsPage? data;
    [ObservableProperty] private string filter = "Pending";
    [ObservableProperty] private string type = ""; // "" = كل الأنواع
    [ObservableProperty] private string? toast;
    public ObservableCollection<RequestRow> Items { get; } = new();

    public bool IsEmpty => !IsBusy && Items.Count == 0;

    /// <summary>
    /// The generated setters call these only when the value actually changes, so picking the same
    /// filter again does not reload.
    /// </summary>
    partial void OnFilterChanged(string value) => LoadAsync();
    partial void OnTypeChanged(string value) => LoadAsync();

    [RelayCommand] private void SetFilter(string f) => Filter = f;
    /// <summary>
    /// Picking the type that is already active clears it, so "exit" followed by "exit" gives "" and
    /// shows all types.
    /// </summary>
    [RelayCommand] private void SetType(string t) => Type = Type == t ? "" : t;

    [RelayCommand]
    private Task LoadAsync() => RunAsync(async () =>
    {
        // "All" becomes an empty status; for example, Filter "Pending" with Type "leave" gives
        // status=Pending&type=leave.
        var url = $"api/staff/requests?status={(Filter == "All" ? "" : Filter)}&type={Type}";
        Data = await shell.Api.GetAsync<RequestsPage>(url);
        Items.Clear();
        foreach (var d in Data!.Items) Items.Add(new RequestRow(d, this));
        // An empty property name notifies every property, so computed values such as IsEmpty and
        // CanApprove are read again.
        OnPropertyChanged(string.Empty);
    });

    public Task DecideAsync(RequestRow row, bool approve) => RunAsync(async () =>
    {
        await shell.Api.PostAsync<object>(
            $"api/approvals/request/{row.R.Id}/{(approve ? "approve" : "reject")}",
            new DecisionRequest());
        Toast = approve
            ? $"اعتُمد طلب {row.R.EmployeeName}"
              + (row.R.Type == "leave" ? $" وخُصمت {row.R.Days} أيام من رصيده" : "")
            : $"رُفض طلب {row.R.EmployeeName}";
        await LoadAsync();
    });
}

public partial class RequestRow : ObservableObject
{
    private readonly LeaveViewModel vm;
    public RequestRow(EmployeeRequestDto r, LeaveViewModel owner) { vm = owner; R = r; }
    public EmployeeRequestDto R { get; }

    public string Icon => R.Type switch
    {
        "leave" => "calendar-days",
        "manual_attendance" => "fingerprint",
        "exit" => "clock",
        _ => "phone"
    };

    /// <summary>
    /// A missing end date falls back to the start date, and null time or minutes are dropped before
    /// joining.
    /// </summary>
    public string When => R.Type == "leave"
        ? $"{Fmt.Date(R.Date)} ← {Fmt.Date(R.EndDate ?? R.Date)} · {R.Days} أيام"
        : string.Join(" · ",
            new[] { Fmt.Date(R.Date), R.Time, R.Minutes is { } m ? $"{m} دقيقة" : null }
                .Where(x => !string.IsNullOrEmpty(x)));

    public string Meta => string.Join(" · ",
        new[] { R.ShopName, R.Reason, R.Note }.Where(x => !string.IsNullOrEmpty(x)));

    public string Decided => R.DecidedBy is { } by
        ? $"قرّر: {by}"
        : $"أُرسل {R.CreatedAt.ToLocalTime():dd/MM HH:mm}";

    /// <summary>
    /// Decision buttons need both a pending request and the approve permission.
    /// </summary>
    public bool CanDecide => R.Status == "Pending" && vm.CanApprove;

    [RelayCommand] private Task Approve() => vm.DecideAsync(this, true);
    [RelayCommand] private Task Reject() => vm.DecideAsync(this, false);
}
