using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PurchaseInvoiceView : UserControl
{
    public PurchaseInvoiceView()
    {
        InitializeComponent();
        // Tunnel routing lets Ctrl+S reach this view before a focused child, such as a TextBox,
        // can consume the key.
        AddHandler(KeyDownEvent, OnKeyDown, RoutingStrategies.Tunnel);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        var vm = DataContext as PurchaseInvoiceViewModel;
        if (vm?.Adjusts is { } adj)
            adj.CollectionChanged += (_, args) =>
            {
                if (args.Action == NotifyCollectionChangedAction.Add)
                    ScrollAdjustsEnd();
            };
        if (vm != null) _ = PrewarmFirstAdjust(vm);
    }

    private void OnKeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not PurchaseInvoiceViewModel vm || vm.IsBusy) return;
        // When saving isn't allowed, the key is left unhandled and keeps routing.
        if (vm.SaveCommand.CanExecute(null) &&
            e.Key == Key.S && e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            vm.SaveCommand.Execute(null);
            e.Handled = true;
            return;
        }
    }

    private void OnAddPartyClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) =>
        (DataContext as PurchaseInvoiceViewModel)?.OpenAddPartyFromBrowserCommand.Execute(null);

    private void OnOpenPartyEditClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not PurchaseInvoiceViewModel vm ||
            VisualRoot is not Window owner || string.IsNullOrWhiteSpace(vm.PartyCode))
            return;
        _ = EditPartyInAppAsync(vm, owner, vm.PartyCode);
    }

    private async Task EditPartyInAppAsync(PurchaseInvoiceViewModel vm, Window owner, string code)
    {
        try
        {
            var child = new AppWindow();
            child.Vm.SwitchModuleCommand.Execute("Parties");
            child.Vm.SelectedPartyCode = code;
            child.Vm.NewPartyCommand.Execute(null);
            // Disposing and refreshing wait until the dialog closes, so the statement and choices
            // reflect the edit.
            await child.ShowDialog(owner);
            await child.Dispose();
            await vm.SupplierStatementCommand.ExecuteAsync(null);
            await vm.RefreshPartyChoicesAsync();
        }
        catch (Exception ex)
        {
            // Failures go to the status text because the caller discards this task.
            vm.StatusText = $"مصطلح الأطراف: {ex.Message}";
        }
    }

    private async Task PrewarmFirstAdjust(PurchaseInvoiceViewModel vm)
    {
        // This is zero or negative when two or more rows already exist, and then nothing is added.
        // Example: Count 0 adds 2 rows, Count 1 adds 1.
        var toAdd = 2 - vm.Adjusts.Count;
        for (var i = 0; i < toAdd; i++) vm.Adjusts.Add(new PurchaseAdjustVm());
        var list = AdjustItems;
        if (list != null) list.ItemHeights = null;
        // Two layout passes, 60 ms apart, give the list time to measure the newly added rows.
        for (var i = 0; i < 2; i++)
        {
            await Task.Delay(60);
            list?.InvalidateMeasure();
            list?.UpdateLayout();
        }
        // Rows are removed and the id released only when this method added rows itself, and not
        // while the view model is busy.
        if (toAdd <= 0 || vm.IsBusy) return;
        // This is captured before the id request, so the id is released only if the user had
        // entered nothing up to that point.
        var filledBeforeId = vm.Adjusts.Any(a => a.HasContent);
        await vm.EnsureAdjustIdAsync();
        // This trims empty rows from the end only and stops at the last row with content, so
        // filled rows and any empty rows before them stay.
        while (vm.Adjusts.Count > 0 && !vm.Adjusts[^1].HasContent)
            vm.Adjusts.RemoveAt(vm.Adjusts.Count - 1);
        if (!filledBeforeId) await vm.ReleaseAdjustIdAsync(keepPrewarm: true);
    }

    private async Task OpenPassword(bool returnInvoice)
    {
        if (DataContext is not PurchaseInvoiceViewModel vm || VisualRoot is not Window owner) return;
        var tb = new TextBox { PasswordChar = '*', Width = 220 };
        var prompt = returnInvoice ? "📝 مرتجع مقابل شراء - أدخل كلمة السر الثانية" : "كلمة مرور سجل الأسعار";
        var win = new Window
        {
            Title = "مرتجع شراء",
            Width = 320,
            Height = 140,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new StackPanel
            {
                Spacing = 12,
                Margin = new Thickness(18),
                Children =
                {
                    new TextBlock { Text = prompt },
                    tb,
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                        Spacing = 8,
                        Children =
                        {
                            Btn("موافق", (_, _) => ((Window)tb.Parent!.Parent!).Close(tb.Text)),
                            Btn("إلغاء", (_, _) => ((Window)tb.Parent!.Parent!).Close(null))
                        }
                    }
                }
            }
        };
        var pwd = await win.ShowDialog<string?>(owner);
        // Null means Cancel or the window was closed without OK.
        if (pwd == null) return;
        if (returnInvoice) await vm.OpenReturnAsync(pwd);
        else await vm.OpenPriceFileAsync(pwd);
    }

    private async Task OpenProfitSettings()
    {
        if (DataContext is not PurchaseInvoiceViewModel vm || VisualRoot is not Window owner) return;
        // Both bounds accept -1,000,000 to 1,000,000 in steps of 0.25.
        var min = new NumericUpDown { Value = vm.ProfitMinimum, Minimum = -1000000, Maximum = 1000000, Increment = 0.25m, Width = 120 };
        var top = new NumericUpDown { Value = vm.ProfitMaximum, Minimum = -1000000, Maximum = 1000000, Increment = 0.25m, Width = 120 };
        var win = new Window
        {
            Title = "إعدادات هامش الربح",
            Width = 360,
            Height = 230,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new StackPanel
            {
                Spacing = 12, Margin = new Thickness(18),
                Children =
                {
                    new TextBlock { Text = "الحد الأدنى" }, min,
                    new TextBlock { Text = "الحد الأعلى" }, top,
                    new StackPanel
                    {
                        Orientation = Avalonia.Layout.Orientation.Horizontal,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Right,
                        Spacing = 8,
                        Children =
                        {
                            Btn("حفظ", (_, _) => ((Window)min.Parent!.Parent!).Close(new[] { min.Value ?? 0, top.Value ?? 0 })),
                            Btn("إغلاق", (_, _) => ((Window)min.Parent!.Parent!).Close(null))
                        }
                    }
                }
            }
        };
        // The array is [minimum, maximum]; an empty field is sent as 0.
        var result = await win.ShowDialog<decimal[]?>(owner);
        if (result != null) await vm.SaveProfitSettingsAsync(result[0], result[1]);
    }

    private static Button Btn(string text, EventHandler<RoutedEventArgs> onClick)
    {
        var b = new Button { Content = text };
        // One click raises PointerPressed, Click and possibly Enter/Space. The flag makes onClick
        // run at most once for the life of the button.
        var handled = false;
        void Handle(object? _, EventArgs __)
        {
            if (handled) return;
            handled = true;
            onClick(b, new RoutedEventArgs());
        }
        // With tunnel routing, the action fires on pointer press, before the button sees the
        // release.
        b.AddHandler(InputElement.PointerPressedEvent, Handle, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        b.AddHandler(InputElement.KeyDownEvent, (_, e) =>
        {
            if (e.Key is Key.Enter or Key.Space) Handle(null, EventArgs.Empty);
        }, Avalonia.Interactivity.RoutingStrategies.Tunnel);
        b.AddHandler(Button.ClickEvent, (_, e) => Handle(null, EventArgs.Empty), Avalonia.Interactivity.RoutingStrategies.Tunnel);
        return b;
    }

    private IBrush? Res(string key) => this.FindResource(key) as IBrush;

    /// <summary>
    /// A WrapPanel lets chips flow onto new lines instead of widening the row.
    /// </summary>
    private ITemplate<Panel?> LineNumbersPanel() =>
        new FuncTemplate<Panel?>(() => new WrapPanel());

    private IDataTemplate LineNumberChip() =>
        new FuncDataTemplate<object>((_, _) => BuildLineNumberChip());

    private Control BuildLineNumberChip()
    {
        var text = new TextBlock
        {
            FontSize = 11.5,
            Foreground = Res("Primary"),
            FlowDirection = FlowDirection.LeftToRight,
            VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
            [!TextBlock.TextProperty] = new Binding()
        };

        var icon = new Icon { Kind = "x", Width = 9, Height = 9 };
        icon.SetValue(Icon.ForegroundProperty, Res("Muted"));

        var remove = new Button
        {
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0),
            Padding = new Thickness(2),
            Content = icon,
            [!Button.CommandProperty] = new Binding("DataContext.RemoveNumberCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                {
                    AncestorType = typeof(ItemsControl)
                }
            },
            [!Button.CommandParameterProperty] = new Binding()
        };
        ToolTip.SetTip(remove, "حذف الرقم");

        return new Border
        {
            Background = Res("Blue50"),
            BorderBrush = Res("Blue100"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(7, 2, 3, 2),
            Margin = new Thickness(0, 3, 5, 0),
            Child = new StackPanel
            {
                Orientation = Avalonia.Layout.Orientation.Horizontal,
                Spacing = 3,
                Children = { text, remove }
            }
        };
    }
}
