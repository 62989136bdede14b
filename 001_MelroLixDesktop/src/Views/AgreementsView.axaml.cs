using Avalonia.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class AgreementsView : UserControl
    {
        public AgreementsView()
        {
            // Loads the AXAML layout; named controls stay unset until this runs.
            InitializeComponent();
        }
    }
}
