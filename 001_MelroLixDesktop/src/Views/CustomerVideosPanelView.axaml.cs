using Avalonia.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class CustomerVideosPanelView : UserControl
    {
        public CustomerVideosPanelView()
        {
            // Loads the paired AXAML layout; without it the panel stays empty.
            InitializeComponent();
        }
    }
}
