using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Views;

namespace MelroLix.Desktop;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
        // "Any" is true when one of its bound values is.
        Resources["Any"] = BoolConverters.Or;
    }

    public override void OnFrameworkInitializationCompleted()
    {
        // The view model goes in before the window opens: MainWindow's Opened handler reads it.
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            desktop.MainWindow = new MainWindow { DataContext = new MainWindowViewModel() };
        base.OnFrameworkInitializationCompleted();
    }
}
