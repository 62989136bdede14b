/*
 * Builds in code the controls for one bucket card and for the horizontal panel that lines the
 * cards up. Each card is a button that shows a bordered stack of three text lines bound to its own
 * entry. Clicking it runs a command found on the enclosing UserControl, with the entry's bucket
 * key as the parameter.
 */
namespace MelroLix.Desktop.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.ViewModels;

public partial class LateView : UserControl
{
    private partial class FilterTemplates
    {
        public static object BuildBucketCard(System.IServiceProvider p)
        {
            // The right margin of 8 spaces the cards apart. Zero padding and zero border thickness
            // let the inner card border fill the whole button.
            var button = new Button
            {
                Margin = new Thickness(0, 0, 8, 0),
                Padding = new Thickness(0, 0, 0, 0),
                Background = new ImmutableSolidColorBrush(16777215u),
                BorderThickness = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                VerticalContentAlignment = VerticalAlignment.Stretch
            };

            // The command comes from the nearest UserControl's DataContext (the LateViewModel), not
            // from the entry, so every card runs the screen's command.
            button.Bind(Button.CommandProperty, new Binding("DataContext.SetBucketCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });

            // This path starts from the card's own DataContext, so each card passes its own
            // bucket's key as the parameter.
            button.Bind(Button.CommandParameterProperty, new Binding("B.Key"));

            var card = new Border();
            button.Content = card;
            card.Classes.Add("card");
            card.Padding = new Thickness(14, 12, 14, 12);

            // The thickness follows the entry's Selected value through the converter, while the
            // brush stays the same. This is what marks the chosen card.
            card.Bind(Border.BorderThicknessProperty, new Binding("Selected") { Converter = Conv.DueBorder });

            // A resource observable is used instead of a one-time lookup, so the brush updates
            // whenever the "Primary" resource changes.
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("Primary"));

            var panel = new StackPanel();
            card.Child = panel;

            var caption = new TextBlock();
            panel.Children.Add(caption);
            caption.Bind(TextBlock.TextProperty, new Binding("B.Label"));
            caption.Classes.Add("muted");

            var figure = new TextBlock();
            panel.Children.Add(figure);
            figure.Bind(TextBlock.TextProperty, new Binding("B.Count"));
            figure.Classes.Add("big");
            figure.FontSize = 22;
            figure.Margin = new Thickness(0, 4, 0, 0);
            figure.HorizontalAlignment = HorizontalAlignment.Left;

            var note = new TextBlock();
            panel.Children.Add(note);
            // Unlike the label and the count, this path reads from the entry itself rather than
            // from B.
            note.Bind(TextBlock.TextProperty, new Binding("Amount"));
            note.Classes.Add("small");
            // The direction is forced so the amount reads left-to-right even inside a
            // right-to-left layout.
            note.FlowDirection = FlowDirection.LeftToRight;
            note.HorizontalAlignment = HorizontalAlignment.Left;

            return button;
        }

        public static object BuildBucketPanel(System.IServiceProvider p)
        {
            var itemsPanel = new StackPanel();
            // These values are set at template priority, as a XAML items panel template would set
            // them, so local values still take precedence.
            itemsPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            itemsPanel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return itemsPanel;
        }
    }
}
