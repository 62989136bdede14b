/*
 * Builds one clickable supplier row in code: a full-width button whose data context is a list
 * item, with the item's name, address and phone on the left and its balance on the right. Clicking
 * runs the enclosing UserControl's PickSupplierCommand with the row's item as parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

/// <summary>
/// Computerized stock-purchase invoice.
/// </summary>
public partial class PurchaseInvoiceView : UserControl
{

    private Button BuildSupplierRow()
    {
        // An alpha-zero background and a top-only border make rows look like a separated list
        // rather than buttons.
        var row = new Button
        {
            Padding = new Thickness(14, 9, 14, 9),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0, 1, 0, 0),
            CornerRadius = new CornerRadius(0),
            FontWeight = FontWeight.Normal,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        // If the resource is missing or is not a brush, the border keeps its default brush.
        if (this.TryFindResource("Line2", out var line))
            row.BorderBrush = line as IBrush;
        // The row's DataContext is the item, so the command is taken from the nearest ancestor
        // UserControl's DataContext.
        row.Bind(Button.CommandProperty, new Binding("DataContext.PickSupplierCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // An empty binding passes the item itself as the command parameter.
        row.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        row.Content = grid;

        var info = new StackPanel();
        grid.Children.Add(info);

        var name = new TextBlock { FontWeight = FontWeight.Bold };
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        info.Children.Add(name);

        var details = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        info.Children.Add(details);

        var address = new TextBlock();
        address.Classes.Add("small");
        address.Bind(TextBlock.TextProperty, new Binding("Address"));
        details.Children.Add(address);

        var phone = new TextBlock();
        phone.Classes.Add("small");
        phone.Bind(TextBlock.TextProperty, new Binding("Phone"));
        // Left-to-right keeps the phone digits in order inside a right-to-left layout.
        phone.FlowDirection = FlowDirection.LeftToRight;
        details.Children.Add(phone);

        var balance = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(balance, 1);
        // The leading left-to-right mark keeps number and unit in order, so 1234.5 shows as
        // "1,234.50 DA".
        balance.Bind(TextBlock.TextProperty, new Binding("Balance") { StringFormat = "\u200E{0:#,0.00} DA" });
        // The same Balance value also picks the text color through the converter.
        balance.Bind(TextBlock.ForegroundProperty, new Binding("Balance") { Converter = PConv.OwedFg });
        grid.Children.Add(balance);

        return row;
    }
}
