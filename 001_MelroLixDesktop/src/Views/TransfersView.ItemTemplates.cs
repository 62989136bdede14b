/*
 * Builds the per-item row controls for the transfers view in code, for use as item templates. Each
 * method returns a new control tree whose parts bind by property path to whatever data context the
 * row receives. Brushes come from resources looked up from this view. A missing or non-brush
 * resource becomes null through the cast, so the default brush is used.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;
public partial class TransfersView : UserControl {
    private Control BuildLineSummary()
    {
        var text = new TextBlock();

        var nameRun = new Run();
        // The name and the quantity sit in separate runs so the quantity can be drawn in the muted
        // brush while still sharing one line of text.
        nameRun.Bind(Run.TextProperty, new Binding("Name") { Mode = BindingMode.OneWay });
        text.Inlines.Add(nameRun);

        text.Inlines.Add(new Run { Text = "  ·  " });

        var quantityRun = new Run();
        quantityRun.Bind(Run.TextProperty, new Binding("Quantity") { Mode = BindingMode.OneWay });
        quantityRun.Foreground = this.FindResource("Muted") as IBrush;
        text.Inlines.Add(quantityRun);

        // Fixed unit suffix, muted like the quantity it follows.
        var unitRun = new Run { Text = " قطعة" };
        unitRun.Foreground = this.FindResource("Muted") as IBrush;
        text.Inlines.Add(unitRun);

        return text;
    }

    private Control BuildNameText()
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding("Name"));
        return text;
    }

    /// <summary>
    /// The row's data wraps the unit, with Picked beside U.ItemName and U.Serial.
    /// </summary>
    private Control BuildPickUnitRow()
    {
        // The bottom-only border draws a divider line under each row.
        var border = new Border
        {
            BorderBrush = this.FindResource("Line2") as IBrush,
            BorderThickness = new Thickness(0d, 0d, 0d, 1d),
            Padding = new Thickness(4d, 6d, 4d, 6d)
        };

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto")
        };
        border.Child = grid;

        var check = new CheckBox();
        // Ticking writes back to the row's Picked, since IsChecked binds two-way by default.
        check.Bind(CheckBox.IsCheckedProperty, new Binding("Picked"));
        grid.Children.Add(check);

        var name = new TextBlock();
        Grid.SetColumn(name, 1);
        name.Bind(TextBlock.TextProperty, new Binding("U.ItemName"));
        name.VerticalAlignment = VerticalAlignment.Center;
        name.Margin = new Thickness(6d, 0d, 6d, 0d);
        grid.Children.Add(name);

        var code = new TextBlock();
        Grid.SetColumn(code, 2);
        code.Bind(TextBlock.TextProperty, new Binding("U.Serial"));
        code.Classes.Add("small");
        // Keeps serial codes reading left to right even inside a right-to-left layout.
        code.FlowDirection = FlowDirection.LeftToRight;
        code.VerticalAlignment = VerticalAlignment.Center;
        grid.Children.Add(code);

        return border;
    }

    private Control BuildTransferUnitRow()
    {
        var border = new Border
        {
            BorderBrush = this.FindResource("Line2") as IBrush,
            BorderThickness = new Thickness(0d, 0d, 0d, 1d)
        };

        var grid = new Grid();
        border.Child = grid;
        grid.Classes.Add("tr");
        // The star weights split the width 2:1.5:1. For example, 450 pixels gives 200, 150 and
        // 100.
        grid.ColumnDefinitions = new ColumnDefinitions("2*,1.5*,*");
        grid.Height = 40d;

        // With no column set, the name stays in column 0.
        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding("ItemName"));
        grid.Children.Add(name);

        var code = new TextBlock();
        Grid.SetColumn(code, 1);
        code.Bind(TextBlock.TextProperty, new Binding("Serial"));
        code.FlowDirection = FlowDirection.LeftToRight;
        code.HorizontalAlignment = HorizontalAlignment.Right;
        grid.Children.Add(code);

        var badge = new StatusBadge();
        Grid.SetColumn(badge, 2);
        badge.Bind(StatusBadge.StatusProperty, new Binding("Status"));
        badge.Margin = new Thickness(12d, 0d, 12d, 0d);
        grid.Children.Add(badge);

        return border;
    }
}
