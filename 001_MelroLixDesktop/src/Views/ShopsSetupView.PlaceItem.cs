/*
 * Builds, in code, one place-list entry: a stretched button whose grid holds a tinted icon box and
 * a name-and-status stack. Data-driven values go through CreateBinding, a binding to one property
 * of the entry's data context (a PlaceRow), while icon brushes come from theme resources.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class ShopsSetupView : UserControl
{
    private static Control BuildPlaceItem()
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            FontWeight = FontWeight.Normal,
            Padding = new Thickness(10, 8, 10, 8),
            Margin = new Thickness(0, 0, 0, 4)
        };
        button.Bind(Button.CommandProperty, CreateBinding("SelectCommand"));
        // Background and border brush read the same property through two different converters, so
        // one value drives both the row fill and the outline.
        button.Bind(Button.BackgroundProperty, CreateBinding("IsSelected", WConv.RowSelected));
        button.Bind(Button.BorderBrushProperty, CreateBinding("IsSelected", WConv.CardSelected));

        // With "Auto,*" the 34-pixel icon box keeps only its own width and the details column
        // takes the rest of the stretched button.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*")
        };
        button.Content = grid;

        var iconBox = new Border
        {
            Width = 34,
            Height = 34,
            CornerRadius = new CornerRadius(10)
        };
        // A resource observable follows the resource's value, so the tint is not fixed when the
        // entry is built.
        iconBox.Bind(Border.BackgroundProperty, iconBox.GetResourceObservable("Blue100"));
        grid.Children.Add(iconBox);

        var icon = new Icon
        {
            Width = 17,
            Height = 17
        };
        icon.Bind(Icon.KindProperty, CreateBinding("Icon"));
        icon.Bind(Icon.ForegroundProperty, icon.GetResourceObservable("Primary"));
        iconBox.Child = icon;

        var details = new StackPanel
        {
            Margin = new Thickness(10, 0, 10, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Without column 1 the details would share column 0 and overlap the icon box.
        Grid.SetColumn(details, 1);
        grid.Children.Add(details);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.Bold
        };
        nameText.Bind(TextBlock.TextProperty, CreateBinding("Name"));
        details.Children.Add(nameText);

        var statusRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5
        };
        details.Children.Add(statusRow);

        var statusDot = new Ellipse
        {
            Width = 7,
            Height = 7
        };
        statusDot.Bind(Shape.FillProperty, CreateBinding("Dot"));
        statusRow.Children.Add(statusDot);

        var statusText = new TextBlock();
        statusText.Bind(TextBlock.TextProperty, CreateBinding("Meta"));
        statusText.Classes.Add("small");
        statusRow.Children.Add(statusText);

        return button;
    }

    private static Binding CreateBinding(string path, IValueConverter? converter = null) =>
        // With no converter the raw property value reaches the target.
        new Binding(path) { Converter = converter };
}
