/*
 * Builds the view's header and items-panel templates in code, as static fields shared by every
 * instance; the header pairs a tinted icon with a bound name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class AgreementChequeView : UserControl
{
    // رأس البند: أيقونة المصرف بلون باهت ثم العنوان بخط عريض.
    private static readonly FuncTemplate<Control> ChequeHeaderTemplate = new(BuildChequeHeader);

    /// <summary>
    /// A virtualizing panel creates containers only for items in view, so long lists stay cheap.
    /// </summary>
    private static readonly FuncTemplate<Panel?> ChequeItemsPanel = new(() => new VirtualizingStackPanel());

    private static Control BuildChequeHeader()
    {
        var icon = new Icon { Kind = "landmark", Width = 15, Height = 15 };
        // Without a running application or a Muted resource, the icon keeps its default
        // foreground.
        if (Application.Current is { } app && app.TryFindResource("Muted", out var muted))
            icon.SetValue(Icon.ForegroundProperty, muted);

        var title = new TextBlock { FontWeight = FontWeight.SemiBold };
        // The agreement's name, resolved at runtime against each entry's data context.
        title.Bind(TextBlock.TextProperty, new Binding("Name"));

        // The icon is added first and the title second, 8 units apart.
        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        panel.Children.Add(icon);
        panel.Children.Add(title);
        return panel;
    }
}
