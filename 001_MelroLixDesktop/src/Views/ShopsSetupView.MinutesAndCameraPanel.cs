/*
 * Builds, in code, the pieces the shop setup view uses: a text that shows a bound value as minutes,
 * and a four-column panel.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views;

public partial class ShopsSetupView : UserControl
{
    private Control BuildMinutesText()
    {
        var textBlock = new TextBlock();
        // The binding has no path, so the formatted value is the data context itself; a context of
        // 5 fills the {0} slot with 5.
        textBlock.Bind(TextBlock.TextProperty, new Binding
        {
            StringFormat = "{0} دقائق"
        });
        return textBlock;
    }

    private Panel BuildCamerasPanel()
    {
        var panel = new UniformGrid();
        // Template priority ranks below a local value, so a Columns value set locally on this
        // panel later takes precedence over 4.
        panel.SetValue(UniformGrid.ColumnsProperty, 4, BindingPriority.Template);
        return panel;
    }
}
