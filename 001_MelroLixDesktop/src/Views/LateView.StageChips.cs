namespace MelroLix.Desktop.Views {
    using System;
    using Avalonia.Controls;
    using Avalonia.Interactivity;
    using Avalonia.Markup.Xaml;
    
    
    public partial class LateView : UserControl {

        private partial class FilterTemplates {

            /// <summary>
            /// Builds the chip for one stage: a Button whose DataContext is the StageChip, holding a
            /// horizontal row with the stage's label and a rounded count badge.
            /// </summary>
            public static object BuildStageChip(System.IServiceProvider serviceProvider) {
                var button = new Avalonia.Controls.Button { Padding = new Avalonia.Thickness(10d, 4d, 10d, 4d) };
                button.Classes.Add("sm");
                // The selected stage shows only through border thickness; the brush stays "Primary".
                button.Bind(Avalonia.Controls.Button.BorderThicknessProperty,
                    new Avalonia.Data.Binding("Selected") { Converter = MelroLix.Desktop.ViewModels.Conv.DueBorder });
                button.BorderBrush = Avalonia.Application.Current?.FindResource("Primary") as Avalonia.Media.IBrush;
                // The command is not taken from the item: it is the LateViewModel's, found on the
                // nearest UserControl; the item's Key tells it which stage was clicked.
                button.Bind(Avalonia.Controls.Button.CommandProperty, new Avalonia.Data.Binding("DataContext.SetStageCommand")
                {
                    RelativeSource = new Avalonia.Data.RelativeSource(Avalonia.Data.RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
                });
                button.Bind(Avalonia.Controls.Button.CommandParameterProperty, new Avalonia.Data.Binding("Key"));

                var label = new Avalonia.Controls.TextBlock();
                label.Bind(Avalonia.Controls.TextBlock.TextProperty, new Avalonia.Data.Binding("Label"));
                // A radius of 8 with horizontal-only padding keeps the badge a flat pill.
                var count = new Avalonia.Controls.TextBlock
                {
                    FontSize = 11d,
                    Foreground = Avalonia.Application.Current?.FindResource("Primary") as Avalonia.Media.IBrush
                };
                count.Bind(Avalonia.Controls.TextBlock.TextProperty, new Avalonia.Data.Binding("Count"));
                var badge = new Avalonia.Controls.Border
                {
                    Background = Avalonia.Application.Current?.FindResource("Blue100") as Avalonia.Media.IBrush,
                    CornerRadius = new Avalonia.CornerRadius(8d),
                    Padding = new Avalonia.Thickness(6d, 0d, 6d, 0d),
                    Child = count
                };
                button.Content = new Avalonia.Controls.StackPanel
                {
                    Orientation = Avalonia.Layout.Orientation.Horizontal,
                    Spacing = 6d,
                    Children = { label, badge }
                };
                return button;
            }
        }
    }
}
