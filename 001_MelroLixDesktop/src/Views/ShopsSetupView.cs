/*
 * Builds one card's control tree in code and returns its root Border. A shared context keeps a
 * stack of parent controls. Each control that resolves a binding or resource is pushed before that
 * work and popped after, so pushes and pops must stay balanced. Every binding reads a property of
 * the card's data context, chosen by a XamlIlHelpers method. The property from XamlIlHelpers.oaq()
 * controls the border brush, the badge and the make-primary button.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CompiledAvaloniaXaml;

namespace MelroLix.Desktop.Views
{
    public partial class ShopsSetupView : UserControl
    {
        private partial class XamlClosure_38
        {
            public static object Build_5(IServiceProvider serviceProvider)
            {
                var context = CreateContext(serviceProvider);

                // Builds a one-step binding path that reads the given property through a
                // property-changed accessor, so the bound target updates whenever the data context
                // raises PropertyChanged for it.
                CompiledBindingExtension BindingTo(IPropertyInfo property) =>
                    new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                        .Property(property, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                        .Build());

                // ProvideTargetProperty is set only while ProvideValue runs and is cleared
                // afterwards, so a later binding or resource lookup does not see a stale target
                // property.
                void Bind(AvaloniaObject target, AvaloniaProperty property, CompiledBindingExtension binding)
                {
                    context.ProvideTargetProperty = property;
                    var provided = binding.ProvideValue(context);
                    context.ProvideTargetProperty = null;
                    AvaloniaObjectExtensions.Bind(target, property, provided, null);
                }

                var card = new Border();
                // The card is recorded as the root and pushed as the first parent, so later
                // lookups during construction, such as the "Gold" resource, start from the
                // controls built so far.
                context.IntermediateRoot = card;
                context.PushParent(card);
                card.Margin = new Thickness(0, 0, 8, 8);
                card.CornerRadius = new CornerRadius(10);
                card.Height = 104;
                card.Background = new ImmutableSolidColorBrush(4280166200);
                card.BorderThickness = new Thickness(2);
                // The same oaq property is passed through WConv.Gold to produce the border brush,
                // so the card outline follows the value that also switches the badge and the
                // button.
                var borderBrush = BindingTo(XamlIlHelpers.oaq());
                borderBrush.Converter = MelroLix.Desktop.ViewModels.WConv.Gold;
                Bind(card, Border.BorderBrushProperty, borderBrush);

                var body = new Grid();
                card.Child = body;
                context.PushParent(body);
                // The header and edit rows size to their content, and the star row takes what is
                // left. With a fixed Height of 104, 4 for the top and bottom border and 12 for the
                // top and bottom margin, the three rows share 88, and the icon row gets 88 minus
                // the other two rows.
                body.RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(new GridLength(1, GridUnitType.Star)),
                    new RowDefinition(GridLength.Auto)
                };
                body.Margin = new Thickness(8, 6, 8, 6);

                var header = new Grid();
                body.Children.Add(header);
                context.PushParent(header);
                // The title has no column set, so it stays in column 0. The star column in the
                // middle pushes column 2 to the far edge.
                header.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                };

                var title = new TextBlock();
                header.Children.Add(title);
                context.PushParent(title);
                Bind(title, TextBlock.TextProperty, BindingTo(XamlIlHelpers.oas()));
                title.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
                title.FontWeight = FontWeight.Bold;
                title.FontSize = 11;
                // Sets the title's flow direction explicitly instead of taking the value inherited
                // from its parents.
                title.FlowDirection = FlowDirection.LeftToRight;
                context.PopParent();

                var badge = new Border();
                header.Children.Add(badge);
                context.PushParent(badge);
                Grid.SetColumn(badge, 2);
                // The target property is set before the static resource is resolved and cleared
                // right after, matching the pattern inside Bind. XamlDynamicSetters.pdr then
                // applies the resolved value to the badge.
                context.ProvideTargetProperty = Border.BackgroundProperty;
                var gold = new StaticResourceExtension("Gold").ProvideValue(context);
                context.ProvideTargetProperty = null;
                XamlDynamicSetters.pdr(badge, gold);
                badge.CornerRadius = new CornerRadius(6);
                badge.Padding = new Thickness(6, 1, 6, 1);
                // The badge binds to oaq, and the make-primary button in the same column binds to
                // its negation. Only one of the two is visible at a time, so they never overlap.
                Bind(badge, Visual.IsVisibleProperty, BindingTo(XamlIlHelpers.oaq()));
                badge.Child = new TextBlock
                {
                    Text = "أساسية",
                    FontSize = 10.5,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(4282001920)
                };
                context.PopParent();

                var makePrimaryButton = new Button();
                header.Children.Add(makePrimaryButton);
                context.PushParent(makePrimaryButton);
                Grid.SetColumn(makePrimaryButton, 2);
                makePrimaryButton.Classes.Add("link");
                makePrimaryButton.Padding = new Thickness(0);
                Bind(makePrimaryButton, Button.CommandProperty, BindingTo(XamlIlHelpers.oau()));
                // Not() inverts the oaq value before it reaches IsVisible, so the button shows
                // exactly when the badge is hidden.
                Bind(makePrimaryButton, Visual.IsVisibleProperty, new CompiledBindingExtension(new CompiledBindingPathBuilder(1)
                    .Not()
                    .Property(XamlIlHelpers.oaq(), PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                    .Build()));
                makePrimaryButton.Content = new TextBlock
                {
                    Text = "جعلها أساسية",
                    FontSize = 10.5,
                    Foreground = new ImmutableSolidColorBrush(4289709028)
                };
                context.PopParent();
                // Pops the header only after its three children are done, which keeps the stack
                // matched to the nesting.
                context.PopParent();

                // The icon has no bindings or resources, so it is never pushed onto the parent
                // stack. Its row alone places it in the star row.
                var videoIcon = new MelroLix.Desktop.Controls.Icon();
                body.Children.Add(videoIcon);
                Grid.SetRow(videoIcon, 1);
                videoIcon.Kind = "video";
                videoIcon.Width = 22;
                videoIcon.Height = 22;
                videoIcon.Foreground = new ImmutableSolidColorBrush(4283127923);
                videoIcon.HorizontalAlignment = HorizontalAlignment.Center;
                videoIcon.VerticalAlignment = VerticalAlignment.Center;

                var editRow = new Grid();
                body.Children.Add(editRow);
                context.PushParent(editRow);
                Grid.SetRow(editRow, 2);
                // The text box takes the remaining width, and the check box and remove button size
                // to their content.
                editRow.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                };

                var entryBox = new TextBox();
                editRow.Children.Add(entryBox);
                context.PushParent(entryBox);
                // Avalonia's TextBox.Text binds two-way by default, so typing writes back to the
                // oax property.
                Bind(entryBox, TextBox.TextProperty, BindingTo(XamlIlHelpers.oax()));
                entryBox.MinHeight = 26;
                entryBox.Padding = new Thickness(6, 2, 6, 2);
                entryBox.FontSize = 12;
                entryBox.Background = new ImmutableSolidColorBrush(4280956240);
                entryBox.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
                entryBox.BorderThickness = new Thickness(0);
                context.PopParent();

                var enabledCheck = new CheckBox();
                editRow.Children.Add(enabledCheck);
                context.PushParent(enabledCheck);
                Grid.SetColumn(enabledCheck, 1);
                // IsChecked also binds two-way by default, so toggling updates the oba property.
                Bind(enabledCheck, ToggleButton.IsCheckedProperty, BindingTo(XamlIlHelpers.oba()));
                enabledCheck.Margin = new Thickness(4, 0, 0, 0);
                ToolTip.SetTip(enabledCheck, "مفعّلة");
                context.PopParent();

                var removeButton = new Button();
                editRow.Children.Add(removeButton);
                context.PushParent(removeButton);
                Grid.SetColumn(removeButton, 2);
                removeButton.Classes.Add("link");
                removeButton.Padding = new Thickness(2);
                // The remove button's Command comes from obc, and its content is a small icon
                // built without a push of its own.
                Bind(removeButton, Button.CommandProperty, BindingTo(XamlIlHelpers.obc()));
                var removeIcon = new MelroLix.Desktop.Controls.Icon();
                removeButton.Content = removeIcon;
                removeIcon.Kind = "x";
                removeIcon.Width = 13;
                removeIcon.Height = 13;
                removeIcon.Foreground = new ImmutableSolidColorBrush(4286813363);
                context.PopParent();

                // Pops the edit row, the body and the card, so the stack ends empty before the
                // root is returned.
                context.PopParent();
                context.PopParent();
                context.PopParent();
                return card;
            }
        }
    }
}
