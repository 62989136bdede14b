/*
 * Builds in code the panel and per-item visual for a selectable camera list. The items panel wraps
 * entries across rows. The item template gives each entry a bordered checkbox showing its Name and
 * ChannelText. All values come from bindings that resolve against the item as data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MelroLix.Desktop.Views;

public partial class CamTestView : UserControl
{
    private static ITemplate<Panel?> CreateCameraItemsPanel() =>
        new FuncTemplate<Panel?>(() => new WrapPanel());

    private static IDataTemplate CreateCameraItemTemplate() =>
        new FuncDataTemplate<object>((item, scope) => BuildCameraItem());

    private static Control BuildCameraItem()
    {
        var border = new Border
        {
            Margin = new Thickness(0, 0, 7, 7),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(8, 3, 8, 3),
            Background = Brushes.White
        };
        // The brush follows the "Line" resource found from the border's place in the tree, so it
        // updates when that resource changes.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("Line"));

        var checkBox = new CheckBox();
        // IsChecked binds two-way by default, so toggling writes back to the item's IsChecked.
        checkBox.Bind(CheckBox.IsCheckedProperty, new Binding("IsChecked"));
        border.Child = checkBox;

        var content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        checkBox.Content = content;

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            FontSize = 12.5
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        content.Children.Add(nameText);

        var statusText = new TextBlock
        {
            FlowDirection = FlowDirection.LeftToRight,
            VerticalAlignment = VerticalAlignment.Center
        };
        statusText.Bind(TextBlock.TextProperty, new Binding("ChannelText"));
        statusText.Classes.Add("small");
        content.Children.Add(statusText);

        return border;
    }
}
