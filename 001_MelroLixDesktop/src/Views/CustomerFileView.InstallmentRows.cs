using MelroLix.Desktop.Controls;
using MelroLix.Desktop.Services;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

namespace MelroLix.Desktop.Views;

/// <summary>
/// Customer file. Each instalment is shown as a row with its figures and status.
/// </summary>
public partial class CustomerFileView : UserControl
{
    private IDataTemplate BuildInstallmentRowTemplate()
    {
        // The item argument is unused: each cell binds by path, so values come from the row's
        // DataContext, which the items control sets to the instalment.
        return new FuncDataTemplate<object>((item, scope) => BuildInstallmentRow());
    }

    private ITemplate<Panel> BuildInstallmentsPanelTemplate()
    {
        // Each instalment takes one full-width line, and rows grow with the instalment count.
        return new FuncTemplate<Panel>(() => new StackPanel { Orientation = Orientation.Vertical });
    }

    private Control BuildInstallmentRow()
    {
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("40,1.1*,*,*,*,1.2*,1.1*,1.3*"),
            Height = 42
        };
        row.Classes.Add("tr");

        var number = NumberCell("Seq", 0);
        row.Children.Add(number);

        var date = NumberCell("Due", 1);
        date.FontWeight = FontWeight.Normal;
        date.HorizontalAlignment = HorizontalAlignment.Right;
        row.Children.Add(date);

        var total = NumberCell("Amount", 2);
        total.HorizontalAlignment = HorizontalAlignment.Right;
        row.Children.Add(total);

        var paid = NumberCell("Paid", 3);
        paid.HorizontalAlignment = HorizontalAlignment.Right;
        row.Children.Add(paid);

        var balance = NumberCell("Remaining", 4);
        balance.HorizontalAlignment = HorizontalAlignment.Right;
        row.Children.Add(balance);

        var status = new StatusBadge
        {
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(status, 5);
        status.Bind(StatusBadge.StatusProperty, new Binding("Status"));
        row.Children.Add(status);

        var time = NumberCell("PaidOn", 6);
        time.FontWeight = FontWeight.Normal;
        // A missing key or a non-brush value gives null through the as cast.
        time.Foreground = this.FindResource("Ink2") as IBrush;
        time.HorizontalAlignment = HorizontalAlignment.Right;
        row.Children.Add(time);

        var source = new TextBlock();
        Grid.SetColumn(source, 7);
        source.Bind(TextBlock.TextProperty, new Binding("Source"));
        source.Foreground = this.FindResource("Ink2") as IBrush;
        // Trimming keeps a long source inside the last column.
        source.TextTrimming = TextTrimming.CharacterEllipsis;
        row.Children.Add(source);

        // A bottom-only border draws one divider under each row.
        return new Border
        {
            BorderBrush = this.FindResource("Line2") as IBrush,
            BorderThickness = new Thickness(0, 0, 0, 1),
            Child = row
        };
    }

    /// <summary>
    /// Text binds relative to the row's DataContext. Callers adjust weight and alignment
    /// afterwards.
    /// </summary>
    private static TextBlock NumberCell(string path, int column)
    {
        var cell = new TextBlock();
        Grid.SetColumn(cell, column);
        cell.Bind(TextBlock.TextProperty, new Binding(path));
        cell.Classes.Add("num");
        return cell;
    }
}
