/*
 * Builds one clickable table row whose content comes entirely from bindings: a nine-column grid
 * holding a name and detail column, two formatted prices, four quantity figures, a status badge
 * and a list of warehouse chips. The grid sits inside a flat button. Clicking the button runs the
 * PickCommand of the enclosing UserControl's data context and passes the row's own data item.
 * Nothing is read from the item when the row is built; values appear once the button receives a
 * DataContext.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class StockView : UserControl
    {
        /// <summary>
        /// Builds one stock row for a StockItemDto, with Top being the warehouse quantity list. Each row builds its own control tree, so no control is
        /// shared between rows.
        /// </summary>
        private static Control BuildStockRow()
        {
            // CharacterEllipsis cuts long names inside the name column instead of wrapping them
            // past the fixed 48-pixel row height.
            var nameBlock = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Name"),
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            var detailBlock = new TextBlock
            {
                Margin = new Thickness(0)
            };
            detailBlock.Classes.Add("small");
            // The three runs render on one line, so Code "A12" and Category "Tools" show as "A12
            // ·  Tools"; the middle run is literal and unbound.
            detailBlock.Inlines!.Add(new Run
            {
                [!Run.TextProperty] = new Binding("Code") { Mode = BindingMode.OneWay }
            });
            detailBlock.Inlines.Add(new Run { Text = "  ·  " });
            detailBlock.Inlines.Add(new Run
            {
                [!Run.TextProperty] = new Binding("Category") { Mode = BindingMode.OneWay }
            });

            // No Grid.SetColumn call is made for this panel, so it stays in the default column 0,
            // the widest star column.
            var nameColumn = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0)
            };
            nameColumn.Children.Add(nameBlock);
            nameColumn.Children.Add(detailBlock);

            // The leading U+200E left-to-right mark keeps the number and its suffix in
            // left-to-right order. The "#,0.00" format groups thousands and forces two decimals,
            // so 1234.5 shows as "1,234.50 DA" under a culture with comma grouping and a point
            // decimal.
            var firstPrice = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("CashPrice") { StringFormat = "\u200E{0:#,0.00} DA" },
                FontWeight = FontWeight.Normal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            firstPrice.Classes.Add("num");
            Grid.SetColumn(firstPrice, 1);

            // This uses the same format and right alignment as the cash price, so the two price
            // columns line up.
            var secondPrice = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Price12") { StringFormat = "\u200E{0:#,0.00} DA" },
                FontWeight = FontWeight.Normal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            secondPrice.Classes.Add("num");
            Grid.SetColumn(secondPrice, 2);

            var availableQuantity = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Available"),
                FontWeight = FontWeight.Bold,
                FontSize = 14
            };
            availableQuantity.Classes.Add("num");
            Grid.SetColumn(availableQuantity, 3);

            var inTransitQuantity = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("InTransit")
            };
            inTransitQuantity.Classes.Add("num");
            // The foreground follows the "Due" resource through an observable. It takes effect
            // once the block is in a tree that defines that key, and it changes whenever the
            // resource does.
            inTransitQuantity.Bind(TextBlock.ForegroundProperty, inTransitQuantity.GetResourceObservable("Due"));
            Grid.SetColumn(inTransitQuantity, 4);

            // Unlike the in-transit column, this colour is fixed and does not follow resources.
            var reservedQuantity = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Held"),
                Foreground = new ImmutableSolidColorBrush(0xFF7C3AED)
            };
            reservedQuantity.Classes.Add("num");
            Grid.SetColumn(reservedQuantity, 5);

            var soldThisMonth = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("SoldMonth")
            };
            soldThisMonth.Classes.Add("num");
            Grid.SetColumn(soldThisMonth, 6);

            var statusBadge = new StatusBadge
            {
                [!StatusBadge.StatusProperty] = new Binding("Status"),
                [!StatusBadge.TextProperty] = new Binding("StatusText"),
                Margin = new Thickness(12, 0, 12, 0)
            };
            Grid.SetColumn(statusBadge, 7);

            // ClipToBounds stops chips that do not fit from drawing into neighbouring columns or
            // outside the row height.
            var warehouses = new ItemsControl
            {
                [!ItemsControl.ItemsSourceProperty] = new Binding("Top"),
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0),
                ClipToBounds = true,
                ItemsPanel = WarehouseChipsPanel,
                ItemTemplate = WarehouseChipTemplate
            };
            Grid.SetColumn(warehouses, 8);

            // The star widths total 9.8, and each column takes its share of the row width. At 980
            // pixels, the name column gets 240, each price 90, each quantity 70, the status 100
            // and the warehouses 180.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2.4*,0.9*,0.9*,0.7*,0.7*,0.7*,0.7*,1*,1.8*"),
                Height = 48
            };
            grid.Classes.Add("tr");
            grid.Children.Add(nameColumn);
            grid.Children.Add(firstPrice);
            grid.Children.Add(secondPrice);
            grid.Children.Add(availableQuantity);
            grid.Children.Add(inTransitQuantity);
            grid.Children.Add(reservedQuantity);
            grid.Children.Add(soldThisMonth);
            grid.Children.Add(statusBadge);
            grid.Children.Add(warehouses);

            // The zero-alpha background keeps the whole row hit-testable while showing nothing,
            // and only a bottom border is drawn as a row separator. The command binding searches
            // upward for the nearest UserControl. The empty-path CommandParameter binding passes
            // the row's own data item.
            var button = new Button
            {
                Padding = new Thickness(0),
                Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                BorderThickness = new Thickness(0, 0, 0, 1),
                CornerRadius = new CornerRadius(0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                FontWeight = FontWeight.Normal,
                [!Button.CommandProperty] = new Binding("DataContext.PickCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                },
                [!Button.CommandParameterProperty] = new Binding(),
                Content = grid
            };
            // The border colour tracks the "Line2" resource in the same way as the in-transit
            // foreground.
            button.Bind(Button.BorderBrushProperty, button.GetResourceObservable("Line2"));

            return button;
        }
    }
}
