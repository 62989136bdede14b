/*
 * Builds, in code, the row control for one returnable purchase line and the check-box control for
 * each of its serial pieces. BuildReturnLineRow lays out a six-column grid and fills it with text
 * cells made by Cell, a quantity stepper whose two buttons come from StepButton, and a wrapping
 * list that renders each piece through BuildPiece. The controls hold no data of their own: every
 * text, colour, visibility and command is a binding by property name. These bindings resolve
 * against the DataContext that the row, and each piece inside it, inherits. Only the border
 * brushes are looked up through Res, by key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class PurchaseReturnView : UserControl
    {
        /// <summary>One returnable line (ReturnLineVm): item with its pieces, bought · returned, available,
        /// landed cost, the quantity stepper (or why nothing can be returned) and the line's value.</summary>
        private static Control BuildReturnLineRow(ReturnLineVm _)
        {
            // Binding Opacity on the outer border fades the whole row at once, including the
            // stepper and pieces, and the bottom-only border draws the divider between rows.
            var row = new Border
            {
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 10, 0, 10),
                [!Visual.OpacityProperty] = new Binding("RowOpacity"),
            };
            row.SetValue(Border.BorderBrushProperty, Res("Line2"));
            // Columns 2.4*, 0.8*, 0.8*, 1.3*, 140 px, 1.1*: the same as the header above the list.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("2.4*,0.8*,0.8*,1.3*,140,1.1*") };
            row.Child = grid;

            var info = new StackPanel { Margin = new Thickness(12, 0, 12, 0), Spacing = 3 };
            // info gets no Grid.SetColumn, so it sits in column 0, the wide 2.4* column.
            grid.Children.Add(info);
            info.Children.Add(new TextBlock
            {
                FontWeight = FontWeight.Bold, FontSize = 14, TextWrapping = TextWrapping.Wrap,
                [!TextBlock.TextProperty] = new Binding("L.ItemName"),
            });
            var sub = new TextBlock { [!TextBlock.TextProperty] = new Binding("CodeText") };
            sub.Classes.Add("small");
            info.Children.Add(sub);
            // The WrapPanel lets long runs of serials flow onto extra lines inside column 0.
            // HasPieces hides the list for lines without pieces. The template ignores its
            // arguments and builds a fresh BuildPiece control per item, which then binds to that
            // item's ReturnPieceVm.
            info.Children.Add(new ItemsControl
            {
                ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
                ItemTemplate = new FuncDataTemplate<ReturnPieceVm>((_, _) => BuildPiece()),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Pieces"),
                [!Visual.IsVisibleProperty] = new Binding("HasPieces"),
            });

            grid.Children.Add(Cell(1, "BoughtText", FontWeight.SemiBold));
            var available = Cell(2, "AvailableText", FontWeight.Bold);
            // Foreground is bound after Cell returns because Cell sets only the weight, and here
            // the available count needs a colour that follows the view model.
            available[!TextBlock.ForegroundProperty] = new Binding("AvailableFg");
            grid.Children.Add(available);

            // The bold CostText sits over the smaller CostSplit in one stacked cell in column 3.
            var cost = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0) };
            Grid.SetColumn(cost, 3);
            cost.Children.Add(new TextBlock { FontWeight = FontWeight.Bold, [!TextBlock.TextProperty] = new Binding("CostText") });
            var split = new TextBlock { [!TextBlock.TextProperty] = new Binding("CostSplit") };
            split.Classes.Add("small");
            cost.Children.Add(split);
            grid.Children.Add(cost);

            // The stepper and the hint share column 4; CanReturn and AllGone never hold together.
            var stepper = new Border
            {
                BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(10), Height = 38,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 6, 0),
                Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                [!Visual.IsVisibleProperty] = new Binding("CanReturn"),
            };
            stepper.SetValue(Border.BorderBrushProperty, Res("Line"));
            Grid.SetColumn(stepper, 4);
            // Plus goes in column 0 on the left, the quantity is centred in the star column, and
            // minus goes in column 2 on the right.
            var steps = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
            stepper.Child = steps;
            steps.Children.Add(StepButton("plus", "IncCommand", 0));
            var qty = new TextBlock
            {
                FontWeight = FontWeight.Bold, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding("Qty"),
            };
            Grid.SetColumn(qty, 1);
            steps.Children.Add(qty);
            steps.Children.Add(StepButton("minus", "DecCommand", 2));
            grid.Children.Add(stepper);

            // The hint is placed in the same cell as the stepper, so which of the two shows
            // depends only on the two visibility bindings. If both were false, the cell would be
            // empty.
            var hint = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center,
                [!TextBlock.TextProperty] = new Binding("GoneText"),
                [!Visual.IsVisibleProperty] = new Binding("AllGone"),
            };
            hint.Classes.Add("small");
            Grid.SetColumn(hint, 4);
            grid.Children.Add(hint);

            // The line's value is right-aligned and slightly larger in the last column, so the
            // figures line up at the row's edge.
            var total = Cell(5, "ValueText", FontWeight.Bold);
            total.FontSize = 14;
            total.HorizontalAlignment = HorizontalAlignment.Right;
            grid.Children.Add(total);
            return row;
        }

        /// <summary>
        /// Gives every plain cell the same vertical centring and 12 px side margins used by the
        /// info and cost columns. Only the column, binding path and weight differ between cells.
        /// </summary>
        private static TextBlock Cell(int column, string path, FontWeight weight)
        {
            var t = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0), FontWeight = weight,
                [!TextBlock.TextProperty] = new Binding(path),
            };
            Grid.SetColumn(t, column);
            return t;
        }

        /// <summary>
        /// icon is passed as the Icon's Kind and command is a property name bound on the row's
        /// DataContext, for example "IncCommand". The "step" class is left for styles to match.
        /// </summary>
        private static Button StepButton(string icon, string command, int column)
        {
            var b = new Button
            {
                Content = new Icon { Kind = icon, Width = 13, Height = 13 },
                [!Button.CommandProperty] = new Binding(command),
            };
            b.Classes.Add("step");
            Grid.SetColumn(b, column);
            return b;
        }

        /// <summary>A piece of a serial line: its box (only pieces in stock can be ticked), serial and state.</summary>
        private static Control BuildPiece()
        {
            // TwoWay writes each tick back into the piece's IsChecked. The box is disabled
            // whenever Selectable is false.
            var box = new CheckBox
            {
                Margin = new Thickness(0, 0, 10, 0),
                [!ToggleButton.IsCheckedProperty] = new Binding("IsChecked", BindingMode.TwoWay),
                [!InputElement.IsEnabledProperty] = new Binding("Selectable"),
            };
            var text = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            // LeftToRight keeps the serial's characters in order even when the surrounding layout
            // flows right to left. PConv.Strike turns the Struck value into the text decorations.
            text.Children.Add(new TextBlock
            {
                FlowDirection = FlowDirection.LeftToRight, FontSize = 12,
                [!TextBlock.TextProperty] = new Binding("Serial"),
                [!TextBlock.TextDecorationsProperty] = new Binding("Struck") { Converter = PConv.Strike },
            });
            var state = new TextBlock { [!TextBlock.TextProperty] = new Binding("StateText") };
            state.Classes.Add("small");
            text.Children.Add(state);
            // The serial and its state form the check box's content, so they sit beside the box as
            // one control.
            box.Content = text;
            return box;
        }
    }
}
