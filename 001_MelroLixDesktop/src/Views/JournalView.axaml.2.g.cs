#pragma warning disable 1591

namespace MelroLix.Desktop.Views {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Documents;
    using Avalonia.Data;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Media;
    
    
    public partial class JournalView : UserControl
    {
        
        private class XamlClosure_18 {
            
            public static object Build_6(IServiceProvider param)
            {
                var grid = new Grid();
                grid.BeginInit();
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(110d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(110d, GridUnitType.Pixel)),
                };
                grid.Background = new StaticResourceExtension("Surface2").ProvideValue(param) as IBrush;

                var title = new TextBlock();
                title.BeginInit();
                grid.Children.Add(title);
                title.Bind(TextBlock.TextProperty, new Binding("T"));
                title.Margin = new Thickness(10d, 4d, 10d, 4d);
                title.FontSize = 12d;
                title.Foreground = new StaticResourceExtension("Ink2").ProvideValue(param) as IBrush;
                title.EndInit();

                var purchases = new TextBlock();
                purchases.BeginInit();
                grid.Children.Add(purchases);
                Grid.SetColumn(purchases, 1);
                purchases.Bind(TextBlock.TextProperty, new Binding("Purchases"));
                purchases.Margin = new Thickness(10d, 4d, 10d, 4d);
                purchases.FontSize = 12d;
                purchases.FlowDirection = FlowDirection.LeftToRight;
                purchases.HorizontalAlignment = HorizontalAlignment.Right;
                purchases.EndInit();

                var sales = new TextBlock();
                sales.BeginInit();
                grid.Children.Add(sales);
                Grid.SetColumn(sales, 2);
                sales.Bind(TextBlock.TextProperty, new Binding("Sales"));
                sales.Margin = new Thickness(10d, 4d, 10d, 4d);
                sales.FontSize = 12d;
                sales.FlowDirection = FlowDirection.LeftToRight;
                sales.HorizontalAlignment = HorizontalAlignment.Right;
                sales.EndInit();

                grid.EndInit();
                return grid;
            }
            
            public static object Build_7(IServiceProvider param)
            {
                var grid = new Grid();
                grid.BeginInit();
                grid.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(95d, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(95d, GridUnitType.Pixel)),
                };
                grid.Height = 30d;

                var label = new TextBlock();
                label.BeginInit();
                grid.Children.Add(label);
                label.VerticalAlignment = VerticalAlignment.Center;
                label.Margin = new Thickness(12d, 0d, 12d, 0d);
                label.FontSize = 12d;
                label.TextTrimming = TextTrimming.CharacterEllipsis;

                var status = new Run();
                status.BeginInit();
                status.Bind(Run.TextProperty, new Binding("StatusLabel") { Mode = BindingMode.OneWay });
                status.FontWeight = FontWeight.Bold;
                status.EndInit();
                label.Inlines.Add(status);

                var space = new Run();
                space.BeginInit();
                space.Text = " ";
                space.EndInit();
                label.Inlines.Add(space);

                var reference = new Run();
                reference.BeginInit();
                reference.Bind(Run.TextProperty, new Binding("Ref") { Mode = BindingMode.OneWay });
                reference.EndInit();
                label.Inlines.Add(reference);
                label.EndInit();

                var firstAmount = new TextBlock();
                firstAmount.BeginInit();
                grid.Children.Add(firstAmount);
                Grid.SetColumn(firstAmount, 1);
                firstAmount.Bind(TextBlock.TextProperty, new Binding("AmountDaText") { StringFormat = "\u200E{0:#,0.00} DA" });
                firstAmount.FontSize = 12d;
                firstAmount.VerticalAlignment = VerticalAlignment.Center;
                firstAmount.Margin = new Thickness(8d, 0d, 8d, 0d);
                firstAmount.FlowDirection = FlowDirection.LeftToRight;
                firstAmount.HorizontalAlignment = HorizontalAlignment.Right;
                firstAmount.EndInit();

                var secondAmount = new TextBlock();
                secondAmount.BeginInit();
                grid.Children.Add(secondAmount);
                Grid.SetColumn(secondAmount, 2);
                secondAmount.Bind(TextBlock.TextProperty, new Binding("AmountDaText") { StringFormat = "\u200E{0:#,0.00} DA" });
                secondAmount.FontSize = 12d;
                secondAmount.VerticalAlignment = VerticalAlignment.Center;
                secondAmount.Margin = new Thickness(8d, 0d, 8d, 0d);
                secondAmount.FlowDirection = FlowDirection.LeftToRight;
                secondAmount.HorizontalAlignment = HorizontalAlignment.Right;
                secondAmount.EndInit();

                grid.EndInit();
                return grid;
            }
        }
    }
}

#pragma warning restore 1591
