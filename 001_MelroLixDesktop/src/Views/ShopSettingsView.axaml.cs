/*
 * Avalonia user control with no logic of its own; its constructor only builds the layout declared
 * in its markup.
 */
using Avalonia.Controls;
namespace MelroLix.Desktop.Views;

public partial class ShopSettingsView : UserControl
{
    public ShopSettingsView() => InitializeComponent();
}
