/*
 * Builds one row of the purchases list: a flat, full-width Button whose content is a nine-column
 * Grid holding seven bound text cells, a status badge and a trailing chevron icon. Each control is
 * created, given BeginInit, added to its parent, pushed on the shared context's parent stack while
 * its properties and bindings are set, then popped and given EndInit, so every child is finished
 * before its container. The button's command is read from the enclosing UserControl's
 * PurchasesViewModel, while the command parameter and every cell read from the row's own data
 * context. Resource lookups and bindings all resolve through one context, whose target property is
 * set just before each ProvideValue and cleared right after.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Controls;
using CompiledAvaloniaXaml;
namespace MelroLix.Desktop.Views;
public partial class PurchasesView : UserControl
{
        private partial class XamlClosure_29
        {
            /// <summary>
            /// Creates a fresh row from the given service provider and returns its root Button
            /// typed as object. Every call builds new controls and bindings, so rows share no
            /// control instances, only the resources they look up.
            /// </summary>
            public static object Build_5(global::System.IServiceProvider P_0)
            {
#pragma warning disable 618
                // The context carries the parent stack and the current target property for every
                // lookup below. Each PushParent here has a matching PopParent, two levels for the
                // button and grid plus one per cell, and the stack must be balanced again by the
                // time the root is returned.
                XamlIlContext.Context<global::MelroLix.Desktop.Views.PurchasesView> context = CreateContext(P_0);
                // The root is stored on the context before any property is set, and the same
                // reference is returned at the end. The padding, background and border settings
                // that follow are plain values with no lookup.
                context.IntermediateRoot = new global::Avalonia.Controls.Button();
                object intermediateRoot = context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)intermediateRoot).BeginInit();
                // The button is the outermost parent; it is popped only after the whole grid is
                // finished, just before its own EndInit.
                Button button = (Button)(object)intermediateRoot;
                context.PushParent(button);
                ((TemplatedControl)button).Padding = new global::Avalonia.Thickness(0.0, 0.0, 0.0, 0.0);
                ((TemplatedControl)button).Background = new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(16777215u);
                ((TemplatedControl)button).BorderThickness = new global::Avalonia.Thickness(0.0, 0.0, 0.0, 1.0);
                object value = intermediateRoot;
                Button button2 = button;
                Button obj = button;
                // Only the bottom border is one unit thick, so each row draws a single divider
                // line, coloured from the "Line2" resource. The target property is set to
                // BorderBrushProperty only for this ProvideValue and reset to null afterwards, so
                // the next lookup does not see a stale target.
                StaticResourceExtension obj2 = new StaticResourceExtension("Line2");
                context.ProvideTargetProperty = TemplatedControl.BorderBrushProperty;
                object value2 = obj2.ProvideValue(context);
                context.ProvideTargetProperty = null;
                XamlDynamicSetters.ped(obj, value2);
                ((TemplatedControl)button2).CornerRadius = new global::Avalonia.CornerRadius(0.0, 0.0, 0.0, 0.0);
                ((Layoutable)button2).HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Stretch;
                ((ContentControl)button2).HorizontalContentAlignment = global::Avalonia.Layout.HorizontalAlignment.Stretch;
                ((TemplatedControl)button2).FontWeight = global::Avalonia.Media.FontWeight.Normal;
                // The stretch alignments set just above let the button, and the grid inside it,
                // span the full width of the list, so the star columns below share the whole row.
                Button obj3 = button2;
                global::Avalonia.StyledProperty<global::System.Windows.Input.ICommand> commandProperty = Button.CommandProperty;
                // The command path climbs to the nearest UserControl ancestor (level 0), reads its
                // DataContext, casts it to PurchasesViewModel and then reads the property given by
                // XamlIlHelpers.mdo(). The row's own data context is the item, so the command must
                // be fetched from the page. This binding therefore depends on the row sitting
                // inside a UserControl whose DataContext is a PurchasesViewModel.
                CompiledBindingExtension val = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Ancestor(typeof(UserControl), 0).Property((IPropertyInfo)StyledElement.DataContextProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).TypeCast<PurchasesViewModel>().Property(XamlIlHelpers.mdo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = Button.CommandProperty;
                CompiledBindingExtension val2 = val.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // obj3, button2, button and intermediateRoot all refer to the same Button; the
                // differing names carry no meaning.
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj3, (global::Avalonia.AvaloniaProperty)(object)commandProperty, val2, (object)null);
                Button obj4 = button2;
                // A binding with an empty path yields the data context itself, so the command
                // receives the whole row item as its parameter and can tell which purchase was
                // clicked.
                CompiledBindingExtension obj5 = new CompiledBindingExtension();
                context.ProvideTargetProperty = (global::Avalonia.StyledProperty<object>)Button.CommandParameterProperty;
                CompiledBindingExtension val3 = obj5.ProvideValue(context);
                context.ProvideTargetProperty = null;
                XamlDynamicSetters.pdx(obj4, val3);
                Button obj6 = button2;
                // BeginInit is called on the grid before it is made the button's content, and
                // EndInit only after all nine children are added, so the grid finishes
                // initialising as one unit.
                global::Avalonia.Controls.Grid grid = new global::Avalonia.Controls.Grid();
                global::Avalonia.Controls.Grid val4 = grid;
                ((global::System.ComponentModel.ISupportInitialize)grid).BeginInit();
                ((ContentControl)obj6).Content = (object)grid;
                global::Avalonia.Controls.Grid val5 = val4;
                global::Avalonia.Controls.Grid grid2 = val5;
                context.PushParent(grid2);
                global::Avalonia.Controls.Grid val6 = grid2;
                ((global::Avalonia.StyledElement)val6).Classes.Add("tr");
                global::Avalonia.Controls.Grid val7 = val6;
                // The eight star weights add up to 9.85 and share whatever width remains after the
                // fixed 36-pixel last column. For a 1021-pixel row, 985 pixels remain, so one star
                // is 100 pixels: column 0 gets 110, column 1 gets 180, column 2 gets 140, column 3
                // gets 95, column 4 gets 160, column 5 gets 80, column 6 gets 120 and column 7
                // gets 100. The capacity of 9 matches the nine definitions added.
                global::Avalonia.Controls.ColumnDefinitions columnDefinitions = new global::Avalonia.Controls.ColumnDefinitions();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Capacity = 9;
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.1, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.8, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.4, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(0.95, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.6, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(0.8, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.2, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(1.0, global::Avalonia.Controls.GridUnitType.Star)));
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.ColumnDefinition>)columnDefinitions).Add(new global::Avalonia.Controls.ColumnDefinition(new global::Avalonia.Controls.GridLength(36.0, global::Avalonia.Controls.GridUnitType.Pixel)));
                // The minimum height of 50 set next keeps rows at least that tall even when every
                // cell holds a single short line.
                val7.ColumnDefinitions = columnDefinitions;
                ((global::Avalonia.Layout.Layoutable)val5).MinHeight = 50.0;
                // First cell; it calls no Grid.SetColumn, so it stays in the default column 0.
                // Every later cell must set its column explicitly or it would overlap this one.
                global::Avalonia.Controls.Controls children = ((global::Avalonia.Controls.Panel)val5).Children;
                global::Avalonia.Controls.TextBlock textBlock = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock val8 = textBlock;
                ((global::System.ComponentModel.ISupportInitialize)textBlock).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children).Add((global::Avalonia.Controls.Control)textBlock);
                global::Avalonia.Controls.TextBlock val9 = val8;
                global::Avalonia.Controls.TextBlock textBlock2 = val9;
                context.PushParent(textBlock2);
                global::Avalonia.Controls.TextBlock val10 = textBlock2;
                global::Avalonia.Controls.TextBlock obj7 = textBlock2;
                global::Avalonia.StyledProperty<string> textProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                // Two-step path: the property from XamlIlHelpers.lkm() is read on the row item,
                // then the one from lkp() is read on that result. Both steps use INPC accessors,
                // so the text updates when either level raises a change notification.
                CompiledBindingExtension val11 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.lkm(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Property(XamlIlHelpers.lkp(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                CompiledBindingExtension val12 = val11.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // val10, obj7 and textBlock2 all refer to the same TextBlock.
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj7, (global::Avalonia.AvaloniaProperty)(object)textProperty, val12, (object)null);
                // Bold and right-aligned, with left-to-right flow forced on this cell regardless
                // of the flow direction it would inherit, so the characters of its value keep
                // their left-to-right order.
                val10.FontWeight = global::Avalonia.Media.FontWeight.Bold;
                ((global::Avalonia.Visual)val10).FlowDirection = global::Avalonia.Media.FlowDirection.LeftToRight;
                ((global::Avalonia.Layout.Layoutable)val10).HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
                // Popped before EndInit, in reverse order of the push and BeginInit, so the parent
                // stack holds the grid again when the next cell is built.
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock2).EndInit();
                global::Avalonia.Controls.Controls children2 = ((global::Avalonia.Controls.Panel)val5).Children;
                global::Avalonia.Controls.TextBlock textBlock3 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock val13 = textBlock3;
                ((global::System.ComponentModel.ISupportInitialize)textBlock3).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children2).Add((global::Avalonia.Controls.Control)textBlock3);
                global::Avalonia.Controls.TextBlock val14 = val13;
                // textBlock2 is reused to hold each new cell in turn, so after this line it no
                // longer refers to the column 0 block.
                textBlock2 = val14;
                context.PushParent(textBlock2);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)textBlock2, 1);
                global::Avalonia.Controls.TextBlock val15 = textBlock2;
                global::Avalonia.Controls.TextBlock obj8 = textBlock2;
                global::Avalonia.StyledProperty<string> textProperty2 = global::Avalonia.Controls.TextBlock.TextProperty;
                // Column 1 starts from the same lkm() step as column 0 but reads a different leaf,
                // lxo(), from that object.
                CompiledBindingExtension val16 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.lkm(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Property(XamlIlHelpers.lxo(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                CompiledBindingExtension val17 = val16.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj8, (global::Avalonia.AvaloniaProperty)(object)textProperty2, val17, (object)null);
                // SemiBold, and trimmed with an ellipsis so a long value is cut at the width of
                // its 1.8-star column instead of spilling into its neighbours.
                val15.FontWeight = global::Avalonia.Media.FontWeight.SemiBold;
                val15.TextTrimming = global::Avalonia.Media.TextTrimming.CharacterEllipsis;
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock3).EndInit();
                global::Avalonia.Controls.Controls children3 = ((global::Avalonia.Controls.Panel)val5).Children;
                global::Avalonia.Controls.TextBlock textBlock4 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock val18 = textBlock4;
                ((global::System.ComponentModel.ISupportInitialize)textBlock4).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children3).Add((global::Avalonia.Controls.Control)textBlock4);
                global::Avalonia.Controls.TextBlock val19 = val18;
                textBlock2 = val19;
                context.PushParent(textBlock2);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)textBlock2, 2);
                global::Avalonia.Controls.TextBlock val20 = textBlock2;
                global::Avalonia.Controls.TextBlock obj9 = textBlock2;
                global::Avalonia.StyledProperty<string> textProperty3 = global::Avalonia.Controls.TextBlock.TextProperty;
                // Column 2 reads the single property from XamlIlHelpers.mdq() directly on the row
                // item.
                CompiledBindingExtension val21 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.mdq(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                CompiledBindingExtension val22 = val21.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj9, (global::Avalonia.AvaloniaProperty)(object)textProperty3, val22, (object)null);
                ((global::Avalonia.StyledElement)val20).Classes.Add("small");
                val20.TextTrimming = global::Avalonia.Media.TextTrimming.CharacterEllipsis;
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock4).EndInit();
                global::Avalonia.Controls.Controls children4 = ((global::Avalonia.Controls.Panel)val5).Children;
                global::Avalonia.Controls.TextBlock textBlock5 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock val23 = textBlock5;
                ((global::System.ComponentModel.ISupportInitialize)textBlock5).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children4).Add((global::Avalonia.Controls.Control)textBlock5);
                global::Avalonia.Controls.TextBlock val24 = val23;
                textBlock2 = val24;
                context.PushParent(textBlock2);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)textBlock2, 3);
                global::Avalonia.Controls.TextBlock val25 = textBlock2;
                global::Avalonia.Controls.TextBlock obj10 = textBlock2;
                global::Avalonia.StyledProperty<string> textProperty4 = global::Avalonia.Controls.TextBlock.TextProperty;
                // Column 3 reads the property from lkr() on the row item and, like column 0, is
                // right-aligned with left-to-right flow forced.
                CompiledBindingExtension val26 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.lkr(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                CompiledBindingExtension val27 = val26.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj10, (global::Avalonia.AvaloniaProperty)(object)textProperty4, val27, (object)null);
                ((global::Avalonia.Visual)val25).FlowDirection = global::Avalonia.Media.FlowDirection.LeftToRight;
                ((global::Avalonia.Layout.Layoutable)val25).HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock5).EndInit();
                global::Avalonia.Controls.Controls children5 = ((global::Avalonia.Controls.Panel)val5).Children;
                global::Avalonia.Controls.TextBlock textBlock6 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock val28 = textBlock6;
                ((global::System.ComponentModel.ISupportInitialize)textBlock6).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children5).Add((global::Avalonia.Controls.Control)textBlock6);
                global::Avalonia.Controls.TextBlock val29 = val28;
                textBlock2 = val29;
                context.PushParent(textBlock2);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)textBlock2, 4);
                global::Avalonia.Controls.TextBlock val30 = textBlock2;
                global::Avalonia.Controls.TextBlock obj11 = textBlock2;
                global::Avalonia.StyledProperty<string> textProperty5 = global::Avalonia.Controls.TextBlock.TextProperty;
                // Column 4 binds the same mds() property twice: once as its text, which is trimmed
                // with an ellipsis, and again below as its tooltip, so the full value can still be
                // read when the cell is cut short.
                CompiledBindingExtension val31 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.mds(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                CompiledBindingExtension val32 = val31.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj11, (global::Avalonia.AvaloniaProperty)(object)textProperty5, val32, (object)null);
                val30.TextTrimming = global::Avalonia.Media.TextTrimming.CharacterEllipsis;
                CompiledBindingExtension val33 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.mds(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                // The tooltip target is the attached ToolTip.TipProperty, cast to
                // AttachedProperty<object> for the context. The resolved binding is passed with
                // obj11, the column 4 block, to XamlDynamicSetters.peb.
                context.ProvideTargetProperty = (global::Avalonia.AttachedProperty<object>)global::Avalonia.Controls.ToolTip.TipProperty;
                CompiledBindingExtension val34 = val33.ProvideValue(context);
                context.ProvideTargetProperty = null;
                XamlDynamicSetters.peb(obj11, val34);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock6).EndInit();
                global::Avalonia.Controls.Controls children6 = ((global::Avalonia.Controls.Panel)val5).Children;
                global::Avalonia.Controls.TextBlock textBlock7 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock val35 = textBlock7;
                ((global::System.ComponentModel.ISupportInitialize)textBlock7).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children6).Add((global::Avalonia.Controls.Control)textBlock7);
                global::Avalonia.Controls.TextBlock val36 = val35;
                textBlock2 = val36;
                context.PushParent(textBlock2);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)textBlock2, 5);
                global::Avalonia.Controls.TextBlock val37 = textBlock2;
                global::Avalonia.Controls.TextBlock obj12 = textBlock2;
                global::Avalonia.StyledProperty<string> textProperty6 = global::Avalonia.Controls.TextBlock.TextProperty;
                // Column 5 reads lkt() with no weight, alignment or trimming set here, so it keeps
                // whatever the shared styles give it.
                CompiledBindingExtension val38 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.lkt(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                CompiledBindingExtension val39 = val38.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj12, (global::Avalonia.AvaloniaProperty)(object)textProperty6, val39, (object)null);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock7).EndInit();
                global::Avalonia.Controls.Controls children7 = ((global::Avalonia.Controls.Panel)val5).Children;
                global::Avalonia.Controls.TextBlock textBlock8 = new global::Avalonia.Controls.TextBlock();
                global::Avalonia.Controls.TextBlock val40 = textBlock8;
                ((global::System.ComponentModel.ISupportInitialize)textBlock8).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children7).Add((global::Avalonia.Controls.Control)textBlock8);
                global::Avalonia.Controls.TextBlock val41 = val40;
                textBlock2 = val41;
                context.PushParent(textBlock2);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)textBlock2, 6);
                global::Avalonia.Controls.TextBlock val42 = textBlock2;
                global::Avalonia.Controls.TextBlock obj13 = textBlock2;
                global::Avalonia.StyledProperty<string> textProperty7 = global::Avalonia.Controls.TextBlock.TextProperty;
                // Column 6 reads lkv() and is bold and right-aligned. Unlike columns 0 and 3, it
                // does not force left-to-right flow.
                CompiledBindingExtension val43 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.lkv(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                CompiledBindingExtension val44 = val43.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj13, (global::Avalonia.AvaloniaProperty)(object)textProperty7, val44, (object)null);
                val42.FontWeight = global::Avalonia.Media.FontWeight.Bold;
                ((global::Avalonia.Layout.Layoutable)val42).HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Right;
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)textBlock8).EndInit();
                global::Avalonia.Controls.Controls children8 = ((global::Avalonia.Controls.Panel)val5).Children;
                // The status badge sits in column 7 with 12 units of margin on both sides, so its
                // 1.0-star column has room to keep it clear of the neighbouring cells.
                StatusBadge statusBadge = new StatusBadge();
                StatusBadge val45 = statusBadge;
                ((global::System.ComponentModel.ISupportInitialize)statusBadge).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children8).Add((global::Avalonia.Controls.Control)statusBadge);
                StatusBadge val46 = val45;
                StatusBadge obj14 = val45;
                context.PushParent(obj14);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)obj14, 7);
                ((global::Avalonia.Layout.Layoutable)obj14).Margin = new global::Avalonia.Thickness(12.0, 0.0, 12.0, 0.0);
                StatusBadge val47 = obj14;
                StatusBadge obj15 = obj14;
                global::Avalonia.StyledProperty<string> statusProperty = StatusBadge.StatusProperty;
                // The badge takes two separate values from the row item: Status from lkx() and
                // Text from lkz(). Changing one binding does not change the other.
                CompiledBindingExtension val48 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.lkx(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = StatusBadge.StatusProperty;
                CompiledBindingExtension val49 = val48.ProvideValue(context);
                context.ProvideTargetProperty = null;
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)obj15, (global::Avalonia.AvaloniaProperty)(object)statusProperty, val49, (object)null);
                global::Avalonia.StyledProperty<string> textProperty8 = StatusBadge.TextProperty;
                CompiledBindingExtension val50 = new CompiledBindingExtension(new CompiledBindingPathBuilder(1).Property(XamlIlHelpers.lkz(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build());
                context.ProvideTargetProperty = StatusBadge.TextProperty;
                CompiledBindingExtension val51 = val50.ProvideValue(context);
                context.ProvideTargetProperty = null;
                // val47 and obj15 are the same StatusBadge, so both bindings land on one control.
                global::Avalonia.AvaloniaObjectExtensions.Bind((global::Avalonia.AvaloniaObject)(object)val47, (global::Avalonia.AvaloniaProperty)(object)textProperty8, val51, (object)null);
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)statusBadge).EndInit();
                global::Avalonia.Controls.Controls children9 = ((global::Avalonia.Controls.Panel)val5).Children;
                // The icon fills the fixed 36-pixel column 8. At 15 by 15 it leaves space on
                // either side of it and is centred vertically within the row height.
                Icon icon = new Icon();
                Icon val52 = icon;
                ((global::System.ComponentModel.ISupportInitialize)icon).BeginInit();
                ((global::Avalonia.Collections.AvaloniaList<global::Avalonia.Controls.Control>)children9).Add((global::Avalonia.Controls.Control)icon);
                Icon val53 = val52;
                Icon obj16 = val52;
                context.PushParent(obj16);
                global::Avalonia.Controls.Grid.SetColumn((global::Avalonia.Controls.Control)obj16, 8);
                obj16.Kind = "chevron-left";
                ((global::Avalonia.Layout.Layoutable)obj16).Width = 15.0;
                ((global::Avalonia.Layout.Layoutable)obj16).Height = 15.0;
                Icon obj17 = obj16;
                Icon obj18 = obj16;
                // Foreground comes from the "Muted" resource and is applied through
                // XamlDynamicSetters.pds, again with the target property set only for this lookup.
                StaticResourceExtension obj19 = new StaticResourceExtension("Muted");
                context.ProvideTargetProperty = Icon.ForegroundProperty;
                object value3 = obj19.ProvideValue(context);
                context.ProvideTargetProperty = null;
                XamlDynamicSetters.pds(obj18, value3);
                ((global::Avalonia.Layout.Layoutable)obj17).VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)icon).EndInit();
                // Closing pops run in reverse order of the pushes: first the grid, after its last
                // child, then the button.
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)grid2).EndInit();
                context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)intermediateRoot).EndInit();
                // The root is returned only after its EndInit, so the caller receives a row whose
                // controls have all finished initialising.
                return intermediateRoot;
#pragma warning restore 618
            }
        }
}
