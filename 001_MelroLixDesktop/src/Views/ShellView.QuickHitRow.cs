/*
 * Builds one quick-hit result row in code and returns it as a full-width button; every binding
 * reads from the row's DataContext, so that item must expose IsSelected, the name parts, SubText,
 * BalanceText and a C object with Status and StatusLabel. Selection drives both the background and
 * a left marker. A click runs the enclosing view's OpenQuickCommand with the item as parameter.
 * The content is a two-column grid: text on the left, balance and status on the right.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class ShellView : Avalonia.Controls.UserControl
{
    private Control BuildQuickHitRow()
    {
        var button = new Button
        {
            Padding = new Thickness(16, 9, 16, 9),
            BorderThickness = new Thickness(0),
            CornerRadius = new CornerRadius(0),
            FontWeight = FontWeight.Normal,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        button.Bind(TemplatedControl.BackgroundProperty, new Binding("IsSelected") { Converter = PConv.SelectedBg });
        // The row's own DataContext is the item, so the command is looked up on the nearest
        // UserControl ancestor's DataContext instead.
        button.Bind(Button.CommandProperty, new Binding("DataContext.OpenQuickCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A path-less binding passes the whole row item to the command.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        button.Content = grid;

        var marker = new Border
        {
            Width = 3,
            Margin = new Thickness(-16, -9, 0, -9),
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        marker.Background = this.FindResource("Primary") as IBrush;
        marker.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        grid.Children.Add(marker);

        var textPanel = new StackPanel { Spacing = 2 };
        grid.Children.Add(textPanel);

        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        textPanel.Children.Add(title);

        // NamePre, NameHit and NamePost together form the full name; only the middle run gets the
        // fixed highlight brush.
        var before = new Run();
        before.Bind(Run.TextProperty, new Binding("NamePre"));
        title.Inlines!.Add(before);

        var match = new Run { Background = new ImmutableSolidColorBrush(0xFFFDEDB5) };
        match.Bind(Run.TextProperty, new Binding("NameHit"));
        title.Inlines.Add(match);

        var after = new Run();
        after.Bind(Run.TextProperty, new Binding("NamePost"));
        title.Inlines.Add(after);

        var subtitle = new TextBlock();
        subtitle.Bind(TextBlock.TextProperty, new Binding("SubText"));
        subtitle.Classes.Add("small");
        textPanel.Children.Add(subtitle);

        var sidePanel = new StackPanel
        {
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0),
        };
        // Column 1 is Auto, so this panel keeps its width while the star column shrinks and the
        // title trims with an ellipsis.
        Grid.SetColumn(sidePanel, 1);
        grid.Children.Add(sidePanel);

        var amount = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Left,
        };
        amount.Bind(TextBlock.TextProperty, new Binding("BalanceText"));
        sidePanel.Children.Add(amount);

        var badge = new StatusBadge();
        badge.Bind(StatusBadge.StatusProperty, new Binding("C.Status"));
        badge.Bind(StatusBadge.TextProperty, new Binding("C.StatusLabel"));
        sidePanel.Children.Add(badge);

        return button;
    }
}
