using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class CustomerFileView : UserControl
{
    public CustomerFileView()
    {
        // Loads the AXAML markup; without it the panels and toolbar never appear.
        InitializeComponent();
    }
}
