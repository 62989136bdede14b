/*
 * Builds one clickable table row for an invoice list in the purchase-return view: a flat Button
 * whose content is a five-column Grid of TextBlocks. Every text and the click command come from
 * bindings, so the row shows nothing until it sits under a DataContext that has the bound
 * properties. A click runs the enclosing UserControl's PickCommand, with that same DataContext as
 * the parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MelroLix.Desktop.Views
{
    public partial class PurchaseReturnView : UserControl
    {
        /// <summary>A received invoice in the picker (PurchaseRowVm); a click picks it as the return's source.</summary>
        private Control BuildInvoiceRow(ViewModels.PurchaseRowVm _)
        {
            // Zero padding, square corners and the fully transparent (alpha 0) background remove
            // the default button look. The 1-pixel top border is then the only visible edge,
            // drawing a divider between stacked rows.
            var row = new Button
            {
                Padding = new Thickness(0, 0, 0, 0),
                Background = new ImmutableSolidColorBrush(new Color(0, 255, 255, 255)),
                BorderThickness = new Thickness(0, 1, 0, 0),
                CornerRadius = new CornerRadius(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                FontWeight = FontWeight.Normal
            };
            // If the Line2 resource is missing or is not a brush, the as-cast gives null and no
            // divider is drawn.
            row.BorderBrush = this.FindResource("Line2") as IBrush;
            // The row's DataContext is the return item, so the command is taken from the
            // DataContext of the nearest enclosing UserControl, where the pick command lives.
            row.Bind(Button.CommandProperty, new Binding("DataContext.PickCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // A path-less binding yields the row's own DataContext, so the clicked invoice itself
            // becomes the command parameter.
            row.Bind(Button.CommandParameterProperty, new Binding());

            // Star widths split the row in the proportion 1.1 : 2 : 1 : 1.3 : 1.2, which totals
            // 6.6 parts. At 660 pixels wide, the columns come out as 110, 200, 100, 130 and 120.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1.1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(2, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.3, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.2, GridUnitType.Star))
                },
                MinHeight = 50
            };
            // The tr class lets style selectors target these row grids.
            grid.Classes.Add("tr");
            row.Content = grid;

            // With no Grid.SetColumn call, this panel stays in column 0 and stacks the number
            // above the date.
            var header = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 4, 12, 4)
            };
            grid.Children.Add(header);

            // Left-to-right flow keeps this text in its own order whatever flow direction the view
            // inherits. Right alignment still places it at the column's right edge.
            var number = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                Margin = new Thickness(0, 0, 0, 0),
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            number.Bind(TextBlock.TextProperty, new Binding("NoText"));
            header.Children.Add(number);

            var date = new TextBlock
            {
                Margin = new Thickness(0, 0, 0, 0),
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            date.Bind(TextBlock.TextProperty, new Binding("DateText"));
            date.Classes.Add("small");
            header.Children.Add(date);

            var supplier = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(supplier, 1);
            // The dotted path reads SupplierName from a nested Row object of the DataContext, not
            // from the DataContext itself.
            supplier.Bind(TextBlock.TextProperty, new Binding("Row.SupplierName"));
            grid.Children.Add(supplier);

            var invoice = new TextBlock
            {
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center,
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(invoice, 2);
            invoice.Bind(TextBlock.TextProperty, new Binding("RefText"));
            grid.Children.Add(invoice);

            // Ellipsis trimming keeps a long SubText inside its 1.3-part column instead of letting
            // it run into the total.
            var items = new TextBlock
            {
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(items, 3);
            items.Bind(TextBlock.TextProperty, new Binding("SubText"));
            grid.Children.Add(items);

            var total = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(total, 4);
            total.Bind(TextBlock.TextProperty, new Binding("TotalText"));
            grid.Children.Add(total);

            // The Button is returned rather than the grid, so the caller gets the clickable
            // element with its command bindings attached.
            return row;
        }
    }
}
