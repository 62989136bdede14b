/*
 * Builds the two templates for a strip of step tiles: one lays the items out in a five-column
 * uniform grid, and the other draws each item as a rounded border around centred bold text. The
 * bindings name their properties as strings, so they are looked up on each item at runtime.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace MelroLix.Desktop.Views;

public partial class CamTestView : UserControl
{
    private static ITemplate<Panel?> CreateTilePanelTemplate()
    {
        // The number of rows follows from the item count. For example, seven items give two rows,
        // with three cells left empty.
        return new FuncTemplate<Panel?>(() => new UniformGrid
        {
            Columns = 5
        });
    }

    private static IDataTemplate CreateTileTemplate()
    {
        // The item type is plain object, so this template accepts any item.
        return new FuncDataTemplate<object>((item, scope) =>
        {
            var border = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(0, 2, 0, 2),
                Margin = new Thickness(2, 0, 2, 0)
            };
            // These paths resolve against the tile's DataContext, a StepChip (Bg, Label, Fg).
            border.Bind(Border.BackgroundProperty, new Binding("Bg"));

            var text = new TextBlock
            {
                FontSize = 10.5,
                FontWeight = FontWeight.SemiBold,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            text.Bind(TextBlock.TextProperty, new Binding("Label"));
            text.Bind(TextBlock.ForegroundProperty, new Binding("Fg"));

            // The text block is the border's only child, so the coloured background fills the tile
            // around the label.
            border.Child = text;
            return border;
        });
    }
}
