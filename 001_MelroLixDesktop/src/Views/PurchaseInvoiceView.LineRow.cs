/*
 * Builds, entirely in code, one line row of the purchase invoice: a bordered six-column grid
 * holding the line number, item details with serial entry, a quantity stepper, a cost box, the
 * line total and a delete button. Every text, visibility flag and command comes from a binding
 * resolved against the row's inherited DataContext, so the caller must place the returned control
 * where that context is a single invoice line exposing properties such as Index, Serials, Qty and
 * RemoveCommand. Theme brushes are fetched through ResourceBrush while the row is being built.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class PurchaseInvoiceView : UserControl
{
    /// <summary>
    /// The lookup starts from this view, not the new row, and runs once, so each brush is a fixed
    /// value rather than a dynamic reference. A missing key or a non-brush resource becomes null
    /// through the as-cast.
    /// </summary>
    private IBrush ResourceBrush(string key)
    {
        return this.FindResource(key) as IBrush;
    }

    /// <summary>
    /// Each call creates a fresh, independent control tree and returns its outer Border, which
    /// draws the one-pixel bottom divider between rows.
    /// </summary>
    private Control BuildInvoiceLineRow()
    {
        var row = new Border
        {
            BorderBrush = ResourceBrush("Line2"),
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(0, 10, 0, 10)
        };

        var grid = new Grid();
        // Child indices passed to Grid.SetColumn below depend on this order. Star columns split
        // what the fixed 228 pixels leave in a 2.6 : 1.3 : 1.2 ratio. For example, a 1000-pixel
        // row leaves 772, giving about 394 for details, 197 for cost and 182 for the total.
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(40, GridUnitType.Pixel)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(2.6, GridUnitType.Star)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(140, GridUnitType.Pixel)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.3, GridUnitType.Star)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1.2, GridUnitType.Star)));
        grid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(48, GridUnitType.Pixel)));
        row.Child = grid;

        // Line number
        var indexText = new TextBlock
        {
            Foreground = ResourceBrush("Muted"),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // With no Grid.SetColumn call, the index stays in column 0, the 40-pixel column.
        indexText.Bind(TextBlock.TextProperty, new Binding("Index"));
        grid.Children.Add(indexText);

        // Item details and serial entry
        var details = new StackPanel
        {
            Spacing = 3,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(details, 1);
        grid.Children.Add(details);

        var nameText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            TextWrapping = TextWrapping.Wrap
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        details.Children.Add(nameText);

        var codeText = new TextBlock
        {
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        codeText.Classes.Add("small");
        codeText.Bind(TextBlock.TextProperty, new Binding("Code"));
        // The code line is hidden when HasCode is false, even though its text stays bound.
        codeText.Bind(Visual.IsVisibleProperty, new Binding("HasCode"));
        details.Children.Add(codeText);

        var noSerialText = new TextBlock
        {
            Text = "· بلا رقم تسلسلي"
        };
        noSerialText.Classes.Add("small");
        noSerialText.Bind(Visual.IsVisibleProperty, new Binding("NoSerial"));
        details.Children.Add(noSerialText);

        // The serials entered so far, each with its remove button.
        var serialsList = new ItemsControl();
        serialsList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Serials"));
        // The chips list appears only for lines where TracksSerial is true. Its items come
        // straight from the line's Serials collection.
        serialsList.Bind(Visual.IsVisibleProperty, new Binding("TracksSerial"));
        serialsList.ItemsPanel = SerialChipsPanel();
        serialsList.ItemTemplate = SerialChipTemplate();
        details.Children.Add(serialsList);

        var serialBox = new TextBox
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Width = 190,
            MinHeight = 30,
            Padding = new Thickness(8, 3, 8, 3),
            FontSize = 12,
            FlowDirection = FlowDirection.LeftToRight,
            BorderBrush = ResourceBrush("Gold"),
            Margin = new Thickness(0, 4, 0, 0)
        };
        // TextBox.Text binds two-way by default, so whatever is typed or scanned lands in
        // SerialEntry before the Enter command runs.
        serialBox.Bind(TextBox.TextProperty, new Binding("SerialEntry"));
        serialBox.Bind(TextBox.WatermarkProperty, new Binding("NextSerialHint"));
        // The Watermark binding shows NextSerialHint only while the box is empty.
        serialBox.Bind(Visual.IsVisibleProperty, new Binding("ShowSerialEntry"));
        ToolTip.SetTip(serialBox, "امسح الرقم التسلسلي بالقارئ أو اكتبه ثم Enter");
        var enterBinding = new KeyBinding
        {
            Gesture = KeyGesture.Parse("Enter")
        };
        // A KeyBinding sits outside the logical tree and has no DataContext of its own. Anchoring
        // the binding to serialBox resolves AddSerialCommand against the box's line item. The
        // WeakReference keeps the binding from holding the box alive.
        enterBinding.Bind(KeyBinding.CommandProperty, new Binding("AddSerialCommand") { DefaultAnchor = new WeakReference(serialBox) });
        // Enter only triggers the command while this box has focus.
        serialBox.KeyBindings.Add(enterBinding);
        details.Children.Add(serialBox);

        // Quantity stepper
        var qtyBorder = new Border
        {
            BorderBrush = ResourceBrush("Line"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Height = 38,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(6, 0, 6, 0),
            Background = new ImmutableSolidColorBrush(uint.MaxValue)
        };
        Grid.SetColumn(qtyBorder, 2);
        grid.Children.Add(qtyBorder);

        var qtyGrid = new Grid();
        // The auto, star, auto layout gives each step button its natural width and lets the
        // quantity text fill the middle.
        qtyGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0, GridUnitType.Auto)));
        qtyGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
        qtyGrid.ColumnDefinitions.Add(new ColumnDefinition(new GridLength(0, GridUnitType.Auto)));
        qtyBorder.Child = qtyGrid;

        var increaseButton = new Button
        {
            Content = new Icon { Kind = "plus", Width = 13, Height = 13 }
        };
        increaseButton.Classes.Add("step");
        increaseButton.Bind(Button.CommandProperty, new Binding("IncCommand"));
        // Like the index, the increase button stays in column 0 because no column is set.
        qtyGrid.Children.Add(increaseButton);

        var qtyBox = new TextBox
        {
            BorderThickness = new Thickness(0),
            MinHeight = 34,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Background = new ImmutableSolidColorBrush(16777215u),
            FontWeight = FontWeight.Bold
        };
        Grid.SetColumn(qtyBox, 1);
        // Typed edits write back to Qty through the same two-way default, so the text and the
        // Inc/Dec commands both change one property.
        qtyBox.Bind(TextBox.TextProperty, new Binding("Qty"));
        qtyGrid.Children.Add(qtyBox);

        var decreaseButton = new Button
        {
            Content = new Icon { Kind = "minus", Width = 13, Height = 13 }
        };
        Grid.SetColumn(decreaseButton, 2);
        decreaseButton.Classes.Add("step");
        decreaseButton.Bind(Button.CommandProperty, new Binding("DecCommand"));
        qtyGrid.Children.Add(decreaseButton);

        // Cost price
        var costBox = new TextBox
        {
            FlowDirection = FlowDirection.LeftToRight,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
            Watermark = "0.00",
            FontWeight = FontWeight.SemiBold
        };
        Grid.SetColumn(costBox, 3);
        // Cost is edited as text and written back to the line's Cost. The "0.00" watermark shows
        // only while the box is empty.
        costBox.Bind(TextBox.TextProperty, new Binding("Cost"));
        grid.Children.Add(costBox);

        // Line total
        var totalText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(12, 0, 12, 0)
        };
        Grid.SetColumn(totalText, 4);
        // The total is display-only. Its text and formatting come from ValueText, not from a
        // calculation in the view.
        totalText.Bind(TextBlock.TextProperty, new Binding("ValueText"));
        grid.Children.Add(totalText);

        // Delete line
        var removeButton = new Button
        {
            Background = new ImmutableSolidColorBrush(16777215u),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Content = new Icon
            {
                Kind = "trash-2",
                Width = 16,
                Height = 16,
                Foreground = ResourceBrush("Muted")
            }
        };
        Grid.SetColumn(removeButton, 5);
        // Deleting is left entirely to the line's RemoveCommand. This row does not remove itself
        // from any list.
        removeButton.Bind(Button.CommandProperty, new Binding("RemoveCommand"));
        ToolTip.SetTip(removeButton, "حذف السطر");
        grid.Children.Add(removeButton);

        // The Border, not the grid, is returned so the divider and padding stay part of the row.
        return row;
    }
}
