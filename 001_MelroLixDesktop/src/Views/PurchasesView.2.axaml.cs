/*
 * Code-behind that loads the purchases page markup, whose toolbar shows the bound purchase count.
 */
using Avalonia.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    public PurchasesView()
    {
        // Builds the controls from the markup; without this call the view stays empty.
        InitializeComponent();
    }
}
