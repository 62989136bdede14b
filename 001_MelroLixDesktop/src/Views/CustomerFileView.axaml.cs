/*
 * Builds a customer file view and, once its markup has loaded, gives its invoice, installment,
 * payment and history lists their row templates from code.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class CustomerFileView : UserControl
{
    public CustomerFileView()
    {
        InitializeComponent();
        // This must follow InitializeComponent, which assigns the named lists; called earlier,
        // those fields would still be null.
        UseRowTemplates();
    }

    /// <summary>The lists take their rows from the pieces' row builders.</summary>
    private void UseRowTemplates()
    {
        // The builder ignores the item it is handed, so each row gets its data through the row's
        // DataContext.
        InvoiceList.ItemTemplate = new FuncDataTemplate<InvoiceCard>((_, _) => ItemTemplates.BuildInvoiceButton());
        InstallmentStrip.ItemsPanel = new FuncTemplate<Panel?>(BuildSingleRowPanel);
        InstallmentStrip.ItemTemplate = new FuncDataTemplate<InstallmentRow>((_, _) => BuildDueCell());
        InstallmentList.ItemTemplate = BuildInstallmentRowTemplate();
        PaymentList.ItemTemplate = CreatePaymentRowTemplate();
        HistoryList.ItemTemplate = CreateHistoryRowTemplate();
    }
}
