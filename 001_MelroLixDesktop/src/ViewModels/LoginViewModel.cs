/*
 * Backs the sign-in screen: the constructor seeds the user name and server address from saved
 * settings and starts loading companies without waiting for it. Loading pings the server and, only
 * when it answers, rebuilds the company cards and selects one. Choosing a card keeps the
 * IsSelected flags in step. Changing the server reloads the list. A successful login stores the
 * choices in settings and then hands control back to the main window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

public partial class LoginViewModel : ViewModelBase
{
    private readonly MainWindowViewModel main;
    [ObservableProperty] private string username;
    [ObservableProperty] private string serverUrl;
    [ObservableProperty] private bool connected;
    [ObservableProperty] private bool showServer;

    public LoginViewModel(MainWindowViewModel main)
    {
        this.main = main;
        username = main.Settings.LastUsername ?? "";
        serverUrl = main.Settings.ServerUrl;
        // The result is discarded, so the constructor returns before any companies arrive.
        _ = LoadCompaniesAsync();
    }

    public ObservableCollection<CompanyChoice> Companies { get; } = new();
    [ObservableProperty] private CompanyChoice? selectedCompany;
    [ObservableProperty] private string password = "";
    [ObservableProperty] private bool remember = true;

    public string ServerHost => Uri.TryCreate(ServerUrl, UriKind.Absolute, out var u) ? u.Authority : ServerUrl;

    partial void OnSelectedCompanyChanged(CompanyChoice? value)
    {
        // Only the card equal to value ends up true, and a null value clears every card.
        foreach (var c in Companies)
            c.IsSelected = c == value;
    }

    private async Task LoadCompaniesAsync()
    {
        Connected = await main.Api.PingAsync();
        // When the ping fails, Companies keeps whatever it held before.
        if (!Connected) return;
        try
        {
            var list = await main.Api.GetAsync<List<CompanyDto>>("api/auth/companies");
            Companies.Clear();
            foreach (var c in list)
                Companies.Add(new CompanyChoice(c, Companies.Count == 0 ? "building-2" : "refrigerator"));
            // This falls back to the first company when the saved id is null or not found, and
            // gives null when the list is empty.
            SelectedCompany = Companies.FirstOrDefault(c => c.Company.Id == main.Settings.LastCompanyId)
                              ?? Companies.FirstOrDefault();
        }
        catch { }
    }

    [RelayCommand]
    private void SelectCompany(CompanyChoice c) => SelectedCompany = c;

    [RelayCommand]
    private async Task ApplyServerAsync()
    {
        main.UseServer(ServerUrl.Trim());
        // ServerHost is computed and raises no notification of its own, so it is raised here after
        // the server changes.
        OnPropertyChanged(nameof(ServerHost));
        ShowServer = false;
        await LoadCompaniesAsync();
    }

    [RelayCommand]
    private Task LoginAsync() => RunAsync(async () =>
    {
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
        {
            Error = "أدخل اسم المستخدم وكلمة المرور."; return;
        }
        await main.Api.LoginAsync(Username.Trim(), Password, SelectedCompany?.Company.Id);
        // With Remember off, any previously stored user name is cleared to null.
        main.Settings.LastUsername = Remember ? Username.Trim() : null;
        main.Settings.LastCompanyId = SelectedCompany?.Company.Id;
        main.Settings.Save();
        main.SignedIn();
    });
}

public partial class CompanyChoice : ObservableObject
{
    public CompanyChoice(CompanyDto company, string icon)
    {
        Company = company;
        Icon = icon;
    }

    public CompanyDto Company { get; }
    public string Icon { get; }
    public string Subtitle => Company.Code == "001" ? "الإدارة العامة · الوادي" : "الكهرومنزلية";
    [ObservableProperty] private bool isSelected;
}
