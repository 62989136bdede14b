using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace MelroLix.Desktop.Views;


public partial class CamTestView : UserControl
{
    public CamTestView()
    {
        // Loads the paired .axaml layout; without it the view shows nothing.
        InitializeComponent();
    }
}
