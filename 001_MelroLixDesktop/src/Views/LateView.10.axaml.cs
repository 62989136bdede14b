// Code-behind for LateView.axaml.

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MelroLix.Desktop.Views {

public partial class LateView : UserControl
{
    /// <summary>
    /// Loads the compiled XAML into this instance, so its resources exist before Brush looks them
    /// up.
    /// </summary>
    public LateView() { AvaloniaXamlLoader.Load(this); }

    private IBrush Brush(string key)
    {
        // FindResource searches this control, its ancestors and then application resources; the as
        // cast gives null when the key is missing or is not a brush, which leaves that Fill or
        // Foreground unset.
        return this.FindResource(key) as IBrush;
    }

    /// <summary>
    /// Builds one row whose bindings read Name, Date, Phone, Description, DueText and Amount from
    /// the row's DataContext, so each item needs those properties.
    /// </summary>
    private Control BuildLateItem()
    {
        // The Auto column fits the dot and the Star column takes the remaining width; the bottom
        // margin of 10 separates stacked rows.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            },
            Margin = new Thickness(0, 0, 0, 10)
        };

        var dot = new Ellipse
        {
            Width = 9,
            Height = 9,
            Fill = Brush("Gold"),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 5, 0, 0)
        };
        row.Children.Add(dot);

        var details = new StackPanel
        {
            Margin = new Thickness(10, 0, 0, 0)
        };
        Grid.SetColumn(details, 1);
        row.Children.Add(details);

        var header = new TextBlock();
        var nameRun = new Run { FontWeight = FontWeight.Bold };
        nameRun.Bind(Run.TextProperty, new Binding("Name") { Mode = BindingMode.OneWay });
        header.Inlines.Add(nameRun);
        header.Inlines.Add(new Run { Text = "  ·  " });
        var dateRun = new Run { Foreground = Brush("Muted") };
        // Formats the date as two-digit day, two-digit month and four-digit year, separated by
        // slashes.
        dateRun.Bind(Run.TextProperty, new Binding("Date") { Mode = BindingMode.OneWay, StringFormat = "{0:dd/MM/yyyy}" });
        header.Inlines.Add(dateRun);
        header.Inlines.Add(new Run { Text = "  ·  " });
        var detailRun = new Run { Foreground = Brush("Muted") };
        detailRun.Bind(Run.TextProperty, new Binding("Phone") { Mode = BindingMode.OneWay });
        header.Inlines.Add(detailRun);
        details.Children.Add(header);

        var description = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = Brush("Ink2")
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));
        details.Children.Add(description);

        var due = new TextBlock();
        due.Classes.Add("small");
        // IsNotNull hides the whole due line, label and amount included, when DueText is null; an
        // empty string still shows it.
        due.Bind(Visual.IsVisibleProperty, new Binding("DueText") { Converter = ObjectConverters.IsNotNull });
        due.Inlines.Add(new Run { Text = "موعد الدفع " });
        var dueRun = new Run();
        dueRun.Bind(Run.TextProperty, new Binding("DueText") { Mode = BindingMode.OneWay });
        due.Inlines.Add(dueRun);
        due.Inlines.Add(new Run { Text = " · " });
        var amountRun = new Run();
        // For example, 1234.5 becomes "1,234.50 DA" in a culture that uses commas for grouping;
        // the leading left-to-right mark keeps the number and suffix in order beside the
        // right-to-left label.
        amountRun.Bind(Run.TextProperty, new Binding("Amount") { Mode = BindingMode.OneWay, StringFormat = "\u200E{0:#,0.00} DA" });
        due.Inlines.Add(amountRun);
        details.Children.Add(due);

        return row;
    }
}
}
