/*
 * Builds, in code, the visual templates for deduction orders. BuildOrderCard makes a rounded card
 * laid out in three columns: an icon badge, a title with wrapping detail text, and an amount above
 * a fixed period caption. Every Binding has no source, so each one reads from the DataContext of
 * the card it sits in, the order item it is templating. BuildOneRowPanel supplies the panel that
 * lays those cards out.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class CustomerFileView : UserControl
{
    internal partial class DeductionTemplates
    {
        /// <summary>
        /// Returns the finished card as object. The item it shows decides CardBg, IconBg, Icon,
        /// IconFg, Title, Meta, Amount and AmountFg.
        /// </summary>
        public static object BuildOrderCard(IServiceProvider serviceProvider)
        {
            var card = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(12),
                Padding = new Thickness(13, 10, 13, 10),
                Margin = new Thickness(0, 0, 10, 10)
            };
            card.Bind(Border.BackgroundProperty, new Binding("CardBg"));
            // The border brush comes from the "Line" resource rather than from the item. The
            // observable follows resource lookup from the card's place in the tree, so the brush
            // updates when that resource changes.
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("Line"));

            var layout = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
            };
            card.Child = layout;

            var iconHolder = new Border
            {
                Width = 36,
                Height = 36,
                CornerRadius = new CornerRadius(10),
                VerticalAlignment = VerticalAlignment.Center
            };
            iconHolder.Bind(Border.BackgroundProperty, new Binding("IconBg"));
            layout.Children.Add(iconHolder);

            var icon = new Icon
            {
                Width = 18,
                Height = 18
            };
            icon.Bind(Icon.KindProperty, new Binding("Icon"));
            icon.Bind(Icon.ForegroundProperty, new Binding("IconFg"));
            iconHolder.Child = icon;

            var details = new StackPanel
            {
                Margin = new Thickness(12, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(details, 1);
            layout.Children.Add(details);

            var title = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                FontSize = 13,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            details.Children.Add(title);

            var description = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap
            };
            description.Bind(TextBlock.TextProperty, new Binding("Meta"));
            description.Classes.Add("small");
            details.Children.Add(description);

            var amountPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(amountPanel, 2);
            layout.Children.Add(amountPanel);

            var amount = new TextBlock
            {
                FontSize = 15,
                FontWeight = FontWeight.Bold,
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            amount.Bind(TextBlock.TextProperty, new Binding("Amount"));
            amount.Bind(TextBlock.ForegroundProperty, new Binding("AmountFg"));
            amountPanel.Children.Add(amount);

            // The caption is fixed text rather than a binding, so every card shows the same one.
            var period = new TextBlock
            {
                Text = "شهرياً"
            };
            period.Classes.Add("small");
            amountPanel.Children.Add(period);

            return card;
        }

        public static object BuildOneRowPanel(IServiceProvider serviceProvider)
        {
            var panel = new UniformGrid();
            // Setting Rows at Template priority lets a style or a local value replace it. With one
            // row, the items sit side by side in equal-width cells.
            panel.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
            return panel;
        }
    }
}
