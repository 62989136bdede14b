/*
 * Builds one 40-pixel table row for a request: a bottom-bordered four-column grid whose cells bind
 * Title, Owner, ElapsedDays and LimitDays from the inherited data context.
 */
using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class RequestsView : UserControl
    {
        public RequestsView()
        {
            InitializeComponent();
        }

        private Control BuildRequestRow()
        {
            // Only the bottom edge is drawn, which separates stacked rows; a missing or non-brush
            // "Line2" resource gives null, and then no border shows.
            var row = new Border
            {
                BorderBrush = this.FindResource("Line2") as IBrush,
                BorderThickness = new Thickness(0, 0, 0, 1)
            };

            var grid = new Grid();
            row.Child = grid;
            grid.Classes.Add("tr");
            // The star widths share 5.5 parts, so at 550 pixels wide the title gets 200, the owner
            // 150, and each day column 100.
            grid.ColumnDefinitions = new ColumnDefinitions("2*,1.5*,*,*");
            grid.Height = 40;

            var title = new TextBlock();
            grid.Children.Add(title);
            // These bindings name no source, so they read the DataContext the row inherits; the
            // title stays in column 0 by default.
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.FontWeight = FontWeight.SemiBold;

            var detail = new TextBlock();
            grid.Children.Add(detail);
            Grid.SetColumn(detail, 1);
            detail.Bind(TextBlock.TextProperty, new Binding("Owner"));
            detail.Foreground = this.FindResource("Ink2") as IBrush;

            var elapsedDays = new TextBlock();
            grid.Children.Add(elapsedDays);
            Grid.SetColumn(elapsedDays, 2);
            // Format "0" rounds to whole days, so 3.6 shows as 4, while the limit below is shown
            // unrounded.
            elapsedDays.Bind(TextBlock.TextProperty, new Binding("ElapsedDays") { StringFormat = "{0:0} يوماً" });
            elapsedDays.FontWeight = FontWeight.Bold;

            var limitDays = new TextBlock();
            grid.Children.Add(limitDays);
            Grid.SetColumn(limitDays, 3);
            limitDays.Bind(TextBlock.TextProperty, new Binding("LimitDays") { StringFormat = "{0} يوماً" });
            limitDays.Foreground = this.FindResource("Ink2") as IBrush;

            return row;
        }
    }
}
