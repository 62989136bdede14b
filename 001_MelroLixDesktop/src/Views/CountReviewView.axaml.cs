/*
 * Avalonia user control code-behind whose constructor only loads its markup-defined layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace MelroLix.Desktop.Views;

public partial class CountReviewView : UserControl
{
    public CountReviewView()
    {
        // Builds the markup's controls; named children stay unset until this runs.
        InitializeComponent();
    }
}
