/*
 * Builds Avalonia controls in code rather than markup, each method returning a fresh control whose
 * bindings resolve against whatever DataContext it is given. A key/value row binds Key and Value,
 * a pill binds its whole data item, and a timeline step binds Done, Ring, Fill, Label, Weight and
 * Meta. Only Pill is an instance method, because it looks up brushes through this view's
 * resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class RequestsView : UserControl
{
    // ---- helpers ---------------------------------------------------
    private static Grid Kv()
    {
        // "100,*" gives the key a fixed 100-pixel column and lets the value take the rest of the
        // width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("100,*"),
            Margin = new Thickness(0, 3, 0, 3),
        };

        var keyBlock = new TextBlock();
        keyBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding("Key"));
        keyBlock.Classes.Add("muted");

        var valueBlock = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontWeight = FontWeight.SemiBold,
        };
        // The key block stays in column 0 by default, so only the value needs a column set.
        Grid.SetColumn(valueBlock, 1);
        valueBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding("Value"));

        grid.Children.Add(keyBlock);
        grid.Children.Add(valueBlock);
        return grid;
    }

    private static WrapPanel PillPanel() => new();

    /// <summary>
    /// Both brushes come from FindResource on this view; if a key is not found, the cast yields a
    /// null brush.
    /// </summary>
    private Border Pill()
    {
        var text = new TextBlock
        {
            FontSize = 12,
            Foreground = (IBrush?)this.FindResource("Primary"),
            FontWeight = FontWeight.SemiBold,
        };
        // A Binding with no path binds to the DataContext itself rather than to one of its
        // properties.
        text.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding());

        return new Border
        {
            Background = (IBrush?)this.FindResource("Blue50"),
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(9, 5, 9, 5),
            Margin = new Thickness(0, 0, 6, 6),
            Child = text,
        };
    }

    // ---- step timeline --------------------------------------------
    private static Grid CompactStep()
    {
        var grid = new Grid
        {
            Margin = new Thickness(0, 4, 0, 4),
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
        };

        var check = new Icon
        {
            Kind = "check",
            Width = 11,
            Height = 11,
            Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(0xFFFFFFFF),
            StrokeWidth = 3,
        };
        // The checkmark is shown only while Done is true.
        check.Bind(Visual.IsVisibleProperty, new Avalonia.Data.Binding("Done"));

        // A corner radius of 10 on a 20 by 20 border makes it a full circle.
        var circle = new Border
        {
            Width = 20,
            Height = 20,
            CornerRadius = new CornerRadius(10),
            BorderThickness = new Thickness(2.5),
            Child = check,
        };
        // Ring and fill brushes come from the item, so the data decides how each step's state is
        // colored.
        circle.Bind(Border.BorderBrushProperty, new Avalonia.Data.Binding("Ring"));
        circle.Bind(Border.BackgroundProperty, new Avalonia.Data.Binding("Fill"));

        var tagBlock = new TextBlock
        {
            Margin = new Thickness(10, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        tagBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding("Label"));
        tagBlock.Bind(TextBlock.FontWeightProperty, new Avalonia.Data.Binding("Weight"));

        var dayBlock = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
        };
        dayBlock.Bind(TextBlock.TextProperty, new Avalonia.Data.Binding("Meta"));
        dayBlock.Classes.Add("small");

        // Circle and meta size to their content, and the label stretches between them.
        Grid.SetColumn(circle, 0);
        Grid.SetColumn(tagBlock, 1);
        Grid.SetColumn(dayBlock, 2);
        grid.Children.Add(circle);
        grid.Children.Add(tagBlock);
        grid.Children.Add(dayBlock);
        return grid;
    }
}
