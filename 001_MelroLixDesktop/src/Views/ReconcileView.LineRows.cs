/*
 * BuildLineRow creates in code the visual for one deduction line of the month. It is a six-column
 * grid whose cells bind by path to the row's data context (a LineRow), so one template serves
 * every item once the list has items. Colours come from resources through FindBrush.
 */
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class ReconcileView : UserControl
    {
        // صف سطر الاقتطاع في قائمة الأسطر
        private Control BuildLineRow()
        {
            // The star columns share the width left after the four fixed columns, which take
            // 96+120+190+72 = 478 pixels, in a 1.1 : 1.8 ratio. For a 1000-pixel row, 522 pixels
            // remain, giving about 198 to the name column and 324 to the notes column.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("1.1*,96,120,190,1.8*,72"),
                MinHeight = 48
            };
            // The "tr" class lets styles target every line row.
            grid.Classes.Add("tr");

            // العمود 0: الاسم والحساب
            var leadPanel = new StackPanel
            {
                Margin = new Thickness(12, 6, 12, 6),
                VerticalAlignment = VerticalAlignment.Center
            };
            // No binding source is given, so paths such as "Row" resolve against the
            // DataContext that the list assigns to each item.
            leadPanel.Bind(ToolTip.TipProperty, new Binding("Row"));

            var leadTitle = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0)
            };
            leadTitle.Bind(TextBlock.TextProperty, new Binding("Line.Name"));
            leadTitle.Classes.Add("num");
            leadPanel.Children.Add(leadTitle);

            var leadSubtitle = new TextBlock
            {
                FontSize = 11.5,
                Foreground = FindBrush("Ink2"),
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0)
            };
            leadSubtitle.Bind(TextBlock.TextProperty, new Binding("Line.AccountNumber"));
            leadPanel.Children.Add(leadSubtitle);
            grid.Children.Add(leadPanel);

            // العمود 1: التاريخ
            var dateText = new TextBlock
            {
                FontWeight = FontWeight.Normal,
                HorizontalAlignment = HorizontalAlignment.Right,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            Grid.SetColumn(dateText, 1);
            dateText.Bind(TextBlock.TextProperty, new Binding("Line.DeductedOn"));
            dateText.Classes.Add("num");
            grid.Children.Add(dateText);

            // العمود 2: المبلغ
            var amountText = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(amountText, 2);
            amountText.Bind(TextBlock.TextProperty, new Binding("Amount"));
            amountText.Classes.Add("num");
            grid.Children.Add(amountText);

            // العمود 3: نتيجة الاقتطاع
            var matchBadge = new StatusBadge
            {
                Margin = new Thickness(8, 0, 8, 0)
            };
            Grid.SetColumn(matchBadge, 3);
            // The same StatusBadge type shows both the outcome here and the issue in
            // column 4, each fed by its own status and text bindings.
            matchBadge.Bind(StatusBadge.StatusProperty, new Binding("OutcomeStatus"));
            matchBadge.Bind(StatusBadge.TextProperty, new Binding("OutcomeText"));
            grid.Children.Add(matchBadge);

            // العمود 4: الملاحظات
            var notePanel = new StackPanel
            {
                Margin = new Thickness(8, 6, 8, 6),
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 2
            };
            Grid.SetColumn(notePanel, 4);

            // The badge, note and hint each have their own visibility flag, so a row can show any
            // mix of the three, or none of them.
            var noteBadge = new StatusBadge();
            noteBadge.Bind(StatusBadge.StatusProperty, new Binding("IssueStatus"));
            noteBadge.Bind(StatusBadge.TextProperty, new Binding("Line.Issue"));
            // The badge takes its status from IssueStatus but its text from Line.Issue, so the
            // two values come from different objects on the row.
            noteBadge.Bind(Visual.IsVisibleProperty, new Binding("HasIssue"));
            notePanel.Children.Add(noteBadge);

            var noteText = new TextBlock
            {
                FontSize = 11,
                Margin = new Thickness(0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            noteText.Bind(TextBlock.TextProperty, new Binding("MatchText"));
            noteText.Classes.Add("small");
            noteText.Bind(Visual.IsVisibleProperty, new Binding("ShowMatch"));
            notePanel.Children.Add(noteText);

            var hintText = new TextBlock
            {
                FontSize = 12,
                Foreground = FindBrush("Ink2"),
                Margin = new Thickness(0),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            hintText.Bind(TextBlock.TextProperty, new Binding("Suggestion"));
            hintText.Classes.Add("small");
            hintText.Bind(Visual.IsVisibleProperty, new Binding("HasSuggestion"));
            notePanel.Children.Add(hintText);
            grid.Children.Add(notePanel);

            // العمود 5: زر الإجراء
            var actionButton = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                MinWidth = 56,
                HorizontalContentAlignment = HorizontalAlignment.Center
            };
            Grid.SetColumn(actionButton, 5);
            actionButton.Classes.Add("sm");
            // Content, command and visibility all come from the row, and the button is hidden
            // whenever HasAction is false.
            actionButton.Bind(ContentControl.ContentProperty, new Binding("ActionText"));
            actionButton.Bind(Button.CommandProperty, new Binding("ActCommand"));
            actionButton.Bind(Visual.IsVisibleProperty, new Binding("HasAction"));
            grid.Children.Add(actionButton);

            // Only the bottom edge gets a 1-pixel border, which draws a separator line under each
            // row.
            return new Border
            {
                BorderBrush = FindBrush("Line2"),
                BorderThickness = new Thickness(0, 0, 0, 1),
                Child = grid
            };
        }

        /// <summary>
        /// The lookup searches this control and its ancestors' resources, and the `as` cast gives
        /// null when the key is missing or the resource is not a brush.
        /// </summary>
        private IBrush FindBrush(string key) => this.FindResource(key) as IBrush;
    }
}
