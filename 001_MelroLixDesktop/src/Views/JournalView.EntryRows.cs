/*
 * Builds the visual card for one journal entry from code. A Border holds a three-column header
 * (entry number; description over a date and source line; status badge and total) above an
 * ItemsControl that lays out the entry's lines. Each line control comes from BuildEntryLine. Every
 * value arrives through bindings on the inherited DataContext, so nothing is stored on the view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

/// <summary>يومية — كاش وحسابات (XAML بدون IDs).</summary>
public partial class JournalView : UserControl
{
    /// <summary>
    /// Builds one entry card. Every binding is relative to the row's DataContext, an EntryRow:
    /// Cancelled, E, Date, Meta, Total and Lines.
    /// </summary>
    private Control BuildEntryRow()
    {
        // Only the top edge is drawn, so stacked cards are divided by a single rule; the `as` cast
        // leaves the brush null if the resource is missing or is not a brush.
        var card = new Border
        {
            BorderBrush = this.FindResource("Line2") as IBrush,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(16, 10, 16, 10),
        };
        // Opacity follows Cancelled through Faded, so a reversed entry fades.
        card.Bind(Visual.OpacityProperty, new Binding("Cancelled") { Converter = Conv.Faded });

        // The outer columns size to their content, and the star column takes the rest, which
        // bounds the description's width.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

        // Left-to-right is forced so the number reads in order whatever the surrounding flow
        // direction is.
        var number = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FlowDirection = FlowDirection.LeftToRight,
            Foreground = this.FindResource("Primary") as IBrush,
            VerticalAlignment = VerticalAlignment.Center,
        };
        number.Bind(TextBlock.TextProperty, new Binding("E.No"));
        header.Children.Add(number);

        var middle = new StackPanel { Margin = new Thickness(12, 0, 12, 0) };
        Grid.SetColumn(middle, 1);

        var description = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        // Trimming takes effect only because the star column caps this block's width.
        description.Bind(TextBlock.TextProperty, new Binding("E.Description"));
        middle.Children.Add(description);

        var meta = new TextBlock();
        meta.Classes.Add("small");
        var date = new Run();
        // OneWay keeps the Run from writing back into Date.
        date.Bind(Run.TextProperty, new Binding("Date") { Mode = BindingMode.OneWay });
        var source = new Run();
        source.Bind(Run.TextProperty, new Binding("Meta") { Mode = BindingMode.OneWay });
        // The separator Run is fixed text, while the two bound Runs update independently.
        meta.Inlines = new InlineCollection { date, new Run("  ·  "), source };
        middle.Children.Add(meta);
        header.Children.Add(middle);

        var side = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(side, 2);

        var badge = new StatusBadge();
        badge.Bind(StatusBadge.StatusProperty, new Binding("E.Status"));
        side.Children.Add(badge);

        // The total is forced left-to-right like the entry number.
        var total = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FlowDirection = FlowDirection.LeftToRight,
        };
        total.Bind(TextBlock.TextProperty, new Binding("Total"));
        side.Children.Add(total);
        header.Children.Add(side);

        var lines = new ItemsControl
        {
            Margin = new Thickness(0),
            ItemTemplate = new FuncDataTemplate<LineRowJ>((_, _) => BuildEntryLine()),
        };
        lines.Bind(ItemsControl.ItemsSourceProperty, new Binding("Lines"));

        card.Child = new StackPanel { Spacing = 6, Children = { header, lines } };
        return card;
    }
}
