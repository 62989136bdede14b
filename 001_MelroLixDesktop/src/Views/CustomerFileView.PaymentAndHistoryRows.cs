/*
 * Builds, in code, the templates for two lists in the customer view: payment rows and history
 * entries. Both row templates create fresh controls for each item and bind their text by property
 * name to whatever object becomes the row's data context. Colours come from the view's resources
 * when a row is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MelroLix.Desktop.Views
{
    public partial class CustomerFileView : UserControl
    {
        /// <summary>
        /// Static because it uses no view state; only the rows in view get controls.
        /// </summary>
        private static ITemplate<Panel> CreateRowsPanelTemplate()
        {
            return new FuncTemplate<Panel>(() => new VirtualizingStackPanel());
        }

        /// <summary>
        /// Instance method because the row border looks up a brush through this view's resources.
        /// </summary>
        private FuncDataTemplate<object> CreatePaymentRowTemplate()
        {
            return new FuncDataTemplate<object>((item, scope) =>
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,*,*,2*"),
                    Height = 42
                };
                grid.Classes.Add("tr");

                var amount = new TextBlock
                {
                    FontWeight = FontWeight.Normal,
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                // The item is typed as object, so the names "Amount", "Source", "Date" and
                // "Reference" are not checked when compiled.
                amount.Bind(TextBlock.TextProperty, new Binding("Amount"));
                amount.Classes.Add("num");
                // No column is set here, so the amount sits in column 0.
                grid.Children.Add(amount);

                var source = new TextBlock
                {
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                Grid.SetColumn(source, 1);
                source.Bind(TextBlock.TextProperty, new Binding("Source"));
                source.Classes.Add("num");
                grid.Children.Add(source);

                var date = new TextBlock();
                Grid.SetColumn(date, 2);
                date.Bind(TextBlock.TextProperty, new Binding("Date"));
                grid.Children.Add(date);

                var note = new TextBlock();
                Grid.SetColumn(note, 3);
                note.Bind(TextBlock.TextProperty, new Binding("Reference"));
                note.Classes.Add("small");
                grid.Children.Add(note);

                return new Border
                {
                    BorderBrush = this.FindResource("Line2") as IBrush,
                    BorderThickness = new Thickness(0, 0, 0, 1),
                    Child = grid
                };
            });
        }

        private FuncDataTemplate<object> CreateHistoryRowTemplate()
        {
            return new FuncDataTemplate<object>((item, scope) =>
            {
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                    Margin = new Thickness(0, 6, 0, 6)
                };

                var marker = new Ellipse
                {
                    Width = 11,
                    Height = 11,
                    Stroke = this.FindResource("Blue500") as IBrush,
                    StrokeThickness = 2.5,
                    Fill = Brushes.White,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 5, 0, 0)
                };
                grid.Children.Add(marker);

                var texts = new StackPanel
                {
                    Margin = new Thickness(12, 0, 12, 0)
                };
                Grid.SetColumn(texts, 1);

                var title = new TextBlock
                {
                    FontWeight = FontWeight.Bold
                };
                title.Bind(TextBlock.TextProperty, new Binding("Label"));
                texts.Children.Add(title);

                var subtitle = new TextBlock();
                subtitle.Bind(TextBlock.TextProperty, new Binding("Meta"));
                subtitle.Classes.Add("small");
                texts.Children.Add(subtitle);

                grid.Children.Add(texts);
                return grid;
            });
        }
    }
}
