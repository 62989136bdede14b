/*
 * Pressing Enter in the page box, or leaving it, runs the bound PagerVm's go command. Nothing runs
 * if the DataContext is not a PagerVm.
 */
using Avalonia.Controls;
using Avalonia.Input;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PagerView : UserControl
{
    public PagerView()
    {
        InitializeComponent();

        // التنقل بالـ Enter + فقدان التركيز
        PageBox.KeyDown += (_, e) =>
        {
            // DataContext is read when the key is pressed, so a view model set after construction
            // is still used.
            if (e.Key == Key.Enter && DataContext is PagerVm vm)
            {
                vm.GoCommand.Execute(null);
                // Marking Enter handled keeps it from reaching later handlers.
                e.Handled = true;
            }
        };
        PageBox.LostFocus += (_, _) =>
        {
            if (DataContext is PagerVm vm)
                vm.GoCommand.Execute(null);
        };
    }
}
