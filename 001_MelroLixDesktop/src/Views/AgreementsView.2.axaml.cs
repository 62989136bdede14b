/*
 * Loads a given AgreementsView's XAML markup through Avalonia's runtime loader.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace MelroLix.Desktop.Views;

public partial class AgreementsView : UserControl
{
    private static void Initialize(AgreementsView view)
    {
        AvaloniaXamlLoader.Load(view);
    }
}
