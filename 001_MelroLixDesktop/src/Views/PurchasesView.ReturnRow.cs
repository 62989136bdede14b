/*
 * Builds one row of the purchase returns list: a flat, full-width Button whose content is a nine-column Grid holding
 * seven bound text cells, a status badge and a trailing chevron icon. The button's command is the enclosing
 * UserControl's OpenReturnCommand; the command parameter and every cell read from the row itself (ReturnRowVm).
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class PurchasesView : UserControl
{
    private Control BuildReturnRow()
    {
        var button = new Button
        {
            Padding = new Thickness(0),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = this.FindResource("Line2") as IBrush,
            CornerRadius = new CornerRadius(0),
            FontWeight = FontWeight.Normal,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            [!Button.CommandProperty] = new Binding("DataContext.OpenReturnCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            },
            [!Button.CommandParameterProperty] = new Binding(),
        };
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("1.1*,1.8*,1.4*,0.95*,1.6*,0.8*,1.2*,1*,36"), MinHeight = 48 };
        grid.Classes.Add("tr");
        button.Content = grid;

        TextBlock Cell(int column, string path)
        {
            var t = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0), [!TextBlock.TextProperty] = new Binding(path) };
            Grid.SetColumn(t, column);
            grid.Children.Add(t);
            return t;
        }
        Cell(0, "R.No").FontWeight = FontWeight.Bold;
        var supplier = Cell(1, "R.SupplierName");
        supplier.FontWeight = FontWeight.SemiBold;
        supplier.TextTrimming = TextTrimming.CharacterEllipsis;
        var from = Cell(2, "FromText");
        from.Classes.Add("small");
        from.TextTrimming = TextTrimming.CharacterEllipsis;
        Cell(3, "DateText");
        var reason = Cell(4, "ReasonText");
        reason.TextTrimming = TextTrimming.CharacterEllipsis;
        reason[!ToolTip.TipProperty] = new Binding("ReasonText");
        Cell(5, "PiecesText");
        var total = Cell(6, "TotalText");
        total.FontWeight = FontWeight.Bold;
        total.HorizontalAlignment = HorizontalAlignment.Right;

        var badge = new StatusBadge
        {
            VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Left,
            [!StatusBadge.StatusProperty] = new Binding("BadgeStatus"),
            [!StatusBadge.TextProperty] = new Binding("BadgeText"),
        };
        Grid.SetColumn(badge, 7);
        grid.Children.Add(badge);

        var chevron = new Icon { Kind = "chevron-left", Width = 14, Height = 14, VerticalAlignment = VerticalAlignment.Center };
        chevron.SetValue(Icon.ForegroundProperty, this.FindResource("Muted") as IBrush);
        Grid.SetColumn(chevron, 8);
        grid.Children.Add(chevron);
        return button;
    }
}
