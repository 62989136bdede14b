/*
 * Builds the purchases screen's code-behind: it fills the supplier picker from the view model and
 * pushes the picked supplier's id into the view model's filter. It also composes one invoice row
 * in code. Each row is an optional group header stacked over a flat, full-width button. Every
 * binding inside a row resolves against that row's invoice item, except the open command, which is
 * taken from the view model of the enclosing UserControl.
 */
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    public PurchasesView()
    {
        InitializeComponent();
        // Runs on every DataContext change, so the picker is rebuilt for each new view model and
        // any other kind of DataContext leaves the picker untouched.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is not PurchasesViewModel vm) return;
            // The List constructor enumerates the Concat at once, so the picker holds a snapshot
            // of vm.Suppliers with a leading entry built from id 0, and later changes to that
            // collection are not shown.
            SupplierPicker.ItemsSource = new List<SupplierOption>(new[] { new SupplierOption(0, "— مورّد —") }.Concat(vm.Suppliers));
            // Selecting index 0 raises SelectionChanged, so the filter is reset to the leading
            // entry's supplier id each time a view model arrives.
            SupplierPicker.SelectedIndex = 0;
        };
        SupplierPicker.SelectionChanged += (_, _) =>
        {
            if (DataContext is PurchasesViewModel vm && SupplierPicker.SelectedItem is SupplierOption s)
                vm.SupplierFilterId = s.Supplier.Id;
        };
    }

    private Control BuildPurchaseRow()
    {
        var root = new StackPanel();

        var header = new Border
        {
            Background = this.FindResource("Surface2") as IBrush,
            Padding = new Thickness(16, 7)
        };
        // Every row carries its own header, and ShowGroupHeader decides whether it appears above
        // that row.
        header.Bind(Visual.IsVisibleProperty, new Binding("ShowGroupHeader"));
        var headerText = new TextBlock { FontWeight = FontWeight.SemiBold };
        headerText.Bind(TextBlock.TextProperty, new Binding("GroupHeader"));
        headerText.Classes.Add("small");
        header.Child = headerText;
        root.Children.Add(header);

        var rowButton = new Button
        {
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = this.FindResource("Line2") as IBrush,
            CornerRadius = new CornerRadius(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            FontWeight = FontWeight.Normal
        };
        // When CanOpen is false, clicks pass through the button, so the command never runs for
        // that row.
        rowButton.Bind(InputElement.IsHitTestVisibleProperty, new Binding("CanOpen"));
        // The row's DataContext is the invoice, so the command is fetched from the nearest
        // UserControl's DataContext.
        rowButton.Bind(Button.CommandProperty, new Binding("DataContext.OpenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // An empty binding passes the row's whole invoice item as the command parameter.
        rowButton.Bind(Button.CommandParameterProperty, new Binding());
        root.Children.Add(rowButton);

        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("0.9*,2.6*,1.3*,1.3*"),
            MinHeight = 52
        };
        row.Classes.Add("tr");
        rowButton.Content = row;

        // Forcing left-to-right keeps the characters of the invoice number in order whatever
        // direction the row inherits.
        var numberText = new TextBlock
        {
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        numberText.Bind(TextBlock.TextProperty, new Binding("InvoiceNo"));
        row.Children.Add(numberText);

        var supplierPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 5)
        };
        Grid.SetColumn(supplierPanel, 1);
        row.Children.Add(supplierPanel);

        // The Auto column sizes to the badge, and the star column gives the supplier name the
        // remaining width.
        var supplierLine = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        supplierPanel.Children.Add(supplierLine);

        var badge = new StatusBadge
        {
            ShowDot = false,
            Margin = new Thickness(0, 0, 8, 0)
        };
        badge.Bind(StatusBadge.StatusProperty, new Binding("Status"));
        badge.Bind(StatusBadge.TextProperty, new Binding("StatusText"));
        supplierLine.Children.Add(badge);

        var supplierName = new TextBlock
        {
            Margin = new Thickness(0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(supplierName, 1);
        supplierName.Bind(TextBlock.TextProperty, new Binding("Supplier.Name"));
        supplierName.Bind(ToolTip.TipProperty, new Binding("Supplier.Name"));
        supplierLine.Children.Add(supplierName);

        var supplierDetail = new TextBlock
        {
            Margin = new Thickness(0, 2, 0, 0),
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        supplierDetail.Bind(TextBlock.TextProperty, new Binding("Supplier.Phone"));
        supplierDetail.Classes.Add("small");
        supplierPanel.Children.Add(supplierDetail);

        var remainingText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            HorizontalAlignment = HorizontalAlignment.Right,
            FlowDirection = FlowDirection.LeftToRight
        };
        Grid.SetColumn(remainingText, 2);
        remainingText.Bind(TextBlock.TextProperty, new Binding("RemainingText"));
        // The amount's colour comes per row from RemainingBrush rather than from a fixed style.
        remainingText.Bind(TextBlock.ForegroundProperty, new Binding("RemainingBrush"));
        row.Children.Add(remainingText);

        var totalText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(totalText, 3);
        totalText.Bind(TextBlock.TextProperty, new Binding("TotalText"));
        row.Children.Add(totalText);

        return root;
    }
}
