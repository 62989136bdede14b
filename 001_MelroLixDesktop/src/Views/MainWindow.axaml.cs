/*
 * When the window opens with the main view model as its DataContext, it starts a recurring update
 * check and then, after a short pause, either shows what's new or checks for updates once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Threading;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class MainWindow : Window
{
    private readonly DispatcherTimer updateTimer = new()
    {
        Interval = TimeSpan.FromHours(3),
    };

    public MainWindow()
    {
        InitializeComponent();

        Opened += async (_, _) =>
        {
            // Without that view model, the timer is never started and no check or what's-new
            // display runs.
            if (DataContext is not MainWindowViewModel vm)
            {
                return;
            }

            updateTimer.Tick += async (_, _) => await vm.CheckForUpdatesAsync();
            updateTimer.Start();

            await Task.Delay(TimeSpan.FromSeconds(3));
            // A launch with "--updated" replaces the startup check; the three-hourly timer checks
            // still run.
            if (Environment.GetCommandLineArgs().Contains("--updated"))
            {
                await vm.ShowWhatsNewAsync();
            }
            else
            {
                await vm.CheckForUpdatesAsync();
            }
        };
    }
}
