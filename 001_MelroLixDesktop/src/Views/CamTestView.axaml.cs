using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Threading;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;


public partial class CamTestView : UserControl
{
    public CamTestView()
    {
        // Loads the paired .axaml layout; without it the view shows nothing.
        InitializeComponent();
        // The lists' rows are built in code in the other pieces of this class.
        CamerasList.ItemsPanel = CreateCameraItemsPanel();
        CamerasList.ItemTemplate = CreateCameraItemTemplate();
        TimesList.ItemTemplate = new FuncDataTemplate<TimeRow>((_, _) => (Control)RowBuilders.BuildTimeRow(null!));
        ResultsList.ItemTemplate = new FuncDataTemplate<TestClipRow>((_, _) => (Control)RowBuilders.BuildTestClipCard(null!));
    }
}
