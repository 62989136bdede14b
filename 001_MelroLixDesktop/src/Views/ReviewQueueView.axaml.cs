/*
 * Avalonia user-control code-behind that builds its XAML-defined layout when constructed.
 */
using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class ReviewQueueView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the matching .axaml markup into this control.
    /// </summary>
    public ReviewQueueView() => InitializeComponent();
}
