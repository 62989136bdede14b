/*
 * Builds in code the visual for one request entry: a three-column grid holding a tinted icon
 * badge, a title and subtitle, and reject and approve buttons. The shared template calls the
 * builder afresh for each item, so every entry gets its own control tree. Item data reaches the
 * controls only through bindings to the data context by property name (Icon, Title, Subtitle,
 * RejectCommand, ApproveCommand). Colours come from resource observables, so they follow resource
 * changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class DashboardView : UserControl
{
    /// <summary>
    /// The lambda ignores both of its arguments, the data item and the namescope, because the
    /// bindings inside the built tree read the item from the data context.
    /// </summary>
    public static readonly IDataTemplate RequestItemTemplate =
        new FuncDataTemplate<object>((_, _) => BuildRequestItem());


    private static Control BuildRequestItem()
    {
        // The two Auto columns size to the badge and the buttons, and the star column takes the
        // remaining width, so long texts trim with an ellipsis rather than pushing the buttons
        // out.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 9, 0, 9)
        };

        // Icon badge
        var iconBox = new Border
        {
            Width = 34,
            Height = 34,
            CornerRadius = new CornerRadius(10)
        };
        iconBox.Bind(Border.BackgroundProperty, iconBox.GetResourceObservable("Blue100"));
        var kindIcon = new Icon
        {
            Width = 16,
            Height = 16
        };
        kindIcon.Bind(Icon.KindProperty, new Binding("Icon"));
        kindIcon.Bind(Icon.ForegroundProperty, kindIcon.GetResourceObservable("Primary"));
        iconBox.Child = kindIcon;
        grid.Children.Add(iconBox);

        // Title and subtitle
        var texts = new StackPanel
        {
            Margin = new Thickness(11, 0, 11, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(texts, 1);
        var title = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        texts.Children.Add(title);
        var subtitle = new TextBlock
        {
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        subtitle.Classes.Add("small");
        texts.Children.Add(subtitle);
        grid.Children.Add(texts);

        // Reject / approve actions
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6
        };
        // Column 2 is the trailing Auto column, so the buttons keep their natural width at the
        // row's end.
        Grid.SetColumn(actions, 2);

        var reject = new Button();
        reject.Classes.Add("square");
        reject.Classes.Add("danger");
        reject.Bind(Button.CommandProperty, new Binding("RejectCommand"));
        ToolTip.SetTip(reject, "رفض");
        reject.Content = new Icon
        {
            Kind = "x",
            Width = 14,
            Height = 14
        };
        actions.Children.Add(reject);

        var approve = new Button();
        approve.Classes.Add("square");
        approve.Classes.Add("primary");
        approve.Bind(Button.CommandProperty, new Binding("ApproveCommand"));
        ToolTip.SetTip(approve, "اعتماد");
        approve.Content = new Icon
        {
            Kind = "check",
            Width = 14,
            Height = 14,
            Foreground = Brushes.White
        };
        actions.Children.Add(approve);

        grid.Children.Add(actions);
        return grid;
    }
}
