/*
 * Builds, in code, the pieces the shop setup view uses: a clickable row whose content and look are
 * all bound to a shop item's properties, a text that shows a bound value as minutes, and a
 * four-column panel. Every binding names a path on the control's data context, so each piece only
 * shows data once its DataContext supplies those members.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views;

public partial class ShopsSetupView : UserControl
{
    /// <summary>
    /// The whole row is a button, so a click anywhere runs the item's SelectCommand; the icon tile
    /// sits in the auto-width column and the name and status sit in the star column.
    /// </summary>
    private Control BuildShopRow()
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            FontWeight = FontWeight.Normal,
            Padding = new Thickness(10.0, 8.0, 10.0, 8.0),
            Margin = new Thickness(0.0, 0.0, 0.0, 4.0)
        };
        button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        // Background and border brush both follow IsSelected through converters, so a selected row
        // restyles without being rebuilt.
        button.Bind(TemplatedControl.BackgroundProperty, new Binding("IsSelected")
        {
            Converter = WConv.RowSelected
        });
        button.Bind(TemplatedControl.BorderBrushProperty, new Binding("IsSelected")
        {
            Converter = WConv.CardSelected
        });

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star))
            }
        };
        button.Content = grid;

        var border = new Border
        {
            Width = 34.0,
            Height = 34.0,
            CornerRadius = new CornerRadius(10.0, 10.0, 10.0, 10.0)
        };
        // When no Surface2 resource is found, the tile is left without a background rather than
        // failing.
        if (this.TryFindResource("Surface2", out object? surface))
            border.Background = surface as IBrush;
        grid.Children.Add(border);

        var icon = new Icon
        {
            Width = 17.0,
            Height = 17.0
        };
        icon.Bind(Icon.KindProperty, new Binding("Icon"));
        // As with Surface2, a missing Ink2 resource leaves the icon's foreground unset.
        if (this.TryFindResource("Ink2", out object? ink))
            icon.SetValue(Icon.ForegroundProperty, ink);
        border.Child = icon;

        var textPanel = new StackPanel
        {
            Margin = new Thickness(10.0, 0.0, 10.0, 0.0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Column 1 is the star column, so the name and status take whatever width the icon tile
        // leaves.
        Grid.SetColumn(textPanel, 1);
        grid.Children.Add(textPanel);

        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold
        };
        title.Bind(TextBlock.TextProperty, new Binding("Name"));
        textPanel.Children.Add(title);

        var statusPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5.0
        };
        textPanel.Children.Add(statusPanel);

        var dot = new Ellipse
        {
            Width = 7.0,
            Height = 7.0
        };
        dot.Bind(Shape.FillProperty, new Binding("StatusBrush"));
        statusPanel.Children.Add(dot);

        var status = new TextBlock();
        status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
        status.Classes.Add("small");
        statusPanel.Children.Add(status);

        // The button is the root; the grid and everything inside it hang off its Content.
        return button;
    }

    private Control BuildMinutesText()
    {
        var textBlock = new TextBlock();
        // The binding has no path, so the formatted value is the data context itself; a context of
        // 5 fills the {0} slot with 5.
        textBlock.Bind(TextBlock.TextProperty, new Binding
        {
            StringFormat = "{0} دقائق"
        });
        return textBlock;
    }

    private Panel BuildShopsPanel()
    {
        var panel = new UniformGrid();
        // Template priority ranks below a local value, so a Columns value set locally on this
        // panel later takes precedence over 4.
        panel.SetValue(UniformGrid.ColumnsProperty, 4, BindingPriority.Template);
        return panel;
    }
}
