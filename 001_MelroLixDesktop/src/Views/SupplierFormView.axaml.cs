/*
 * Sets up the supplier form and focuses its name box, caret at text end, after attaching.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace MelroLix.Desktop.Views;

public partial class SupplierFormView : UserControl
{
	public SupplierFormView()
	{
		InitializeComponent();
		// Post queues the focus step to run after this attach event returns.
		AttachedToVisualTree += (_, _) => Dispatcher.UIThread.Post(() =>
		{
			NameBox.Focus();
			NameBox.CaretIndex = NameBox.Text?.Length ?? 0;
		});
	}
}
