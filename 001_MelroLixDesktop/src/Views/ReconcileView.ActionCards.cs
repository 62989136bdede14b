/*
 * Builds one action card of the deduction month in code: a bordered panel holding a header row, a
 * wrapped explanation and two action buttons. Every shown value comes from a binding with no
 * explicit source, so it resolves against the ActionCard the card is built for. Some paths read
 * that context directly, such as Fg and Count, while others go through its A property. Theme brushes are looked up once while the card is built, not bound,
 * so the card keeps the brushes found at that moment.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.Platform.Storage;
using MelroLix.Contracts;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class ReconcileView : UserControl
{
    /// <summary>
    /// Returns a fresh, unattached card on each call, so every action card gets its own controls
    /// rather than sharing one tree.
    /// </summary>
    private Control BuildActionCard()
    {
        var card = new Border
        {
            BorderBrush = this.FindResource("Line") as IBrush,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(12),
            Padding = new Thickness(13, 11, 13, 11),
            Margin = new Thickness(0, 0, 0, 10)
        };

        var body = new StackPanel();
        card.Child = body;

        // The three columns put the icon on the left, the stretching titles in the middle and the
        // amount on the right; titles wrap inside the star column instead of pushing the amount
        // off the row.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        body.Children.Add(header);

        var iconBox = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(9),
            VerticalAlignment = VerticalAlignment.Top
        };
        // Bg and Fg are bound as brushes, so the context decides the card's
        // colour; the count text reuses Fg to match the icon.
        iconBox.Bind(Border.BackgroundProperty, new Binding("Bg"));
        var icon = new Icon { Width = 16, Height = 16 };
        icon.Bind(Icon.KindProperty, new Binding("Icon"));
        icon.Bind(Icon.ForegroundProperty, new Binding("Fg"));
        iconBox.Child = icon;
        header.Children.Add(iconBox);

        var titles = new StackPanel { Margin = new Thickness(10, 0, 10, 0) };
        Grid.SetColumn(titles, 1);
        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 13,
            TextWrapping = TextWrapping.Wrap
        };
        title.Bind(TextBlock.TextProperty, new Binding("A.Title"));
        titles.Children.Add(title);
        var subtitle = new TextBlock { TextWrapping = TextWrapping.Wrap };
        subtitle.Bind(TextBlock.TextProperty, new Binding("A.Subtitle"));
        subtitle.Classes.Add("small");
        titles.Children.Add(subtitle);
        header.Children.Add(titles);

        var amount = new TextBlock
        {
            FontSize = 19,
            FontWeight = FontWeight.Bold,
            FlowDirection = FlowDirection.LeftToRight,
            VerticalAlignment = VerticalAlignment.Top
        };
        Grid.SetColumn(amount, 2);
        amount.Bind(TextBlock.TextProperty, new Binding("Count"));
        amount.Bind(TextBlock.ForegroundProperty, new Binding("Fg"));
        header.Children.Add(amount);

        var detail = new TextBlock
        {
            FontSize = 11.5,
            Foreground = this.FindResource("Ink2") as IBrush,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 7, 0, 8),
            LineHeight = 19
        };
        detail.Bind(TextBlock.TextProperty, new Binding("A.Detail"));
        body.Children.Add(detail);

        // The same Late brush fills both the background and the border of the highlighted button,
        // and its icon and label are set to white to stand out against that fill.
        var lateBrush = this.FindResource("Late") as IBrush;
        var primaryAction = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Background = lateBrush,
            BorderBrush = lateBrush
        };
        primaryAction.Classes.Add("sm");
        // Both buttons bind the same OpenCommand, ButtonIcon and A.ActionLabel, so they
        // trigger the same action with the same wording. They differ only in styling and in which
        // visibility flag they follow, so the context can show either look, both or neither.
        primaryAction.Bind(Button.CommandProperty, new Binding("OpenCommand"));
        primaryAction.Bind(Visual.IsVisibleProperty, new Binding("Urgent"));
        var primaryContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var primaryIcon = new Icon { Width = 14, Height = 14, Foreground = Brushes.White };
        primaryIcon.Bind(Icon.KindProperty, new Binding("ButtonIcon"));
        primaryContent.Children.Add(primaryIcon);
        var primaryLabel = new TextBlock { Foreground = Brushes.White };
        primaryLabel.Bind(TextBlock.TextProperty, new Binding("A.ActionLabel"));
        primaryContent.Children.Add(primaryLabel);
        primaryAction.Content = primaryContent;
        body.Children.Add(primaryAction);

        // This button takes the default style, with no forced colours, as the plain form of the
        // same action.
        var secondaryAction = new Button { HorizontalAlignment = HorizontalAlignment.Left };
        secondaryAction.Classes.Add("sm");
        secondaryAction.Bind(Button.CommandProperty, new Binding("OpenCommand"));
        secondaryAction.Bind(Visual.IsVisibleProperty, new Binding("Normal"));
        var secondaryContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        var secondaryIcon = new Icon { Width = 14, Height = 14 };
        secondaryIcon.Bind(Icon.KindProperty, new Binding("ButtonIcon"));
        secondaryContent.Children.Add(secondaryIcon);
        var secondaryLabel = new TextBlock();
        secondaryLabel.Bind(TextBlock.TextProperty, new Binding("A.ActionLabel"));
        secondaryContent.Children.Add(secondaryLabel);
        secondaryAction.Content = secondaryContent;
        body.Children.Add(secondaryAction);

        return card;
    }
}
