/*
 * Builds a horizontal status item: a small dot filled from the Blue500 resource beside a label
 * bound to Name on the inherited data context.
 */
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MelroLix.Desktop.Views
{
    public partial class ShellView : UserControl
    {
        private Control BuildStatusItem()
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8
            };

            var dot = new Ellipse
            {
                Width = 8,
                Height = 8,
                VerticalAlignment = VerticalAlignment.Center
            };
            var fill = this.FindResource("Blue500");
            // A brush resource is used directly and a Color is wrapped in a SolidColorBrush; any
            // other value, including a missing resource, leaves the dot unfilled.
            dot.Fill = fill as IBrush ?? (fill is Color color ? new SolidColorBrush(color) : null);
            panel.Children.Add(dot);

            var text = new TextBlock();
            // The binding has no explicit source, so Name is resolved on the DataContext.
            text.Bind(TextBlock.TextProperty, new Binding("Name"));
            panel.Children.Add(text);

            return panel;
        }
    }
}
