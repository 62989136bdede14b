/*
 * Avalonia user control that shows each CountTaskItem in TaskList as a row built from
 * TaskRowTemplate.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class CountTasksView : Avalonia.Controls.UserControl
{
	public CountTasksView()
	{
		InitializeComponent();
		// Must follow InitializeComponent, which sets up TaskList; the lambda ignores the item and
		// builds a fresh row each time.
		TaskList.ItemTemplate = new FuncDataTemplate<CountTaskItem>((_, _) => (Control)TaskRowTemplate.Build(null!));
	}
}
