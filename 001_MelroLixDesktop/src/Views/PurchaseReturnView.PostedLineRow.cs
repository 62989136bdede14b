/*
 * Builds, in code, the row for a posted return line: a four-column grid whose cells bind by name
 * to the row's DataContext, with serials shown as wrapping badges. The parameter is unused, so
 * values arrive only through bindings.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Contracts;

namespace MelroLix.Desktop.Views
{
    public partial class PurchaseReturnView : UserControl
    {
        /// <summary>A line of an approved or cancelled return: item, quantity, piece cost and the serials' chips.</summary>
        private static Control BuildPostedLineRow(PurchaseReturnLineDto _)
        {
            // Star widths share the row proportionally: item and serials 2.4 parts each, quantity
            // 0.7, cost 1.2.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("2.4*,0.7*,1.2*,2.4*"), MinHeight = 44 };
            grid.Classes.Add("tr");
            grid.Children.Add(new TextBlock { FontWeight = FontWeight.SemiBold, TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding("ItemName") });
            var qty = new TextBlock { VerticalAlignment = VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding("Quantity") };
            Grid.SetColumn(qty, 1);
            grid.Children.Add(qty);
            var cost = new TextBlock { VerticalAlignment = VerticalAlignment.Center,
                [!TextBlock.TextProperty] = new Binding("LandedCost") { StringFormat = "\u200E{0:#,0.00} DA" } };
            Grid.SetColumn(cost, 2);
            grid.Children.Add(cost);
            var serials = new ItemsControl
            {
                Margin = new Thickness(12, 6, 12, 6),
                ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
                ItemTemplate = new FuncDataTemplate<string>((_, _) => BuildSerialBadge()),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Serials"),
            };
            Grid.SetColumn(serials, 3);
            grid.Children.Add(serials);
            return grid;
        }

        private static Control BuildSerialBadge()
        {
            var border = new Border();
            // The background follows the "Blue50" resource found from the border's place in the
            // tree.
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("Blue50"));
            border.CornerRadius = new CornerRadius(5, 5, 5, 5);
            border.Padding = new Thickness(6, 1, 6, 1);
            border.Margin = new Thickness(0, 0, 4, 3);

            var text = new TextBlock();
            border.Child = text;
            // An empty-path Binding shows the DataContext itself, the serial string.
            text.Bind(TextBlock.TextProperty, new Binding());
            text.FontSize = 11;
            // Serials keep left-to-right order even inside a right-to-left layout.
            text.FlowDirection = FlowDirection.LeftToRight;
            text.Margin = new Thickness(0, 0, 0, 0);

            return border;
        }
    }
}
