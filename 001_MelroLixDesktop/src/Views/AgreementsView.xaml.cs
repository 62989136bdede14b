using Avalonia.Controls;

namespace MelroLix.Desktop.Views;

/// <summary>
/// Installment agreements with municipalities, directorates and institutions: where each is available and
/// who pays. Sellers see an agreement in a new sale only at the shops it is available in.
/// </summary>
public partial class AgreementsView : UserControl
{
    /// <summary>
    /// Loads the paired markup, whose compiled bindings expect an AgreementsViewModel as
    /// DataContext.
    /// </summary>
    public AgreementsView() => InitializeComponent();
}
