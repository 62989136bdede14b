/*
 * Builds in code the visual template for one request row: a bordered four-column grid holding an
 * icon tile, a stacked text area, an amount and action buttons. Every changing value and every
 * command comes from a binding with no explicit source, so the row shows data only once it has a
 * DataContext that exposes those property paths. Brushes are looked up in application resources
 * while the tree is built, so the method needs Application.Current to be set and the named
 * resource keys to be registered by then.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class AfterSaleView : UserControl
{
    /// <summary>
    /// Static and stateless, so each call returns a new, independent control tree that has not yet
    /// been given any data.
    /// </summary>
    private static Control BuildRequestRow()
    {
        // Only the top edge has a 1-unit border, which draws a divider above each row. In the
        // grid, columns one, three and four size to their content and the star column takes the
        // remaining width. The middle text therefore wraps when the row narrows, instead of
        // pushing the amount and buttons out of view. The tile sets no Grid.Column, so it falls
        // into column 0 by default.
        return new Border
        {
            BorderBrush   = (Avalonia.Media.IBrush)Application.Current!.FindResource("Line2")!,
            BorderThickness = new Avalonia.Thickness(0, 1, 0, 0),
            Padding       = new Avalonia.Thickness(16, 12, 16, 12),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(0, GridUnitType.Auto),
                    new ColumnDefinition(1, GridUnitType.Star),
                    new ColumnDefinition(0, GridUnitType.Auto),
                    new ColumnDefinition(0, GridUnitType.Auto),
                },
                Children =
                {
                    new Border
                    {
                        // The 38x38 tile is top-aligned so it stays level with the title when the
                        // middle column wraps onto several lines. The icon's kind comes from the
                        // bound "Icon" path.
                        Width  = 38, Height = 38,
                        CornerRadius      = new Avalonia.CornerRadius(11),
                        Background        = (Avalonia.Media.IBrush)Application.Current.FindResource("Blue50")!,
                        VerticalAlignment = VerticalAlignment.Top,
                        Child = new Icon
                        {
                            [!Icon.KindProperty] = new Avalonia.Data.Binding("Icon"),
                            Width = 18, Height = 18,
                            Foreground = (Avalonia.Media.IBrush)Application.Current.FindResource("Primary")!,
                        },
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Margin  = new Avalonia.Thickness(12, 0, 12, 0),
                        Spacing = 2,
                        Children =
                        {
                            new StackPanel
                            {
                                // Title and status badge sit side by side, 8 units apart. The
                                // badge's status is bound through the nested "O.Status" path.
                                Orientation = Orientation.Horizontal, Spacing = 8,
                                Children =
                                {
                                    new Button
                                    {
                                        // The title text is wrapped in a link-styled button, so
                                        // clicking the title runs the bound OpenCustomerCommand
                                        // rather than being plain text.
                                        Classes = { "link" },
                                        [!Button.CommandProperty] = new Avalonia.Data.Binding("OpenCustomerCommand"),
                                        Content = new TextBlock
                                        {
                                            [!TextBlock.TextProperty] = new Avalonia.Data.Binding("Title"),
                                            FontWeight = Avalonia.Media.FontWeight.Bold, FontSize = 13.5,
                                            Foreground = (Avalonia.Media.IBrush)Application.Current.FindResource("Ink")!,
                                        },
                                    },
                                    new StatusBadge
                                    {
                                        [!StatusBadge.StatusProperty] = new Avalonia.Data.Binding("O.Status"),
                                    },
                                },
                            },
                            new TextBlock
                            {
                                Foreground   = (Avalonia.Media.IBrush)Application.Current.FindResource("Ink2")!,
                                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                                Inlines =
                                {
                                    new Avalonia.Controls.Documents.Run
                                    {
                                        // The fixed label run and the bound reason run share one
                                        // wrapping TextBlock, so they flow as a single paragraph.
                                        // The label is muted, and the reason run is bound
                                        // explicitly one-way so it only reflects the source value.
                                        // Below it, the effect pill is left-aligned so it shrinks
                                        // to fit its text instead of stretching across the column.
                                        // The last line uses the "small" class for the bound Meta
                                        // text.
                                        Text       = "السبب: ",
                                        Foreground = (Avalonia.Media.IBrush)Application.Current.FindResource("Muted")!,
                                    },
                                    new Avalonia.Controls.Documents.Run
                                    {
                                        [!Avalonia.Controls.Documents.Run.TextProperty] = new Avalonia.Data.Binding("O.Reason") { Mode = Avalonia.Data.BindingMode.OneWay },
                                    },
                                },
                            },
                            new Border
                            {
                                Background        = (Avalonia.Media.IBrush)Application.Current.FindResource("Gold100")!,
                                CornerRadius      = new Avalonia.CornerRadius(8),
                                Padding           = new Avalonia.Thickness(8, 4, 8, 4),
                                HorizontalAlignment = HorizontalAlignment.Left,
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Avalonia.Data.Binding("O.Effect"),
                                    FontSize         = 12,
                                    Foreground       = (Avalonia.Media.IBrush)Application.Current.FindResource("Gold600")!,
                                    TextWrapping     = Avalonia.Media.TextWrapping.Wrap,
                                },
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Avalonia.Data.Binding("Meta"),
                                Classes = { "small" },
                            },
                        },
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty]  = 2,
                        [!TextBlock.TextProperty] = new Avalonia.Data.Binding("AmountText"),
                        FontSize      = 17, FontWeight = Avalonia.Media.FontWeight.Bold,
                        FlowDirection = Avalonia.Media.FlowDirection.LeftToRight,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin        = new Avalonia.Thickness(12, 0, 12, 0),
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 3,
                        Orientation = Orientation.Horizontal, Spacing = 6,
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new Button
                            {
                                // Column 2 holds the amount, whose FlowDirection is forced to
                                // LeftToRight so its characters lay out that way whatever
                                // direction the row inherits. This column holds the actions. The
                                // square print button has no visibility binding, so it shows on
                                // every row. Reject and approve both bind IsVisible to CanDecide,
                                // so they appear and disappear together. Approve's icon and label
                                // use fixed white immutable brushes instead of resource lookups.
                                Classes = { "square" },
                                [!Button.CommandProperty] = new Avalonia.Data.Binding("PrintCommand"),
                                [ToolTip.TipProperty] = "طباعة",
                                Content = new Icon { Kind = "printer", Width = 14, Height = 14 },
                            },
                            new Button
                            {
                                Classes = { "sm", "danger" },
                                Content = "رفض",
                                [!Button.CommandProperty]  = new Avalonia.Data.Binding("RejectCommand"),
                                [!Button.IsVisibleProperty] = new Avalonia.Data.Binding("CanDecide"),
                            },
                            new Button
                            {
                                Classes = { "sm", "primary" },
                                [!Button.CommandProperty]  = new Avalonia.Data.Binding("ApproveCommand"),
                                [!Button.IsVisibleProperty] = new Avalonia.Data.Binding("CanDecide"),
                                Content = new StackPanel
                                {
                                    Orientation = Orientation.Horizontal, Spacing = 5,
                                    Children =
                                    {
                                        new Icon { Kind = "check", Width = 13, Height = 13, Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Colors.White) },
                                        new TextBlock { Text = "اعتماد", Foreground = new Avalonia.Media.Immutable.ImmutableSolidColorBrush(Colors.White) },
                                    },
                                },
                            },
                        },
                    },
                },
            },
        };
    }
}
