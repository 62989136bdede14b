/*
 * Builds in code the visual for one row of a requests list: a flat button whose content is a
 * five-column grid holding a selection accent bar, an avatar with initials beside two name lines,
 * a type chip with an icon, a trimmed details text, a date and a status badge. Every value is
 * bound by path, so the same tree serves whichever row object later becomes its DataContext. Theme
 * brushes are fetched through SetResource from this view when the row is built. Clicking runs the
 * bound SelectCommand, and IsSelected drives both the row background and the accent bar.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class RequestsView : UserControl
{
    /// <summary>
    /// Builds one clickable row. Every binding resolves against the row's DataContext, which must
    /// supply SelectCommand, IsSelected, Initials, R.EmployeeName, Who, Icon, R.TypeLabel, Details,
    /// When, StageStatus and Stage (a RequestItem).
    /// </summary>
    internal Control CreateRequestRow()
    {
        var row = new Button();
        // No CommandParameter is set, so SelectCommand runs without a parameter and must already
        // know which item it selects.
        row.Bind(Button.CommandProperty, new Binding("SelectCommand"));
        row.Padding = new Thickness(0);
        row.CornerRadius = new CornerRadius(0);
        // Only a bottom edge is drawn, so stacked rows get a single divider between them.
        row.BorderThickness = new Thickness(0, 0, 0, 1);
        SetResource(row, TemplatedControl.BorderBrushProperty, "Line2");
        row.HorizontalAlignment = HorizontalAlignment.Stretch;
        row.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        row.FontWeight = FontWeight.Normal;
        // The converter turns the boolean IsSelected into the background brush, so selecting a row
        // restyles it without rebuilding it.
        row.Bind(TemplatedControl.BackgroundProperty, new Binding("IsSelected") { Converter = WConv.RowSelected });

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.6*,*,2.6*,*,0.9*"),
            MinHeight = 56
        };
        grid.Classes.Add("tr");
        row.Content = grid;

        var accent = new Border
        {
            Width = 3,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // The accent spans every column but is 3 pixels wide and left-aligned, so it sits at the
        // row's left edge. It is added first, so later children draw above it.
        Grid.SetColumnSpan(accent, 5);
        SetResource(accent, Border.BackgroundProperty, "Primary");
        accent.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        grid.Children.Add(accent);

        // With no column set, the panel falls in column 0.
        var nameColumn = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        grid.Children.Add(nameColumn);

        var avatar = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(16)
        };
        SetResource(avatar, Border.BackgroundProperty, "Gold100");
        nameColumn.Children.Add(avatar);

        var initials = new TextBlock();
        initials.Bind(TextBlock.TextProperty, new Binding("Initials"));
        SetResource(initials, TextBlock.ForegroundProperty, "Gold600");
        initials.FontWeight = FontWeight.Bold;
        initials.FontSize = 12;
        initials.HorizontalAlignment = HorizontalAlignment.Center;
        initials.VerticalAlignment = VerticalAlignment.Center;
        initials.Margin = new Thickness(0);
        avatar.Child = initials;

        var titles = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        nameColumn.Children.Add(titles);

        var title = new TextBlock();
        // The path walks into the R property of the DataContext.
        title.Bind(TextBlock.TextProperty, new Binding("R.EmployeeName"));
        title.FontWeight = FontWeight.Bold;
        title.Margin = new Thickness(0);
        titles.Children.Add(title);

        var code = new TextBlock();
        code.Bind(TextBlock.TextProperty, new Binding("Who"));
        code.Classes.Add("small");
        code.Margin = new Thickness(0);
        titles.Children.Add(code);

        var category = new Border { CornerRadius = new CornerRadius(8) };
        Grid.SetColumn(category, 1);
        SetResource(category, Border.BackgroundProperty, "Blue100");
        category.Padding = new Thickness(8, 3, 8, 3);
        category.HorizontalAlignment = HorizontalAlignment.Left;
        category.VerticalAlignment = VerticalAlignment.Center;
        category.Margin = new Thickness(12, 0, 12, 0);
        grid.Children.Add(category);

        var categoryContent = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5
        };
        category.Child = categoryContent;

        var icon = new Icon();
        icon.Bind(Icon.KindProperty, new Binding("Icon"));
        icon.Width = 13;
        icon.Height = 13;
        SetResource(icon, Icon.ForegroundProperty, "Primary");
        categoryContent.Children.Add(icon);

        var categoryName = new TextBlock();
        categoryName.Bind(TextBlock.TextProperty, new Binding("R.TypeLabel"));
        categoryName.FontSize = 12;
        categoryName.FontWeight = FontWeight.SemiBold;
        SetResource(categoryName, TextBlock.ForegroundProperty, "Primary");
        categoryName.Margin = new Thickness(0);
        categoryContent.Children.Add(categoryName);

        var summary = new TextBlock();
        Grid.SetColumn(summary, 2);
        summary.Bind(TextBlock.TextProperty, new Binding("Details"));
        // Details are cut with an ellipsis, not wrapped, so every row keeps the grid's minimum
        // height of 56.
        summary.TextTrimming = TextTrimming.CharacterEllipsis;
        SetResource(summary, TextBlock.ForegroundProperty, "Ink2");
        grid.Children.Add(summary);

        var date = new TextBlock();
        Grid.SetColumn(date, 3);
        date.Bind(TextBlock.TextProperty, new Binding("When"));
        // Left-to-right order is forced for the date even if the view flows the other way. Right
        // alignment pushes the text to the column's right edge.
        date.FlowDirection = FlowDirection.LeftToRight;
        date.HorizontalAlignment = HorizontalAlignment.Right;
        SetResource(date, TextBlock.ForegroundProperty, "Ink2");
        grid.Children.Add(date);

        var status = new StatusBadge();
        Grid.SetColumn(status, 4);
        // The badge takes its status and its text from two separate paths.
        status.Bind(StatusBadge.StatusProperty, new Binding("StageStatus"));
        status.Bind(StatusBadge.TextProperty, new Binding("Stage"));
        status.Margin = new Thickness(12, 0, 12, 0);
        grid.Children.Add(status);

        return row;
    }

    private void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // The lookup starts at this view, not at the target, because a new control has no parent
        // yet to search upward from. The brush is stored as a local value at that moment.
        target.SetValue(property, this.FindResource(key));
    }
}
