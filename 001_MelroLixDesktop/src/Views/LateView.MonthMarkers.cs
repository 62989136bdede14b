/*
 * Static factories build three controls: a horizontal row with 3-pixel gaps, an empty wrap panel,
 * and a 14-pixel rounded square whose fill, stroke and dash pattern come from converters.
 */
namespace MelroLix.Desktop.Views
{
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Shapes;
    using Avalonia.Data;
    using Avalonia.Layout;
    using MelroLix.Desktop.ViewModels;

    public partial class LateView : UserControl
    {
        private static Control CreateMarkerRow()
        {
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 3
            };
        }

        private static Control CreateRecentMarker()
        {
            var marker = new Rectangle
            {
                Width = 14,
                Height = 14,
                RadiusX = 4,
                RadiusY = 4
            };
            // Each binding has no path, so its converter receives the marker's whole data context,
            // and the look follows whatever item the marker is bound to.
            marker.Bind(Shape.FillProperty, new Binding { Converter = Ded.RecentFill });
            marker.Bind(Shape.StrokeProperty, new Binding { Converter = Ded.RecentStroke });
            marker.StrokeThickness = 1.5;
            marker.Bind(Shape.StrokeDashArrayProperty, new Binding { Converter = Ded.RecentDash });
            return marker;
        }

        private static Control CreateEntryPanel()
        {
            return new WrapPanel();
        }
    }
}
