using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class PurchaseReturnView : UserControl
{
    public PurchaseReturnView()
    {
        // The layout is built in code (PurchaseReturnView.2); the .axaml of that name belongs to another screen.
        BuildLayout();
    }
}
