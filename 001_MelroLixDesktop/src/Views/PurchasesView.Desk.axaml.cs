/*
 * Code-behind of the purchases desk (PurchasesView.Desk.axaml); the returns rows come from PurchasesView.ReturnRow.cs.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    public PurchasesView()
    {
        // Builds the controls from the markup; without this call the view stays empty.
        InitializeComponent();
        ReturnsList.ItemTemplate = new FuncDataTemplate<ReturnRowVm>((_, _) => BuildReturnRow());
    }
}
