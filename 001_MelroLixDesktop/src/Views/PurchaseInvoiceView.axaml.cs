/*
 * Connects the purchase-invoice view to its view model. It installs code-built item templates on
 * the four lists, gives the view model a callback that focuses the item search box, and focuses
 * the supplier search box when the supplier panel opens. Key presses are caught in the tunnel
 * phase: the item box maps arrows, Enter and Escape to result actions, the supplier box closes or
 * picks the first hit, and the page handles shortcuts. Each handler does nothing unless
 * DataContext is a PurchaseInvoiceViewModel.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MelroLix.Contracts;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PurchaseInvoiceView : UserControl
{
    /// <summary>
    /// Null when DataContext is unset or of another type, which is why every key handler returns
    /// early on it.
    /// </summary>
    private PurchaseInvoiceViewModel? Vm => DataContext as PurchaseInvoiceViewModel;

    public PurchaseInvoiceView()
    {
        InitializeComponent();
        // The rows come from the code-built templates (PurchaseInvoiceView.TabStrip, .SerialChips, .SearchResults, .SupplierRow and .LineRow).
        TabsList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)TabStripTemplates.BuildPanel());
        TabsList.ItemTemplate = new FuncDataTemplate<PurchaseDraft>((_, _) => TabStripTemplates.BuildTab());
        SupplierList.ItemTemplate = new FuncDataTemplate<SupplierDto>((_, _) => BuildSupplierRow());
        HitsList.ItemTemplate = SearchResultTemplate;
        LinesList.ItemTemplate = new FuncDataTemplate<PurchaseLineVm>((_, _) => BuildInvoiceLineRow());

        DataContextChanged += (_, _) =>
        {
            if (DataContext is PurchaseInvoiceViewModel vm)
            {
                // Focus is posted to the dispatcher so it runs after the current work finishes,
                // instead of during the view model call that requested it.
                vm.FocusItemSearch = () => Dispatcher.UIThread.Post(
                    () => ItemSearch.Focus());
                vm.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(PurchaseInvoiceViewModel.SupplierOpen) && vm.SupplierOpen)
                        Dispatcher.UIThread.Post(() => SupplierSearch.Focus());
                };
            }
        };

        // Tunnel routing reaches these handlers before the text box itself, so marking a key
        // handled keeps the box from acting on it.
        ItemSearch.AddHandler(KeyDownEvent, OnSearchKey, RoutingStrategies.Tunnel);
        SupplierSearch.AddHandler(KeyDownEvent, OnSupplierKey, RoutingStrategies.Tunnel);
        AddHandler(KeyDownEvent, OnPageKey, RoutingStrategies.Tunnel);

        // Background priority delays the first focus until higher-priority dispatcher work, such
        // as layout after attachment, has run.
        AttachedToVisualTree += (_, _) => Dispatcher.UIThread.Post(() => ItemSearch.Focus(),
            DispatcherPriority.Background);
    }

    private void OnSearchKey(object? sender, KeyEventArgs e)
    {
        if (Vm is not { } vm) return;
        switch (e.Key)
        {
            case Key.Down: vm.MoveSelection(1); e.Handled = true; break;
            case Key.Up: vm.MoveSelection(-1); e.Handled = true; break;
            case Key.Enter: vm.AddSelectedAsync(); e.Handled = true; break;
            case Key.Escape: vm.CloseResults(); e.Handled = true; break;
        }
    }

    private void OnSupplierKey(object? sender, KeyEventArgs e)
    {
        if (Vm is not { } vm) return;
        // Enter picks only the first hit, and with no hits the key is left unhandled.
        if (e.Key == Key.Escape) { vm.SupplierOpen = false; e.Handled = true; }
        else if (e.Key == Key.Enter && vm.SupplierHits.Count > 0)
        { vm.PickSupplierCommand.Execute(vm.SupplierHits[0]); e.Handled = true; }
    }

    private void OnPageKey(object? sender, KeyEventArgs e)
    {
        // Page shortcuts are off while the quick-item or supplier form is open, so those keys
        // reach the form.
        if (Vm is not { } vm || vm.QuickItem is not null || vm.SupplierForm is not null) return;

        // Control and Meta both count, so the shortcuts also work with the Command key on macOS.
        var ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        // F2 needs no modifier and returns before the Ctrl checks.
        if (e.Key == Key.F2) { ItemSearch.Focus(); e.Handled = true; return; }

        if (ctrl && e.Key == Key.S) { vm.SaveDraftCommand.Execute(null); e.Handled = true; }
        else if (ctrl && e.Key == Key.T) { vm.NewTab(); e.Handled = true; }
        else if (ctrl && e.Key == Key.Tab) { vm.NextTab(); e.Handled = true; }
        else if (ctrl && e.Key == Key.N) { vm.NewItem(); e.Handled = true; }
    }
}
