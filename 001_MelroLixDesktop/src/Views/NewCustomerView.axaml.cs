/*
 * Avalonia user control whose code-behind only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class NewCustomerView : UserControl
{
    /// <summary>
    /// Without this call the control would render with no content.
    /// </summary>
    public NewCustomerView() { InitializeComponent(); }
}
