/*
 * Builds one chart column in code, with a caption under a stack of three bars whose heights bind
 * to the data context's Requests, Counts and Prices values, used directly as heights.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MelroLix.Desktop.Views;

public partial class EmployeePerformanceView : UserControl
{
    private Control BuildPerformanceColumn()
    {
        var column = new DockPanel
        {
            Margin = new Thickness(3, 0, 3, 0)
        };

        var caption = new TextBlock();
        column.Children.Add(caption);
        // The caption is docked before the bars are added, so the bars, as the DockPanel's last
        // child, fill the space above it.
        DockPanel.SetDock(caption, Dock.Bottom);
        caption.Bind(TextBlock.TextProperty, new Binding("Label"));
        caption.FontSize = 10;
        caption.Foreground = this.FindResource("Muted") as IBrush;
        caption.HorizontalAlignment = HorizontalAlignment.Center;

        var bars = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Bottom
        };
        column.Children.Add(bars);

        var goldBar = new Border();
        // StackPanel stacks in add order, so this bar sits on top and alone gets rounded top
        // corners.
        bars.Children.Add(goldBar);
        goldBar.Bind(Layoutable.HeightProperty, new Binding("Requests"));
        goldBar.Background = this.FindResource("Gold") as IBrush;
        goldBar.CornerRadius = new CornerRadius(3, 3, 0, 0);

        var violetBar = new Border();
        bars.Children.Add(violetBar);
        violetBar.Bind(Layoutable.HeightProperty, new Binding("Counts"));
        violetBar.Background = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF7C3AED));

        var blueBar = new Border();
        bars.Children.Add(blueBar);
        blueBar.Bind(Layoutable.HeightProperty, new Binding("Prices"));
        blueBar.Background = this.FindResource("Blue500") as IBrush;

        return column;
    }
}
