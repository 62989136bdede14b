/*
 * Builds two item templates in code with Avalonia controls: a schedule row and a day-picker
 * button. Each method ignores its IServiceProvider argument and returns a new control tree. Plain
 * bindings resolve against the item the template is shown for. The day list and the select-day
 * command are instead read from the DataContext of the enclosing ItemsControl, so one shared list
 * or command serves every item.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class CamTestView : UserControl
{
    private partial class RowBuilders
    {
        /// <summary>
        /// Builds one schedule row. Its DataContext is the row's item, which supplies the day
        /// selection, start, end, time left and clear command.
        /// </summary>
        public static object BuildTimeRow(IServiceProvider _)
        {
            // Columns in order: day, start label, start box, end label, end box, time left
            // (takes the leftover width), clear button. Changing this list means updating every
            // Grid.SetColumn below.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("120,Auto,90,Auto,90,*,Auto"),
                Margin = new Thickness(0, 0, 0, 6)
            };

            // The day is bound first and through the row's container, so leaving the page drops it
            // before the list of days empties, and the picked day is not written back as nothing.
            var dayBox = new ComboBox
            {
                [!SelectingItemsControl.SelectedItemProperty] = new Binding("DataContext.Day")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ContentPresenter) }
                },
                [!ItemsControl.ItemsSourceProperty] = new Binding("DataContext.Days")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
                },
                HorizontalAlignment = HorizontalAlignment.Stretch
            };
            // No column is set, so the day box sits in column 0.
            grid.Children.Add(dayBox);

            var fromLabel = new TextBlock
            {
                Text = "من",
                Classes = { "small" },
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 6, 0)
            };
            grid.Children.Add(fromLabel);
            // Each control is added first and then placed. Index 1 is the first Auto column, which
            // sizes itself to the label's text plus its 8 and 6 pixel side margins.
            Grid.SetColumn(fromLabel, 1);

            // TextBox.Text binds two-way by default, so edits are written back to the row's From.
            // Left-to-right flow keeps typed times in their usual order even when the surrounding
            // layout runs right to left.
            var startBox = new TextBox
            {
                [!TextBox.TextProperty] = new Binding("From"),
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            grid.Children.Add(startBox);
            // Column 2 has a fixed width of 90, so long input scrolls inside the box and does not
            // widen the row.
            Grid.SetColumn(startBox, 2);

            var toLabel = new TextBlock
            {
                Text = "إلى",
                Classes = { "small" },
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 6, 0)
            };
            grid.Children.Add(toLabel);
            Grid.SetColumn(toLabel, 3);

            // Mirrors the start box. The end box binds To and sits after the second label in the
            // other fixed 90-wide column.
            var endBox = new TextBox
            {
                [!TextBox.TextProperty] = new Binding("To"),
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            grid.Children.Add(endBox);
            Grid.SetColumn(endBox, 4);

            // Duration is only displayed here, since a TextBlock's text binding is one-way. The
            // text sits in the star column, so it takes whatever width the fixed and Auto columns
            // leave over.
            var timeLeftText = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Duration"),
                Classes = { "small" },
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(10, 0, 10, 0)
            };
            grid.Children.Add(timeLeftText);
            Grid.SetColumn(timeLeftText, 5);

            // The clear button sets no CommandParameter. RemoveCommand is read from the row item
            // itself, so it needs no argument to know which row it belongs to.
            var clearButton = new Button
            {
                Classes = { "square" },
                [!Button.CommandProperty] = new Binding("RemoveCommand"),
                Content = new Icon
                {
                    Kind = "x",
                    Width = 13,
                    Height = 13
                }
            };
            grid.Children.Add(clearButton);
            // Column 6 is the last Auto column, which keeps the button at its natural square size
            // at the far end of the row.
            Grid.SetColumn(clearButton, 6);

            return grid;
        }

        /// <summary>
        /// Builds one entry of the day list. The whole button stretches across the list's width,
        /// and its content lays out the day number and date side by side.
        /// </summary>
        public static object BuildDayButton(IServiceProvider _)
        {
            // The command comes from the ItemsControl's DataContext. The empty Binding() passes
            // the button's own DataContext, which is the day item, as the parameter, so one shared
            // command can tell which day was chosen.
            var button = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, 0, 0, 4),
                FontWeight = FontWeight.Normal,
                [!Button.CommandProperty] = new Binding("DataContext.SelectDateCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(ItemsControl) }
                },
                [!Button.CommandParameterProperty] = new Binding(),
                Content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    Children =
                    {
                        new TextBlock
                        {
                            // Both texts come from the day item. The day number is semibold, and
                            // the date is smaller and kept left to right so its digit order stays
                            // fixed.
                            [!TextBlock.TextProperty] = new Binding("DayNumberText"),
                            FontWeight = FontWeight.SemiBold
                        },
                        new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("IsoDate"),
                            Classes = { "small" },
                            FlowDirection = FlowDirection.LeftToRight,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    }
                }
            };

            return button;
        }
    }
}
