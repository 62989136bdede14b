using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class PurchaseReturnView : UserControl
{
    public PurchaseReturnView()
    {
        // The layout is built in code (PurchaseReturnView.Layout.cs); PurchaseReturnView.axaml belongs to another screen.
        BuildLayout();
    }
}
