/*
 * Builds in code the two item templates used for dashboard chart rows. The legend row shows a dot,
 * a label and a percentage, and the bar row shows a name, a track holding a filled bar, and an
 * amount. Each template call creates a new row whose children bind by property name to the
 * data-context item. Because the item type is object, the bindings resolve by name at runtime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        // Both lambdas ignore their arguments and return a new control tree per item. They are
        // assigned before InitializeComponent, so the properties are already non-null while the
        // markup loads.
        LegendItemTemplate = new FuncDataTemplate<object>((_, _) => BuildLegendRow());
        BarItemTemplate = new FuncDataTemplate<object>((_, _) => BuildBarRow());
        InitializeComponent();
    }

    public FuncDataTemplate<object> LegendItemTemplate { get; }

    public FuncDataTemplate<object> BarItemTemplate { get; }

    /// <summary>
    /// The columns are an auto-sized dot, a label that takes the remaining width, and an auto-sized
    /// value on the right.
    /// </summary>
    private Control BuildLegendRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 4, 0, 4)
        };

        var dot = new Ellipse
        {
            Width = 9,
            Height = 9,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Color binds to Fill, so the item's Color value must be usable as a brush.
        dot.Bind(Shape.FillProperty, new Binding("Color"));
        row.Children.Add(dot);

        var label = new TextBlock
        {
            FontSize = 12.5,
            Margin = new Thickness(8, 0, 8, 0)
        };
        Grid.SetColumn(label, 1);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        row.Children.Add(label);

        var value = new TextBlock
        {
            FontSize = 12.5
        };
        Grid.SetColumn(value, 2);
        value.Bind(TextBlock.TextProperty, new Binding("Pct"));
        // The "num" class lets styles target numeric text.
        value.Classes.Add("num");
        row.Children.Add(value);

        return row;
    }

    /// <summary>
    /// The fixed 100 and 64 pixel columns keep bars aligned from row to row, and longer names are
    /// trimmed with an ellipsis.
    /// </summary>
    private Control BuildBarRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("100,*,64"),
            Margin = new Thickness(0, 6, 0, 6)
        };

        var label = new TextBlock
        {
            FontSize = 12.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        label.Bind(TextBlock.TextProperty, new Binding("Name"));
        row.Children.Add(label);

        var track = new Border
        {
            Height = 8,
            CornerRadius = new CornerRadius(8),
            Margin = new Thickness(8, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(track, 1);
        // The track gets a background only when the "Line2" resource exists, and the `as` cast
        // yields null if that resource is not a brush.
        if (this.TryFindResource("Line2", out var trackBrush))
        {
            track.Background = trackBrush as IBrush;
        }

        var bar = new Border
        {
            Height = 8,
            CornerRadius = new CornerRadius(8),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // BarWidth is used directly as a pixel width, left-aligned inside the track, so items must
        // supply an absolute width rather than a fraction.
        bar.Bind(Layoutable.WidthProperty, new Binding("BarWidth"));
        // Relative points make the gradient span the bar's own width, however long it is.
        var gradient = new LinearGradientBrush
        {
            StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
            EndPoint = new RelativePoint(1, 0, RelativeUnit.Relative)
        };
        gradient.GradientStops.Add(new GradientStop(Color.FromUInt32(0xFF2A5FA8), 0));
        gradient.GradientStops.Add(new GradientStop(Color.FromUInt32(0xFF0F3366), 1));
        bar.Background = gradient;
        track.Child = bar;
        row.Children.Add(track);

        var value = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 12.5,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(value, 2);
        value.Bind(TextBlock.TextProperty, new Binding("Amount"));
        value.Classes.Add("num");
        row.Children.Add(value);

        return row;
    }
}
