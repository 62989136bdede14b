/*
 * Wires keyboard and focus behavior for a shell view. Ctrl+K anywhere focuses the search box, and
 * keys typed in that box drive a quick-result panel through the ShellViewModel. The panel closes
 * when focus leaves. The panel is also kept wider than the search cell. Whenever the view model's
 * Page changes, the active navigation button is scrolled into view.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.VisualTree;
using MelroLix.Desktop.ViewModels;
using System.Linq;
using System.Threading.Tasks;

namespace MelroLix.Desktop.Views;
public partial class ShellView : UserControl
{
    public ShellView()
    {
        InitializeComponent();
        // Tunnel routing runs this handler on the way down, before the focused child control sees
        // Ctrl+K.
        AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            if (e.Key == Key.K && e.KeyModifiers.HasFlag(KeyModifiers.Control)) { Search.Focus(); Search.SelectAll(); e.Handled = true; }
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);

        Search.AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            if (DataContext is not ShellViewModel vm) return;
            // Enter with Ctrl or Meta runs a full search, while plain Enter opens the selected
            // quick item.
            bool open = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
            switch (e.Key)
            {
                case Key.Enter:
                    if (open) { vm.Search(); e.Handled = true; }
                    else { vm.OpenQuickSelected(); e.Handled = true; }
                    break;
                case Key.Escape:
                    vm.CloseQuick();
                    e.Handled = true;
                    break;
                case Key.Down:
                    vm.MoveQuick(1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    vm.MoveQuick(-1);
                    e.Handled = true;
                    break;
            }
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);

        Search.LostFocus += async (_, _) =>
        {
            // After 200 ms the panel stays open if focus came back or the pointer is over the
            // panel.
            await Task.Delay(200);
            if (!Search.IsFocused && !QuickPanel.IsPointerOver && DataContext is ShellViewModel vm) vm.CloseQuick();
        };

        // A cell 300 wide gives a panel 420 wide.
        SearchCell.SizeChanged += (_, e) => QuickPanel.Width = e.NewSize.Width + 120;

        DataContextChanged += (_, _) =>
        {
            if (DataContext is not ShellViewModel vm) return;
            vm.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName != nameof(ShellViewModel.Page)) return;
                // Background priority defers the button lookup until higher-priority dispatcher
                // work, such as layout, has run.
                Avalonia.Threading.Dispatcher.UIThread.Post(() =>
                {
                    // Only the first button with both the "nav" and "active" classes is scrolled
                    // into view.
                    foreach (var btn in this.GetVisualDescendants().OfType<Button>())
                        if (btn.Classes.Contains("nav") && btn.Classes.Contains("active"))
                        {
                            btn.BringIntoView();
                            break;
                        }
                }, Avalonia.Threading.DispatcherPriority.Background);
            };
        };
    }
}
