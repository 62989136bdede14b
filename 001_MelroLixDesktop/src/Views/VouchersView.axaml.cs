/*
 * Code-behind for a user control that loads its markup layout when constructed.
 */
using Avalonia.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class VouchersView : UserControl
    {
        public VouchersView()
        {
            // Passing true loads the markup here.
            InitializeComponent(true);
        }
    }
}
