using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;

namespace MelroLix.Desktop.Views;

public partial class WatchEmployeeView : UserControl
{
    private static readonly IDataTemplate BeforeMinutesTemplate = CreateMinutesTemplate();

    private static readonly IDataTemplate AfterMinutesTemplate = CreateMinutesTemplate();

    private static IDataTemplate CreateMinutesTemplate()
    {
        // The binding has no path, so it shows the item itself (a number of minutes) with the
        // minutes sign after it.
        return new FuncDataTemplate<object>((_, _) => new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding
            {
                StringFormat = "{0} د"
            }
        });
    }
}
