/*
 * Avalonia user control whose constructor builds its content from the matching XAML markup.
 */
using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class CashBoxesView : UserControl
{
    public CashBoxesView() => InitializeComponent();
}
