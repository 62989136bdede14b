/*
 * Builds the controls for a row of reason filter chips in code: a wrapping panel to hold them and
 * one pill-shaped button per chip item. Each button takes its colours, label and count badge from
 * bindings on its item. Clicking a chip runs SetReasonCommand from the enclosing view, passing the
 * item's Key. Each method ignores its IServiceProvider argument and returns a new control on every
 * call.
 */
using System;
using Avalonia;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Input;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views;

public partial class LateView : UserControl
{
    private partial class FilterTemplates
    {
        public static object BuildReasonChipPanel(IServiceProvider _)
        {
            return new WrapPanel();
        }

        public static object BuildReasonChip(IServiceProvider _)
        {
            // A corner radius of 20 is at least half the height of a small button, so the chip's
            // ends are fully rounded.
            var button = new Button
            {
                Padding = new Thickness(11, 4),
                Margin = new Thickness(0, 0, 6, 6),
                CornerRadius = new CornerRadius(20)
            };
            button.Classes.Add("sm");
            button.Bind(Button.BackgroundProperty, new Binding("Bg"));
            button.Bind(Button.BorderBrushProperty, new Binding("Border"));
            // The chip's own DataContext is the chip item, so the command is looked up on the
            // DataContext of the nearest UserControl ancestor instead.
            button.Bind(Button.CommandProperty, new Binding("DataContext.SetReasonCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(UserControl)
                }
            });
            // The command receives the entry's Key, not the chip item itself.
            button.Bind(Button.CommandParameterProperty, new Binding("Key"));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            button.Content = content;

            var label = new TextBlock();
            content.Children.Add(label);
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            label.Bind(TextBlock.ForegroundProperty, new Binding("Fg"));
            label.FontSize = 12.5;

            // The badge uses the same Fg binding as the label, so the text and the count change
            // colour together while the badge's PillBg stays separate.
            var badge = new Border();
            content.Children.Add(badge);
            badge.Bind(Border.BackgroundProperty, new Binding("PillBg"));
            badge.CornerRadius = new CornerRadius(10);
            badge.Padding = new Thickness(6, 0);
            badge.VerticalAlignment = VerticalAlignment.Center;

            var badgeText = new TextBlock();
            badge.Child = badgeText;
            badgeText.Bind(TextBlock.TextProperty, new Binding("CountText"));
            badgeText.FontSize = 11;
            badgeText.Bind(TextBlock.ForegroundProperty, new Binding("Fg"));

            return button;
        }

        public static object BuildWrapPanel(IServiceProvider _)
        {
            return new WrapPanel();
        }
    }
}
