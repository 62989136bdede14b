using System.Linq;
using System.Threading.Tasks;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.Views;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

/// <summary>
/// Top-level shell: switches between the login screen and the app once a token is
/// held, and owns the server address so it survives sign-out.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    public ApiClient Api { get; private set; }

    public AppSettings Settings { get; } = AppSettings.Load();

    [ObservableProperty]
    private ViewModelBase? content;

    public MainWindowViewModel()
    {
        Api = new ApiClient(Settings.ServerUrl);
        // This sets the field directly. Nothing can be bound yet inside the constructor.
        content = new LoginViewModel(this);
    }

    public void UseServer(string url)
    {
        Settings.ServerUrl = url;
        Settings.Save();
        // The address is saved before the client is replaced. The next launch starts from the new
        // server.
        Api = new ApiClient(url);
    }

    public void SignedIn()
    {
        // One handler per client, however many times the user signs in on it.
        Api.SessionExpired -= OnSessionExpired;
        Api.SessionExpired += OnSessionExpired;
        Content = new ShellViewModel(this);
    }

    // Posted to the UI thread, so Content changes there whatever thread raises the event. Only a
    // shell is left (a late refusal must not reset the sign-in screen), and its agent stops.
    private void OnSessionExpired() => Dispatcher.UIThread.Post(() =>
    {
        if (Content is not ShellViewModel shell) return;
        shell.Recorder?.Dispose();
        Content = new LoginViewModel(this) { Error = "انتهت الجلسة. سجّل الدخول من جديد." };
    });

    public async Task SignOutAsync()
    {
        // The screen switches only after the server logout has finished.
        await Api.LogoutAsync();
        Content = new LoginViewModel(this);
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasUpdate), nameof(UpdateLabel))]
    private UpdateManifest? availableUpdate;

    public bool HasUpdate => AvailableUpdate is not null;
    public string UpdateLabel => AvailableUpdate is null
        ? ""
        : "تحديث متاح · " + AvailableUpdate.Version;

    public string VersionText => "الإصدار " + Updater.CurrentText;

    // Never nag the same version twice — a dismissed dialog stays dismissed.
    private string? announced;

    public async Task CheckForUpdatesAsync()
    {
        var m = await Updater.CheckAsync(Settings.ServerUrl);
        // Stored even when null, so the banner clears when no update is offered.
        AvailableUpdate = m;
        // Announced versions are remembered only in memory, for this run.
        if (m is not null && announced != m.Version)
        {
            announced = m.Version;
            ShowUpdate();
        }
    }

    [RelayCommand]
    private void ShowUpdate()
    {
        if (AvailableUpdate is { } m)
            OpenDialog(new UpdateViewModel(Settings.ServerUrl, m));
    }

    /// <summary>After an update, say what changed.</summary>
    public async Task ShowWhatsNewAsync()
    {
        var m = await Updater.FetchAsync(Settings.ServerUrl);
        // With no manifest there is nothing to show.
        if (m is null) return;
        // Only when the server's log knows this version — otherwise the
        // dialog would interrupt with nothing to say.
        if (m.Releases.Any(r => r.Version == Updater.CurrentText))
            OpenDialog(new UpdateViewModel(Settings.ServerUrl, m, justUpdated: true));
    }

    // One window at a time, ever: the startup check, the "new" banner and a
    // pending tick can otherwise line up, and two gates enforcing an
    // obligation while neither ever closes is a deadlock. A request made
    // while one is open is dropped.
    private static bool dialogOpen;

    private static void OpenDialog(UpdateViewModel vm)
    {
        if (dialogOpen) return;
        // A visible main window is needed to own the dialog. Without one the request is dropped
        // and dialogOpen stays false, so a later request can still open it.
        if (Application.Current?.ApplicationLifetime
            is not IClassicDesktopStyleApplicationLifetime { MainWindow: { IsVisible: true } owner })
            return;
        // Set before showing and cleared only on Closed.
        dialogOpen = true;
        var window = new UpdateWindow { DataContext = vm };
        window.Closed += (_, _) => dialogOpen = false;
        window.ShowDialog(owner);
    }
}
