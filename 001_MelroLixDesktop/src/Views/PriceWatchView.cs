/*
 * Builds one clickable table row for a price-watch list in code rather than XAML: a flat Button
 * whose content is a seven-column Grid with proportional (star) widths. Each cell's text, colors
 * and status badge are bound by property name to the row's data context. BuildWatchRow creates the
 * controls from left to right and places each one with Grid.SetColumn. FindBrush supplies fixed
 * theme brushes for borders, the initials badge and muted text. A bound name that the data context
 * lacks makes that binding fail, and the property keeps its default value.
 */
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Controls;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using System;
using Avalonia;
using Avalonia.Markup.Xaml.MarkupExtensions;
namespace MelroLix.Desktop.Views
{
    public partial class PriceWatchView : UserControl
    {
        private partial class WatchRowBuilder
        {
            /// <summary>
            /// Each call returns a new control tree. None of the bindings set a Source, so all of
            /// them read from whatever DataContext the returned Button is given or inherits.
            /// </summary>
            public static object BuildWatchRow(IServiceProvider serviceProvider)
            {
                var button = new Button();
                // A click anywhere in the row opens the employee.
                button.Bind(Button.CommandProperty, new Binding("OpenCommand"));
                // Zero padding and square corners let the grid fill the button edge to edge, and a
                // bottom-only border draws the separator line between rows.
                button.Padding = new Thickness(0, 0, 0, 0);
                button.CornerRadius = new CornerRadius(0, 0, 0, 0);
                button.BorderThickness = new Thickness(0, 0, 0, 1);
                button.BorderBrush = FindBrush(serviceProvider, "Line2");
                button.HorizontalAlignment = HorizontalAlignment.Stretch;
                button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                button.FontWeight = FontWeight.Normal;
                // The background is bound rather than set, so each item picks its own fill.
                button.Bind(Button.BackgroundProperty, new Binding("RowBg"));

                var row = new Grid();
                row.Classes.Add("tr");
                // The star weights sum to 7.6, so on a 760-pixel row column 0 gets 1.7/7.6 = 170
                // pixels and column 6 gets 140; anything meant to line up with these columns needs
                // the same weights.
                row.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1.7, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.5, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0.7, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0.9, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(1.4, GridUnitType.Star))
                };
                // The fixed 54-pixel height is the same for every row and leaves room for the
                // 32-pixel badge and the two stacked name lines.
                row.Height = 54;
                button.Content = row;

                // No column is set, so the name block falls into column 0 by default.
                var nameStack = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 9,
                    Margin = new Thickness(12, 0, 12, 0)
                };
                row.Children.Add(nameStack);

                // A corner radius of half the 32-pixel size turns the square into a circle.
                var badgeBorder = new Border
                {
                    Width = 32,
                    Height = 32,
                    CornerRadius = new CornerRadius(16, 16, 16, 16)
                };
                badgeBorder.Background = FindBrush(serviceProvider, "Blue100");
                nameStack.Children.Add(badgeBorder);

                var badgeText = new TextBlock();
                badgeText.Bind(TextBlock.TextProperty, new Binding("Initials"));
                badgeText.Foreground = FindBrush(serviceProvider, "Primary");
                badgeText.FontWeight = FontWeight.Bold;
                badgeText.FontSize = 11.5;
                badgeText.HorizontalAlignment = HorizontalAlignment.Center;
                badgeText.VerticalAlignment = VerticalAlignment.Center;
                badgeText.Margin = new Thickness(0, 0, 0, 0);
                badgeBorder.Child = badgeText;

                // Stacks a bold full-name line over a second line styled by the "small" class,
                // centered vertically in the row.
                var nameTexts = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
                nameStack.Children.Add(nameTexts);

                var fullNameText = new TextBlock();
                fullNameText.Bind(TextBlock.TextProperty, new Binding("R.FullName"));
                fullNameText.FontWeight = FontWeight.Bold;
                fullNameText.Margin = new Thickness(0, 0, 0, 0);
                nameTexts.Children.Add(fullNameText);

                var whoText = new TextBlock();
                whoText.Bind(TextBlock.TextProperty, new Binding("Who"));
                whoText.Classes.Add("small");
                whoText.Margin = new Thickness(0, 0, 0, 0);
                nameTexts.Children.Add(whoText);

                // Splits column 1 into an Auto part for the number and a star part for the bar
                // track.
                var viewsGrid = new Grid();
                Grid.SetColumn(viewsGrid, 1);
                viewsGrid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star))
                };
                viewsGrid.Margin = new Thickness(12, 0, 12, 0);
                viewsGrid.VerticalAlignment = VerticalAlignment.Center;
                row.Children.Add(viewsGrid);

                var viewsText = new TextBlock();
                viewsText.Bind(TextBlock.TextProperty, new Binding("R.Views"));
                viewsText.FontWeight = FontWeight.Bold;
                // A fixed 40-pixel width makes every track, and so every bar, start at the same x
                // position in all rows.
                viewsText.Width = 40;
                viewsText.Margin = new Thickness(0, 0, 0, 0);
                viewsGrid.Children.Add(viewsText);

                // The track is the full-width background behind the bar. Pinning FlowDirection to
                // LeftToRight keeps a left-aligned bar growing from the left edge even under a
                // right-to-left ancestor.
                var track = new Border();
                Grid.SetColumn(track, 1);
                track.Height = 7;
                track.CornerRadius = new CornerRadius(4, 4, 4, 4);
                track.Background = FindBrush(serviceProvider, "Line2");
                track.FlowDirection = FlowDirection.LeftToRight;
                viewsGrid.Children.Add(track);

                var bar = new Border
                {
                    Height = 7,
                    CornerRadius = new CornerRadius(4, 4, 4, 4),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                bar.Bind(Border.BackgroundProperty, new Binding("BarColor"));
                // The bar width comes from Bar through WConv.Pct, with "120" passed as the
                // converter parameter.
                bar.Bind(Layoutable.WidthProperty, new Binding("Bar")
                {
                    Converter = WConv.Pct,
                    ConverterParameter = "120"
                });
                // A Border holds a single child, so the bar is the track's only content and is
                // sized by its bound Width, not stretched.
                track.Child = bar;

                // Columns 2 to 5 each hold one centered value; go by the bound property names
                // rather than the local variable names when changing a column.
                var buyText = new TextBlock();
                Grid.SetColumn(buyText, 2);
                buyText.Bind(TextBlock.TextProperty, new Binding("R.Sales"));
                buyText.FontWeight = FontWeight.SemiBold;
                buyText.HorizontalAlignment = HorizontalAlignment.Center;
                row.Children.Add(buyText);

                var sellText = new TextBlock();
                Grid.SetColumn(sellText, 3);
                sellText.Bind(TextBlock.TextProperty, new Binding("PerSale"));
                sellText.FontWeight = FontWeight.Bold;
                // Both text and color are bound, so each row can color its value on its own, for
                // example by sign.
                sellText.Bind(TextBlock.ForegroundProperty, new Binding("PerSaleColor"));
                sellText.HorizontalAlignment = HorizontalAlignment.Center;
                row.Children.Add(sellText);

                var changeText = new TextBlock();
                Grid.SetColumn(changeText, 4);
                changeText.Bind(TextBlock.TextProperty, new Binding("Outside"));
                changeText.FontWeight = FontWeight.Bold;
                changeText.Bind(TextBlock.ForegroundProperty, new Binding("OutsideColor"));
                changeText.HorizontalAlignment = HorizontalAlignment.Center;
                row.Children.Add(changeText);

                var trendText = new TextBlock();
                Grid.SetColumn(trendText, 5);
                trendText.Bind(TextBlock.TextProperty, new Binding("OffHours"));
                // Unlike the neighbouring columns, this one uses a fixed muted brush with no color
                // binding.
                trendText.Foreground = FindBrush(serviceProvider, "Ink2");
                trendText.HorizontalAlignment = HorizontalAlignment.Center;
                row.Children.Add(trendText);

                // The status badge sits in the last column and takes its kind and its label from
                // separate bindings; its 12-pixel side margins match the name column's inset.
                var statusBadge = new StatusBadge();
                Grid.SetColumn(statusBadge, 6);
                statusBadge.Bind(StatusBadge.StatusProperty, new Binding("StatusKind"));
                statusBadge.Bind(StatusBadge.TextProperty, new Binding("StatusText"));
                statusBadge.Margin = new Thickness(12, 0, 12, 0);
                row.Children.Add(statusBadge);

                // The Button is returned typed as object, and it is the root of the row.
                return button;
            }

            private static IBrush FindBrush(IServiceProvider serviceProvider, string key)
            {
                // Built outside a XAML load, so the brush comes from the application's resources. A
                // resource stored as a Color is wrapped in a new SolidColorBrush on every call.
                var value = Application.Current?.FindResource(key);
                // A missing key, a null Application.Current, or a resource that is neither a Color
                // nor an IBrush yields null, which leaves that property without a brush.
                return value is Color color ? new SolidColorBrush(color) : value as IBrush;
            }
        }
    }
}
