/*
 * Builds, in code, the visual tree for one row of the count tasks list and returns its root so
 * each data item can be shown as a row. A bordered grid with eight columns holds, in order: two
 * stacked texts, an icon with a label, a location, a progress bar with its text, workers, a due
 * value, a status badge and a review button. Every changing value comes from a binding on the
 * row's data context. Brushes come from application resources looked up by key through Resource.
 */
using MelroLix.Desktop.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using System;

namespace MelroLix.Desktop.Views;

public partial class CountTasksView : UserControl
{
    /// <summary>
    /// Produces row controls in code; the type holds no state, so each Build call makes a new,
    /// independent tree.
    /// </summary>
    private static class TaskRowTemplate
    {
        /// <summary>
        /// Creates one row per call and returns the outer Border as the root. Bindings have no
        /// explicit source, so they resolve against whatever data context the row receives.
        /// </summary>
        public static object Build(IServiceProvider serviceProvider)
        {
            Border border = new Border();
            border.SetValue(Border.BorderBrushProperty, Resource("Line2"));
            // Only the bottom edge is drawn, so stacked rows are divided by a single one-pixel
            // line.
            border.BorderThickness = new Thickness(0, 0, 0, 1);

            Grid row = new Grid();
            border.Child = row;
            row.Classes.Add("tr");
            // Seven star columns share the width left after the Auto column, in proportion to
            // weights summing to 9.2. With 920 pixels left, for example, the first column gets 150
            // and the seventh gets 90.
            row.ColumnDefinitions = new ColumnDefinitions("1.5*,1.3*,1.6*,1.5*,1.4*,1.1*,0.9*,Auto");
            row.Height = 54;

            StackPanel titlePanel = new StackPanel();
            row.Children.Add(titlePanel);
            titlePanel.VerticalAlignment = VerticalAlignment.Center;
            titlePanel.Margin = new Thickness(12, 0, 12, 0);

            TextBlock titleText = new TextBlock();
            titlePanel.Children.Add(titleText);
            // Bound to the nested path T.Branch, so the row's data context must expose T with a
            // Branch member for this text to show.
            titleText.Bind(TextBlock.TextProperty, new Binding("T.Branch"));
            titleText.FontWeight = FontWeight.Bold;
            titleText.Margin = new Thickness(0);

            TextBlock codeText = new TextBlock();
            titlePanel.Children.Add(codeText);
            codeText.Bind(TextBlock.TextProperty, new Binding("T.No"));
            codeText.Classes.Add("small");
            codeText.Margin = new Thickness(0);

            StackPanel scopePanel = new StackPanel();
            row.Children.Add(scopePanel);
            // Children with no column set stay in column 0, so only the title panel sits in the
            // first column.
            Grid.SetColumn(scopePanel, 1);
            scopePanel.Orientation = Orientation.Horizontal;
            scopePanel.Spacing = 6;
            scopePanel.Margin = new Thickness(12, 0, 12, 0);
            scopePanel.VerticalAlignment = VerticalAlignment.Center;

            Icon scopeIcon = new Icon();
            scopePanel.Children.Add(scopeIcon);
            scopeIcon.Bind(Icon.KindProperty, new Binding("KindIcon"));
            scopeIcon.Width = 14;
            scopeIcon.Height = 14;
            // The icon colour is a fixed resource brush and does not change with the bound icon
            // kind.
            scopeIcon.SetValue(Icon.ForegroundProperty, Resource("Muted"));

            TextBlock scopeText = new TextBlock();
            scopePanel.Children.Add(scopeText);
            scopeText.Bind(TextBlock.TextProperty, new Binding("Kind"));
            scopeText.Margin = new Thickness(0);
            scopeText.SetValue(TextBlock.ForegroundProperty, Resource("Ink2"));

            TextBlock locationText = new TextBlock();
            row.Children.Add(locationText);
            Grid.SetColumn(locationText, 2);
            locationText.Bind(TextBlock.TextProperty, new Binding("Scope"));
            // Long text is cut with an ellipsis rather than wrapping, so the fixed 54-pixel row
            // height is never exceeded.
            locationText.TextTrimming = TextTrimming.CharacterEllipsis;
            locationText.SetValue(TextBlock.ForegroundProperty, Resource("Ink2"));

            Grid progressGrid = new Grid();
            row.Children.Add(progressGrid);
            Grid.SetColumn(progressGrid, 3);
            progressGrid.ColumnDefinitions = new ColumnDefinitions("*,Auto");
            progressGrid.Margin = new Thickness(12, 0, 12, 0);
            progressGrid.VerticalAlignment = VerticalAlignment.Center;

            ProgressBar progressBar = new ProgressBar();
            progressGrid.Children.Add(progressBar);
            progressBar.Bind(ProgressBar.ValueProperty, new Binding("Progress"));
            // Progress is read on a 0 to 100 scale, so a value of 45 fills 45% of the bar.
            progressBar.Maximum = 100;
            progressBar.Height = 7;
            progressBar.MinWidth = 0;
            progressBar.CornerRadius = new CornerRadius(4);
            progressBar.SetValue(ProgressBar.BackgroundProperty, Resource("Line2"));
            progressBar.SetValue(ProgressBar.ForegroundProperty, Resource("Blue500"));
            // Left-to-right is forced so the bar always fills from the left, whatever direction
            // the row inherits.
            progressBar.FlowDirection = FlowDirection.LeftToRight;

            TextBlock progressText = new TextBlock();
            progressGrid.Children.Add(progressText);
            Grid.SetColumn(progressText, 1);
            progressText.Bind(TextBlock.TextProperty, new Binding("ProgressText"));
            progressText.Margin = new Thickness(8, 0, 0, 0);
            progressText.FontWeight = FontWeight.SemiBold;
            progressText.FlowDirection = FlowDirection.LeftToRight;
            progressText.FontSize = 12;

            TextBlock assigneeText = new TextBlock();
            row.Children.Add(assigneeText);
            Grid.SetColumn(assigneeText, 4);
            assigneeText.Bind(TextBlock.TextProperty, new Binding("Workers"));
            assigneeText.TextTrimming = TextTrimming.CharacterEllipsis;
            assigneeText.SetValue(TextBlock.ForegroundProperty, Resource("Ink2"));

            TextBlock varianceText = new TextBlock();
            row.Children.Add(varianceText);
            Grid.SetColumn(varianceText, 5);
            varianceText.Bind(TextBlock.TextProperty, new Binding("Due"));
            // The bound DueColor value sets the text colour, so it must be a brush or a value
            // convertible to one.
            varianceText.Bind(TextBlock.ForegroundProperty, new Binding("DueColor"));
            varianceText.FlowDirection = FlowDirection.LeftToRight;
            varianceText.HorizontalAlignment = HorizontalAlignment.Right;

            StatusBadge statusBadge = new StatusBadge();
            row.Children.Add(statusBadge);
            Grid.SetColumn(statusBadge, 6);
            statusBadge.Bind(StatusBadge.StatusProperty, new Binding("StateKind"));
            statusBadge.Bind(StatusBadge.TextProperty, new Binding("StateText"));
            statusBadge.Margin = new Thickness(12, 0, 12, 0);

            Button reviewButton = new Button();
            row.Children.Add(reviewButton);
            Grid.SetColumn(reviewButton, 7);
            reviewButton.Classes.Add("sm");
            reviewButton.Width = 84;
            reviewButton.Margin = new Thickness(6, 0, 6, 0);
            reviewButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            reviewButton.Bind(Button.CommandProperty, new Binding("ReviewCommand"));
            // When CanReview is false, the hidden button takes no space. This row's Auto column
            // then shrinks, and the star columns share the 96 pixels of width and margin it would
            // have used.
            reviewButton.Bind(Visual.IsVisibleProperty, new Binding("CanReview"));
            // The label is a fixed string and is not bound.
            reviewButton.Content = new TextBlock { Text = "مراجعة" };

            return border;
        }

        /// <summary>
        /// Looks up a resource by key on the current application. It returns null when there is no
        /// current application, and the caller then sets null on the property.
        /// </summary>
        private static object Resource(string key)
        {
            return Application.Current?.FindResource(key);
        }
    }
}
