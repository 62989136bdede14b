/*
 * Code-behind for an Avalonia user control whose only behavior is to build its visual tree from
 * the paired markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Threading;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using TextBox = Avalonia.Controls.TextBox;

namespace MelroLix.Desktop.Views;

public partial class OrdersView : UserControl
{
    public OrdersView()
    {
        // Builds the controls from markup; any code added to this constructor that touches named
        // elements has to come after this call.
        InitializeComponent();
    }
}
