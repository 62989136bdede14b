using Avalonia;
using Avalonia.Media;

namespace MelroLix.Desktop.Views;

public partial class CountTasksView : Avalonia.Controls.UserControl
{
	/// <summary>
	/// Loads the layout from the markup file; named controls exist only afterwards.
	/// </summary>
	public CountTasksView() { InitializeComponent(); }
}
