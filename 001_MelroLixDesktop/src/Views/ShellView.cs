/*
 * Builds the sidebar navigation controls in code rather than markup. A group is a stack of a small
 * header bound to Title and an item list bound to Items, and each item row comes from BuildNavRow.
 * A row is a button whose icon, label, count badge and active marker all bind to the row's data
 * context. Clicking a row sends the item's Key to a NavigateCommand found on the enclosing
 * UserControl's data context.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views
{
    partial class ShellView : UserControl
    {
        private class NavBuilders
        {
            /// <summary>
            /// The bindings resolve against the panel's data context, which must expose Title and
            /// Items for the header and list to fill.
            /// </summary>
            public static object BuildNavGroup(IServiceProvider prov)
            {
                var panel = new StackPanel();

                var header = new TextBlock();
                panel.Children.Add(header);
                header.Bind(TextBlock.TextProperty, new Binding("Title"));
                // The resource observable looks up "SideHeader" from the header's place in the
                // tree and reapplies the brush if that resource changes.
                header.Bind(TextBlock.ForegroundProperty, header.GetResourceObservable("SideHeader"));
                header.FontSize = 11;
                header.Margin = new Thickness(10, 10, 10, 4);

                var items = new ItemsControl();
                panel.Children.Add(items);
                items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
                // The template ignores the item and scope arguments, because each generated row
                // receives its NavItem as DataContext and its bindings read from that.
                items.ItemTemplate = new FuncDataTemplate<NavItem>((item, scope) => (Control)BuildNavRow(prov));

                return panel;
            }

            public static object BuildNavRow(IServiceProvider prov)
            {
                var root = new Panel();

                var button = new Button();
                root.Children.Add(button);
                button.Classes.Add("nav");
                button.BindClass("active", new Binding("IsActive"), null);
                // Inside the list the DataContext is the NavItem, so the command is found on the
                // nearest ancestor UserControl's DataContext; if another UserControl sat between
                // them, that one would be used instead.
                button.Bind(Button.CommandProperty, new Binding("DataContext.NavigateCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                });
                button.Bind(Button.CommandParameterProperty, new Binding("Key"));

                var grid = new Grid();
                button.Content = grid;
                // With Auto,*,Auto, the icon and badge keep their natural widths and the label
                // fills the space between them.
                grid.ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto");

                var icon = new Icon();
                grid.Children.Add(icon);
                icon.Bind(Icon.KindProperty, new Binding("IconKind"));
                icon.Width = 17;
                icon.Height = 17;

                var label = new TextBlock();
                grid.Children.Add(label);
                Grid.SetColumn(label, 1);
                label.Bind(TextBlock.TextProperty, new Binding("Title"));
                label.Margin = new Thickness(10, 0, 10, 0);
                label.VerticalAlignment = VerticalAlignment.Center;

                var badge = new Border();
                grid.Children.Add(badge);
                Grid.SetColumn(badge, 2);
                badge.Bind(Visual.IsVisibleProperty, new Binding("HasCount"));
                badge.CornerRadius = new CornerRadius(10);
                badge.Padding = new Thickness(8, 1, 8, 1);
                badge.Background = new ImmutableSolidColorBrush(0x29E2B13C);

                var badgeText = new TextBlock();
                badge.Child = badgeText;
                badgeText.Bind(TextBlock.TextProperty, new Binding("Count"));
                badgeText.FontSize = 11;
                badgeText.FontWeight = FontWeight.Bold;
                badgeText.Foreground = new ImmutableSolidColorBrush(0xFFF3D27A);

                // Added to the Panel after the button, so it overlaps the button and draws above
                // it; the -14 left margin shifts the 3-wide bar 14 units left of the row, inset 7
                // top and bottom.
                var marker = new Border();
                root.Children.Add(marker);
                marker.Bind(Visual.IsVisibleProperty, new Binding("IsActive"));
                marker.Width = 3;
                marker.Bind(Border.BackgroundProperty, marker.GetResourceObservable("Gold"));
                marker.CornerRadius = new CornerRadius(0, 3, 3, 0);
                marker.HorizontalAlignment = HorizontalAlignment.Left;
                marker.Margin = new Thickness(-14, 7, 0, 7);

                return root;
            }
        }
    }
}
