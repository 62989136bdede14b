/*
 * Builds, in code, the items panel and item template that show serial numbers as removable chips.
 * Chips flow in a wrap panel. Each chip pairs the item's text with a remove button. The button
 * calls RemoveSerialCommand on the view model of the nearest ItemsControl ancestor and passes the
 * item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PurchaseInvoiceView : UserControl
{
    /// <summary>
    /// Looks up a theme brush by key and yields null when the key does not resolve to a brush.
    /// </summary>
    private IBrush? Res(string key) => this.FindResource(key) as IBrush;

    /// <summary>
    /// A wrap panel lets chips flow onto new rows instead of widening the list.
    /// </summary>
    private ITemplate<Panel?> SerialChipsPanel() =>
        new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>
    /// The item and name-scope arguments are ignored; each chip reaches its item through its
    /// inherited DataContext.
    /// </summary>
    private IDataTemplate SerialChipTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildSerialChip());

    private Control BuildSerialChip()
    {
        // The path-less Binding binds Text to the DataContext itself, so the chip shows the item.
        var text = new TextBlock
        {
            FontSize = 11.5,
            Foreground = Res("Primary"),
            FlowDirection = FlowDirection.LeftToRight,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding()
        };

        var icon = new Icon { Kind = "x", Width = 9, Height = 9 };
        icon.SetValue(Icon.ForegroundProperty, Res("Muted"));

        // The chip's DataContext is the item, so the command binding climbs to the ItemsControl's
        // view model. The empty parameter binding passes the item to remove.
        var remove = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(2),
            Content = icon,
            [!Button.CommandProperty] = new Binding("DataContext.RemoveSerialCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            },
            [!Button.CommandParameterProperty] = new Binding()
        };
        ToolTip.SetTip(remove, "حذف الرقم");

        return new Border
        {
            Background = Res("Blue50"),
            BorderBrush = Res("Blue100"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(7, 2, 3, 2),
            Margin = new Thickness(0, 3, 5, 0),
            Child = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                Spacing = 3,
                Children = { text, remove }
            }
        };
    }
}
