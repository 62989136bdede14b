using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Desktop;
using MelroLix.Desktop.ViewModels;
using MelroLix.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(MelroLix.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelroLix.Tests;

public static class TestApp
{
    /// <summary>The program's own App, on Avalonia's headless platform.</summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    [ModuleInitializer]
    internal static void Init()
    {
        // The settings file goes to a temporary folder, and no recorder agent starts.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("melrolix-tests").FullName);
        Environment.SetEnvironmentVariable("MELROLIX_NO_AGENT", "1");
    }
}

/// <summary>A fresh stand-in server on a free loopback port, and the program signed in against it.</summary>
public sealed class Stand : IAsyncDisposable
{
    public WebApplication App { get; private init; } = null!;
    public string Url => App.BaseUrl();
    public Store Store => App.Store();
    public MainWindowViewModel Main { get; private set; } = null!;

    public static async Task<Stand> StartAsync()
    {
        var stand = new Stand { App = await ServerHost.StartAsync() };
        // The program reads its server from the settings file, as the start script writes it.
        var dir = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME")!, "MelroLix");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "settings.json"), $"{{ \"serverUrl\": \"{stand.Url}\" }}");
        stand.Main = new MainWindowViewModel();
        stand.Main.UseServer(stand.Url);
        return stand;
    }

    public LoginViewModel Login => (LoginViewModel)Main.Content!;

    /// <summary>Signs in through the sign-in screen's own command and returns the shell it opens.</summary>
    public async Task<ShellViewModel> SignInAsync(string user = "admin", string password = "admin123")
    {
        var login = Login;
        login.Username = user;
        login.Password = password;
        await login.LoginCommand.ExecuteAsync(null);
        return Main.Content as ShellViewModel
            ?? throw new Xunit.Sdk.XunitException("still on the sign-in screen: " + login.Error);
    }

    /// <summary>Waits for work a view model started without awaiting it.</summary>
    public static async Task Until(Func<bool> done, int ms = 5000)
    {
        var end = DateTime.UtcNow.AddMilliseconds(ms);
        while (!done())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met in time");
            await Task.Delay(20);
        }
    }

    /// <summary>Opens the page in a window headless (the real App finds its view) and reads the texts it shows.</summary>
    public static List<string?> Show(object page, out Window window)
    {
        window = new Window { Content = page, Width = 1500, Height = 1000 };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
    }

    /// <summary>The texts the page shows; the window is closed again.</summary>
    public static List<string?> Shown(object page)
    {
        var texts = Show(page, out var window);
        window.Close();
        return texts;
    }

    public async ValueTask DisposeAsync() => await App.DisposeAsync();
}
