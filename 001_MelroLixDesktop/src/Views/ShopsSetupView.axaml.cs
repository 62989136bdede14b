/*
 * Code-behind with no logic beyond building the control and giving its lists their row templates
 * (built in code in the other pieces of this class).
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views;
public partial class ShopsSetupView : UserControl
{
    public ShopsSetupView()
    {
        // Builds the visual tree; named controls exist only after this.
        InitializeComponent();
        ShopsList.ItemTemplate = WarehousesList.ItemTemplate = new FuncDataTemplate<PlaceRow>((_, _) => BuildPlaceItem());
        CamerasList.ItemsPanel = new FuncTemplate<Panel?>(BuildCamerasPanel);
        CamerasList.ItemTemplate = new FuncDataTemplate<CameraRow>((_, _) => (Control)ItemBuilders.BuildCameraCard(null!));
        QueueList.ItemTemplate = new FuncDataTemplate<QueueRow>((_, _) => (Control)ItemBuilders.BuildQueueRow(null!));
        ExitBox.ItemTemplate = new FuncDataTemplate<int>((_, _) => BuildMinutesText());
        BeforeBox.ItemTemplate = new FuncDataTemplate<int>((_, _) => (Control)ItemBuilders.BuildBeforeMinutesText(null!));
        AfterBox.ItemTemplate = new FuncDataTemplate<int>((_, _) => (Control)ItemBuilders.BuildAfterMinutesText(null!));
        BrandBox.ItemTemplate = new FuncDataTemplate<string>((b, _) =>
            new TextBlock { Text = (DataContext as ShopsSetupViewModel)?.BrandLabel(b) ?? b });
    }
}
