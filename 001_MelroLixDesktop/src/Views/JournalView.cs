/*
 * Defines an Avalonia user control whose constructor loads its markup-defined content.
 */
using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

public partial class JournalView : UserControl
{
    public JournalView()
    {
        InitializeComponent(true);
    }
}
