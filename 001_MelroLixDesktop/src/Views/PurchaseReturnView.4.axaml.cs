using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace MelroLix.Desktop.Views
{
    public partial class PurchaseReturnView : UserControl
    {
        private static Control BuildItemBadge()
        {
            var border = new Border();
            // Bound rather than assigned, so the brush resolves once attached and follows resource
            // changes.
            border.Bind(Border.BackgroundProperty, border.GetResourceObservable("Blue50"));
            border.CornerRadius = new CornerRadius(5, 5, 5, 5);
            border.Padding = new Thickness(6, 1, 6, 1);
            border.Margin = new Thickness(0, 0, 4, 3);

            var text = new TextBlock();
            border.Child = text;
            // An empty Binding has no path, so the text shows the whole DataContext item.
            text.Bind(TextBlock.TextProperty, new Binding());
            text.FontSize = 11;
            // Keeps left-to-right order even inside a right-to-left layout.
            text.FlowDirection = FlowDirection.LeftToRight;
            text.Margin = new Thickness(0, 0, 0, 0);

            return border;
        }
    }
}
