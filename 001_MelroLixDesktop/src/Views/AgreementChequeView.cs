/*
 * Builds in code one row of a cheque-distribution table: a bordered seven-column grid whose cells
 * bind by property name to the row's data item. The builder only wires bindings, so the item given
 * as DataContext supplies every value and most colours. The tick box also reads Saving from the
 * enclosing UserControl's DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
namespace MelroLix.Desktop.Views;

public partial class AgreementChequeView : UserControl
{
    /// <summary>
    /// Returns the outer Border, which has no DataContext yet; every relative binding below
    /// resolves only once the caller assigns one.
    /// </summary>
    private static Control BuildChequeRow()
    {
        // A top-only border draws a separator line between stacked rows.
        var row = new Border
        {
            BorderThickness = new Thickness(0, 1, 0, 0)
        };
        row.Bind(Border.BackgroundProperty, new Binding("RowBg"));
        // Binding to the resource observable, rather than reading "Line2" once, lets the brush
        // follow later changes to that resource.
        row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("Line2"));

        var grid = new Grid();
        row.Child = grid;
        grid.Classes.Add("tr");
        // Column 0 is a fixed 44 units for the tick box, and the six star columns share the rest
        // in proportion. The stars total 7.8, so column 1 gets 1.6/7.8, about 20.5%.
        grid.ColumnDefinitions = new ColumnDefinitions("44,1.6*,0.75*,1.55*,1.1*,1.2*,1.6*");
        grid.MinHeight = 56;
        grid.Margin = new Thickness(0, 6, 0, 6);

        var include = new CheckBox();
        // No column is set, so this box defaults to column 0.
        grid.Children.Add(include);
        // IsChecked binds two-way by default in Avalonia, so ticking writes back to the item's
        // Included.
        include.Bind(ToggleButton.IsCheckedProperty, new Binding("Included"));
        include.HorizontalAlignment = HorizontalAlignment.Center;
        include.VerticalAlignment = VerticalAlignment.Center;
        include.Margin = new Thickness(10, 0, 0, 0);
        // The row's DataContext is the item, so this walks up to the enclosing UserControl to read
        // the screen's Saving flag; the "!" inverts it, locking the tick box while busy.
        include.Bind(InputElement.IsEnabledProperty, new Binding("!DataContext.Saving")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        ToolTip.SetTip(include, "أزل العلامة لإخراج العميل من التوزيع");

        // Stacks the customer name above the account number in column 1.
        var customerPanel = new StackPanel();
        grid.Children.Add(customerPanel);
        Grid.SetColumn(customerPanel, 1);
        customerPanel.VerticalAlignment = VerticalAlignment.Center;
        customerPanel.Margin = new Thickness(12, 0, 12, 0);

        var customerName = new TextBlock();
        customerPanel.Children.Add(customerName);
        customerName.Bind(TextBlock.TextProperty, new Binding("Line.CustomerName"));
        customerName.FontWeight = FontWeight.Bold;
        customerName.Margin = new Thickness(0, 0, 0, 0);
        customerName.TextTrimming = TextTrimming.CharacterEllipsis;

        var customerPhone = new TextBlock();
        customerPanel.Children.Add(customerPhone);
        customerPhone.Bind(TextBlock.TextProperty, new Binding("Line.AccountNo"));
        customerPhone.Classes.Add("small");
        customerPhone.Margin = new Thickness(0, 1, 0, 0);
        customerPhone.HorizontalAlignment = HorizontalAlignment.Left;

        var customerArea = new TextBlock();
        grid.Children.Add(customerArea);
        Grid.SetColumn(customerArea, 2);
        customerArea.Bind(TextBlock.TextProperty, new Binding("Line.InvoiceNo"));
        customerArea.TextTrimming = TextTrimming.CharacterEllipsis;

        var chequeNumbers = new TextBlock();
        grid.Children.Add(chequeNumbers);
        Grid.SetColumn(chequeNumbers, 3);
        chequeNumbers.Bind(TextBlock.TextProperty, new Binding("Months"));
        // Wrapping lets long Months text take extra lines, growing the row past its 56-unit
        // minimum.
        chequeNumbers.TextWrapping = TextWrapping.Wrap;

        var amount = new TextBlock();
        grid.Children.Add(amount);
        Grid.SetColumn(amount, 4);
        amount.Bind(TextBlock.TextProperty, new Binding("Expected"));

        var balance = new TextBlock();
        grid.Children.Add(balance);
        Grid.SetColumn(balance, 5);
        balance.Bind(TextBlock.TextProperty, new Binding("Allocated"));
        balance.FontWeight = FontWeight.Bold;
        // The foreground also comes from the item, so each row sets its own Allocated colour.
        balance.Bind(TextBlock.ForegroundProperty, new Binding("AllocatedFg"));

        var status = new TextBlock();
        grid.Children.Add(status);
        Grid.SetColumn(status, 6);
        // Note text and its colour both come from the item.
        status.Bind(TextBlock.TextProperty, new Binding("Note"));
        status.Bind(TextBlock.ForegroundProperty, new Binding("NoteFg"));
        status.FontSize = 12;
        status.TextWrapping = TextWrapping.Wrap;

        return row;
    }
}
