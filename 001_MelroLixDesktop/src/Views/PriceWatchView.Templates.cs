/*
 * Builds Avalonia templates in code for a grid of coloured cells. Each row item shows its Name in
 * a 50-pixel left column, and its Cells collection is laid out beside it as equal-width rounded
 * blocks in a one-row uniform grid. A separate caption template shows each bound item as small,
 * centred, muted text. The templates are factories, so every item they render gets its own new
 * controls.
 */
using System; using System.Collections.Generic; using System.ComponentModel; using System.Linq; using System.Net.Http; using System.Text.Json; using System.Threading.Tasks; using Avalonia; using Avalonia.Controls; using Avalonia.Controls.Primitives; using Avalonia.Controls.Templates; using Avalonia.Data; using Avalonia.Layout; using Avalonia.Media; using Avalonia.Threading; using CommunityToolkit.Mvvm.ComponentModel; namespace MelroLix.Desktop.Views { public partial class PriceWatchView : UserControl
{
    private static ITemplate<Panel> CreateSingleRowPanel()
    {
        // With Rows fixed at 1 and no column count, UniformGrid gives each child its own column,
        // so the cells share the width equally.
        return new FuncTemplate<Panel>(() => new UniformGrid { Rows = 1 });
    }

    private IDataTemplate CreateCaptionTemplate()
    {
        return new FuncDataTemplate<object>((item, scope) =>
        {
            var caption = new TextBlock
            {
                FontSize = 9.5,
                Foreground = this.FindResource("Muted") as IBrush,
                HorizontalAlignment = HorizontalAlignment.Center
            };
            // A path-less Binding binds to the data context itself, so the item's string form
            // becomes the caption text.
            caption.Bind(TextBlock.TextProperty, new Binding());
            return caption;
        });
    }

    private static IDataTemplate CreateRowTemplate()
    {
        return new FuncDataTemplate<object>((item, scope) =>
        {
            var row = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("50,*"),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var label = new TextBlock
            {
                FontSize = 11.5,
                VerticalAlignment = VerticalAlignment.Center
            };
            label.Bind(TextBlock.TextProperty, new Binding("Name"));
            row.Children.Add(label);

            var cells = new ItemsControl
            {
                FlowDirection = FlowDirection.LeftToRight,
                ItemsPanel = CreateSingleRowPanel(),
                ItemTemplate = CreateCellTemplate()
            };
            Grid.SetColumn(cells, 1);
            cells.Bind(ItemsControl.ItemsSourceProperty, new Binding("Cells"));
            row.Children.Add(cells);

            return row;
        });
    }

    private static IDataTemplate CreateCellTemplate()
    {
        return new FuncDataTemplate<IBrush>((brush, scope) =>
        {
            var cell = new Border
            {
                Height = 16,
                CornerRadius = new CornerRadius(4),
                Margin = new Thickness(1.5, 0, 1.5, 0)
            };
            // The cell's data context is the brush itself, so the path-less binding paints the
            // border with that brush.
            cell.Bind(Border.BackgroundProperty, new Binding());
            return cell;
        });
    }
}
}
