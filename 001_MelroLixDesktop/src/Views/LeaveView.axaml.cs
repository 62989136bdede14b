/*
 * Avalonia user control whose constructor builds its markup-defined layout.
 */
using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class LeaveView : UserControl
{
    public LeaveView()
    {
        // Loads the paired markup, so child controls exist only after this call.
        this.InitializeComponent();
    }
}
