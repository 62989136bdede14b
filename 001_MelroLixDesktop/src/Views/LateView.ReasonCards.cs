/*
 * Builds in code the per-item template for LateView's reason cards. Each card is a borderless
 * button wrapping a bordered card whose icon, label, amount, count and badge all bind to
 * properties of the item. Clicking the card runs SetReasonCommand from the enclosing UserControl's
 * DataContext, passing the item's R.Key. The WhoText converter turns R.WhoKind into the badge
 * text.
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

public partial class LateView : UserControl
{
    /// <summary>
    /// The lambda ignores both of its arguments, so every card is built the same way. All per-item
    /// content comes from bindings against the DataContext the template host assigns.
    /// </summary>
    internal static FuncDataTemplate<object> ReasonCardTemplate { get; } = new((_, _) => BuildReasonCard());

    /// <summary>Who has to act, from the reason's who kind.</summary>
    private static readonly Avalonia.Data.Converters.IValueConverter WhoText =
        new Avalonia.Data.Converters.FuncValueConverter<string?, string>(k => k switch
        {
            "customer" => "على العميل", "company" => "على الشركة", "post" => "على البريد", _ => "على المتجر"
        });

    /// <summary>
    /// In WhoText, "customer", "company" and "post" each get their own text, and any other value,
    /// null included, falls through to the default text.
    /// </summary>
    private static Control BuildReasonCard()
    {
        // With no padding, no border and a transparent background, the button adds no look of its
        // own. Stretching it and its content makes the card fill the whole clickable area.
        var button = new Button
        {
            Margin = new Thickness(0, 0, 10, 0),
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch
        };
        // The card's DataContext is the item, so the command is looked up on the nearest enclosing
        // UserControl's DataContext instead; without this the SetReasonCommand path would not
        // resolve against the item.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SetReasonCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // This path resolves against the item's DataContext, so each click passes that reason's
        // key.
        button.Bind(Button.CommandParameterProperty, new Binding("R.Key"));

        var card = new Border { Padding = new Thickness(13, 11, 13, 11) };
        card.Classes.Add("card");
        // Border thickness and brush both come from the item, so each card's outline can differ
        // without any style change.
        card.Bind(Border.BorderThicknessProperty, new Binding("BorderWidth"));
        card.Bind(Border.BorderBrushProperty, new Binding("Border"));
        button.Content = card;

        var stack = new StackPanel();
        card.Child = stack;

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        stack.Children.Add(header);

        var icon = new Icon
        {
            Width = 15,
            Height = 15,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 1, 0, 0)
        };
        icon.Bind(Icon.KindProperty, new Binding("Icon"));
        icon.Bind(Icon.ForegroundProperty, new Binding("Fg"));
        header.Children.Add(icon);

        var title = new TextBlock
        {
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(6, 0, 0, 0),
            FontWeight = FontWeight.Normal
        };
        // Column 1 is the star column, so the title takes the width left after the auto-sized icon
        // and wraps within it.
        Grid.SetColumn(title, 1);
        title.Bind(TextBlock.TextProperty, new Binding("R.Label"));
        // Using the resource observable keeps the foreground in step if the Muted resource changes
        // later. Reading the resource once would not update it.
        title.Bind(TextBlock.ForegroundProperty, title.GetResourceObservable("Muted"));
        header.Children.Add(title);

        var amount = new TextBlock
        {
            FontSize = 22,
            Margin = new Thickness(0, 5, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        amount.Classes.Add("big");
        amount.Bind(TextBlock.TextProperty, new Binding("Amount"));
        stack.Children.Add(amount);

        // Left-to-right flow is forced on this line only, while the rest of the card keeps the
        // flow direction it inherits.
        var detail = new TextBlock
        {
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        detail.Classes.Add("small");
        // The count is inserted into a fixed template string. For example, a Count of 3 shows 3
        // followed by the template's word.
        detail.Bind(TextBlock.TextProperty, new Binding("Count") { StringFormat = "{0} عملاء" });
        stack.Children.Add(detail);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(7, 1, 7, 1),
            Margin = new Thickness(0, 6, 0, 0),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // The badge background, icon and text colour each bind to separate item properties (WhoBg,
        // WhoIcon, WhoFg), so the item decides its whole colouring.
        badge.Bind(Border.BackgroundProperty, new Binding("WhoBg"));
        stack.Children.Add(badge);

        var badgeContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        badge.Child = badgeContent;

        var badgeIcon = new Icon { Width = 12, Height = 12 };
        badgeIcon.Bind(Icon.KindProperty, new Binding("WhoIcon"));
        badgeIcon.Bind(Icon.ForegroundProperty, new Binding("WhoFg"));
        badgeContent.Children.Add(badgeIcon);

        var badgeText = new TextBlock { FontSize = 11, FontWeight = FontWeight.SemiBold };
        // The text comes from R.WhoKind through WhoText, not from a display string on the item.
        badgeText.Bind(TextBlock.TextProperty, new Binding("R.WhoKind") { Converter = WhoText });
        badgeText.Bind(TextBlock.ForegroundProperty, new Binding("WhoFg"));
        badgeContent.Children.Add(badgeText);

        // The button is returned as the template root, so the whole card is the click target.
        return button;
    }
}
