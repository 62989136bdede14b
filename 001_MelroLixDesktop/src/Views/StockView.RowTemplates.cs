/*
 * Declares the stock view's control references and three static templates that build warehouse
 * quantity chips, the horizontal panel that lines them up, and the per-unit serial rows. Every
 * template binds through string paths against the item it is given as DataContext, so a renamed
 * property on the row data yields an empty value at run time rather than a compile error. Brushes
 * bound through resource observables follow later resource changes, while the fixed reservation
 * colour does not.
 */
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.Services;

namespace MelroLix.Desktop.Views
{
    public partial class StockView : UserControl
    {
        /// <summary>
        /// Being readonly, these control references can be assigned only during construction, so
        /// the view keeps the same control instances for its whole lifetime.
        /// </summary>
        private readonly Avalonia.Controls.ListBox _items;
        private readonly Avalonia.Controls.ListBox _pills;
        private readonly Avalonia.Controls.TextBox _searchBox;
        private readonly Avalonia.Controls.TextBlock _itemCount;
        private readonly Avalonia.Controls.Border _itemBanner;
        private readonly Avalonia.Controls.TextBlock _bannerName;
        private readonly Avalonia.Controls.TextBlock _bannerCat;
        private readonly Avalonia.Controls.TextBlock _bannerTypes;
        private readonly Avalonia.Controls.Border _formError;
        private readonly Avalonia.Controls.TextBlock _formErrorText;
        // لوحات الإضافة والتعديل
        private readonly Avalonia.Controls.Border _addPanel;
        private readonly Avalonia.Controls.TextBlock _addTitle;
        private readonly Avalonia.Controls.TextBlock _cancelLabel;
        private readonly Avalonia.Controls.TextBox _fName;
        private readonly Avalonia.Controls.ComboBox _fCat;
        private readonly Avalonia.Controls.TextBox _fStock;
        private readonly Avalonia.Controls.TextBox _fUnits;
        private readonly Avalonia.Controls.StackPanel _pricesWrap;
        private readonly Avalonia.Controls.Button _addBtn;
        // لوحة الطباعة
        private readonly Avalonia.Controls.Border _printPanel;
        private readonly Avalonia.Controls.TextBlock _printSubtitle;
        private readonly Avalonia.Controls.ContentControl _labelSheet;
        private readonly Avalonia.Controls.TextBox _customName;
        private readonly Avalonia.Controls.StackPanel _categories;
        private readonly Avalonia.Controls.TextBlock _catsLabel;
        /// <summary>
        /// One declaration holds three separate toggle button fields.
        /// </summary>
        private readonly Avalonia.Controls.Primitives.ToggleButton _tog1, _tog2, _tog3;

        // لوحة عرض كميات المخازن أفقياً
        private static readonly FuncTemplate<Panel> WarehouseChipsPanel = new FuncTemplate<Panel>(() => new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4
        });

        // شارة كمية المخزن
        private static readonly FuncDataTemplate<object> WarehouseChipTemplate = new FuncDataTemplate<object>((item, scope) =>
        {
            // The size 11 is fixed here instead of coming from the "small" style class that the
            // unit row's meta line uses.
            var text = new TextBlock { FontSize = 11 };
            // Bound through the resource observable so the colour follows a change of the Primary
            // resource instead of keeping the value found at creation.
            text.Bind(TextBlock.ForegroundProperty, text.GetResourceObservable("Primary"));
            // OneWay because the chip only shows the value. Being typed on object, the template
            // matches any non-null item that has Name and Qty properties.
            text.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("Name") { Mode = BindingMode.OneWay } });
            // A literal space run keeps label and value apart; the two bound runs alone would
            // touch.
            text.Inlines.Add(new Run { Text = " " });
            // Only the quantity is bold. An item with Name A and Qty 3 shows as "A 3", with the 3
            // in bold.
            text.Inlines.Add(new Run
            {
                FontWeight = FontWeight.Bold,
                [!Run.TextProperty] = new Binding("Qty") { Mode = BindingMode.OneWay }
            });

            // Padding of 6 sideways and 1 vertically keeps the chip a thin pill around its text.
            var chip = new Border
            {
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(6, 1),
                Child = text
            };
            // Background follows the Blue50 resource the same way.
            chip.Bind(Border.BackgroundProperty, chip.GetResourceObservable("Blue50"));
            return chip;
        });

        // سطر القطعة برقمها التسلسلي
        private static readonly FuncDataTemplate<object> UnitRowTemplate = new FuncDataTemplate<object>((item, scope) =>
        {
            // The stack holds the serial, the meta line and the reservation line vertically in the
            // grid's first column.
            var info = new StackPanel();
            // Left-to-right flow with left alignment keeps the serial's characters in typed order
            // inside the right-to-left view.
            info.Children.Add(new TextBlock
            {
                FontWeight = FontWeight.SemiBold,
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Left,
                [!TextBlock.TextProperty] = new Binding("Serial")
            });

            var meta = new TextBlock();
            meta.Classes.Add("small");
            meta.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("Warehouse") { Mode = BindingMode.OneWay } });
            // Literal separator text placed between quantity and entry date.
            meta.Inlines.Add(new Run { Text = "  ·  دخل " });
            meta.Inlines.Add(new Run { [!Run.TextProperty] = new Binding("EnteredOn") { Mode = BindingMode.OneWay } });
            info.Children.Add(meta);

            // The line is hidden while ReservedFor is null and otherwise shows the value after the
            // Arabic prefix from StringFormat. Its colour is a fixed brush, so unlike the
            // resource-bound brushes it does not change with the theme.
            var reserved = new TextBlock
            {
                Foreground = new ImmutableSolidColorBrush(0xFF7C3AED),
                [!TextBlock.TextProperty] = new Binding("ReservedFor") { StringFormat = "محفوظ لـ {0}" },
                [!Visual.IsVisibleProperty] = new Binding("ReservedFor") { Converter = ObjectConverters.IsNotNull }
            };
            reserved.Classes.Add("small");
            info.Children.Add(reserved);

            // The Status binding uses the default mode, so whatever value the row item exposes is
            // handed straight to the badge.
            var badge = new StatusBadge { [!StatusBadge.StatusProperty] = new Binding("Status") };
            // Info stays in the default column 0.
            Grid.SetColumn(badge, 1);

            // Info takes the remaining width; the badge column sizes to the badge, so long names
            // never push it out of the row.
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            grid.Children.Add(info);
            grid.Children.Add(badge);

            // Only the top edge has thickness, so stacked rows are divided by a single line with
            // no border under the last row.
            var row = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(16, 8),
                Child = grid
            };
            // Resource observable again, so the separator brush tracks the Line2 resource.
            row.Bind(Border.BorderBrushProperty, row.GetResourceObservable("Line2"));
            return row;
        });
    }
}
