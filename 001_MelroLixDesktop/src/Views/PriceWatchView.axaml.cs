/*
 * Avalonia user control whose constructor builds its visual tree from the paired markup through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using MelroLix.Desktop.Services;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace MelroLix.Desktop.Views;

public partial class PriceWatchView : UserControl
{
    public PriceWatchView()
    {
        InitializeComponent();
    }
}
