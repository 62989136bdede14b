/*
 * Avalonia user control with no logic of its own beyond building its markup-defined content.
 */
namespace MelroLix.Desktop.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

public partial class AdvancesView : UserControl
{
    /// <summary>
    /// InitializeComponent must run in the constructor so the XAML-defined children exist before
    /// use.
    /// </summary>
    public AdvancesView() => InitializeComponent();
}
