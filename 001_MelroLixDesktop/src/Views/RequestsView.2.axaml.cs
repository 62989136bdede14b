using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
using CompiledAvaloniaXaml;

namespace MelroLix.Desktop.Views;

public partial class RequestsView : UserControl
{
    private static Action<object>? populateOverride;

    private static void PopulateTrampoline(RequestsView view)
    {
        // A registered override replaces the built-in population entirely. The default path runs
        // only when no override is set.
        if (populateOverride != null)
        {
            populateOverride.Invoke(view);
        }
        else
        {
            ade(XamlIlRuntimeHelpers.CreateRootServiceProviderV3(null), view);
        }
    }

    private class XamlClosure_31
    {
        public static object Build_1(IServiceProvider parent)
        {
            var context = CreateContext(parent);
            context.IntermediateRoot = new WrapPanel();
            var root = (System.ComponentModel.ISupportInitialize)context.IntermediateRoot;
            // The panel gets no properties here, so BeginInit and EndInit run back to back.
            root.BeginInit();
            root.EndInit();
            return context.IntermediateRoot;
        }

        public static XamlIlContext.Context<RequestsView> CreateContext(IServiceProvider parent)
        {
            var context = new XamlIlContext.Context<RequestsView>(parent, new object[] { ue.vr.Singleton }, "avares://MelroLix/Views/RequestsView.axaml");
            if (parent is not null)
            {
                var rootProvider = parent.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider;
                // RootObject stays unset when the parent is null or supplies no root object
                // provider.
                if (rootProvider is not null)
                    context.RootObject = (RequestsView)rootProvider.RootObject;
            }
            return context;
        }

        public static object Build_2(IServiceProvider parent)
        {
            var context = CreateContext(parent);
            var button = new Button();
            context.IntermediateRoot = button;
            button.BeginInit();
            context.PushParent(button);
            BindTo(context, button, Button.CommandProperty, Path(XamlIlHelpers.myw()));
            // Margins of 8 on the right and 6 at the bottom space chips along a row and between
            // wrapped rows, with no leading gap.
            button.Margin = new Thickness(0, 0, 8, 6);
            button.Padding = new Thickness(11, 6, 11, 6);
            button.CornerRadius = new CornerRadius(20);
            // Background, border and every foreground bind to the same source property through
            // different converters, so one state change restyles the whole chip.
            BindTo(context, button, Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty, Path(XamlIlHelpers.myy()), WConv.ChipBg);
            BindTo(context, button, Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty, Path(XamlIlHelpers.myy()), WConv.ChipBorder);

            var content = new StackPanel();
            content.BeginInit();
            button.Content = content;
            context.PushParent(content);
            content.Orientation = Orientation.Horizontal;
            content.Spacing = 6;

            var icon = new Icon();
            icon.BeginInit();
            content.Children.Add(icon);
            context.PushParent(icon);
            BindTo(context, icon, Icon.KindProperty, Path(XamlIlHelpers.mza(), XamlIlHelpers.mzd()));
            icon.Width = 15;
            icon.Height = 15;
            BindTo(context, icon, Icon.ForegroundProperty, Path(XamlIlHelpers.myy()), WConv.ChipFg);
            context.PopParent();
            icon.EndInit();

            var label = new TextBlock();
            label.BeginInit();
            content.Children.Add(label);
            context.PushParent(label);
            BindTo(context, label, TextBlock.TextProperty, Path(XamlIlHelpers.mza(), XamlIlHelpers.mzg()));
            label.FontSize = 12.5;
            BindTo(context, label, TextBlock.ForegroundProperty, Path(XamlIlHelpers.myy()), WConv.ChipFg);
            context.PopParent();
            label.EndInit();

            var badge = new Border();
            badge.BeginInit();
            content.Children.Add(badge);
            context.PushParent(badge);
            badge.CornerRadius = new CornerRadius(9);
            badge.Padding = new Thickness(6, 0, 6, 0);
            BindTo(context, badge, Border.BackgroundProperty, Path(XamlIlHelpers.myy()), WConv.ChipCountBg);
            BindTo(context, badge, Visual.IsVisibleProperty, Path(XamlIlHelpers.mzi()));

            var count = new TextBlock();
            count.BeginInit();
            badge.Child = count;
            context.PushParent(count);
            BindTo(context, count, TextBlock.TextProperty, Path(XamlIlHelpers.mzk()));
            count.FontSize = 11;
            count.FontWeight = FontWeight.Bold;
            BindTo(context, count, TextBlock.ForegroundProperty, Path(XamlIlHelpers.myy()), WConv.ChipFg);
            context.PopParent();
            count.EndInit();

            // Pops and EndInit calls unwind in the reverse order of the pushes (badge, then stack
            // panel, then button), which keeps the parent stack balanced.
            context.PopParent();
            badge.EndInit();
            context.PopParent();
            content.EndInit();
            context.PopParent();
            button.EndInit();
            return context.IntermediateRoot;
        }

        private static CompiledBindingPath Path(params IPropertyInfo[] properties)
        {
            var builder = new CompiledBindingPathBuilder(1);
            foreach (var property in properties)
            {
                // With INPC accessors, each path segment follows property-change notifications, so
                // the bound values update when the source changes.
                builder = builder.Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor);
            }
            return builder.Build();
        }

        private static void BindTo(XamlIlContext.Context<RequestsView> context, AvaloniaObject target, AvaloniaProperty property, CompiledBindingPath path, IValueConverter? converter = null)
        {
            var binding = new CompiledBindingExtension(path);
            if (converter != null)
            {
                binding.Converter = converter;
            }
            // The binding reads its target property from the context during ProvideValue, so the
            // property has to be set just before that call.
            context.ProvideTargetProperty = property;
            var provided = binding.ProvideValue(context);
            // This is cleared right afterwards so the next binding on the shared context cannot
            // pick up a stale target property.
            context.ProvideTargetProperty = null;
            target.Bind(property, provided);
        }
    }
}
