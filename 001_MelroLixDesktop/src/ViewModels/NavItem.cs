/*
 * Holds the entries and titled groups of a navigation menu. Each entry keeps a fixed key, icon and
 * title, plus an active flag and an optional count badge that can be updated.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MelroLix.Desktop.ViewModels;

public partial class NavItem : ObservableObject
{
    public NavItem(string key, string icon, string title, string? count = null, bool alert = false)
    {
        Key = key;
        IconKind = icon;
        Title = title;
        Count = count;
        Alert = alert;
    }
    public string Key { get; }
    public string IconKind { get; }      // اسم أيقونة Lucide
    public string Title { get; }
    /// <summary>
    /// The setter raises no change notification, so NotifyCount must be called after assigning
    /// Count for the UI to refresh both Count and HasCount.
    /// </summary>
    public string? Count { get; set; }
    public bool HasCount => Count != null;
    public void NotifyCount() { OnPropertyChanged(nameof(Count)); OnPropertyChanged(nameof(HasCount)); }
    public bool Alert { get; }
    [ObservableProperty] private bool isActive;
}
public class NavGroup
{
    public NavGroup(string title, IEnumerable<NavItem> items)
    {
        Title = title;
        // The sequence is copied into a list, so later changes to the source do not affect the
        // group.
        Items = items.ToList();
    }
    public string Title { get; }
    public List<NavItem> Items { get; }
}
