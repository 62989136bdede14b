/*
 * Builds the whole stock screen in code: a page header with warehouse and search inputs, an error
 * banner, four summary tiles, category and low-stock filters, a paged item list, and a detail
 * panel for the selected item. Every control reads or writes its data through bindings on the
 * inherited DataContext, so the view holds no state of its own. Theme brushes come from
 * application resources through `Res` and are read once, when the layout is built. The outer
 * DockPanel stacks the header, banner, tiles and filters at the top and gives the remaining space
 * to a two-column grid holding the list and the detail panel.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MelroLix.Desktop.Views;

public partial class StockView : UserControl
{
    /// <summary>
    /// Builds the visual tree directly in code, with no markup loading. Everything below only
    /// becomes visible once `Content` is assigned at the end of `BuildLayout`.
    /// </summary>
    public StockView()
    {
        BuildLayout();
    }

    /// <summary>
    /// Looks up a resource by key in the running application. If there is no current application,
    /// the `?.` operator makes it return null. The result is typed `object?`, so callers pass it
    /// through `SetValue` rather than a typed brush property.
    /// </summary>
    static object? Res(string key) => Application.Current?.FindResource(key);

    /// <summary>
    /// Makes one summary tile for the stats row. The same brush colours both the small dot and the
    /// bound number, so the two always match. `path` is resolved against the inherited DataContext.
    /// For example, `"Data.LowCount"` shows the `LowCount` of the view model's `Data` object.
    /// </summary>
    static Border StatCard(int column, Thickness margin, string label, string path, object? brush)
    {
        // The dot takes its fill from `SetValue` because `brush` is an untyped resource value.
        var dot = new Ellipse { Width = 9, Height = 9 };
        dot.SetValue(Shape.FillProperty, brush);
        var value = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(path),
            Classes = { "big" },
            FontSize = 22,
            HorizontalAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0, 4, 0, 0),
        };
        // Assigned through `SetValue` for the same reason as the dot's fill: the brush is only
        // known as `object?`.
        value.SetValue(TextBlock.ForegroundProperty, brush);
        // `column` places the tile in the stats grid. `margin` lets the caller leave gaps only
        // between neighbouring tiles.
        return new Border
        {
            [Grid.ColumnProperty] = column,
            Classes = { "card" },
            Padding = new Thickness(16, 12),
            Margin = margin,
            Child = new StackPanel
            {
                Children =
                {
                    new StackPanel
                    {
                        // Puts the dot and the label side by side, above the large value.
                        Orientation = Orientation.Horizontal,
                        Spacing = 7,
                        Children = { dot, new TextBlock { Text = label, Classes = { "muted" } } },
                    },
                    value,
                },
            },
        };
    }

    /// <summary>
    /// Makes a heading for the list's column grid. Column 0's heading is added without this helper
    /// because the grid's default column is already 0.
    /// </summary>
    static TextBlock HeaderCell(int column, string text) => new() { [Grid.ColumnProperty] = column, Text = text };

    /// <summary>
    /// Creates every section and docks them in order into one DockPanel. Docking order matters:
    /// elements docked earlier sit farther toward the edge.
    /// </summary>
    void BuildLayout()
    {
        // The left margin keeps the icon off the text box border. The icon is placed inside the
        // search box as inner left content.
        var searchIcon = new Icon { Kind = "search", Width = 16, Height = 16, Margin = new Thickness(12, 0, 0, 0) };
        searchIcon.SetValue(Icon.ForegroundProperty, Res("Muted"));

        // With `*,Auto`, the title block takes all width the controls on the right do not need.
        var header = new Grid
        {
            [DockPanel.DockProperty] = Dock.Top,
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 14),
            Children =
            {
                new StackPanel
                {
                    // A vertical stack holding a small breadcrumb line, the main title and a muted
                    // explanatory line.
                    Children =
                    {
                        new TextBlock { Text = "المخزون ‹ الأصناف", Classes = { "small" } },
                        new TextBlock { Classes = { "h1" }, Text = "الأصناف والمخزون" },
                        new TextBlock { Classes = { "muted" }, Text = "كل قطعة مسجلة برقمها التسلسلي. البيع يُخرجها من مخزن المحل آلياً عند اعتماد الفاتورة." },
                    },
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Orientation = Orientation.Horizontal,
                    Spacing = 8,
                    VerticalAlignment = VerticalAlignment.Bottom,
                    Children =
                    {
                        new ComboBox
                        {
                            // The placeholder shows while Warehouse is null, which is how
                            // the "all warehouses" state reads on screen.
                            [!ComboBox.ItemsSourceProperty] = new Binding("Warehouses"),
                            [!ComboBox.SelectedItemProperty] = new Binding("Warehouse"),
                            PlaceholderText = "كل المخازن",
                            Width = 200,
                            ItemTemplate = TextItemTemplate,
                        },
                        new TextBox
                        {
                            Width = 260,
                            [!TextBox.TextProperty] = new Binding("Query"),
                            Watermark = "اسم الصنف، الرمز، العلامة",
                            InnerLeftContent = searchIcon,
                        },
                    },
                },
            },
        };

        // The banner's text and its visibility are both driven by `Error`.
        var errorText = new TextBlock { [!TextBlock.TextProperty] = new Binding("Error"), TextWrapping = TextWrapping.Wrap };
        errorText.SetValue(TextBlock.ForegroundProperty, Res("Late"));
        // `IsNotNull` hides the banner only while `Error` is null. An empty string still counts as
        // non-null and shows an empty banner.
        var error = new Border
        {
            [DockPanel.DockProperty] = Dock.Top,
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9),
            Margin = new Thickness(0, 0, 0, 12),
            [!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
            Child = errorText,
        };
        error.SetValue(Border.BackgroundProperty, Res("LateBg"));

        // Four equal star columns at a fixed height of 92. The hero keeps a right margin of 6, the
        // middle cards 6 on both sides and the last card a left margin of 6. That gives a 12-unit
        // gap between each pair of neighbours while the outer edges stay flush.
        var stats = new Grid
        {
            [DockPanel.DockProperty] = Dock.Top,
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            Margin = new Thickness(0, 0, 0, 12),
            Height = 92,
            Children =
            {
                new Border
                {
                    // The hero tile sets no column, so it lands in column 0. Its numbers are
                    // forced left-to-right and left-aligned so digits read correctly inside the
                    // right-to-left layout. The TotalValue run binds OneWay so it never tries
                    // to write back to the source.
                    Classes = { "hero" },
                    Padding = new Thickness(18, 12),
                    Margin = new Thickness(0, 0, 6, 0),
                    Child = new StackPanel
                    {
                        Children =
                        {
                            new TextBlock { Text = "قطع في المخازن", Foreground = new ImmutableSolidColorBrush(0xFFA7B5D0), FontSize = 12 },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("TotalUnits"),
                                Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                FontSize = 26,
                                FontWeight = FontWeight.Bold,
                                FlowDirection = FlowDirection.LeftToRight,
                                HorizontalAlignment = HorizontalAlignment.Left,
                            },
                            new TextBlock
                            {
                                Foreground = new ImmutableSolidColorBrush(0xFFF3D27A),
                                FontSize = 12,
                                Inlines =
                                {
                                    new Run("بقيمة "),
                                    new Run { [!Run.TextProperty] = new Binding("TotalValue") { Mode = BindingMode.OneWay } },
                                    new Run(" مليون DA بسعر الشراء"),
                                },
                            },
                        },
                    },
                },
                StatCard(1, new Thickness(6, 0), "أصناف ناقصة في محل", "Data.LowCount", Res("Part")),
                StatCard(2, new Thickness(6, 0), "في الطريق بين المحلات", "Data.InTransit", Res("Due")),
                StatCard(3, new Thickness(6, 0, 0, 0), "أمانات محفوظة لعملاء", "Data.Held", new ImmutableSolidColorBrush(0xFF7C3AED)),
            },
        };

        // A segmented control: a fixed "all" button followed by one button per entry in
        // `Categories`, laid out by the class's horizontal items panel.
        var categories = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(3),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    new RadioButton
                    {
                        // Starts checked. `GroupName` "cat" makes it exclusive with any other
                        // RadioButton carrying the same group name. Clicking it runs
                        // `SetCategoryCommand` with an empty-string parameter.
                        Classes = { "seg" },
                        GroupName = "cat",
                        Content = "كل الفئات",
                        IsChecked = true,
                        [!RadioButton.CommandProperty] = new Binding("SetCategoryCommand"),
                        CommandParameter = "",
                    },
                    new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Categories"),
                        ItemsPanel = HorizontalItemsPanel!,
                        ItemTemplate = CategoryButtonTemplate,
                    },
                },
            },
        };
        // Background and border brushes come from resources, so they are applied after
        // construction through `SetValue`.
        categories.SetValue(Border.BackgroundProperty, Res("Surface2"));
        categories.SetValue(Border.BorderBrushProperty, Res("Line"));

        // The category strip and the low-only toggle sit on one horizontal row under the stats.
        var filters = new StackPanel
        {
            [DockPanel.DockProperty] = Dock.Top,
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Margin = new Thickness(0, 0, 0, 12),
            Children =
            {
                categories,
                new CheckBox
                {
                    Content = "الناقص فقط",
                    [!CheckBox.IsCheckedProperty] = new Binding("LowOnly"),
                    VerticalAlignment = VerticalAlignment.Center,
                },
            },
        };

        // The pager's own object supplies both its visibility and the DataContext of the
        // `PagerView` inside it. This means `PagerView` binds relative to `Pager`, not to the
        // screen's view model.
        var pager = new Border
        {
            [DockPanel.DockProperty] = Dock.Bottom,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(16, 10),
            [!Visual.IsVisibleProperty] = new Binding("Pager.IsVisible"),
            Child = new PagerView { [!DataContextProperty] = new Binding("Pager") },
        };
        // Only a top border is drawn (thickness 0,1,0,0), separating the pager from the rows
        // above.
        pager.SetValue(Border.BorderBrushProperty, Res("Line"));

        // Inside this DockPanel, the header grid docks top and the pager docks bottom first. The
        // progress bar, docked bottom after it, sits directly above the pager. The ScrollViewer,
        // added last, fills what remains.
        var list = new Border
        {
            Classes = { "card" },
            Child = new DockPanel
            {
                Children =
                {
                    new Grid
                    {
                        // Nine proportional columns, one per heading. For the row cells to line up
                        // under these headings, each row needs the same nine proportions.
                        [DockPanel.DockProperty] = Dock.Top,
                        Classes = { "th" },
                        ColumnDefinitions = new ColumnDefinitions("2.4*,0.9*,0.9*,0.7*,0.7*,0.7*,0.7*,*,1.8*"),
                        Children =
                        {
                            new TextBlock { Text = "الصنف" },
                            HeaderCell(1, "نقداً"),
                            HeaderCell(2, "12 شهراً"),
                            HeaderCell(3, "متوفر"),
                            HeaderCell(4, "في الطريق"),
                            HeaderCell(5, "أمانة"),
                            HeaderCell(6, "بيع الشهر"),
                            HeaderCell(7, "الحالة"),
                            HeaderCell(8, "الأكثر في"),
                        },
                    },
                    pager,
                    new ProgressBar
                    {
                        [DockPanel.DockProperty] = Dock.Bottom,
                        IsIndeterminate = true,
                        [!Visual.IsVisibleProperty] = new Binding("IsBusy"),
                        Height = 3,
                    },
                    new ScrollViewer
                    {
                        Content = new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Items"),
                            ItemsPanel = VirtualizingItemsPanel!,
                            ItemTemplate = new FuncDataTemplate<StockItemDto>((_, _) => BuildStockRow()),
                        },
                    },
                },
            },
        };

        // Lives in the outer grid's `Auto` column at a fixed width of 360. While `HasSelected` is
        // false the panel is hidden, the `Auto` column collapses, and the list takes the full
        // width.
        var detail = new Border
        {
            [Grid.ColumnProperty] = 1,
            Width = 360,
            Margin = new Thickness(12, 0, 0, 0),
            Classes = { "card" },
            [!Visual.IsVisibleProperty] = new Binding("HasSelected"),
            Child = new DockPanel
            {
                Children =
                {
                    new Grid
                    {
                        // The title block stretches in the star column, and the close button keeps
                        // its natural size on the other side.
                        [DockPanel.DockProperty] = Dock.Top,
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Margin = new Thickness(16, 14, 12, 10),
                        Children =
                        {
                            new StackPanel
                            {
                                // Item name above a line that counts its serial-numbered units.
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // These bindings go through `Selected` and `Units` on the
                                        // screen's view model, not through a separate DataContext
                                        // for the panel. The `Units.Count` run binds OneWay
                                        // because `Count` cannot be written back.
                                        [!TextBlock.TextProperty] = new Binding("Selected.Name"),
                                        Classes = { "h3" },
                                        TextWrapping = TextWrapping.Wrap,
                                    },
                                    new TextBlock
                                    {
                                        Classes = { "small" },
                                        Inlines =
                                        {
                                            new Run { [!Run.TextProperty] = new Binding("Units.Count") { Mode = BindingMode.OneWay } },
                                            new Run(" قطعة بأرقامها التسلسلية"),
                                        },
                                    },
                                },
                            },
                            new Button
                            {
                                [Grid.ColumnProperty] = 1,
                                Classes = { "square" },
                                VerticalAlignment = VerticalAlignment.Top,
                                [!Button.CommandProperty] = new Binding("CloseItemCommand"),
                                Content = new Icon { Kind = "x", Width = 14, Height = 14 },
                            },
                        },
                    },
                    new ScrollViewer
                    {
                        Content = new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Units"),
                            ItemTemplate = UnitRowTemplate,
                        },
                    },
                },
            },
        };

        // The outer margin frames the page. The final grid, added last, fills the space left below
        // the four top-docked sections.
        Content = new DockPanel
        {
            Margin = new Thickness(24, 20, 24, 20),
            Children =
            {
                header,
                error,
                stats,
                filters,
                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Children = { list, detail },
                },
            },
        };
    }
}
