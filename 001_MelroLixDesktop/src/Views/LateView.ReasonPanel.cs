/*
 * Adds to LateView a shared items-panel template that lays items out in a single row.
 */
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Views;

public partial class LateView : UserControl
{
    /// <summary>
    /// Each build yields a fresh UniformGrid; with Rows fixed at one, every item gets an
    /// equal-width column.
    /// </summary>
    private static readonly FuncTemplate<Panel> SingleRowItemsPanel =
        new FuncTemplate<Panel>(() => new UniformGrid { Rows = 1 });
}
