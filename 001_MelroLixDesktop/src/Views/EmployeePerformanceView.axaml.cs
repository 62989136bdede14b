using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class EmployeePerformanceView : UserControl
{
    public EmployeePerformanceView()
    {
        // Loads the markup layout; named controls exist only after this runs.
        InitializeComponent();
    }
}
