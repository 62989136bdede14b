using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class EmployeePerformanceView : UserControl
{
    public EmployeePerformanceView()
    {
        // Builds the layout in code (PopulateLayout, in EmployeePerformanceView.Layout.cs).
        InitializeComponent();
    }
}
