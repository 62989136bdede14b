/*
 * Builds one count row of the review view in code: a bordered stack with an eight-column grid on
 * top and an alert strip below. BuildCountRow fills each grid cell and hands the repeated shapes
 * to BuildCounter, BuildPlaceholder and BuildAlertChip, which each place themselves in a column by
 * number and tie their visibility to a path on the row's item. Colours come from SetResource,
 * which looks up a named resource from this view at build time. Apart from the approved box's
 * Editable, every binding resolves against the row's own DataContext, so the builders describe
 * only structure and the item decides what shows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class CountReviewView : UserControl
    {
        /// <summary>
        /// Builds one count row in code. Every binding path is relative to the row's item, except
        /// the approved box's Editable.
        /// </summary>
        private Control BuildCountRow()
        {
            // Only the bottom edge gets a 1 px border, so stacked rows share a single divider line
            // instead of doubling it.
            var row = new Border { BorderThickness = new Thickness(0, 0, 0, 1) };
            SetResource(row, Border.BorderBrushProperty, "Line2");
            row.Bind(Border.BackgroundProperty, new Binding("RowBg"));

            // The vertical stack puts the grid above the alert strip, so the strip takes height
            // only when it is visible.
            var layout = new StackPanel();
            row.Child = layout;

            // The star weights add up to 10.2, so each column gets its weight over 10.2 of the
            // width. At 1020 px, column 0 gets 220 px and column 1 gets 90 px. Height is fixed at
            // 52, so the cells never grow the row.
            var grid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2.2*,0.9*,1.2*,1.3*,1.3*,0.9*,*,1.4*"),
                Height = 52
            };
            grid.Classes.Add("tr");
            layout.Children.Add(grid);

            // The marker has no column, so it starts in column 0 and spans all eight. It is added
            // first, so later cells draw over it. Left alignment with a width of 3 leaves a thin
            // stripe on the leading edge.
            var marker = new Border { Width = 3, HorizontalAlignment = HorizontalAlignment.Left };
            Grid.SetColumnSpan(marker, 8);
            SetResource(marker, Border.BackgroundProperty, "Gold");
            marker.Bind(Visual.IsVisibleProperty, new Binding("IsDisagree"));
            grid.Children.Add(marker);

            // The item panel has no column set, so it sits in column 0, on top of the marker.
            var itemPanel = new StackPanel
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0)
            };
            var itemName = new TextBlock { FontWeight = FontWeight.Bold, Margin = new Thickness(0) };
            itemName.Bind(TextBlock.TextProperty, new Binding("L.Name"));
            itemPanel.Children.Add(itemName);
            var codeText = new TextBlock { Margin = new Thickness(0) };
            codeText.Bind(TextBlock.TextProperty, new Binding("Code"));
            codeText.Classes.Add("small");
            itemPanel.Children.Add(codeText);
            grid.Children.Add(itemPanel);

            var expectedAtCount = new TextBlock { FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center };
            Grid.SetColumn(expectedAtCount, 1);
            expectedAtCount.Bind(TextBlock.TextProperty, new Binding("L.ExpectedAtCount"));
            grid.Children.Add(expectedAtCount);

            // The moved badge is shown only when HasMoved is true. The placeholder added after it
            // is bound to the negation, so the cell shows either the badge or a dash.
            var movedBadge = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(7, 3, 7, 3),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(10, 0, 10, 0)
            };
            Grid.SetColumn(movedBadge, 2);
            SetResource(movedBadge, Border.BackgroundProperty, "DueBg");
            movedBadge.Bind(Visual.IsVisibleProperty, new Binding("HasMoved"));
            var movedText = new TextBlock
            {
                FontSize = 11.5,
                FontWeight = FontWeight.SemiBold,
                Margin = new Thickness(0)
            };
            movedText.Bind(TextBlock.TextProperty, new Binding("Moved"));
            SetResource(movedText, TextBlock.ForegroundProperty, "Due");
            movedBadge.Child = movedText;
            grid.Children.Add(movedBadge);
            // Shares column 2 with the moved badge. Exactly one of the two is visible.
            grid.Children.Add(BuildPlaceholder(2, "HasMoved"));

            // The first counter passes null for the count colour path, so its count keeps the
            // inherited foreground. The second binds its count colour to SecondColor. Each counter
            // is paired with a dash in the same column that shows when its flag is false.
            grid.Children.Add(BuildCounter(3, "HasFirst", "Blue100", "Primary",
                "FirstInitials", "FirstQty", "FirstWho", null));
            grid.Children.Add(BuildPlaceholder(3, "HasFirst"));

            grid.Children.Add(BuildCounter(4, "HasSecond", "Gold100", "Gold600",
                "SecondInitials", "SecondQty", "SecondWho", "SecondColor"));
            grid.Children.Add(BuildPlaceholder(4, "HasSecond"));

            // A fixed left-to-right flow keeps the typed quantity in that order whatever flow
            // direction the rest of the view uses.
            var approved = new TextBox
            {
                Width = 64,
                MinHeight = 32,
                Padding = new Thickness(8, 4, 8, 4),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(8, 0, 8, 0),
                FlowDirection = FlowDirection.LeftToRight
            };
            Grid.SetColumn(approved, 5);
            // TextBox.Text binds two-way by default, so edits write back to Approved.
            approved.Bind(TextBox.TextProperty, new Binding("Approved"));
            // The row's DataContext is the count item, so Editable is read from the DataContext of
            // the nearest enclosing UserControl. It resolves only once the row is attached under
            // that control.
            approved.Bind(InputElement.IsEnabledProperty, new Binding("DataContext.Editable")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            grid.Children.Add(approved);

            // The badge's status and label both come from the item, so the difference cell changes
            // with DiffKind and DiffText and needs no rebuild.
            var badge = new StatusBadge { Margin = new Thickness(10, 0, 10, 0) };
            Grid.SetColumn(badge, 6);
            badge.Bind(StatusBadge.StatusProperty, new Binding("DiffKind"));
            badge.Bind(StatusBadge.TextProperty, new Binding("DiffText"));
            grid.Children.Add(badge);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Margin = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actions, 7);
            // The note is cut off with an ellipsis past 120 px, so a long note can't push the
            // recount link out of the column.
            var note = new TextBlock
            {
                Margin = new Thickness(0),
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 120
            };
            note.Bind(TextBlock.TextProperty, new Binding("NoteText"));
            note.Classes.Add("small");
            actions.Children.Add(note);

            // The command and its visibility both come from the item, so an item with
            // CanAskRecount false hides the link instead of showing it disabled.
            var recount = new Button { Padding = new Thickness(0) };
            recount.Classes.Add("link");
            recount.Bind(Button.CommandProperty, new Binding("AskRecountCommand"));
            recount.Bind(Visual.IsVisibleProperty, new Binding("CanAskRecount"));
            var recountContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            var recountIcon = new Icon { Kind = "rotate-ccw", Width = 12, Height = 12 };
            SetResource(recountIcon, Icon.ForegroundProperty, "Primary");
            recountContent.Children.Add(recountIcon);
            // This label is fixed literal text, not a binding, so it stays the same for every row.
            var recountText = new TextBlock { Text = "طلب إعادة عدّ", FontSize = 12, Margin = new Thickness(0) };
            SetResource(recountText, TextBlock.ForegroundProperty, "Primary");
            recountContent.Children.Add(recountText);
            recount.Content = recountContent;
            actions.Children.Add(recount);
            grid.Children.Add(actions);

            var alerts = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 10,
                Margin = new Thickness(24, 0, 24, 8)
            };
            // Hides the whole alert strip. HasSerials must be true whenever either chip's own flag
            // is true, or that chip stays hidden.
            alerts.Bind(Visual.IsVisibleProperty, new Binding("HasSerials"));
            // Only the second chip wraps its text, up to 760 px. The first stays on a single line.
            alerts.Children.Add(BuildAlertChip("LateBg", "Late", "HasMissing", "Missing", false));
            alerts.Children.Add(BuildAlertChip("DueBg", "Due", "HasExtra", "Extra", true));
            layout.Children.Add(alerts);

            return row;
        }

        /// <summary>
        /// avatarKey and initialsKey are resource keys that are resolved now. The other string
        /// arguments are binding paths on the row item. visiblePath shows or hides the whole
        /// counter, and a null countForegroundPath leaves the count colour unbound.
        /// </summary>
        private StackPanel BuildCounter(int column, string visiblePath, string avatarKey, string initialsKey,
            string initialsPath, string countPath, string namePath, string? countForegroundPath)
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Margin = new Thickness(10, 0, 10, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(panel, column);
            panel.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));

            // A corner radius of 13 on a 26 by 26 border, half the side, turns the avatar into a
            // circle.
            var avatar = new Border { Width = 26, Height = 26, CornerRadius = new CornerRadius(13) };
            SetResource(avatar, Border.BackgroundProperty, avatarKey);
            var initials = new TextBlock
            {
                FontSize = 10.5,
                FontWeight = FontWeight.Bold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0)
            };
            initials.Bind(TextBlock.TextProperty, new Binding(initialsPath));
            SetResource(initials, TextBlock.ForegroundProperty, initialsKey);
            avatar.Child = initials;
            panel.Children.Add(avatar);

            var count = new TextBlock { FontWeight = FontWeight.Bold, FontSize = 16, Margin = new Thickness(0) };
            count.Bind(TextBlock.TextProperty, new Binding(countPath));
            // With no path given, no foreground binding is made and the count keeps the inherited
            // colour.
            if (countForegroundPath != null)
                count.Bind(TextBlock.ForegroundProperty, new Binding(countForegroundPath));
            panel.Children.Add(count);

            var name = new TextBlock { Margin = new Thickness(0), FontSize = 10.5 };
            name.Bind(TextBlock.TextProperty, new Binding(namePath));
            name.Classes.Add("small");
            panel.Children.Add(name);

            return panel;
        }

        /// <summary>
        /// Returns a muted dash for a column. The "!" prefix makes Avalonia bind to the boolean
        /// negation of shownPath, so the dash is visible exactly when that flag is false and the
        /// real content beside it is hidden.
        /// </summary>
        private TextBlock BuildPlaceholder(int column, string shownPath)
        {
            var dash = new TextBlock { Text = "—", HorizontalAlignment = HorizontalAlignment.Center };
            Grid.SetColumn(dash, column);
            SetResource(dash, TextBlock.ForegroundProperty, "Muted");
            dash.Bind(Visual.IsVisibleProperty, new Binding("!" + shownPath));
            return dash;
        }

        /// <summary>
        /// Builds a rounded chip with a scan icon and bound text. foregroundKey colours both the
        /// icon and the text, and visiblePath hides the chip on its own within the alert strip.
        /// </summary>
        private Border BuildAlertChip(string backgroundKey, string foregroundKey, string visiblePath, string textPath, bool wrap)
        {
            var chip = new Border
            {
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(9, 4, 9, 4)
            };
            SetResource(chip, Border.BackgroundProperty, backgroundKey);
            chip.Bind(Visual.IsVisibleProperty, new Binding(visiblePath));

            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            var icon = new Icon { Kind = "scan-line", Width = 13, Height = 13 };
            SetResource(icon, Icon.ForegroundProperty, foregroundKey);
            content.Children.Add(icon);

            var text = new TextBlock { FontSize = 12, FontWeight = FontWeight.SemiBold };
            text.Bind(TextBlock.TextProperty, new Binding(textPath));
            SetResource(text, TextBlock.ForegroundProperty, foregroundKey);
            // When wrap is set, the text can break across lines up to 760 px wide. Otherwise it
            // stays on a single line.
            if (wrap)
            {
                text.TextWrapping = TextWrapping.Wrap;
                text.MaxWidth = 760;
            }
            content.Children.Add(text);

            chip.Child = content;
            return chip;
        }

        /// <summary>
        /// Looks up the resource from this view and stores the value itself rather than a dynamic
        /// reference, so a later change to that resource doesn't reach rows that are already built.
        /// </summary>
        private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
        {
            target.SetValue(property, this.FindResource(key));
        }
    }
}
