using Avalonia.Controls;
using Avalonia.Interactivity;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PurchaseReturnView : UserControl
{
    public PurchaseReturnView()
    {
        InitializeComponent();
    }

    private void PrintA5_Click(object? sender, RoutedEventArgs e)
    {
        // Without a purchase-return view model as data context, the click does nothing and nothing
        // prints.
        if (this.DataContext is not PurchaseReturnViewModel vm) return;
        try
        {
            new PrintService().PrintPurchaseReturn(vm, "A5");
        }
        catch (System.Exception ex)
        {
            // Any print failure becomes a message dialog rather than escaping the click handler;
            // the dialog isn't awaited.
            new MessageBox { Title = "خطأ", Content = ex.Message }.ShowDialog(GetWindow());
        }
    }

    private void PrintA4_Click(object? sender, RoutedEventArgs e)
    {
        if (this.DataContext is not PurchaseReturnViewModel vm) return;
        try
        {
            new PrintService().PrintPurchaseReturn(vm, "A4");
        }
        catch (System.Exception ex)
        {
            new MessageBox { Title = "خطأ", Content = ex.Message }.ShowDialog(GetWindow());
        }
    }
}
