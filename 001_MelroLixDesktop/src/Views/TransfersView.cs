using System;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CompiledAvaloniaXaml;

namespace MelroLix.Desktop.Views {
    public partial class TransfersView : global::Avalonia.Controls.UserControl {
        private static partial class XamlClosure_43 {
            /// <summary>
            /// Builds one transfer row as a clickable button. Its DataContext is the transfer item,
            /// and the row contains a header, a trimmed description and a details line.
            /// </summary>
            public static object Build_1(System.IServiceProvider param) {
                var context = CreateContext(param);

                // The background's alpha is zero, so the row shows what is behind it. The top-only
                // border draws a separator line above each row.
                var button = new Button {
                    Padding = new Thickness(14, 10, 14, 10),
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                    BorderThickness = new Thickness(0, 1, 0, 0),
                    CornerRadius = new CornerRadius(0, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    FontWeight = FontWeight.Normal
                };
                // This is set before any resource lookup, so "Line2" and "Ink2" resolve from this
                // button.
                context.IntermediateRoot = button;

                context.ProvideTargetProperty = TemplatedControl.BorderBrushProperty;
                button.BorderBrush = new StaticResourceExtension("Line2").ProvideValue(context) as IBrush;
                context.ProvideTargetProperty = null;

                // The row's own DataContext is the transfer. The command is therefore read from
                // the DataContext of the nearest UserControl ancestor, cast to TransfersViewModel.
                var commandPath = new CompiledBindingPathBuilder()
                    .Ancestor(typeof(UserControl), 0)
                    .Property(StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .TypeCast<TransfersViewModel>()
                    .Property(XamlIlHelpers.oms(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build();
                button.Bind(Button.CommandProperty, Provide(context, new CompiledBindingExtension(commandPath), Button.CommandProperty));
                // A binding with no path passes the row's own DataContext, the transfer, as the
                // command parameter.
                button.Bind(Button.CommandParameterProperty, Provide(context, new CompiledBindingExtension(), Button.CommandParameterProperty));

                var route = new TextBlock { FontWeight = FontWeight.Bold };
                route.Inlines.Add(BoundRun(context, XamlIlHelpers.omv(), null));
                route.Inlines.Add(new Run("  ←  "));
                route.Inlines.Add(BoundRun(context, XamlIlHelpers.omy(), null));

                var badge = new StatusBadge();
                Grid.SetColumn(badge, 1);
                badge.Bind(StatusBadge.StatusProperty, Provide(context, new CompiledBindingExtension(PropertyPath(XamlIlHelpers.onb())), StatusBadge.StatusProperty));

                // The star column gives the route all width the badge's auto column does not take.
                var header = new Grid {
                    ColumnDefinitions = new ColumnDefinitions {
                        new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                        new ColumnDefinition(new GridLength(0, GridUnitType.Auto))
                    }
                };
                header.Children.Add(route);
                header.Children.Add(badge);

                // The description stays on one line and ends in an ellipsis when it overflows.
                var description = new TextBlock {
                    FontSize = 12,
                    TextTrimming = TextTrimming.CharacterEllipsis
                };
                description.Bind(TextBlock.TextProperty, Provide(context, new CompiledBindingExtension(PropertyPath(XamlIlHelpers.one())), TextBlock.TextProperty));
                context.ProvideTargetProperty = TextBlock.ForegroundProperty;
                description.Foreground = new StaticResourceExtension("Ink2").ProvideValue(context) as IBrush;
                context.ProvideTargetProperty = null;

                var details = new TextBlock();
                details.Classes.Add("small");
                details.Inlines.Add(BoundRun(context, XamlIlHelpers.onh(), null));
                details.Inlines.Add(new Run("  ·  "));
                details.Inlines.Add(BoundRun(context, XamlIlHelpers.onk(), null));
                details.Inlines.Add(new Run(" قطعة  ·  "));
                // This has day and month but no year: 3 March at 14:05 shows as "03/03 14:05".
                details.Inlines.Add(BoundRun(context, XamlIlHelpers.onn(), "{0:dd/MM HH:mm}"));

                var panel = new StackPanel { Spacing = 3 };
                panel.Children.Add(header);
                panel.Children.Add(description);
                panel.Children.Add(details);

                button.Content = panel;
                return button;
            }

            private static CompiledBindingPath PropertyPath(IPropertyInfo property) {
                return new CompiledBindingPathBuilder()
                    .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build();
            }

            /// <summary>
            /// The target property is set only while the binding is provided, then cleared so later
            /// extensions never see a stale target.
            /// </summary>
            private static IBinding Provide(CompiledAvaloniaXaml.XamlIlContext.Context<global::MelroLix.Desktop.Views.TransfersView> context, CompiledBindingExtension binding, AvaloniaProperty targetProperty) {
                context.ProvideTargetProperty = targetProperty;
                var provided = binding.ProvideValue(context);
                context.ProvideTargetProperty = null;
                return provided;
            }

            /// <summary>
            /// A null stringFormat shows the value unformatted. OneWay means the run never writes
            /// back to the item.
            /// </summary>
            private static Run BoundRun(CompiledAvaloniaXaml.XamlIlContext.Context<global::MelroLix.Desktop.Views.TransfersView> context, IPropertyInfo property, string stringFormat) {
                var run = new Run();
                var binding = new CompiledBindingExtension(PropertyPath(property)) {
                    Mode = BindingMode.OneWay,
                    StringFormat = stringFormat
                };
                run.Bind(Run.TextProperty, Provide(context, binding, Run.TextProperty));
                return run;
            }

            public static CompiledAvaloniaXaml.XamlIlContext.Context<global::MelroLix.Desktop.Views.TransfersView> CreateContext(System.IServiceProvider serviceProvider) {
                var context = new CompiledAvaloniaXaml.XamlIlContext.Context<global::MelroLix.Desktop.Views.TransfersView>(serviceProvider, new object[] { global::CompiledAvaloniaXaml.ue.wa.Singleton }, "avares://MelroLix/Views/TransfersView.axaml");
                // With no service provider, or no root provider, RootObject stays unset.
                if (serviceProvider != null) {
                    var rootProvider = serviceProvider.GetService(typeof(global::Avalonia.Markup.Xaml.IRootObjectProvider)) as global::Avalonia.Markup.Xaml.IRootObjectProvider;
                    if (rootProvider != null)
                        context.RootObject = (global::MelroLix.Desktop.Views.TransfersView)rootProvider.RootObject;
                }
                return context;
            }
        }
    }
}
