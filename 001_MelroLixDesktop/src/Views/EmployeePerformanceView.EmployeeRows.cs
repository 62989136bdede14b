/*
 * Builds in code the visual tree for one entry of the employee ranking, plus the panel that lays
 * those entries out. BuildEmployeeRow nests a rounded border, a four-column grid, an avatar icon,
 * the rank text, a name and job-title stack, and a branch pill. It sets no fixed content: colours,
 * texts, the icon and the pill's visibility all come from bindings on the row's data context.
 * BuildRowsPanel returns the panel that holds the built rows.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class EmployeePerformanceView : UserControl
{
    private partial class Templates
    {
        public static Control BuildEmployeeRow()
        {
            var row = new Border
            {
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(8, 7, 8, 7),
                Margin = new Thickness(0, 1, 0, 1)
            };
            // The row background comes from the bound item's RowBackground value, not from a
            // style, so each entry can have its own colour.
            row.Bind(Border.BackgroundProperty, new Binding("RowBackground"));

            // The avatar and rank columns and the pill column size to their content. Column 2
            // takes the remaining width, which gives the name and title a bounded width to trim
            // against.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto") };
            row.Child = grid;

            var avatar = new Border
            {
                Width = 34,
                Height = 34,
                CornerRadius = new CornerRadius(10)
            };
            avatar.Bind(Border.BackgroundProperty, new Binding("AccentBackground"));
            var avatarIcon = new Icon { Width = 16, Height = 16 };
            avatarIcon.Bind(Icon.KindProperty, new Binding("IconKind"));
            avatarIcon.Bind(Icon.ForegroundProperty, new Binding("AccentForeground"));
            avatar.Child = avatarIcon;
            // The avatar sets no Grid.SetColumn, so it stays in column 0.
            grid.Children.Add(avatar);

            var rank = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0),
                FlowDirection = FlowDirection.LeftToRight
            };
            Grid.SetColumn(rank, 1);
            rank.Bind(TextBlock.TextProperty, new Binding("RankText"));
            grid.Children.Add(rank);

            var details = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(details, 2);
            grid.Children.Add(details);

            var name = new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            // This nested path reads Name from the item's Employee object.
            name.Bind(TextBlock.TextProperty, new Binding("Employee.Name"));
            name.Bind(TextBlock.ForegroundProperty, new Binding("NameForeground"));
            details.Children.Add(name);

            var subtitle = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            subtitle.Bind(TextBlock.TextProperty, new Binding("Employee.JobTitle"));
            subtitle.Classes.Add("small");
            details.Children.Add(subtitle);

            var pill = new Border
            {
                Padding = new Thickness(8, 3, 8, 3),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(pill, 3);
            pill.Classes.Add("pill");
            // When HasBranch is false, the pill is hidden and its Auto column shrinks to zero
            // width.
            pill.Bind(Visual.IsVisibleProperty, new Binding("HasBranch"));
            grid.Children.Add(pill);

            var pillContent = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };
            pill.Child = pillContent;

            var pinIcon = new Icon
            {
                Kind = "map-pin",
                Width = 12,
                Height = 12
            };
            // The icon follows the "Muted" resource and picks up a new value whenever that
            // resource changes.
            pinIcon.Bind(Icon.ForegroundProperty, pinIcon.GetResourceObservable("Muted"));
            pillContent.Children.Add(pinIcon);

            var branch = new TextBlock { FontSize = 11.5 };
            branch.Bind(TextBlock.TextProperty, new Binding("BranchName"));
            pillContent.Children.Add(branch);

            return row;
        }

        /// <summary>
        /// With Rows = 1, all rows sit in one line of equal-width cells. For example, four rows
        /// each get a quarter of the width.
        /// </summary>
        public static Panel BuildRowsPanel() => new UniformGrid { Rows = 1 };
    }
}
