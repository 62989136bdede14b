/*
 * Builds the item layouts of the reconciliation screen in code: a wrapping items panel and two
 * data templates that turn each open invoice or found customer into a clickable button. Each template binds
 * text runs to its item's properties through BoundRun, and reaches the screen's view model through
 * ViewModelCommand. As a result, a button's command comes from the view while its parameter is the
 * item itself.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

/// <summary>
/// Item layouts of the reconciliation view: the wrapping panel of open
/// invoices, the open-invoice button and the customer a line can be linked to.
/// </summary>
public partial class ReconcileView : UserControl
{
    /// <summary>Open invoices wrap across the available width.</summary>
    private static readonly ITemplate<Panel?> OpenItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel());

    /// <summary>
    /// One open invoice: its number in bold, then its date and the
    /// remaining balance. Clicking it links the line to that invoice.
    /// </summary>
    private static readonly IDataTemplate OpenInvoiceTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var button = new Button
        {
            Margin = new Thickness(0, 0, 8, 6),
            FontWeight = FontWeight.Normal
        };
        // The button's own DataContext is the invoice, so the pick command has to be looked up
        // on the enclosing UserControl's DataContext.
        button.Bind(Button.CommandProperty, ViewModelCommand(nameof(ReconcileViewModel.PickInvoiceCommand)));
        // A Binding with no path yields the data context itself, so the command receives the whole
        // item.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var title = new TextBlock { FontWeight = FontWeight.Bold };
        title.Inlines!.Add(new Run { Text = "فاتورة " });
        title.Inlines.Add(BoundRun("No"));

        var detail = new TextBlock { Classes = { "small" } };
        detail.Inlines!.Add(BoundRun("Date"));
        detail.Inlines.Add(new Run { Text = " · المتبقي " });
        // The format groups thousands and keeps two decimals, so a balance of 1234.5 shows as
        // 1,234.50 DA.
        detail.Inlines.Add(BoundRun("Remaining", "\u200E{0:#,0.00} DA"));

        var content = new StackPanel();
        content.Children.Add(title);
        content.Children.Add(detail);
        button.Content = content;
        return button;
    });

    /// <summary>
    /// One customer a line can be linked to: name, account and employer on
    /// the left and a "ربط" label on the right. Clicking it links the line.
    /// </summary>
    private static readonly IDataTemplate LinkCandidateTemplate = new FuncDataTemplate<object>((_, _) =>
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 2, 0, 2),
            FontWeight = FontWeight.Normal
        };
        button.Bind(Button.CommandProperty, ViewModelCommand(nameof(ReconcileViewModel.LinkToCommand)));
        button.Bind(Button.CommandParameterProperty, new Binding());

        // The star column takes all the width left after the Auto column fits the label, which
        // pushes the label to the right edge.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var info = new TextBlock();
        var name = BoundRun("FullName");
        name.FontWeight = FontWeight.SemiBold;
        info.Inlines!.Add(name);
        info.Inlines.Add(new Run { Text = "  ·  " });
        info.Inlines.Add(BoundRun("AccountNo"));
        info.Inlines.Add(new Run { Text = "  ·  " });
        info.Inlines.Add(BoundRun("EmployerName"));
        grid.Children.Add(info);

        // If there is no current Application, or the resource is missing or is not a brush,
        // Foreground is set to null.
        var link = new TextBlock
        {
            Text = "ربط",
            Foreground = Application.Current?.FindResource("Primary") as IBrush,
            FontWeight = FontWeight.Bold
        };
        Grid.SetColumn(link, 1);
        grid.Children.Add(link);

        button.Content = grid;
        return button;
    });

    /// <summary>
    /// Resolves from the button's first UserControl ancestor. If that ancestor's DataContext lacks
    /// the named property, the binding fails and the command stays unset.
    /// </summary>
    private static Binding ViewModelCommand(string command) => new($"DataContext.{command}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// Each run gets its own binding against the item. With a null format, the value is shown
    /// through plain string conversion.
    /// </summary>
    private static Run BoundRun(string path, string? format = null)
    {
        var run = new Run();
        run.Bind(Run.TextProperty, new Binding(path) { StringFormat = format });
        return run;
    }
}
