using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

/// <summary>المتأخرات: جدول المتأخرين
/// (الطالب/ولي الأمر/المتأخر/المبلغ/السبب/آخر دفع/المستحق).</summary>
public partial class LateView : UserControl
{
    /// <summary>
    /// Loads the XAML markup; the row controls themselves are built in code.
    /// </summary>
    public LateView() => InitializeComponent();
}
