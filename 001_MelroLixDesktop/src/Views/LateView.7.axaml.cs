namespace MelroLix.Desktop.Views {
    using System;
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Markup.Xaml;
    
    
    public partial class LateView : UserControl {

        private partial class XamlClosure_19 {

            /// <summary>
            /// Builds the visual for one overdue item: a Button whose DataContext is the item,
            /// holding a horizontal row with a label and a rounded count badge. Every PushParent
            /// below has a matching PopParent, and every BeginInit a matching EndInit, so the
            /// context's parent stack is empty again when the button is returned.
            /// </summary>
            public static object Build_11(System.IServiceProvider serviceProvider) {
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context = CreateContext(serviceProvider);
                context.IntermediateRoot = new Avalonia.Controls.Button();
                object instance28 = context.IntermediateRoot;
                ((System.ComponentModel.ISupportInitialize)(instance28)).BeginInit();
                Avalonia.Controls.Button button = ((Avalonia.Controls.Button)(instance28));
                // The parent stack is what StaticResource lookups walk, so the button must be
                // pushed before the "Primary" and "Blue100" keys are resolved.
                context.PushParent(button);
                object instance29 = instance28;
                Avalonia.Controls.Button button1 = button;
                ((Avalonia.StyledElement)(button1)).Classes.Add("sm");
                ((Avalonia.Controls.Primitives.TemplatedControl)(button1)).Padding = new Avalonia.Thickness(10d, 4d, 10d, 4d);
                Avalonia.Controls.Button button2 = button1;
                Avalonia.StyledProperty<Avalonia.Thickness> styledProperty3 = Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty;
                // Lateness is shown only through border thickness. The value from kob() on the
                // item passes through Conv.DueBorder, which must return a Thickness, while the
                // brush below stays the fixed "Primary" resource.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension15 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1).Property(CompiledAvaloniaXaml.XamlIlHelpers.kob(), ((System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>)(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor))).Build());
                ((Avalonia.Data.BindingBase)(compiledBindingExtension15)).Converter = MelroLix.Desktop.ViewModels.Conv.DueBorder;
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1053 = context;
                // ProvideValue reads ProvideTargetProperty to learn which property it is filling.
                // It is set just before each call and reset to null just after, so the next
                // extension never sees a stale target.
                context.ProvideTargetProperty = Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension16 = compiledBindingExtension15.ProvideValue(((System.IServiceProvider)(context1053)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                Avalonia.AvaloniaObjectExtensions.Bind(((Avalonia.AvaloniaObject)(button2)), ((Avalonia.AvaloniaProperty)(styledProperty3)), ((Avalonia.Data.IBinding)(compiledBindingExtension16)), null);
                Avalonia.Controls.Button button3 = button1;
                // The key must resolve from the pushed parents or the application resources when
                // this runs; it is read once and not tracked afterwards.
                Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension staticResourceExtension26 = new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("Primary");
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1054 = context;
                context.ProvideTargetProperty = Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty;
                object obj40 = staticResourceExtension26.ProvideValue(((System.IServiceProvider)(context1054)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                CompiledAvaloniaXaml.XamlDynamicSetters.ped(button3, obj40);
                Avalonia.Controls.Button button4 = button1;
                Avalonia.StyledProperty<System.Windows.Input.ICommand> styledProperty4 = Avalonia.Controls.Button.CommandProperty;
                // The command is not taken from the item. The path climbs to the nearest
                // UserControl ancestor (level 0), casts its DataContext to LateViewModel and reads
                // kod(), so every item button shares one command. If that DataContext is not a
                // LateViewModel, this binding supplies no command.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension17 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1).Ancestor(typeof(Avalonia.Controls.UserControl), 0).Property(((Avalonia.Data.Core.IPropertyInfo)(Avalonia.StyledElement.DataContextProperty)), ((System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>)(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor))).TypeCast<MelroLix.Desktop.ViewModels.LateViewModel>().Property(CompiledAvaloniaXaml.XamlIlHelpers.kod(), ((System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>)(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor))).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1055 = context;
                context.ProvideTargetProperty = Avalonia.Controls.Button.CommandProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension18 = compiledBindingExtension17.ProvideValue(((System.IServiceProvider)(context1055)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                Avalonia.AvaloniaObjectExtensions.Bind(((Avalonia.AvaloniaObject)(button4)), ((Avalonia.AvaloniaProperty)(styledProperty4)), ((Avalonia.Data.IBinding)(compiledBindingExtension18)), null);
                Avalonia.Controls.Button button5 = button1;
                // CommandParameter is bound to kog() on the item itself. This value is how the
                // shared command tells which item was clicked.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension19 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1).Property(CompiledAvaloniaXaml.XamlIlHelpers.kog(), ((System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>)(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor))).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1056 = context;
                context.ProvideTargetProperty = Avalonia.Controls.Button.CommandParameterProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension20 = compiledBindingExtension19.ProvideValue(((System.IServiceProvider)(context1056)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                CompiledAvaloniaXaml.XamlDynamicSetters.pdx(((Avalonia.Controls.Button)(button5)), compiledBindingExtension20);
                // instance29, button1 to button6 and instance28 all refer to the same Button, so
                // settings made through any of them land on the returned control.
                Avalonia.Controls.Button button6 = ((Avalonia.Controls.Button)(instance29));
                Avalonia.Controls.StackPanel stackPanel = new Avalonia.Controls.StackPanel();
                Avalonia.Controls.StackPanel stackPanel1 = stackPanel;
                ((System.ComponentModel.ISupportInitialize)(stackPanel)).BeginInit();
                ((Avalonia.Controls.ContentControl)(button6)).Content = stackPanel;
                Avalonia.Controls.StackPanel instance38 = stackPanel1;
                Avalonia.Controls.StackPanel stackPanel2 = instance38;
                // Each child is attached to its parent before its own properties are set. It is
                // then pushed, so resource lookups inside it see the full ancestor chain.
                context.PushParent(stackPanel2);
                // The label and the badge sit side by side, 6 units apart.
                stackPanel2.Orientation = Avalonia.Layout.Orientation.Horizontal;
                stackPanel2.Spacing = 6d;
                Avalonia.Controls.StackPanel instance39 = instance38;
                Avalonia.Controls.StackPanel stackPanel3 = instance39;
                Avalonia.Controls.Controls controls22 = ((Avalonia.Controls.Panel)(stackPanel2)).Children;
                Avalonia.Controls.TextBlock textBlock = new Avalonia.Controls.TextBlock();
                Avalonia.Controls.TextBlock textBlock1 = textBlock;
                ((System.ComponentModel.ISupportInitialize)(textBlock)).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)(controls22)).Add(textBlock);
                Avalonia.Controls.TextBlock instance40 = textBlock1;
                Avalonia.Controls.TextBlock textBlock2 = instance40;
                context.PushParent(textBlock2);
                Avalonia.Controls.TextBlock textBlock3 = textBlock2;
                Avalonia.StyledProperty<string> styledProperty5 = Avalonia.Controls.TextBlock.TextProperty;
                // The label text comes from koj() on the item and updates through property-change
                // notification.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension21 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1).Property(CompiledAvaloniaXaml.XamlIlHelpers.koj(), ((System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>)(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor))).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1057 = context;
                context.ProvideTargetProperty = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension22 = compiledBindingExtension21.ProvideValue(((System.IServiceProvider)(context1057)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                Avalonia.AvaloniaObjectExtensions.Bind(((Avalonia.AvaloniaObject)(textBlock3)), ((Avalonia.AvaloniaProperty)(styledProperty5)), ((Avalonia.Data.IBinding)(compiledBindingExtension22)), null);
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)(instance40)).EndInit();
                Avalonia.Controls.Controls controls23 = ((Avalonia.Controls.Panel)(stackPanel3)).Children;
                Avalonia.Controls.Border border = new Avalonia.Controls.Border();
                Avalonia.Controls.Border border1 = border;
                ((System.ComponentModel.ISupportInitialize)(border)).BeginInit();
                ((Avalonia.Collections.AvaloniaList<Avalonia.Controls.Control>)(controls23)).Add(border);
                Avalonia.Controls.Border instance45 = border1;
                Avalonia.Controls.Border border2 = instance45;
                context.PushParent(border2);
                Avalonia.Controls.Border border3 = border2;
                Avalonia.Controls.Border border4 = border2;
                // The badge background is resolved once from "Blue100". Its text below uses
                // "Primary", the same resource as the button border.
                Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension staticResourceExtension27 = new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("Blue100");
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1058 = context;
                context.ProvideTargetProperty = Avalonia.Controls.Border.BackgroundProperty;
                object obj41 = staticResourceExtension27.ProvideValue(((System.IServiceProvider)(context1058)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                CompiledAvaloniaXaml.XamlDynamicSetters.pdr(border4, obj41);
                // A radius of 8 with horizontal-only padding of 6,0,6,0 keeps the badge a flat
                // pill whose height follows the 11-point text.
                border3.CornerRadius = new Avalonia.CornerRadius(8d, 8d, 8d, 8d);
                ((Avalonia.Controls.Decorator)(border3)).Padding = new Avalonia.Thickness(6d, 0d, 6d, 0d);
                Avalonia.Controls.Border border5 = border2;
                Avalonia.Controls.TextBlock textBlock4 = new Avalonia.Controls.TextBlock();
                Avalonia.Controls.TextBlock textBlock5 = textBlock4;
                ((System.ComponentModel.ISupportInitialize)(textBlock4)).BeginInit();
                ((Avalonia.Controls.Decorator)(border5)).Child = textBlock4;
                Avalonia.Controls.TextBlock instance50 = textBlock5;
                Avalonia.Controls.TextBlock textBlock6 = instance50;
                context.PushParent(textBlock6);
                Avalonia.Controls.TextBlock textBlock7 = textBlock6;
                Avalonia.Controls.TextBlock textBlock8 = textBlock6;
                Avalonia.StyledProperty<string> styledProperty6 = Avalonia.Controls.TextBlock.TextProperty;
                // The badge text is bound to kom() on the item; the converter used for the border
                // does not apply here.
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension23 = new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension(new Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.CompiledBindingPathBuilder(1).Property(CompiledAvaloniaXaml.XamlIlHelpers.kom(), ((System.Func<System.WeakReference<object>, Avalonia.Data.Core.IPropertyInfo, Avalonia.Data.Core.Plugins.IPropertyAccessor>)(Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor))).Build());
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1059 = context;
                context.ProvideTargetProperty = Avalonia.Controls.TextBlock.TextProperty;
                Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension compiledBindingExtension24 = compiledBindingExtension23.ProvideValue(((System.IServiceProvider)(context1059)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                Avalonia.AvaloniaObjectExtensions.Bind(((Avalonia.AvaloniaObject)(textBlock8)), ((Avalonia.AvaloniaProperty)(styledProperty6)), ((Avalonia.Data.IBinding)(compiledBindingExtension24)), null);
                textBlock7.FontSize = 11d;
                Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension staticResourceExtension28 = new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension("Primary");
                CompiledAvaloniaXaml.XamlIlContext.Context<LateView> context1060 = context;
                context.ProvideTargetProperty = Avalonia.Controls.TextBlock.ForegroundProperty;
                object obj42 = staticResourceExtension28.ProvideValue(((System.IServiceProvider)(context1060)));
                context.ProvideTargetProperty = ((Avalonia.StyledProperty<object>)(null));
                CompiledAvaloniaXaml.XamlDynamicSetters.pdt(textBlock7, obj42);
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)(textBlock5)).EndInit();
                // Pops the badge border. The next PopParent pops the StackPanel and the last one
                // pops the button, in reverse of the push order.
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)(border1)).EndInit();
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)(stackPanel1)).EndInit();
                context.PopParent();
                ((System.ComponentModel.ISupportInitialize)(instance28)).EndInit();
                // The root Button is returned only after its EndInit, when all of its children
                // have finished initializing.
                return instance28;
            }
        }
    }
}
