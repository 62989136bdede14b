using Avalonia.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class CustomerVideosPanelView : UserControl
    {
        public CustomerVideosPanelView()
        {
            // The layout is built in code (BuildLayout).
            BuildLayout();
        }
    }
}
