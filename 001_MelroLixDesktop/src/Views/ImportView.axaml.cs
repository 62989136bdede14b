using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

/// <summary>The statement import panel (ImportViewModel); the deductions screen sets its file picker.</summary>
public partial class ImportView : UserControl
{
    public ImportView() => InitializeComponent();
}
