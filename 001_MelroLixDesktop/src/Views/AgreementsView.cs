/*
 * Builds Avalonia controls in code, evidently as per-item templates: each factory returns a new
 * control whose bindings resolve against whatever data context it receives. The chip and the
 * agreement row show item data, and the duration toggle takes its label, checked state and enabled
 * state from the item.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
namespace MelroLix.Desktop.Views
{
    public partial class AgreementsView : UserControl
    {
        /// <summary>
        /// A Binding with no path shows the whole data context as text; the Ink2 brush is looked up
        /// once, when the chip is built.
        /// </summary>
        Border MakeChip() => new Border { Classes = { "chip" }, Child = new TextBlock { [!TextBlock.TextProperty] = new Binding(), FontSize = 11.5, Margin = new Thickness(0), Foreground = (Avalonia.Media.IBrush)this.FindResource("Ink2") } };

        /// <summary>مدة الاشتراك بالأشهر.</summary>
        Control MakeDur() => new ToggleButton { Classes = { "dur" }, [!ToggleButton.ContentProperty] = new Binding("Label"), [!ToggleButton.IsCheckedProperty] = new Binding("IsOn"), [!ToggleButton.IsEnabledProperty] = new Binding("Editable"), [ToolTip.TipProperty] = "شهراً" };

        Control MakeBadge() => new StackPanel { Orientation = Orientation.Horizontal };

        Control MakePicker()
        {
            // The grid starts empty; children added later fill two per row.
            var d = new UniformGrid { Columns = 2 };
            return d;
        }

        Control MakeRow()
        {
            // Outline and fill come from the item's Border and Bg values, so each row's colours
            // are set by the data.
            var b = new Border { [!Border.BorderBrushProperty] = new Binding("Border"), BorderThickness = new Thickness(1), CornerRadius = new Avalonia.CornerRadius(10), Margin = new Thickness(3), Padding = new Thickness(10, 3, 10, 3), [!Border.BackgroundProperty] = new Binding("Bg") };
            // A long shop name is cut with an ellipsis instead of widening the row.
            var check = new CheckBox { HorizontalAlignment = HorizontalAlignment.Stretch, [!ToggleButton.IsCheckedProperty] = new Binding("IsChecked"), Content = new TextBlock { FontWeight = FontWeight.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, [!TextBlock.TextProperty] = new Binding("Shop.Name") } };
            b.Child = check;
            return b;
        }
    }
}
