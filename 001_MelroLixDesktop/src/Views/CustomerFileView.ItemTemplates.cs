/*
 * Builds the Avalonia controls that serve as item templates for the customer file view: a thin
 * colored segment bar and a selectable invoice card. Both take all their data from the data
 * context through bindings, so one builder serves every item. The invoice card reads
 * SelectCommand, IsSelected, Invoice.Description, BadgeStatus, BadgeText, Meta, Progress, PaidText
 * and Count from its item, and stacks a header, subtitle, progress bar and footer inside a
 * stretched button. Colors come from application resources through a shared lookup helper.
 */
using System;
using System.Linq;
using System.Text.Json;
using MelroLix.Desktop;
using MelroLix.Desktop.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.Views;

public partial class CustomerFileView : UserControl
{
    internal static class ItemTemplates
    {
        public static Control BuildSegmentBar()
        {
            var bar = new Border
            {
                Height = 8,
                CornerRadius = new CornerRadius(3),
                Margin = new Thickness(1.5, 0, 1.5, 0)
            };
            // An empty binding has no path, so the background is the data context itself, and each
            // bound item serves directly as the segment's brush.
            bar.Bind(Border.BackgroundProperty, new Binding());
            return bar;
        }

        public static Control BuildInvoiceButton()
        {
            var button = new Button();
            button.Bind(Button.CommandProperty, new Binding("SelectCommand"));
            button.Padding = new Thickness(14, 12, 14, 12);
            button.Margin = new Thickness(0, 10, 0, 0);
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            button.CornerRadius = new CornerRadius(12);
            button.FontWeight = FontWeight.Normal;
            // The "sel" class is present only while IsSelected is true, which lets the local style
            // below switch the border and background of the selected card.
            button.BindClass("sel", new Binding("IsSelected"), null);
            // The brushes are looked up once, when the button is built, so the style keeps those
            // values rather than following later resource changes.
            button.Styles.Add(new Style(x => x.OfType<Button>().Class("sel"))
            {
                Setters =
                {
                    new Setter(TemplatedControl.BorderBrushProperty, FindResource("Primary")),
                    new Setter(TemplatedControl.BackgroundProperty, FindResource("Blue50"))
                }
            });

            // The star column gives the title the remaining width, while the Auto column sizes to
            // the badge.
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            var title = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            title.Bind(TextBlock.TextProperty, new Binding("Invoice.Description"));
            header.Children.Add(title);

            var badge = new StatusBadge();
            Grid.SetColumn(badge, 1);
            badge.Bind(StatusBadge.StatusProperty, new Binding("BadgeStatus"));
            badge.Bind(StatusBadge.TextProperty, new Binding("BadgeText"));
            header.Children.Add(badge);

            var subtitle = new TextBlock { Margin = new Thickness(0, 2, 0, 0) };
            subtitle.Bind(TextBlock.TextProperty, new Binding("Meta"));
            subtitle.Classes.Add("small");

            var progress = new ProgressBar
            {
                Maximum = 100,
                Height = 7,
                CornerRadius = new CornerRadius(7),
                Margin = new Thickness(0, 9, 0, 6),
                Foreground = FindResource("Blue500") as IBrush,
                Background = FindResource("Line2") as IBrush
            };
            // With Maximum at 100 and the default minimum of zero, Progress is read as a
            // percentage, so a value of 40 fills two fifths of the bar.
            progress.Bind(RangeBase.ValueProperty, new Binding("Progress"));

            var footer = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            var stage = new TextBlock();
            stage.Bind(TextBlock.TextProperty, new Binding("PaidText"));
            stage.Classes.Add("small");
            footer.Children.Add(stage);

            // Left-to-right flow keeps the count's characters in order regardless of the
            // surrounding direction.
            var count = new TextBlock { FlowDirection = FlowDirection.LeftToRight };
            Grid.SetColumn(count, 1);
            count.Bind(TextBlock.TextProperty, new Binding("Count"));
            count.Classes.Add("small");
            footer.Children.Add(count);

            button.Content = new StackPanel
            {
                Children = { header, subtitle, progress, footer }
            };
            return button;
        }

        private static object FindResource(string key)
        {
            // Yields null when there is no current application, so the setters and the as IBrush
            // casts above then receive null.
            return Application.Current?.FindResource(key);
        }
    }
}
