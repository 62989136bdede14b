/*
 * Builds, in code rather than markup, the wrapping row of filter chips and the visual tree of each
 * chip. Every binding uses a relative path, so it resolves against the DataContext each chip
 * inherits. That context must supply PickCommand, IsOn, T.Icon, T.Label, HasCount and Count.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class RequestsView : UserControl
{
    private partial class ChipBuilders
    {
        /// <summary>The chips' panel: they wrap onto more rows when the width runs out.</summary>
        public static object BuildChipPanel(IServiceProvider? parent) => new WrapPanel();

        /// <summary>One type chip (a TypeChip): icon, label and the pending count, styled by IsOn.</summary>
        public static object BuildTypeChip(IServiceProvider? parent)
        {
            // The button is the chip's root and is what gets returned; clicking it runs
            // PickCommand from the chip's data.
            var button = new Button();
            button.Bind(Button.CommandProperty, new Binding("PickCommand"));
            button.Margin = new Thickness(0, 0, 8, 6);
            button.Padding = new Thickness(11, 6, 11, 6);
            button.CornerRadius = new CornerRadius(20);
            // Background and border both follow IsOn through converters, so toggling IsOn restyles
            // the chip in place without rebuilding it.
            button.Bind(TemplatedControl.BackgroundProperty, new Binding("IsOn") { Converter = WConv.ChipBg });
            button.Bind(TemplatedControl.BorderBrushProperty, new Binding("IsOn") { Converter = WConv.ChipBorder });

            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            button.Content = content;

            var icon = new Icon { Width = 15, Height = 15 };
            icon.Bind(Icon.KindProperty, new Binding("T.Icon"));
            // The icon, label and count all use the same ChipFg converter, so their colours stay
            // matched in both states.
            icon.Bind(Icon.ForegroundProperty, new Binding("IsOn") { Converter = WConv.ChipFg });
            content.Children.Add(icon);

            var label = new TextBlock { FontSize = 12.5 };
            label.Bind(TextBlock.TextProperty, new Binding("T.Label"));
            label.Bind(TextBlock.ForegroundProperty, new Binding("IsOn") { Converter = WConv.ChipFg });
            content.Children.Add(label);

            var badge = new Border { CornerRadius = new CornerRadius(9), Padding = new Thickness(6, 0, 6, 0) };
            badge.Bind(Border.BackgroundProperty, new Binding("IsOn") { Converter = WConv.ChipCountBg });
            // When HasCount is false the badge is hidden, leaving only the icon and label.
            badge.Bind(Visual.IsVisibleProperty, new Binding("HasCount"));
            content.Children.Add(badge);

            var count = new TextBlock { FontSize = 11, FontWeight = FontWeight.Bold };
            count.Bind(TextBlock.TextProperty, new Binding("Count"));
            count.Bind(TextBlock.ForegroundProperty, new Binding("IsOn") { Converter = WConv.ChipFg });
            // The count sits inside the badge, so it hides along with it.
            badge.Child = count;
            return button;
        }
    }
}
