using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop;

/// <summary>
/// Finds the view of a view model by name: MelroLix.Desktop.ViewModels.XViewModel is shown by
/// MelroLix.Desktop.Views.XView, and a panel type X by Views.XView. A type with no view shows its name.
/// </summary>
public class ViewLocator : IDataTemplate
{
    public Control? Build(object? data)
    {
        if (data is null) return null;
        var name = data.GetType().FullName!.Replace(".ViewModels.", ".Views.");
        name = name.EndsWith("ViewModel") ? name[..^"Model".Length] : name + "View";
        var type = typeof(ViewLocator).Assembly.GetType(name);
        if (type != null) return (Control)Activator.CreateInstance(type)!;
        return new TextBlock { Text = (data as PlaceholderViewModel)?.Title ?? name, Margin = new Avalonia.Thickness(24) };
    }

    public bool Match(object? data) => data is ViewModelBase || data?.GetType().Name.EndsWith("Panel") == true;
}
