/*
 * When attached to the visual tree, the view focuses the name box and moves the caret to the end
 * of its text.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace MelroLix.Desktop.Views;

public partial class QuickItemView : UserControl
{
    public QuickItemView()
    {
        InitializeComponent();
        // Post queues this work on the UI thread to run after the attach handler returns.
        AttachedToVisualTree += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            NameBox.Focus();
            NameBox.CaretIndex = NameBox.Text?.Length ?? 0;
        });
    }
}
