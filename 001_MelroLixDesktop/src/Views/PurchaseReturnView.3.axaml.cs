#pragma warning disable 1591

namespace MelroLix.Desktop.Views
{
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Data.Core;
    using global::Avalonia.Layout;
    using global::Avalonia.Markup.Xaml.MarkupExtensions;
    using global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
    using global::Avalonia.Markup.Xaml.Templates;
    using global::Avalonia.Markup.Xaml.XamlIl.Runtime;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Immutable;
    using System;
    using System.ComponentModel;
    using MelroLix.Desktop.ViewModels;

    public partial class PurchaseReturnView : UserControl
    {
        private partial class XamlClosure_28
        {
            public static unsafe object Build_2(IServiceProvider serviceProvider)
            {
                // The context is shared by every element built below, so each markup extension
                // must see the correct target property and parent stack at the moment it runs.
                CompiledAvaloniaXaml.XamlIlContext.Context<PurchaseReturnView> context = CreateContext(serviceProvider);

                // Each path step uses a PropertyChanged-based accessor, so replacing any object
                // along the path re-evaluates the binding, not only changes to the last property.
                void BindTo(AvaloniaObject target, AvaloniaProperty property, params IPropertyInfo[] path)
                {
                    CompiledBindingPathBuilder builder = new CompiledBindingPathBuilder(1);
                    foreach (IPropertyInfo step in path)
                    {
                        builder = builder.Property(step, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor);
                    }
                    CompiledBindingExtension extension = new CompiledBindingExtension(builder.Build());
                    // The extension reads the target property from the context, so it is set just
                    // before ProvideValue. Clearing it afterwards keeps the next extension from
                    // picking up a stale property.
                    context.ProvideTargetProperty = property;
                    CompiledBindingExtension binding = extension.ProvideValue(context);
                    context.ProvideTargetProperty = null;
                    global::Avalonia.AvaloniaObjectExtensions.Bind(target, property, binding, null);
                }

                // Same set-then-clear pattern as BindTo. The lookup starts from the current parent
                // stack, so it must run after PushParent of the element that receives the value.
                object StaticResource(object key, AvaloniaProperty property)
                {
                    StaticResourceExtension resource = new StaticResourceExtension(key);
                    context.ProvideTargetProperty = property;
                    object value = resource.ProvideValue(context);
                    context.ProvideTargetProperty = null;
                    return value;
                }

                // The root is registered before its children are built so that lookups made while
                // building them can reach it.
                context.IntermediateRoot = new Border();
                object root = context.IntermediateRoot;
                ((ISupportInitialize)root).BeginInit();
                Border row = (Border)root;
                context.PushParent(row);
                // StaticResource returns object, so the brush goes through a setter instead of a
                // typed assignment.
                CompiledAvaloniaXaml.XamlDynamicSetters.pdu(row, StaticResource("Line2", Border.BorderBrushProperty));
                // A bottom-only border draws one separator line between stacked rows.
                row.BorderThickness = new Thickness(0, 0, 0, 1);
                row.Padding = new Thickness(0, 10, 0, 10);
                BindTo(row, Visual.OpacityProperty, CompiledAvaloniaXaml.XamlIlHelpers.lvk());

                Grid grid = new Grid();
                ((ISupportInitialize)grid).BeginInit();
                row.Child = grid;
                context.PushParent(grid);
                // Column widths in order: 2.4*, 0.8*, 0.8*, 1.3*, 140 px, 1.1*. The stars add up
                // to 6.4. At 780 px wide, 640 px remain after the fixed column, giving 240, 80,
                // 80, 130 and 110 px.
                ColumnDefinitions columns = new ColumnDefinitions();
                columns.Capacity = 6;
                columns.Add(new ColumnDefinition(new GridLength(2.4, GridUnitType.Star)));
                columns.Add(new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)));
                columns.Add(new ColumnDefinition(new GridLength(0.8, GridUnitType.Star)));
                columns.Add(new ColumnDefinition(new GridLength(1.3, GridUnitType.Star)));
                columns.Add(new ColumnDefinition(new GridLength(140, GridUnitType.Pixel)));
                columns.Add(new ColumnDefinition(new GridLength(1.1, GridUnitType.Star)));
                grid.ColumnDefinitions = columns;

                // No column is set, so this panel sits in column 0, the widest one.
                StackPanel info = new StackPanel();
                ((ISupportInitialize)info).BeginInit();
                grid.Children.Add(info);
                context.PushParent(info);
                info.Margin = new Thickness(12, 0, 12, 0);
                info.Spacing = 3;

                TextBlock title = new TextBlock();
                ((ISupportInitialize)title).BeginInit();
                info.Children.Add(title);
                context.PushParent(title);
                BindTo(title, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lvm(), CompiledAvaloniaXaml.XamlIlHelpers.lvp());
                title.FontWeight = FontWeight.Bold;
                title.FontSize = 14;
                // Wrapping lets a long title make the row taller instead of being clipped at the
                // column edge.
                title.TextWrapping = TextWrapping.Wrap;
                context.PopParent();
                ((ISupportInitialize)title).EndInit();

                TextBlock subtitle = new TextBlock();
                ((ISupportInitialize)subtitle).BeginInit();
                info.Children.Add(subtitle);
                context.PushParent(subtitle);
                BindTo(subtitle, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lvr());
                subtitle.Classes.Add("small");
                context.PopParent();
                ((ISupportInitialize)subtitle).EndInit();

                ItemsControl pieces = new ItemsControl();
                ((ISupportInitialize)pieces).BeginInit();
                info.Children.Add(pieces);
                context.PushParent(pieces);
                BindTo(pieces, ItemsControl.ItemsSourceProperty, CompiledAvaloniaXaml.XamlIlHelpers.lvt());
                BindTo(pieces, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.lvv());
                // The panel and the per-piece content are built lazily from the captured context,
                // once each time they are instantiated, not here.
                pieces.ItemsPanel = new ItemsPanelTemplate { Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_3, context) };
                DataTemplate pieceTemplate = new DataTemplate();
                // The template is pushed before its content factory is created, so that content
                // resolves resources with the template in its parent chain.
                context.PushParent(pieceTemplate);
                // This template applies only to items of this type. Items of any other type do not
                // use it.
                pieceTemplate.DataType = typeof(ReturnPieceVm);
                pieceTemplate.Content = XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<Control>((nint)(delegate*<IServiceProvider, object>)&Build_4, context);
                context.PopParent();
                pieces.ItemTemplate = pieceTemplate;
                context.PopParent();
                ((ISupportInitialize)pieces).EndInit();
                context.PopParent();
                ((ISupportInitialize)info).EndInit();

                TextBlock secondColumn = new TextBlock();
                ((ISupportInitialize)secondColumn).BeginInit();
                grid.Children.Add(secondColumn);
                context.PushParent(secondColumn);
                Grid.SetColumn(secondColumn, 1);
                BindTo(secondColumn, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwj());
                secondColumn.VerticalAlignment = VerticalAlignment.Center;
                secondColumn.Margin = new Thickness(12, 0, 12, 0);
                secondColumn.FontWeight = FontWeight.SemiBold;
                context.PopParent();
                ((ISupportInitialize)secondColumn).EndInit();

                TextBlock thirdColumn = new TextBlock();
                ((ISupportInitialize)thirdColumn).BeginInit();
                grid.Children.Add(thirdColumn);
                context.PushParent(thirdColumn);
                Grid.SetColumn(thirdColumn, 2);
                BindTo(thirdColumn, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwl());
                BindTo(thirdColumn, TextBlock.ForegroundProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwn());
                thirdColumn.VerticalAlignment = VerticalAlignment.Center;
                thirdColumn.Margin = new Thickness(12, 0, 12, 0);
                thirdColumn.FontWeight = FontWeight.Bold;
                context.PopParent();
                ((ISupportInitialize)thirdColumn).EndInit();

                StackPanel fourthColumn = new StackPanel();
                ((ISupportInitialize)fourthColumn).BeginInit();
                grid.Children.Add(fourthColumn);
                context.PushParent(fourthColumn);
                Grid.SetColumn(fourthColumn, 3);
                fourthColumn.VerticalAlignment = VerticalAlignment.Center;
                fourthColumn.Margin = new Thickness(12, 0, 12, 0);

                TextBlock fourthMain = new TextBlock();
                ((ISupportInitialize)fourthMain).BeginInit();
                fourthColumn.Children.Add(fourthMain);
                context.PushParent(fourthMain);
                BindTo(fourthMain, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwp());
                fourthMain.FontWeight = FontWeight.Bold;
                context.PopParent();
                ((ISupportInitialize)fourthMain).EndInit();

                TextBlock fourthNote = new TextBlock();
                ((ISupportInitialize)fourthNote).BeginInit();
                fourthColumn.Children.Add(fourthNote);
                context.PushParent(fourthNote);
                BindTo(fourthNote, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwr());
                fourthNote.Classes.Add("small");
                context.PopParent();
                ((ISupportInitialize)fourthNote).EndInit();
                context.PopParent();
                ((ISupportInitialize)fourthColumn).EndInit();

                // The stepper and the hint below both occupy column 4 and each has its own
                // IsVisible binding. If both bindings are true at the same time, they draw on top
                // of each other.
                Border stepper = new Border();
                ((ISupportInitialize)stepper).BeginInit();
                grid.Children.Add(stepper);
                context.PushParent(stepper);
                Grid.SetColumn(stepper, 4);
                CompiledAvaloniaXaml.XamlDynamicSetters.pdu(stepper, StaticResource("Line", Border.BorderBrushProperty));
                stepper.BorderThickness = new Thickness(1, 1, 1, 1);
                stepper.CornerRadius = new CornerRadius(10, 10, 10, 10);
                // The fixed height, together with the 140 px column minus the 6 px margins, gives
                // the stepper a 128 x 38 box whatever the row height is.
                stepper.Height = 38;
                stepper.VerticalAlignment = VerticalAlignment.Center;
                stepper.Margin = new Thickness(6, 0, 6, 0);
                stepper.Background = new ImmutableSolidColorBrush(0xFFFFFFFF);
                BindTo(stepper, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwt());

                Grid stepperGrid = new Grid();
                ((ISupportInitialize)stepperGrid).BeginInit();
                stepper.Child = stepperGrid;
                context.PushParent(stepperGrid);
                ColumnDefinitions stepperColumns = new ColumnDefinitions();
                stepperColumns.Capacity = 3;
                // Auto, Star, Auto: the buttons take only the width they need, and the quantity
                // fills and centres in the space between them.
                stepperColumns.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
                stepperColumns.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
                stepperColumns.Add(new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)));
                stepperGrid.ColumnDefinitions = stepperColumns;

                // No column is set, so the plus button lands in column 0 on the left and the minus
                // button is placed explicitly in column 2.
                Button increase = new Button();
                ((ISupportInitialize)increase).BeginInit();
                stepperGrid.Children.Add(increase);
                context.PushParent(increase);
                increase.Classes.Add("step");
                BindTo(increase, Button.CommandProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwv());
                global::MelroLix.Desktop.Controls.Icon plusIcon = new global::MelroLix.Desktop.Controls.Icon();
                ((ISupportInitialize)plusIcon).BeginInit();
                increase.Content = plusIcon;
                plusIcon.Kind = "plus";
                plusIcon.Width = 13;
                plusIcon.Height = 13;
                ((ISupportInitialize)plusIcon).EndInit();
                context.PopParent();
                ((ISupportInitialize)increase).EndInit();

                TextBlock quantity = new TextBlock();
                ((ISupportInitialize)quantity).BeginInit();
                stepperGrid.Children.Add(quantity);
                context.PushParent(quantity);
                Grid.SetColumn(quantity, 1);
                BindTo(quantity, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lwy());
                quantity.FontWeight = FontWeight.Bold;
                quantity.HorizontalAlignment = HorizontalAlignment.Center;
                quantity.VerticalAlignment = VerticalAlignment.Center;
                context.PopParent();
                ((ISupportInitialize)quantity).EndInit();

                Button decrease = new Button();
                ((ISupportInitialize)decrease).BeginInit();
                stepperGrid.Children.Add(decrease);
                context.PushParent(decrease);
                Grid.SetColumn(decrease, 2);
                decrease.Classes.Add("step");
                BindTo(decrease, Button.CommandProperty, CompiledAvaloniaXaml.XamlIlHelpers.lxa());
                global::MelroLix.Desktop.Controls.Icon minusIcon = new global::MelroLix.Desktop.Controls.Icon();
                ((ISupportInitialize)minusIcon).BeginInit();
                decrease.Content = minusIcon;
                minusIcon.Kind = "minus";
                minusIcon.Width = 13;
                minusIcon.Height = 13;
                ((ISupportInitialize)minusIcon).EndInit();
                context.PopParent();
                ((ISupportInitialize)decrease).EndInit();
                context.PopParent();
                ((ISupportInitialize)stepperGrid).EndInit();
                context.PopParent();
                ((ISupportInitialize)stepper).EndInit();

                // This shares the stepper's column and centres in the same cell, so it occupies
                // the spot the stepper would fill.
                TextBlock stepperHint = new TextBlock();
                ((ISupportInitialize)stepperHint).BeginInit();
                grid.Children.Add(stepperHint);
                context.PushParent(stepperHint);
                Grid.SetColumn(stepperHint, 4);
                BindTo(stepperHint, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lxc());
                stepperHint.Classes.Add("small");
                stepperHint.VerticalAlignment = VerticalAlignment.Center;
                stepperHint.HorizontalAlignment = HorizontalAlignment.Center;
                BindTo(stepperHint, Visual.IsVisibleProperty, CompiledAvaloniaXaml.XamlIlHelpers.lxe());
                context.PopParent();
                ((ISupportInitialize)stepperHint).EndInit();

                TextBlock total = new TextBlock();
                ((ISupportInitialize)total).BeginInit();
                grid.Children.Add(total);
                context.PushParent(total);
                Grid.SetColumn(total, 5);
                BindTo(total, TextBlock.TextProperty, CompiledAvaloniaXaml.XamlIlHelpers.lxg());
                total.FontWeight = FontWeight.Bold;
                total.FontSize = 14;
                total.VerticalAlignment = VerticalAlignment.Center;
                // Right alignment keeps totals lined up on their last digit across rows of
                // different lengths.
                total.HorizontalAlignment = HorizontalAlignment.Right;
                total.Margin = new Thickness(12, 0, 12, 0);
                context.PopParent();
                ((ISupportInitialize)total).EndInit();

                // Every PushParent above has a matching PopParent, in reverse order. An unbalanced
                // pair would leave later lookups resolving against the wrong parent.
                context.PopParent();
                ((ISupportInitialize)grid).EndInit();
                context.PopParent();
                ((ISupportInitialize)root).EndInit();
                return root;
            }
        }
    }
}
