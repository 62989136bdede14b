/*
 * Builds purchase rows in code: each row is a flat Button holding a seven-column Grid, and every
 * cell is bound to a field of the purchase that becomes the row's data context. Clicking a row
 * runs OpenPurchaseCommand from the view's own data context and passes that purchase as the
 * parameter. Fixed colours come from this view's resources, while the remaining balance takes its
 * brush from the item.
 */
using Avalonia;
using Avalonia.Controls;
using MelroLix.Core;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    public PurchasesView()
    {
        // FindResource in BuildPurchaseRow searches from this control, so the keys it uses must be
        // reachable from here.
        AvaloniaXamlLoader.Load(this);
    }

    // One clickable purchase row; the item is the row's data context.
    private Button BuildPurchaseRow()
    {
        var row = new Button
        {
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0, 0, 0, 1),
            CornerRadius = new CornerRadius(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            FontWeight = FontWeight.Normal
        };
        row.SetValue(Button.BorderBrushProperty, this.FindResource("Line2"));
        // The row's DataContext is the purchase, so the command is found on the enclosing
        // UserControl's DataContext instead.
        row.Bind(Button.CommandProperty, new Binding("DataContext.OpenPurchaseCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A binding with no path passes the whole purchase item as the command parameter.
        row.Bind(Button.CommandParameterProperty, new Binding());

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2.2*,1.1*,*,1.3*,1.3*,1.4*,36"),
            MinHeight = 54
        };
        grid.Classes.Add("tr");
        row.Content = grid;

        // No column is set, so this panel sits in column 0.
        var supplierPanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 6, 12, 6)
        };
        grid.Children.Add(supplierPanel);

        var supplierName = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            Margin = new Thickness(0),
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        supplierName.Bind(TextBlock.TextProperty, new Binding("Supplier.Name"));
        supplierPanel.Children.Add(supplierName);

        var supplierDetail = new TextBlock { Margin = new Thickness(0) };
        supplierDetail.Bind(TextBlock.TextProperty, new Binding("Supplier.Phone"));
        supplierDetail.Classes.Add("small");
        supplierPanel.Children.Add(supplierDetail);

        var reference = Cell(grid, 1, "InvoiceNumber");
        // Forced left to right so the reference keeps its character order whatever direction the
        // row inherits.
        reference.FlowDirection = FlowDirection.LeftToRight;

        var date = Cell(grid, 2, "DateText");
        date.FlowDirection = FlowDirection.LeftToRight;

        Cell(grid, 3, "TotalText");

        var paid = Cell(grid, 4, "PaidText");
        paid.SetValue(TextBlock.ForegroundProperty, this.FindResource("Ok"));

        var remaining = Cell(grid, 5, "RemainingText");
        remaining.FontWeight = FontWeight.Bold;
        // Unlike the fixed paid colour, this is bound, so each purchase supplies its own status
        // colour.
        remaining.Bind(TextBlock.ForegroundProperty, new Binding("RemainingBrush"));

        var chevron = new Icon
        {
            Kind = "chevron-left",
            Width = 15,
            Height = 15,
            VerticalAlignment = VerticalAlignment.Center
        };
        chevron.SetValue(Icon.ForegroundProperty, this.FindResource("Muted"));
        Grid.SetColumn(chevron, 6);
        grid.Children.Add(chevron);

        return row;
    }

    private static TextBlock Cell(Grid grid, int column, string path)
    {
        var cell = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        cell.Bind(TextBlock.TextProperty, new Binding(path));
        Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
        return cell;
    }
}
