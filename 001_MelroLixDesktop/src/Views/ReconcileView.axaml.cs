/*
 * Builds code-only templates for the view's lists: text items bound to Label or Title, a filter
 * chip, and panels that lay items out wrapping or in a single row. Each data template is typed to
 * object and binds by property name, so items must expose those names at runtime. The chip and
 * item templates build a new control tree for each item. The panel templates return a new panel on
 * each call.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MelroLix.Desktop.Views;

public partial class ReconcileView : UserControl
{
    /// <summary>
    /// Shows only the item's Label as plain text, with no chip styling.
    /// </summary>
    private static readonly FuncDataTemplate<object> LabelTemplate = new FuncDataTemplate<object>((item, scope) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label")
        });

    /// <summary>
    /// Chips flow onto the next line when a row runs out of width.
    /// </summary>
    private static readonly FuncTemplate<Panel> ChipPanelTemplate = new FuncTemplate<Panel>(() => new WrapPanel());

    private static readonly FuncDataTemplate<object> ChipTemplate = new FuncDataTemplate<object>((item, scope) =>
    {
        // Radius 9 matches the button's CornerRadius, so the bound stroke and fill follow the
        // chip's rounded edge.
        var outline = new Rectangle
        {
            RadiusX = 9d,
            RadiusY = 9d,
            [!Shape.FillProperty] = new Binding("Bg"),
            [!Shape.StrokeProperty] = new Binding("Stroke"),
            StrokeThickness = 1d,
            [!Shape.StrokeDashArrayProperty] = new Binding("Dash")
        };

        var dot = new Ellipse
        {
            Width = 7d,
            Height = 7d,
            [!Shape.FillProperty] = new Binding("Dot"),
            VerticalAlignment = VerticalAlignment.Center
        };

        var label = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Label"),
            [!TextBlock.ForegroundProperty] = new Binding("Fg"),
            FontSize = 12.5d,
            FontWeight = FontWeight.SemiBold
        };

        // Visibility follows ShowYear, so a chip without its year leaves no empty gap after the
        // label.
        var badge = new Border
        {
            Background = new ImmutableSolidColorBrush(0x27FFFFFFu),
            CornerRadius = new CornerRadius(6d),
            Padding = new Thickness(6d, 0d, 6d, 0d),
            [!Visual.IsVisibleProperty] = new Binding("ShowYear"),
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Year"),
                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu),
                FontSize = 11d,
                Opacity = 0.85d
            }
        };

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6d,
            Margin = new Thickness(11d, 6d, 11d, 6d),
            Children = { dot, label, badge }
        };

        // Zero padding and border let the outline and the content, stacked in one Panel, cover the
        // same area. The outline comes first, so it draws beneath the content. The right and
        // bottom margins space chips apart in the wrap panel.
        return new Button
        {
            [!Button.CommandProperty] = new Binding("PickCommand"),
            Padding = new Thickness(0d),
            Margin = new Thickness(0d, 0d, 6d, 4d),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0d),
            CornerRadius = new CornerRadius(9d),
            Content = new Panel
            {
                Children = { outline, content }
            }
        };
    });

    private static readonly FuncDataTemplate<object> TitleTemplate = new FuncDataTemplate<object>((item, scope) =>
        new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Title")
        });

    private static readonly FuncTemplate<Panel> SingleRowPanelTemplate = new FuncTemplate<Panel>(() =>
    {
        var grid = new UniformGrid();
        // One row gives every item an equal share of the width. Template priority lets a local
        // value set later override it.
        grid.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        return grid;
    });
}
