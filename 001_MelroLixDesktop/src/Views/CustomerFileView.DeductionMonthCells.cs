/*
 * Builds the visual for one month cell: a rounded card holding a step label, an icon inside a
 * circle, an amount and a caption, plus a bar shown only for the current month. Most colors, texts
 * and the bar's visibility are bound to the item's DataContext, so one tree shape serves every
 * month and the bound object decides each cell's look. The two muted texts and the bar color come
 * from theme resources instead.
 */
using System;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace MelroLix.Desktop.Views;

public partial class CustomerFileView : UserControl
{
    internal partial class DeductionTemplates
    {
        /// <summary>
        /// Builds one month cell; every Binding path resolves against the item's DataContext, so
        /// that object must expose these properties.
        /// </summary>
        public static object BuildMonthCell(IServiceProvider serviceProvider)
        {
            // A Panel stacks its children in the same space, so the order of adding sets drawing
            // order: the card goes behind the content, and the bar is drawn last on top.
            var root = new Panel { Margin = new Thickness(3, 0, 3, 0) };

            var card = new Rectangle
            {
                RadiusX = 11,
                RadiusY = 11,
                StrokeThickness = 1
            };
            card.Bind(Shape.FillProperty, new Binding("CellBg"));
            card.Bind(Shape.StrokeProperty, new Binding("CellStroke"));
            // Binding the dash array lets the bound object give some cells a dashed outline; a
            // null value draws a solid stroke.
            card.Bind(Shape.StrokeDashArrayProperty, new Binding("CellDash"));
            root.Children.Add(card);

            var content = new StackPanel { Margin = new Thickness(2, 8, 2, 8) };
            root.Children.Add(content);

            var stepLabel = new TextBlock
            {
                FontSize = 11,
                FontWeight = FontWeight.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            stepLabel.Bind(TextBlock.TextProperty, new Binding("Label"));
            // A resource observable follows later changes to the Muted resource, so a theme switch
            // recolors the label without rebuilding the cell.
            stepLabel.Bind(TextBlock.ForegroundProperty, stepLabel.GetResourceObservable("Muted"));
            content.Children.Add(stepLabel);

            // A corner radius of 14 on a 28 by 28 border makes it a full circle.
            var iconCircle = new Border
            {
                Width = 28,
                Height = 28,
                CornerRadius = new CornerRadius(14),
                BorderThickness = new Thickness(1.5),
                Margin = new Thickness(0, 6, 0, 5),
                HorizontalAlignment = HorizontalAlignment.Center
            };
            iconCircle.Bind(Border.BackgroundProperty, new Binding("CircleBg"));
            iconCircle.Bind(Border.BorderBrushProperty, new Binding("CircleBorder"));
            content.Children.Add(iconCircle);

            var icon = new Icon
            {
                Width = 15,
                Height = 15,
                StrokeWidth = 2.4
            };
            icon.Bind(Icon.KindProperty, new Binding("Icon"));
            icon.Bind(Icon.ForegroundProperty, new Binding("CircleFg"));
            iconCircle.Child = icon;

            // The amount is forced left to right so its digits and symbols keep their order even
            // when the view flows right to left.
            var title = new TextBlock
            {
                FontSize = 11.5,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                FlowDirection = FlowDirection.LeftToRight
            };
            title.Bind(TextBlock.TextProperty, new Binding("Amount"));
            title.Bind(TextBlock.ForegroundProperty, new Binding("AmountFg"));
            content.Children.Add(title);

            var description = new TextBlock
            {
                FontSize = 10,
                TextAlignment = TextAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                LineHeight = 13,
                Margin = new Thickness(0, 1, 0, 0)
            };
            description.Bind(TextBlock.TextProperty, new Binding("Caption"));
            description.Bind(TextBlock.ForegroundProperty, description.GetResourceObservable("Muted"));
            content.Children.Add(description);

            // The negative bottom margin of -5 lets the bar extend 5 pixels past the panel's lower
            // edge, and the side margins inset it 10 pixels from each edge.
            var activeBar = new Border
            {
                Height = 3,
                CornerRadius = new CornerRadius(2),
                VerticalAlignment = VerticalAlignment.Bottom,
                Margin = new Thickness(10, 0, 10, -5)
            };
            activeBar.Bind(Border.BackgroundProperty, activeBar.GetResourceObservable("Blue500"));
            // IsNow must resolve to a bool, since it drives IsVisible and shows the bar only where
            // it is true.
            activeBar.Bind(Visual.IsVisibleProperty, new Binding("IsNow"));
            root.Children.Add(activeBar);

            return root;
        }
    }
}
