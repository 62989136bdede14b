/*
 * Builds a single-line payment row whose date and amount runs read Date and Amount from the row's
 * data context.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    private static TextBlock CreatePaymentRow() => new TextBlock()
    {
        Inlines =
        {
            new Run
            {
                // Both bound runs are one-way; the amount format starts with a left-to-right mark,
                // so 12345.5 shows as "12,345.50 DA" where the culture groups with commas.
                [!Run.TextProperty] = new Binding("Date")
                {
                    Mode = BindingMode.OneWay,
                },
            },
            new Run
            {
                Text = "  ·  ",
            },
            new Run
            {
                [!Run.TextProperty] = new Binding("Amount")
                {
                    Mode = BindingMode.OneWay,
                    StringFormat = "\u200E{0:#,0.00} DA",
                },
            },
        }
    };
}
