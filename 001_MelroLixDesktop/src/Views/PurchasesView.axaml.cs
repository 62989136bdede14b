/*
 * Avalonia user control that builds the purchases screen from its paired layout markup.
 */
using System.Text.Json;

using Avalonia.Controls;
using Avalonia.Interactivity;

using MelroLix.Contracts.DTOs;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    public PurchasesView()
    {
        // Creates the controls declared in the layout markup.
        InitializeComponent();
    }
}
