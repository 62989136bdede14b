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
        ShopsList.ItemTemplate = WarehousesList.ItemTemplate = new FuncDataTemplate<PlaceRow>((_, _) => BuildShopItem());
        CamerasList.ItemsPanel = new FuncTemplate<Panel?>(BuildShopsPanel);
        CamerasList.ItemTemplate = new FuncDataTemplate<CameraRow>((_, _) => (Control)XamlClosure_38.Build_5(null!));
        QueueList.ItemTemplate = new FuncDataTemplate<QueueRow>((_, _) => (Control)XamlClosure_38.Build_9(null!));
        ExitBox.ItemTemplate = new FuncDataTemplate<int>((_, _) => BuildMinutesText());
        BeforeBox.ItemTemplate = new FuncDataTemplate<int>((_, _) => (Control)XamlClosure_38.Build_6(null!));
        AfterBox.ItemTemplate = new FuncDataTemplate<int>((_, _) => (Control)XamlClosure_38.Build_7(null!));
        BrandBox.ItemTemplate = new FuncDataTemplate<string>((b, _) =>
            new TextBlock { Text = (DataContext as ShopsSetupViewModel)?.BrandLabel(b) ?? b });
    }
}
