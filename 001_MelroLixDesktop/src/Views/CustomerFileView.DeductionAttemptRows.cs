/*
 * Builds in code a reusable row for one deduction attempt, where every cell gets its data from
 * bindings against the row's data context rather than from set values. A seven-column grid holds
 * three numeric text cells, a status badge, a day cell, an accounts-match cell and a file cell
 * with a copies badge. The returned Border wraps the grid and draws a rule above it. Theme colours
 * go through UseResource, so brushes follow resource changes instead of being fixed at build time.
 */
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

// Deduction attempts of a customer file: rows in order with month, reference,
// amount and status.
public partial class CustomerFileView : UserControl
{

    // One attempt row: month, reference, amount, status, day, accounts label and file.
    internal static Control BuildLineRow()
    {
        // Star widths share the width in proportion: the seven values sum to 8.2, so the status
        // column at 2* gets about 24% and the month column at 0.8* about 10%.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("0.8*,0.9*,0.8*,2*,*,1.3*,1.4*"),
            MinHeight = 42
        };
        grid.Classes.Add("tr");

        var month = new TextBlock { FontSize = 12.5 };
        // A binding with no source resolves against the inherited DataContext, so the caller must
        // supply an item exposing Month, Reference, Amount, Day, File and the other paths used
        // here.
        month.Bind(TextBlock.TextProperty, new Binding("Month"));
        grid.Children.Add(month);

        var reference = new TextBlock { FontSize = 12.5, HorizontalAlignment = HorizontalAlignment.Right };
        // The numeric columns share the "num" class and right alignment, so styles can treat them
        // as one group.
        reference.Classes.Add("num");
        Grid.SetColumn(reference, 1);
        reference.Bind(TextBlock.TextProperty, new Binding("Reference"));
        grid.Children.Add(reference);

        var amount = new TextBlock { FontSize = 12.5, HorizontalAlignment = HorizontalAlignment.Right };
        amount.Classes.Add("num");
        Grid.SetColumn(amount, 2);
        amount.Bind(TextBlock.TextProperty, new Binding("Amount"));
        grid.Children.Add(amount);

        var status = new StatusBadge { Margin = new Thickness(12, 0, 12, 0) };
        Grid.SetColumn(status, 3);
        // Status and text are bound separately, so the badge's look and its wording come from two
        // different item properties.
        status.Bind(StatusBadge.StatusProperty, new Binding("BadgeStatus"));
        status.Bind(StatusBadge.TextProperty, new Binding("BadgeText"));
        grid.Children.Add(status);

        var day = new TextBlock
        {
            FontWeight = FontWeight.Normal,
            FontSize = 12.5,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        day.Classes.Add("num");
        Grid.SetColumn(day, 4);
        day.Bind(TextBlock.TextProperty, new Binding("Day"));
        grid.Children.Add(day);

        // A Panel draws its children in the same space, so which of the three alternatives below
        // appears depends entirely on the item's InAccounts, NotInAccounts and NoAccounts flags.
        var match = new Panel
        {
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(match, 5);

        var matched = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        matched.Bind(Visual.IsVisibleProperty, new Binding("InAccounts"));
        var linkIcon = new Icon { Kind = "link-2", Width = 14, Height = 14 };
        UseResource(linkIcon, Icon.ForegroundProperty, "Ok");
        matched.Children.Add(linkIcon);
        var matchedName = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 12,
            Margin = new Thickness(0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        // The path reads AccountsLabel from the item's A property, and both label variants below
        // use that same path.
        matchedName.Bind(TextBlock.TextProperty, new Binding("A.AccountsLabel"));
        UseResource(matchedName, TextBlock.ForegroundProperty, "Ok");
        matched.Children.Add(matchedName);
        match.Children.Add(matched);

        var partialName = new TextBlock
        {
            FontSize = 12,
            Margin = new Thickness(0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        partialName.Bind(TextBlock.TextProperty, new Binding("A.AccountsLabel"));
        partialName.Bind(Visual.IsVisibleProperty, new Binding("NotInAccounts"));
        UseResource(partialName, TextBlock.ForegroundProperty, "Part");
        // The tooltip repeats the full label because the visible text may be cut off with an
        // ellipsis in a narrow column.
        partialName.Bind(ToolTip.TipProperty, new Binding("A.AccountsLabel"));
        match.Children.Add(partialName);

        // The dash is fixed text and is not bound, so it only needs the visibility flag.
        var unmatched = new TextBlock { Text = "—", Margin = new Thickness(0) };
        unmatched.Bind(Visual.IsVisibleProperty, new Binding("NoAccounts"));
        UseResource(unmatched, TextBlock.ForegroundProperty, "Muted");
        match.Children.Add(unmatched);
        grid.Children.Add(match);

        var codeCell = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(codeCell, 6);

        // Forced left-to-right so the file keeps its character order even when the surrounding
        // layout flows right-to-left.
        var file = new TextBlock
        {
            FontSize = 11,
            FlowDirection = FlowDirection.LeftToRight,
            Margin = new Thickness(0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        file.Bind(TextBlock.TextProperty, new Binding("File"));
        UseResource(file, TextBlock.ForegroundProperty, "Muted");
        codeCell.Children.Add(file);

        var copies = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(5, 0, 5, 0)
        };
        UseResource(copies, Border.BackgroundProperty, "Line2");
        // The copies badge is hidden unless HasCopies is true, while its tooltip is constant text
        // shared by all rows.
        copies.Bind(Visual.IsVisibleProperty, new Binding("HasCopies"));
        ToolTip.SetTip(copies, "قدّم البريد الأمر بعدد نسخه، والأسطر المتطابقة معروضة مرة واحدة");
        var copiesText = new TextBlock
        {
            FontSize = 10.5,
            FontWeight = FontWeight.Bold,
            Margin = new Thickness(0),
            FlowDirection = FlowDirection.LeftToRight
        };
        copiesText.Bind(TextBlock.TextProperty, new Binding("Copies"));
        UseResource(copiesText, TextBlock.ForegroundProperty, "Ink2");
        copies.Child = copiesText;
        codeCell.Children.Add(copies);
        grid.Children.Add(codeCell);

        // The one-unit top border puts a separator line between stacked rows, and the caller
        // receives this Border, not the grid.
        var row = new Border { BorderThickness = new Thickness(0, 1, 0, 0), Child = grid };
        UseResource(row, Border.BorderBrushProperty, "Line2");
        return row;
    }

    /// <summary>
    /// GetResourceObservable looks up the key from the control's place in the tree and pushes a new
    /// value when the resource changes or the control is attached, so the bound brush keeps up with
    /// the theme.
    /// </summary>
    private static void UseResource(Control control, AvaloniaProperty property, string key) =>
        control.Bind(property, control.GetResourceObservable(key));
}
