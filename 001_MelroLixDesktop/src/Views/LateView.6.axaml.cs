namespace MelroLix.Desktop.Views;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.ViewModels;

public partial class LateView : UserControl
{
    private partial class XamlClosure_19
    {
        /// <summary>
        /// This runs once per entry and builds a new tree each time, so no control is shared
        /// between cards.
        /// </summary>
        public static object Build_9(System.IServiceProvider p)
        {
            // A right margin of 8 plus the row spacing of 6 leaves 14 between adjacent cards. Zero
            // padding and border with stretched content let the card fill the button.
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

            // The command comes from the nearest UserControl's DataContext cast to LateViewModel,
            // not from the entry, so every card runs the screen's command.
            var commandBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                .Ancestor(typeof(UserControl), 0)
                .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                .TypeCast<LateViewModel>()
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kmn(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            button.Bind(Button.CommandProperty, commandBinding);

            // This path starts from the card's own DataContext, so each card passes its own
            // entry's value as the parameter.
            var parameterBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kmq(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kmt(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            button.Bind(Button.CommandParameterProperty, parameterBinding);

            var card = new Border();
            button.Content = card;
            card.Classes.Add("card");
            card.Padding = new Thickness(14, 12, 14, 12);

            var borderBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kml(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            // Only the thickness goes through the converter, so its result alone decides whether a
            // border shows.
            borderBinding.Converter = Conv.DueBorder;
            card.Bind(Border.BorderThicknessProperty, borderBinding);

            // The brush follows the "Primary" resource and updates when that resource changes.
            card.Bind(Border.BorderBrushProperty, card.GetResourceObservable("Primary"));

            var panel = new StackPanel();
            card.Child = panel;

            var caption = new TextBlock();
            panel.Children.Add(caption);
            var captionBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kmq(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kmw(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            caption.Bind(TextBlock.TextProperty, captionBinding);
            caption.Classes.Add("muted");

            var figure = new TextBlock();
            panel.Children.Add(figure);
            var figureBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kmq(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.kmz(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            figure.Bind(TextBlock.TextProperty, figureBinding);
            figure.Classes.Add("big");
            // As a local value, this overrides any font size from the "big" class style.
            figure.FontSize = 22;
            figure.Margin = new Thickness(0, 4, 0, 0);
            figure.HorizontalAlignment = HorizontalAlignment.Left;

            var note = new TextBlock();
            panel.Children.Add(note);
            var noteBinding = new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                .Property(CompiledAvaloniaXaml.XamlIlHelpers.knn(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build());
            note.Bind(TextBlock.TextProperty, noteBinding);
            note.Classes.Add("small");
            // This keeps the note left to right even under an inherited right-to-left flow.
            note.FlowDirection = FlowDirection.LeftToRight;
            note.HorizontalAlignment = HorizontalAlignment.Left;

            return button;
        }

        public static object Build_10(System.IServiceProvider p)
        {
            var itemsPanel = new StackPanel();
            // Template priority ranks above plain style setters but below local values.
            itemsPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            itemsPanel.SetValue(StackPanel.SpacingProperty, 6d, BindingPriority.Template);
            return itemsPanel;
        }
    }
}
