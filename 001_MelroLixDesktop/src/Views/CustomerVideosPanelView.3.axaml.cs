namespace MelroLix.Desktop.Views {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Data.Core;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using MelroLix.Desktop.ViewModels;
    
    
    public partial class CustomerVideosPanelView : UserControl {

        private partial class XamlClosure_15 {

            /// <summary>
            /// Every PushParent here is matched by a PopParent, so the context's parent stack ends
            /// as it began; an unmatched push or pop would misplace later lookups.
            /// </summary>
            public static object Build_1(IServiceProvider serviceProvider) {
                CompiledAvaloniaXaml.XamlIlContext.Context<CustomerVideosPanelView> context = CreateContext(serviceProvider);
                var row = new Button();
                context.IntermediateRoot = row;
                context.PushParent(row);
                BindProperty(context, row, Button.CommandProperty, CompiledAvaloniaXaml.XamlIlHelpers.jvz(), null);
                row.Margin = new Thickness(0, 0, 0, 6);
                row.Padding = new Thickness(8, 8, 8, 8);
                row.HorizontalAlignment = HorizontalAlignment.Stretch;
                // Stretching the content lets the grid fill the button, so the star column gets
                // the spare width.
                row.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                row.FontWeight = FontWeight.Normal;
                // Background and border share one source with different converters, so both change
                // together when selection changes.
                BindProperty(context, row, TemplatedControl.BackgroundProperty, CompiledAvaloniaXaml.XamlIlHelpers.jwc(), WConv.RowSelected);
                BindProperty(context, row, TemplatedControl.BorderBrushProperty, CompiledAvaloniaXaml.XamlIlHelpers.jwc(), WConv.CardSelected);

                var layout = new Grid();
                row.Content = layout;
                context.PushParent(layout);
                // The thumbnail column is a fixed 78 px and the details take the rest. For a 400
                // px row, 8 px padding per side leaves 384, so details get 306 minus their 8 px
                // left margin, 298.
                layout.ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(78, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                };

                var thumbnail = new Border();
                layout.Children.Add(thumbnail);
                context.PushParent(thumbnail);
                thumbnail.Height = 46;
                thumbnail.CornerRadius = new CornerRadius(7, 7, 7, 7);
                thumbnail.Background = new ImmutableSolidColorBrush(0xFF1E2738u);
                // ProvideTargetProperty is set only for this ProvideValue call and then cleared,
                // so a later extension never sees a stale target.
                var goldResource = new StaticResourceExtension("Gold");
                context.ProvideTargetProperty = Border.BorderBrushProperty;
                object gold = goldResource.ProvideValue(context);
                context.ProvideTargetProperty = null;
                thumbnail.SetValue(Border.BorderBrushProperty, gold);
                BindProperty(context, thumbnail, Border.BorderThicknessProperty, CompiledAvaloniaXaml.XamlIlHelpers.jtn(), VideoConv.TestBorder);

                // A Panel stacks its children in one cell, so the centred icon and the bottom-left
                // duration overlap on the thumbnail.
                var overlay = new Panel();
                thumbnail.Child = overlay;
                context.PushParent(overlay);

                var playIcon = new MelroLix.Desktop.Controls.Icon();
                overlay.Children.Add(playIcon);
                playIcon.Kind = "play";
                playIcon.Width = 15;
                playIcon.Height = 15;
                playIcon.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu);
                playIcon.HorizontalAlignment = HorizontalAlignment.Center;
                playIcon.VerticalAlignment = VerticalAlignment.Center;

                var durationBox = new Border();
                overlay.Children.Add(durationBox);
                context.PushParent(durationBox);
                // Alpha 0x99 is 153 of 255, about 60% opaque black, so the thumbnail shows
                // through.
                durationBox.Background = new ImmutableSolidColorBrush(0x99000000u);
                durationBox.CornerRadius = new CornerRadius(4, 4, 4, 4);
                durationBox.Padding = new Thickness(4, 0, 4, 0);
                durationBox.HorizontalAlignment = HorizontalAlignment.Left;
                durationBox.VerticalAlignment = VerticalAlignment.Bottom;
                durationBox.Margin = new Thickness(3, 3, 3, 3);

                var durationText = new TextBlock();
                durationBox.Child = durationText;
                context.PushParent(durationText);
                BindProperty(context, durationText, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.jwe(), null);
                durationText.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu);
                durationText.FontSize = 10;
                // Forced left-to-right so the duration digits keep their order even when an
                // ancestor flows right to left.
                durationText.FlowDirection = FlowDirection.LeftToRight;
                context.PopParent();

                // These pops close durationBox, overlay and thumbnail, in that order.
                context.PopParent();
                context.PopParent();
                context.PopParent();

                var details = new StackPanel();
                layout.Children.Add(details);
                context.PushParent(details);
                Grid.SetColumn(details, 1);
                details.Margin = new Thickness(8, 0, 0, 0);

                var titleLine = new StackPanel();
                details.Children.Add(titleLine);
                context.PushParent(titleLine);
                titleLine.Orientation = Orientation.Horizontal;
                titleLine.Spacing = 5;

                var title = new TextBlock();
                titleLine.Children.Add(title);
                context.PushParent(title);
                BindProperty(context, title, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.jwg(), null);
                title.FontWeight = FontWeight.Bold;
                title.FontSize = 12.5;
                title.TextTrimming = TextTrimming.CharacterEllipsis;
                context.PopParent();

                var trialBadge = new Border();
                titleLine.Children.Add(trialBadge);
                context.PushParent(trialBadge);
                trialBadge.Background = new ImmutableSolidColorBrush(0xFFFBF1D6u);
                trialBadge.BorderBrush = new ImmutableSolidColorBrush(0xFFEBCB78u);
                trialBadge.BorderThickness = new Thickness(1, 1, 1, 1);
                trialBadge.CornerRadius = new CornerRadius(5, 5, 5, 5);
                trialBadge.Padding = new Thickness(4, 0, 4, 0);
                trialBadge.VerticalAlignment = VerticalAlignment.Center;
                // No converter here, so this source must yield a bool. The same source also drives
                // the thumbnail border thickness through VideoConv.TestBorder.
                BindProperty(context, trialBadge, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.jtn(), null);

                // Not pushed as a parent because it has no bindings or resource lookups.
                var trialText = new TextBlock();
                trialBadge.Child = trialText;
                trialText.Text = "تجريبي";
                trialText.FontSize = 10;
                trialText.FontWeight = FontWeight.Bold;
                trialText.Foreground = new ImmutableSolidColorBrush(0xFF6B4F10u);
                context.PopParent();

                context.PopParent();

                var subtitle = new TextBlock();
                details.Children.Add(subtitle);
                context.PushParent(subtitle);
                BindProperty(context, subtitle, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.jwi(), null);
                subtitle.Classes.Add("small");
                // The local font size overrides any size the "small" style class sets.
                subtitle.FontSize = 10.5;
                context.PopParent();

                var status = new TextBlock();
                details.Children.Add(status);
                context.PushParent(status);
                BindProperty(context, status, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.jwk(), null);
                status.FontSize = 10.5;
                // Also unconverted, so the source must yield a brush.
                BindProperty(context, status, TextBlock.ForegroundProperty, CompiledAvaloniaXaml.XamlIlHelpers.jwm(), null);
                status.TextTrimming = TextTrimming.CharacterEllipsis;
                status.FontWeight = FontWeight.SemiBold;
                context.PopParent();

                // These pops close details, layout and row.
                context.PopParent();
                context.PopParent();
                context.PopParent();
                return row;
            }

            /// <summary>
            /// Binds one property path read through INotifyPropertyChanged, so the target updates
            /// when the source raises PropertyChanged.
            /// </summary>
            private static void BindProperty(CompiledAvaloniaXaml.XamlIlContext.Context<CustomerVideosPanelView> context, AvaloniaObject target, AvaloniaProperty property, IPropertyInfo source, IValueConverter converter) {
                var extension = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(source, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build());
                // A null converter leaves the raw source value, which must already suit the target
                // property's type.
                if (converter != null)
                    extension.Converter = converter;
                context.ProvideTargetProperty = property;
                CompiledBindingExtension binding = extension.ProvideValue(context);
                context.ProvideTargetProperty = null;
                AvaloniaObjectExtensions.Bind(target, property, (IBinding)binding, null);
            }
        }
    }
}
