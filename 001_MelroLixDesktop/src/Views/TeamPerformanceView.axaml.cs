/*
 * Avalonia user control whose constructor only loads its XAML layout.
 */
using Avalonia.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class TeamPerformanceView : UserControl
    {
        public TeamPerformanceView()
        {
            // Without this call the control shows none of its markup.
            InitializeComponent();
        }
    }
}
