using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class CamTestView : UserControl
{
    private partial class XamlClosure_7
    {
        public static unsafe object Build_5(IServiceProvider serviceProvider)
        {
            // Every lookup and binding below resolves through this context, so its parent stack
            // must mirror the visual nesting: each element is pushed after it is attached and
            // popped before its EndInit.
            CompiledAvaloniaXaml.XamlIlContext.Context<CamTestView> context = CreateContext(serviceProvider);

            void BindTo(AvaloniaObject target, AvaloniaProperty property, IPropertyInfo source)
            {
                // The source is read through INotifyPropertyChanged, so later view model changes
                // keep updating the target.
                var extension = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(source, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                // The extension reads the target property only during ProvideValue. Clearing it
                // right after keeps the next extension from seeing a stale target.
                context.ProvideTargetProperty = property;
                IBinding binding = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(target, property, binding, null);
            }

            object Resource(string key, AvaloniaProperty property)
            {
                // A static resource is resolved once, searching the parents currently on the
                // context stack. Calling this outside the matching PushParent/PopParent pair would
                // search the wrong scope.
                var extension = new StaticResourceExtension(key);
                context.ProvideTargetProperty = property;
                object value = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return value;
            }

            // The root is set before any child is built so that lookups made during the build can
            // reach it.
            context.IntermediateRoot = new Border();
            object result = context.IntermediateRoot;
            ((ISupportInitialize)result).BeginInit();
            var card = (Border)result;
            context.PushParent(card);
            CompiledAvaloniaXaml.XamlDynamicSetters.pdu(card, Resource("Line", Border.BorderBrushProperty));
            card.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
            card.CornerRadius = new CornerRadius(12.0, 12.0, 12.0, 12.0);
            card.Padding = new Thickness(10.0, 9.0, 10.0, 9.0);
            // The bottom margin alone spaces cards stacked one after another.
            card.Margin = new Thickness(0.0, 0.0, 0.0, 8.0);

            var body = new StackPanel();
            ((ISupportInitialize)body).BeginInit();
            card.Child = body;
            context.PushParent(body);
            body.Spacing = 7.0;

            var header = new Grid();
            ((ISupportInitialize)header).BeginInit();
            body.Children.Add(header);
            context.PushParent(header);
            // The thumbnail and action columns size to their content, and the titles take whatever
            // width is left. That bounded width is what lets the title ellipsis trim.
            header.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto))
            };

            var thumbnail = new Border();
            ((ISupportInitialize)thumbnail).BeginInit();
            header.Children.Add(thumbnail);
            context.PushParent(thumbnail);
            thumbnail.Width = 70.0;
            thumbnail.Height = 44.0;
            thumbnail.CornerRadius = new CornerRadius(8.0, 8.0, 8.0, 8.0);
            thumbnail.Background = new ImmutableSolidColorBrush(4280166200u);

            // A plain Panel stacks its children in the same area, so the badge sits over the
            // centred icon.
            var thumbnailPanel = new Panel();
            ((ISupportInitialize)thumbnailPanel).BeginInit();
            thumbnail.Child = thumbnailPanel;
            context.PushParent(thumbnailPanel);

            var statusIcon = new Icon();
            ((ISupportInitialize)statusIcon).BeginInit();
            thumbnailPanel.Children.Add(statusIcon);
            context.PushParent(statusIcon);
            BindTo(statusIcon, Icon.KindProperty, CompiledAvaloniaXaml.XamlIlHelpers.igm());
            statusIcon.Width = 16.0;
            statusIcon.Height = 16.0;
            // uint.MaxValue is opaque white.
            statusIcon.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
            statusIcon.HorizontalAlignment = HorizontalAlignment.Center;
            statusIcon.VerticalAlignment = VerticalAlignment.Center;
            context.PopParent();
            ((ISupportInitialize)statusIcon).EndInit();

            var badge = new Border();
            ((ISupportInitialize)badge).BeginInit();
            thumbnailPanel.Children.Add(badge);
            context.PushParent(badge);
            // The badge is pinned to the bottom-left corner, 3 units in, whatever the icon's size.
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.VerticalAlignment = VerticalAlignment.Bottom;
            badge.Margin = new Thickness(3.0, 3.0, 3.0, 3.0);
            badge.Background = new ImmutableSolidColorBrush(2348810240u);
            badge.CornerRadius = new CornerRadius(4.0, 4.0, 4.0, 4.0);
            badge.Padding = new Thickness(4.0, 0.0, 4.0, 0.0);

            var badgeText = new TextBlock();
            ((ISupportInitialize)badgeText).BeginInit();
            badge.Child = badgeText;
            context.PushParent(badgeText);
            BindTo(badgeText, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.igo());
            badgeText.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
            badgeText.FontSize = 9.5;
            badgeText.FontWeight = FontWeight.Bold;
            // The badge text is forced left-to-right, so its reading order does not follow the
            // direction inherited from the view.
            badgeText.FlowDirection = FlowDirection.LeftToRight;
            context.PopParent();
            ((ISupportInitialize)badgeText).EndInit();
            context.PopParent();
            ((ISupportInitialize)badge).EndInit();
            context.PopParent();
            ((ISupportInitialize)thumbnailPanel).EndInit();
            context.PopParent();
            ((ISupportInitialize)thumbnail).EndInit();

            var titles = new StackPanel();
            ((ISupportInitialize)titles).BeginInit();
            header.Children.Add(titles);
            context.PushParent(titles);
            // The thumbnail has no column set and stays in column 0.
            Grid.SetColumn(titles, 1);
            titles.Margin = new Thickness(10.0, 0.0, 10.0, 0.0);
            titles.VerticalAlignment = VerticalAlignment.Center;

            var title = new TextBlock();
            ((ISupportInitialize)title).BeginInit();
            titles.Children.Add(title);
            context.PushParent(title);
            BindTo(title, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.igq());
            title.FontWeight = FontWeight.Bold;
            title.FontSize = 12.5;
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            context.PopParent();
            ((ISupportInitialize)title).EndInit();

            var subtitle = new TextBlock();
            ((ISupportInitialize)subtitle).BeginInit();
            titles.Children.Add(subtitle);
            context.PushParent(subtitle);
            BindTo(subtitle, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.igt());
            subtitle.Classes.Add("small");
            subtitle.TextTrimming = TextTrimming.CharacterEllipsis;
            context.PopParent();
            ((ISupportInitialize)subtitle).EndInit();
            context.PopParent();
            ((ISupportInitialize)titles).EndInit();

            var actions = new StackPanel();
            ((ISupportInitialize)actions).BeginInit();
            header.Children.Add(actions);
            context.PushParent(actions);
            Grid.SetColumn(actions, 2);
            actions.Orientation = Orientation.Horizontal;
            actions.Spacing = 5.0;
            actions.VerticalAlignment = VerticalAlignment.Center;

            // The open and retry buttons show only while their bound flags are true. The delete
            // button has no visibility binding here.
            var openButton = new Button();
            ((ISupportInitialize)openButton).BeginInit();
            actions.Children.Add(openButton);
            context.PushParent(openButton);
            openButton.Classes.Add("sm");
            BindTo(openButton, Button.CommandProperty, CompiledAvaloniaXaml.XamlIlHelpers.igv());
            BindTo(openButton, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.igx());
            ToolTip.SetTip(openButton, "فتح في ملف العميل");
            var openContent = new StackPanel();
            ((ISupportInitialize)openContent).BeginInit();
            openButton.Content = openContent;
            openContent.Orientation = Orientation.Horizontal;
            openContent.Spacing = 4.0;
            // This icon and the retry icon are never pushed as parents because they resolve no
            // resources or bindings. The delete icon is pushed because it looks up a resource.
            var openIcon = new Icon();
            ((ISupportInitialize)openIcon).BeginInit();
            openContent.Children.Add(openIcon);
            openIcon.Kind = "external-link";
            openIcon.Width = 13.0;
            openIcon.Height = 13.0;
            ((ISupportInitialize)openIcon).EndInit();
            var openText = new TextBlock();
            ((ISupportInitialize)openText).BeginInit();
            openContent.Children.Add(openText);
            openText.Text = "فتح";
            ((ISupportInitialize)openText).EndInit();
            ((ISupportInitialize)openContent).EndInit();
            context.PopParent();
            ((ISupportInitialize)openButton).EndInit();

            var retryButton = new Button();
            ((ISupportInitialize)retryButton).BeginInit();
            actions.Children.Add(retryButton);
            context.PushParent(retryButton);
            retryButton.Classes.Add("square");
            BindTo(retryButton, Button.CommandProperty, CompiledAvaloniaXaml.XamlIlHelpers.igz());
            BindTo(retryButton, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.ihb());
            ToolTip.SetTip(retryButton, "إعادة المحاولة");
            var retryIcon = new Icon();
            ((ISupportInitialize)retryIcon).BeginInit();
            retryButton.Content = retryIcon;
            retryIcon.Kind = "refresh-cw";
            retryIcon.Width = 13.0;
            retryIcon.Height = 13.0;
            ((ISupportInitialize)retryIcon).EndInit();
            context.PopParent();
            ((ISupportInitialize)retryButton).EndInit();

            var deleteButton = new Button();
            ((ISupportInitialize)deleteButton).BeginInit();
            actions.Children.Add(deleteButton);
            context.PushParent(deleteButton);
            deleteButton.Classes.Add("square");
            BindTo(deleteButton, Button.CommandProperty, CompiledAvaloniaXaml.XamlIlHelpers.ihd());
            ToolTip.SetTip(deleteButton, "حذف هذا المقطع التجريبي");
            var deleteIcon = new Icon();
            ((ISupportInitialize)deleteIcon).BeginInit();
            deleteButton.Content = deleteIcon;
            context.PushParent(deleteIcon);
            deleteIcon.Kind = "trash-2";
            deleteIcon.Width = 13.0;
            deleteIcon.Height = 13.0;
            CompiledAvaloniaXaml.XamlDynamicSetters.pds(deleteIcon, Resource("Late", Icon.ForegroundProperty));
            context.PopParent();
            ((ISupportInitialize)deleteIcon).EndInit();
            context.PopParent();
            ((ISupportInitialize)deleteButton).EndInit();
            context.PopParent();
            ((ISupportInitialize)actions).EndInit();
            context.PopParent();
            ((ISupportInitialize)header).EndInit();

            var progressBar = new ProgressBar();
            ((ISupportInitialize)progressBar).BeginInit();
            body.Children.Add(progressBar);
            context.PushParent(progressBar);
            BindTo(progressBar, RangeBase.ValueProperty, CompiledAvaloniaXaml.XamlIlHelpers.ihg());
            // With the default minimum of 0, the bound value reads as a percentage. For example,
            // 40 fills 40 of 100 parts of the bar's width.
            progressBar.Maximum = 100.0;
            progressBar.Height = 5.0;
            // A zero minimum width lets the bar shrink with a narrow card rather than keep any
            // larger minimum a style might give it.
            progressBar.MinWidth = 0.0;
            progressBar.CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0);
            CompiledAvaloniaXaml.XamlDynamicSetters.pdw(progressBar, Resource("Line2", TemplatedControl.BackgroundProperty));
            CompiledAvaloniaXaml.XamlDynamicSetters.pdv(progressBar, Resource("Blue500", TemplatedControl.ForegroundProperty));
            // Fixed left-to-right, so the fill grows from the left regardless of the inherited
            // direction.
            progressBar.FlowDirection = FlowDirection.LeftToRight;
            BindTo(progressBar, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.ihi());
            context.PopParent();
            ((ISupportInitialize)progressBar).EndInit();

            var steps = new ItemsControl();
            ((ISupportInitialize)steps).BeginInit();
            body.Children.Add(steps);
            context.PushParent(steps);
            BindTo(steps, ItemsControl.ItemsSourceProperty, CompiledAvaloniaXaml.XamlIlHelpers.ihk());
            // The panel and item templates are built lazily through Build_6 and Build_7 with this
            // same context. Build_7 runs once per step item.
            steps.ItemsPanel = new Avalonia.Markup.Xaml.Templates.ItemsPanelTemplate
            {
                Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_6, context)
            };
            var stepTemplate = new Avalonia.Markup.Xaml.Templates.DataTemplate();
            // The template is pushed while its content factory is created so that the deferred
            // builder is parented to the template.
            context.PushParent(stepTemplate);
            // The template applies to StepChip items.
            stepTemplate.DataType = typeof(StepChip);
            stepTemplate.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_7, context);
            context.PopParent();
            steps.ItemTemplate = stepTemplate;
            context.PopParent();
            ((ISupportInitialize)steps).EndInit();

            var errorCard = new Border();
            ((ISupportInitialize)errorCard).BeginInit();
            body.Children.Add(errorCard);
            context.PushParent(errorCard);
            // The background, delete icon, error icon and error text all resolve from the same
            // "Late" key family.
            CompiledAvaloniaXaml.XamlDynamicSetters.pdr(errorCard, Resource("LateBg", Border.BackgroundProperty));
            errorCard.CornerRadius = new CornerRadius(8.0, 8.0, 8.0, 8.0);
            errorCard.Padding = new Thickness(8.0, 5.0, 8.0, 5.0);
            // The whole banner, icon included, appears only while the bound flag is true.
            BindTo(errorCard, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.ihs());

            var errorGrid = new Grid();
            ((ISupportInitialize)errorGrid).BeginInit();
            errorCard.Child = errorGrid;
            context.PushParent(errorGrid);
            // The icon column hugs the icon, and the text wraps within the remaining width.
            errorGrid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star))
            };

            var errorIcon = new Icon();
            ((ISupportInitialize)errorIcon).BeginInit();
            errorGrid.Children.Add(errorIcon);
            context.PushParent(errorIcon);
            errorIcon.Kind = "circle-x";
            errorIcon.Width = 14.0;
            errorIcon.Height = 14.0;
            CompiledAvaloniaXaml.XamlDynamicSetters.pds(errorIcon, Resource("Late", Icon.ForegroundProperty));
            // Top alignment with a 1-unit offset keeps the icon beside the first line when the
            // message wraps onto several lines.
            errorIcon.VerticalAlignment = VerticalAlignment.Top;
            errorIcon.Margin = new Thickness(0.0, 1.0, 0.0, 0.0);
            context.PopParent();
            ((ISupportInitialize)errorIcon).EndInit();

            var errorText = new TextBlock();
            ((ISupportInitialize)errorText).BeginInit();
            errorGrid.Children.Add(errorText);
            context.PushParent(errorText);
            Grid.SetColumn(errorText, 1);
            errorText.Margin = new Thickness(6.0, 0.0, 0.0, 0.0);
            BindTo(errorText, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.ihv());
            CompiledAvaloniaXaml.XamlDynamicSetters.pdt(errorText, Resource("Late", TextBlock.ForegroundProperty));
            errorText.FontSize = 11.5;
            errorText.TextWrapping = TextWrapping.Wrap;
            context.PopParent();
            ((ISupportInitialize)errorText).EndInit();
            context.PopParent();
            ((ISupportInitialize)errorGrid).EndInit();
            context.PopParent();
            ((ISupportInitialize)errorCard).EndInit();

            // EndInit runs innermost first and the root last, so each element finishes
            // initializing only after all of its children have.
            context.PopParent();
            ((ISupportInitialize)body).EndInit();
            context.PopParent();
            ((ISupportInitialize)result).EndInit();
            return result;
        }
    }
}
