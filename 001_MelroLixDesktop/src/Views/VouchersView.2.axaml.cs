/*
 * Builds in code the item templates for the voucher screen's party, open-invoice and due-amount
 * lists. Each template ignores the item it is given and returns a fresh control whose text comes
 * from one-way bindings against that control's DataContext. Party lines bind Name and Code.
 * Invoice buttons send clicks to SelectInvoiceCommand on the enclosing list's data context.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MelroLix.Desktop.Views;

public partial class VouchersView : UserControl
{
    private const string Separator = "  ·  ";
    /// <summary>
    /// The leading left-to-right mark keeps the amount and its DA suffix in reading order inside
    /// right-to-left text; 1234.5 becomes "1,234.50 DA", with separators taken from the current
    /// culture.
    /// </summary>
    private const string AmountFormat = "\u200E{0:#,0.00} DA";

    public static readonly IDataTemplate PartyItemTemplate =
        new FuncDataTemplate<object>((_, _) => CreatePartyLine());

    /// <summary>
    /// Same layout as PartyItemTemplate, as a separate template instance.
    /// </summary>
    public static readonly IDataTemplate SelectedPartyTemplate =
        new FuncDataTemplate<object>((_, _) => CreatePartyLine());

    public static readonly IDataTemplate OpenInvoiceTemplate =
        new FuncDataTemplate<object>((_, _) => CreateOpenInvoiceButton());

    public static readonly IDataTemplate DueLineTemplate =
        new FuncDataTemplate<object>((_, _) => CreateDueLine());

    public VouchersView() => AvaloniaXamlLoader.Load(this);

    private static Control CreatePartyLine()
    {
        var text = new TextBlock();
        text.Inlines.Add(BoundRun("Name"));
        text.Inlines.Add(new Run { Text = Separator });

        var detail = BoundRun("Code");
        // If there is no running application or Muted is not a brush, the code run keeps the
        // TextBlock's foreground.
        if (Application.Current != null
            && Application.Current.TryFindResource("Muted", out var muted)
            && muted is IBrush brush)
        {
            detail.Foreground = brush;
        }
        text.Inlines.Add(detail);
        return text;
    }

    private static Control CreateOpenInvoiceButton()
    {
        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Margin = new Thickness(0, 2, 0, 0),
            FontWeight = FontWeight.Normal,
            Padding = new Thickness(10, 5, 10, 5)
        };

        // The button's own DataContext is the invoice, so the command is taken from the nearest
        // ItemsControl ancestor's DataContext.
        button.Bind(Button.CommandProperty, new Binding("DataContext.SelectInvoiceCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ItemsControl)
            }
        });
        // A path-less binding passes the invoice item itself as the command parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());

        var text = new TextBlock();
        var number = BoundRun("Number");
        number.FontWeight = FontWeight.SemiBold;
        text.Inlines.Add(number);
        text.Inlines.Add(new Run { Text = Separator });
        text.Inlines.Add(BoundRun("DateText"));
        text.Inlines.Add(new Run { Text = "  ·  متأخر " });
        text.Inlines.Add(BoundRun("Remaining", AmountFormat));

        button.Content = text;
        return button;
    }

    private static Control CreateDueLine()
    {
        var text = new TextBlock();
        text.Inlines.Add(BoundRun("Label"));
        text.Inlines.Add(new Run { Text = "  ·  مستحق " });
        text.Inlines.Add(BoundRun("Amount", AmountFormat));
        return text;
    }

    /// <summary>
    /// A null format leaves StringFormat unset, so the bound value is shown without formatting.
    /// </summary>
    private static Run BoundRun(string path, string format = null)
    {
        var run = new Run();
        var binding = new Binding(path) { Mode = BindingMode.OneWay };
        if (format != null)
            binding.StringFormat = format;
        run.Bind(Run.TextProperty, binding);
        return run;
    }
}
