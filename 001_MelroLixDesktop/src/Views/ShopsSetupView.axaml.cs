/*
 * Code-behind with no logic beyond building the control.
 */
using Avalonia.Controls;
namespace MelroLix.Desktop.Views;
public partial class ShopsSetupView : UserControl
{
    public ShopsSetupView()
    {
        // Builds the visual tree; named controls exist only after this.
        InitializeComponent();
    }
}
