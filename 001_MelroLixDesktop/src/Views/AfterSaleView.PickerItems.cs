/*
 * Builds, in code, the visuals for the after-sale view's picker lists: a customer search result,
 * an invoice entry and a return line. Each factory returns a new TextBlock made of Runs, each
 * bound to one property of the row's data item. The customer factory also wraps its text in a
 * Button. That Button reaches the view model's PickCustomerCommand through the enclosing
 * UserControl and passes the row's item to it, so clicking a result picks that customer.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace MelroLix.Desktop.Views
{
    public partial class AfterSaleView : global::Avalonia.Controls.UserControl
    {
        private partial class PickerTemplates
        {
            /// <summary>
            /// Returns one Button per customer row so the whole row, stretched to full width, is a
            /// single click target.
            /// </summary>
            public static object BuildCustomerResult(IServiceProvider a)
            {
                Button button = new Button
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    HorizontalContentAlignment = HorizontalAlignment.Stretch,
                    Margin = new Thickness(0.0, 2.0, 0.0, 0.0),
                    FontWeight = FontWeight.Normal,
                    Padding = new Thickness(10.0, 5.0, 10.0, 5.0)
                };
                // The row's own DataContext is the customer item, so the command is looked up on
                // the DataContext of the nearest UserControl ancestor instead.
                button.Bind(Button.CommandProperty, new Binding("DataContext.PickCustomerCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                });
                // A binding with no path yields the data item itself, so the command receives the
                // clicked customer as its parameter.
                button.Bind(Button.CommandParameterProperty, new Binding());

                // Client, account and balance are Runs in one TextBlock, so they wrap and align as a
                // single line of text.
                TextBlock text = new TextBlock();
                button.Content = text;

                Run clientRun = new Run { FontWeight = FontWeight.SemiBold };
                clientRun.Bind(Run.TextProperty, new Binding("FullName"));
                text.Inlines.Add(clientRun);

                text.Inlines.Add(new Run { Text = "  ·  " });

                Run accountRun = new Run();
                accountRun.Bind(Run.TextProperty, new Binding("AccountNo"));
                text.Inlines.Add(accountRun);

                text.Inlines.Add(new Run { Text = "  ·  " });

                Run balanceRun = new Run();
                balanceRun.Bind(Run.TextProperty, new Binding("Balance"));
                text.Inlines.Add(balanceRun);

                return button;
            }

            /// <summary>
            /// Returns plain text with no command, showing the invoice number in bold, its
            /// description, then a literal label and the remaining amount.
            /// </summary>
            public static object BuildInvoiceItem(System.IServiceProvider a)
            {
                TextBlock text = new TextBlock();

                Run labelRun = new Run { FontWeight = FontWeight.Bold };
                labelRun.Bind(Run.TextProperty, new Binding("No"));
                text.Inlines.Add(labelRun);

                text.Inlines.Add(new Run { Text = "  ·  " });

                Run typeRun = new Run();
                typeRun.Bind(Run.TextProperty, new Binding("Description"));
                text.Inlines.Add(typeRun);

                text.Inlines.Add(new Run { Text = "  ·  متبقٍّ " });

                Run remainingRun = new Run();
                // The leading left-to-right mark keeps the number and its "DA" suffix in
                // left-to-right order inside right-to-left text; for example, 1234.5 renders as
                // "1,234.50 DA" under a culture that groups with commas.
                remainingRun.Bind(Run.TextProperty, new Binding("Remaining")
                {
                    StringFormat = "\u200E{0:#,0.00} DA",
                    Mode = BindingMode.OneWay
                });
                text.Inlines.Add(remainingRun);

                return text;
            }

            /// <summary>
            /// Returns plain text with the item name and the unit price, formatted the same way as
            /// the invoice's remaining amount.
            /// </summary>
            public static object BuildReturnLineItem(System.IServiceProvider a)
            {
                TextBlock text = new TextBlock();

                Run labelRun = new Run();
                labelRun.Bind(Run.TextProperty, new Binding("ItemName"));
                text.Inlines.Add(labelRun);

                text.Inlines.Add(new Run { Text = "  ·  " });

                Run priceRun = new Run();
                priceRun.Bind(Run.TextProperty, new Binding("UnitPrice")
                {
                    StringFormat = "\u200E{0:#,0.00} DA",
                    Mode = BindingMode.OneWay
                });
                text.Inlines.Add(priceRun);

                return text;
            }
        }
    }
}
