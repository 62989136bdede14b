/*
 * Builds the tab strip's container and per-invoice tab visuals in code rather than markup.
 * BuildPanel returns the horizontal container, and BuildTab returns a fresh tab tree for one item.
 * Each tab binds to its item's TabDot, TabTitle, TabSub and IsCurrent values. The select and close
 * buttons reach up to the enclosing UserControl's DataContext for their commands and pass the item
 * itself as the parameter. Theme brushes come from resource observables, so they follow resource
 * changes while the tab is shown.
 */
using MelroLix.Desktop.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class PurchaseInvoiceView : UserControl
    {
        /// <summary>
        /// This builds the tab strip's panel and per-item visuals in code.
        /// </summary>
        private static class TabStripTemplates
        {
            public static Control BuildPanel()
            {
                return new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6.0
                };
            }

            /// <summary>
            /// Each call builds a new, unshared tree, so it can serve as a per-item template. Every
            /// binding without an explicit source resolves against the item set as the tab's
            /// DataContext.
            /// </summary>
            public static Control BuildTab()
            {
                // Only the top corners are rounded and the bottom edge has no border line. The
                // underline in the grid's second row marks the active tab instead.
                Border border = new Border
                {
                    CornerRadius = new CornerRadius(10.0, 10.0, 0.0, 0.0),
                    BorderThickness = new Thickness(1.0, 1.0, 1.0, 0.0)
                };
                // Binding to the resource observable keeps the brush in step if the "Line"
                // resource changes at run time.
                border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("Line"));
                // IsCurrent is passed through PConv.TabBg to produce the fill, so the current tab
                // differs from the others by background as well as by the underline.
                border.Bind(Border.BackgroundProperty, new Binding("IsCurrent")
                {
                    Converter = PConv.TabBg
                });

                // Row 0 takes the remaining height for the content, and the Auto row 1 holds only
                // the active-tab underline.
                Grid rootGrid = new Grid
                {
                    RowDefinitions = new RowDefinitions
                    {
                        new RowDefinition(new GridLength(1.0, GridUnitType.Star)),
                        new RowDefinition(new GridLength(0.0, GridUnitType.Auto))
                    }
                };
                border.Child = rootGrid;

                // Holds the select button and the close button side by side inside row 0. The
                // 12/8/6/8 margin pads this content away from the tab's border.
                StackPanel tab = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8.0,
                    Margin = new Thickness(12.0, 8.0, 6.0, 8.0)
                };
                rootGrid.Children.Add(tab);

                // The button is stripped to its content: no padding, no border and an ARGB brush
                // whose alpha byte is 00, so it paints nothing but still gives a hit-testable
                // background.
                Button toggleBtn = new Button
                {
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                    BorderThickness = new Thickness(0.0),
                    Padding = new Thickness(0.0),
                    FontWeight = FontWeight.Normal
                };
                tab.Children.Add(toggleBtn);
                // The tab's own DataContext is the invoice item, so the command is taken from the
                // DataContext of the enclosing UserControl, the view's view model.
                toggleBtn.Bind(Button.CommandProperty, new Binding("DataContext.SelectTabCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                });
                // An empty Binding passes the tab's own DataContext, the invoice item, as the
                // parameter of SelectTabCommand.
                toggleBtn.Bind(Button.CommandParameterProperty, new Binding());

                StackPanel content = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 8.0
                };
                toggleBtn.Content = content;

                // The dot has no fixed color; its brush comes entirely from the item's TabDot
                // value.
                Ellipse indicator = new Ellipse
                {
                    Width = 8.0,
                    Height = 8.0,
                    VerticalAlignment = VerticalAlignment.Center
                };
                indicator.Bind(Shape.FillProperty, new Binding("TabDot"));
                content.Children.Add(indicator);

                // Titles longer than 190 pixels are cut with an ellipsis, so one long title cannot
                // widen its tab without limit.
                TextBlock title = new TextBlock
                {
                    FontWeight = FontWeight.Bold,
                    MaxWidth = 190.0,
                    TextTrimming = TextTrimming.CharacterEllipsis,
                    VerticalAlignment = VerticalAlignment.Center
                };
                title.Bind(TextBlock.TextProperty, new Binding("TabTitle"));
                content.Children.Add(title);

                TextBlock state = new TextBlock
                {
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The secondary line's look comes from the "small" style class, which is defined
                // outside this builder.
                state.Bind(TextBlock.TextProperty, new Binding("TabSub"));
                state.Classes.Add("small");
                content.Children.Add(state);

                // The close button is a sibling of the select button rather than part of its
                // content, so a click on it runs only CloseTabCommand and never SelectTabCommand
                // as well.
                Button closeBtn = new Button
                {
                    Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
                    BorderThickness = new Thickness(0.0),
                    Padding = new Thickness(4.0)
                };
                ToolTip.SetTip(closeBtn, "إغلاق التبويب (تبقى المسودة محفوظة)");
                tab.Children.Add(closeBtn);
                // This uses the same ancestor lookup as the select button, with the invoice item
                // passed as the parameter.
                closeBtn.Bind(Button.CommandProperty, new Binding("DataContext.CloseTabCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                });
                closeBtn.Bind(Button.CommandParameterProperty, new Binding());

                Icon icon = new Icon
                {
                    Kind = "x",
                    Width = 12.0,
                    Height = 12.0
                };
                // The close glyph's color follows the "Muted" resource and updates if that
                // resource changes at run time.
                icon.Bind(Icon.ForegroundProperty, icon.GetResourceObservable("Muted"));
                closeBtn.Content = icon;

                Border line = new Border
                {
                    Height = 2.5
                };
                // Row 1 is the Auto row, so the underline's 2.5-pixel height is all that row takes
                // and row 0 keeps the rest.
                Grid.SetRow(line, 1);
                line.Bind(Border.BackgroundProperty, line.GetResourceObservable("Primary"));
                // The underline is visible only on the active tab.
                line.Bind(Visual.IsVisibleProperty, new Binding("IsCurrent"));
                rootGrid.Children.Add(line);

                // The Border is the root of the tab, and the whole tree is reached through it.
                return border;
            }
        }
    }
}
