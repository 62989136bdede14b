/*
 * Loads the layout, then sets in code the item templates of two minute boxes and a wrapping panel
 * of fixed-width tiles for the clip list.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class WatchEmployeeView : UserControl
{
    public WatchEmployeeView()
    {
        // Loads the layout from WatchEmployeeView.Layout.axaml; named controls are null before this.
        InitializeComponent();
        BeforeBox.ItemTemplate = BeforeMinutesTemplate;
        AfterBox.ItemTemplate = AfterMinutesTemplate;
        ClipList.ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel());
        // Both lambda arguments are ignored, so each tile's content comes from BuildClipTile
        // alone.
        ClipList.ItemTemplate = new FuncDataTemplate<ClipTile>((_, _) => new Border { Width = 230, Child = BuildClipTile() });
    }
}
