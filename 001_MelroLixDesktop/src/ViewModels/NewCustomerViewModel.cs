using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class NewCustomerViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;

    [ObservableProperty] private string fullName = "";
    [ObservableProperty] private string nationalId = "";
    [ObservableProperty] private string phone = "";
    [ObservableProperty] private string address = "";
    [ObservableProperty] private LookupDto? employer;
    [ObservableProperty] private LookupDto? area;
    [ObservableProperty] private PostalAccountDto? postalAccount;
    [ObservableProperty] private string deductionAccount = "";

    public ObservableCollection<LookupDto> Employers { get; } = new();
    public ObservableCollection<LookupDto> Areas { get; } = new();
    public ObservableCollection<PostalAccountDto> PostalAccounts { get; } = new();

    /// <summary>True when the clerk can not approve customer files, so the new
    /// file will wait for approval.</summary>
    public bool NeedsApproval => !shell.Api.Can("customers.approve");

    public NewCustomerViewModel(ShellViewModel shell)
    {
        this.shell = shell;
        // Runs without being awaited, so the pickers start empty and fill once the setup bundle
        // arrives.
        _ = RunAsync(async () =>
        {
            var s = await shell.Api.GetAsync<SetupBundle>("api/setup");
            foreach (var l in s.Lookups.Where(l => l.Kind == "employer")) Employers.Add(l);
            foreach (var l in s.Lookups.Where(l => l.Kind == "area")) Areas.Add(l);
            foreach (var p in s.PostalAccounts) PostalAccounts.Add(p);
        });
    }

    [RelayCommand] private void Back() => shell.Back();

    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        // A name of only spaces is rejected here before any request is sent.
        if (string.IsNullOrWhiteSpace(FullName))
        {
            Error = "اكتب اسم العميل الكامل.";
            return;
        }
        // The national ID is optional. If one is given, it must be exactly 18 digits after
        // trimming. char.IsDigit also accepts other Unicode decimal digits, such as Arabic-Indic
        // ones.
        var nid = NationalId.Trim();
        if (nid.Length > 0 && (nid.Length != 18 || !nid.All(char.IsDigit)))
        {
            Error = "رقم التعريف الوطني من 18 رقماً.";
            return;
        }
        var created = await shell.Api.PostAsync<CustomerFile>("api/customers", new CreateCustomerRequest
        {
            FullName = FullName.Trim(),
            NationalId = NullIfEmpty(NationalId),
            Phone = NullIfEmpty(Phone),
            Address = NullIfEmpty(Address),
            EmployerId = Employer?.Id,
            AreaId = Area?.Id,
            PostalAccountId = PostalAccount?.Id,
            DeductionAccountNumber = NullIfEmpty(DeductionAccount),
            // The shop comes from the signed-in user, not from the form.
            ShopId = shell.Api.User?.ShopId,
        });
        // The card is a stranger until its documents exist: go straight to the
        // "توثيق الملف" tab so the next step is the obvious one.
        shell.Back();
        // The list under this form shows the new customer when the user comes back to it.
        if (shell.Page is CustomersViewModel list) await list.LoadCommand.ExecuteAsync(null);
        shell.OpenCustomer(created.Id, "docs");
    });

    /// <summary>
    /// Whitespace-only input is sent as null; anything else is sent trimmed.
    /// </summary>
    private static string? NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
