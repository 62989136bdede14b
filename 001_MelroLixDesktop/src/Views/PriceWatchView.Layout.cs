/*
 * Builds the whole price-watch screen in code instead of loading markup, as a tree of Avalonia
 * panels whose text, visibility and commands are bindings resolved against the inherited
 * DataContext. BuildLayout stacks a header, an error banner, an alert banner and a row of stat
 * cards at the top of a DockPanel, then lets the body fill the rest. The body holds an employee
 * table beside a fixed-width side panel with a heatmap and alert rules. Small static helpers
 * (Caption, BoundCaption, Card, SetResource, Solid) build the repeated pieces, and theme colours
 * are looked up by resource key.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class PriceWatchView : UserControl
{
    /// <summary>
    /// One immutable brush shared by the icons and button text; immutable brushes can be reused
    /// across many controls without being copied.
    /// </summary>
    private static readonly ImmutableSolidColorBrush White = new ImmutableSolidColorBrush(0xFFFFFFFF);

    public PriceWatchView()
    {
        // Content is assigned once here, so the tree exists before any DataContext arrives; the
        // bindings only resolve when one is set.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        Content = BuildLayout();
    }

    private Control BuildLayout()
    {
        // The order of the Add calls matters. The DockPanel stacks the Top-docked children in the
        // order they are added. The undocked body is added last, so LastChildFill gives it the
        // remaining space.
        var root = new DockPanel { Margin = new Thickness(24, 18) };
        root.Children.Add(BuildHeader());
        root.Children.Add(BuildErrorBanner());
        root.Children.Add(BuildAlertBanner());
        root.Children.Add(BuildStats());
        root.Children.Add(BuildBody());
        return root;
    }

    private Control BuildHeader()
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 12)
        };
        // The period selector sits in the Auto column and is sized to its buttons. The titles take
        // the rest.
        DockPanel.SetDock(header, Dock.Top);

        var titles = new StackPanel();
        titles.Children.Add(Caption("الموظفون ‹ مراقبة الأسعار", "small"));
        titles.Children.Add(Caption("مراقبة الاطلاع على الأسعار", "h1"));
        titles.Children.Add(Caption("من اطّلع على الأسعار، كم مرة مقابل ما باع، ومتى، ومن أين · للإدارة العليا فقط", "muted"));
        header.Children.Add(titles);

        var periods = new StackPanel { Orientation = Orientation.Horizontal };
        // Only "week" starts checked. Setting IsChecked changes only the visual selection and does
        // not run SetPeriodCommand, which fires on click.
        periods.Children.Add(PeriodButton("اليوم", "today", false));
        periods.Children.Add(PeriodButton("هذا الأسبوع", "week", true));
        periods.Children.Add(PeriodButton("هذا الشهر", "month", false));

        var selector = new Border
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(3),
            Child = periods
        };
        Grid.SetColumn(selector, 1);
        SetResource(selector, Border.BackgroundProperty, "Surface2");
        SetResource(selector, Border.BorderBrushProperty, "Line");
        header.Children.Add(selector);

        return header;
    }

    private static RadioButton PeriodButton(string text, string period, bool isChecked)
    {
        var button = new RadioButton
        {
            GroupName = "pw",
            Content = text,
            IsChecked = isChecked,
            CommandParameter = period
        };
        button.Classes.Add("seg");
        // The binding has no explicit source, so it resolves SetPeriodCommand on the DataContext.
        // The period string in CommandParameter is passed to the command when the button is
        // clicked.
        button[!Button.CommandProperty] = new Binding("SetPeriodCommand");
        return button;
    }

    private Control BuildErrorBanner()
    {
        var message = new TextBlock { TextWrapping = TextWrapping.Wrap };
        message[!TextBlock.TextProperty] = new Binding("Error");
        // SetResource attaches a dynamic resource, so the foreground follows any later change to
        // the "Late" resource instead of being copied once.
        SetResource(message, TextBlock.ForegroundProperty, "Late");

        var banner = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9),
            Margin = new Thickness(0, 0, 0, 10),
            Child = message
        };
        DockPanel.SetDock(banner, Dock.Top);
        SetResource(banner, Border.BackgroundProperty, "LateBg");
        // Visibility tests only for null. With Error = null the banner is hidden; with Error = ""
        // it is shown with empty text.
        banner[!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull };
        return banner;
    }

    private Control BuildAlertBanner()
    {
        var badge = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(12),
            Child = new Icon { Kind = "triangle-alert", Width = 22, Height = 22, Foreground = White }
        };
        SetResource(badge, Border.BackgroundProperty, "Late");

        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14.5,
            Foreground = Solid(0xFF9E2A1F),
            TextWrapping = TextWrapping.Wrap
        };
        title[!TextBlock.TextProperty] = new Binding("Alert.Title");

        var detailRun = new Run();
        // Explicit OneWay keeps each run as a read-only view of the source value. The literal
        // two-space run between the two bound runs separates detail and time within the same
        // TextBlock.
        detailRun[!Run.TextProperty] = new Binding("Alert.Detail") { Mode = BindingMode.OneWay };
        var timeRun = new Run();
        timeRun[!Run.TextProperty] = new Binding("AlertMore") { Mode = BindingMode.OneWay };

        var detail = new TextBlock { Foreground = Solid(0xFFB5483C), FontSize = 12.5 };
        detail.Inlines.Add(detailRun);
        detail.Inlines.Add(new Run { Text = "  " });
        detail.Inlines.Add(timeRun);

        var texts = new StackPanel
        {
            Margin = new Thickness(12, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        Grid.SetColumn(texts, 1);
        texts.Children.Add(title);
        texts.Children.Add(detail);

        var buttonContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7 };
        buttonContent.Children.Add(new Icon { Kind = "eye", Width = 15, Height = 15, Foreground = White });
        buttonContent.Children.Add(new TextBlock { Text = "فتح المتابعة", Foreground = White });

        var open = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            Content = buttonContent
        };
        Grid.SetColumn(open, 2);
        SetResource(open, Button.BackgroundProperty, "Late");
        SetResource(open, Button.BorderBrushProperty, "Late");
        open[!Button.CommandProperty] = new Binding("OpenAlertCommand");

        // Three columns hold the fixed 44-unit badge, the stretching texts and the Auto-sized
        // button. The column indexes set on texts (1) and open (2) must match this definition.
        var layout = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        layout.Children.Add(badge);
        layout.Children.Add(texts);
        layout.Children.Add(open);

        var banner = new Border
        {
            Background = Solid(0xFFFDF1EF),
            BorderBrush = Solid(0xFFF5CFC9),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(14),
            Padding = new Thickness(16, 12),
            Margin = new Thickness(0, 0, 0, 12),
            Child = layout
        };
        DockPanel.SetDock(banner, Dock.Top);
        banner[!Visual.IsVisibleProperty] = new Binding("HasAlert");
        return banner;
    }

    private Control BuildStats()
    {
        // Four equal star columns inside a fixed 92-unit height. The outer cards carry a 6-unit
        // inner margin on one side only, and the middle cards on both sides, so each gap between
        // neighbouring cards totals 12.
        var stats = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*"),
            Margin = new Thickness(0, 0, 0, 12),
            Height = 92
        };
        DockPanel.SetDock(stats, Dock.Top);

        stats.Children.Add(StatCard(0, new Thickness(0, 0, 6, 0), "eye", "إجمالي الاطلاعات",
            "Total", null, BoundCaption("TotalChange", "small")));
        stats.Children.Add(StatCard(1, new Thickness(6, 0), "user", "متوسط الموظف",
            "Average", null, BoundCaption("AverageNote", "small")));
        stats.Children.Add(StatCard(2, new Thickness(6, 0), "map-pin", "محاولات من خارج المحل",
            "Outside", "Late", BoundCaption("OutsideNote", "small")));
        stats.Children.Add(StatCard(3, new Thickness(6, 0, 0, 0), "clock", "اطلاع خارج وقت العمل",
            "OffHours", "Part", Caption("قبل الوردية أو بعدها داخل المحل", "small")));

        return stats;
    }

    /// <summary>
    /// Builds one stat card. The value binds to valuePath and is styled "big". It is then forced to
    /// size 24 and left alignment, which override any value set by the class style. A null
    /// valueBrush leaves the value's foreground to its style. The caller-supplied note is placed
    /// last.
    /// </summary>
    private static Control StatCard(int column, Thickness margin, string icon, string label,
        string valuePath, string valueBrush, TextBlock note)
    {
        var captionIcon = new Icon { Kind = icon, Width = 14, Height = 14 };
        SetResource(captionIcon, Icon.ForegroundProperty, "Muted");

        var caption = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
        caption.Children.Add(captionIcon);
        caption.Children.Add(Caption(label, "muted"));

        var value = BoundCaption(valuePath, "big");
        value.FontSize = 24;
        value.HorizontalAlignment = HorizontalAlignment.Left;
        if (valueBrush != null)
            SetResource(value, TextBlock.ForegroundProperty, valueBrush);

        var content = new StackPanel();
        content.Children.Add(caption);
        content.Children.Add(value);
        content.Children.Add(note);

        var card = new Border
        {
            Padding = new Thickness(16, 11),
            Margin = margin,
            Child = content
        };
        card.Classes.Add("card");
        Grid.SetColumn(card, column);
        return card;
    }

    private Control BuildBody()
    {
        // The table takes column 0 by default and stretches. The side panel is pinned to a fixed
        // 330-wide column.
        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("*,330") };
        body.Children.Add(BuildEmployeeTable());
        body.Children.Add(BuildSidePanel());
        return body;
    }

    private Control BuildEmployeeTable()
    {
        var heading = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(18, 12, 18, 8)
        };
        DockPanel.SetDock(heading, Dock.Top);
        heading.Children.Add(Caption("حسب الموظف", "h3"));
        var hint = Caption("الاطلاع لكل بيع يقارن الموظف بزملائه في نفس المحل", "small");
        Grid.SetColumn(hint, 1);
        heading.Children.Add(hint);

        // These star weights set the header column widths. The rows come from WatchRowBuilder, so
        // they line up with the headers only if that builder lays out matching columns.
        var columns = new Grid { ColumnDefinitions = new ColumnDefinitions("1.7*,1.5*,0.7*,0.9*,0.8*,0.8*,1.4*") };
        columns.Classes.Add("th");
        DockPanel.SetDock(columns, Dock.Top);
        string[] titles =
        {
            "الموظف", "عدد الاطلاعات", "المبيعات", "اطلاع لكل بيع", "خارج المحل", "خارج الوقت", "الحالة"
        };
        // Titles go into columns by their array index, so the array order must match the column
        // definitions and the row layout.
        for (var i = 0; i < titles.Length; i++)
        {
            var title = new TextBlock { Text = titles[i] };
            Grid.SetColumn(title, i);
            columns.Children.Add(title);
        }

        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<WatchRowItem>((_, _) => (Control)WatchRowBuilder.BuildWatchRow(null!))
        };
        rows[!ItemsControl.ItemsSourceProperty] = new Binding("Rows");

        var table = new DockPanel();
        table.Children.Add(heading);
        table.Children.Add(columns);
        // The ScrollViewer is the last, undocked child, so it fills the card below the two docked
        // headers and scrolls only the rows.
        table.Children.Add(new ScrollViewer { Content = rows });

        var card = new Border
        {
            Margin = new Thickness(0, 0, 14, 0),
            Child = table
        };
        card.Classes.Add("card");
        return card;
    }

    private Control BuildSidePanel()
    {
        var side = new StackPanel { Spacing = 12 };
        Grid.SetColumn(side, 1);
        side.Children.Add(BuildHeatmapCard());
        side.Children.Add(BuildRulesCard());
        return side;
    }

    private Control BuildHeatmapCard()
    {
        // Left-to-right flow fixes the hour order even when the surrounding layout runs
        // right-to-left.
        var hours = new ItemsControl
        {
            FlowDirection = FlowDirection.LeftToRight,
            ItemsPanel = CreateSingleRowPanel(),
            ItemTemplate = CreateCaptionTemplate()
        };
        Grid.SetColumn(hours, 1);
        hours[!ItemsControl.ItemsSourceProperty] = new Binding("HourLabels");

        // Column 0 (50 wide) is left empty, so the hour labels start 50 units in rather than at
        // the card's edge.
        var hourHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("50,*") };
        hourHeader.Children.Add(hours);

        var heat = new ItemsControl
        {
            ItemTemplate = CreateRowTemplate()
        };
        heat[!ItemsControl.ItemsSourceProperty] = new Binding("Heat");

        var legend = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            HorizontalAlignment = HorizontalAlignment.Left
        };
        legend.Children.Add(Caption("أقل", "small"));
        // Four swatches between the two end captions make a low-to-unusual colour scale. The
        // colours are fixed literals, not theme resources.
        legend.Children.Add(Swatch(0xFFDCE5F3));
        legend.Children.Add(Swatch(0xFFAFC3E4));
        legend.Children.Add(Swatch(0xFF2A5FA8));
        legend.Children.Add(Swatch(0xFFCF3A2C));
        legend.Children.Add(Caption("غير معتاد", "small"));

        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(CardTitle("clock", "توزيع الاطلاعات على الساعات"));
        content.Children.Add(hourHeader);
        content.Children.Add(heat);
        content.Children.Add(legend);
        return Card(content);
    }

    private Control BuildRulesCard()
    {
        var lowSales = new TextBlock { FontWeight = FontWeight.Bold };
        // Of the three rules, only this one has a bound value (Ratio). The other two values are
        // fixed text.
        lowSales[!TextBlock.TextProperty] = new Binding("Ratio");

        var note = new TextBlock
        {
            Text = "التنبيهات تصل إلى الإدارة العليا فقط، لا إلى مدير المحل.",
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap
        };
        SetResource(note, TextBlock.ForegroundProperty, "Primary");

        var noteBox = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(10, 7),
            Margin = new Thickness(0, 4, 0, 0),
            Child = note
        };
        SetResource(noteBox, Border.BackgroundProperty, "Blue50");

        var content = new StackPanel { Spacing = 8 };
        content.Children.Add(CardTitle("sliders-horizontal", "قواعد التنبيه"));
        content.Children.Add(RuleRow("اطلاع كثير مع بيع قليل", lowSales));
        content.Children.Add(Divider());
        content.Children.Add(RuleRow("محاولة من خارج المحل",
            new TextBlock { Text = "كل مرة", FontWeight = FontWeight.Bold }));
        content.Children.Add(Divider());
        content.Children.Add(RuleRow("خارج وقت الوردية",
            new TextBlock { Text = "يُعرض في الجدول", FontWeight = FontWeight.Bold }));
        content.Children.Add(noteBox);
        return Card(content);
    }

    /// <summary>
    /// Puts the label in column 0 and the caller's value in column 1. The value is added as a child
    /// here, so it must not already belong to another panel.
    /// </summary>
    private static Grid RuleRow(string text, TextBlock value)
    {
        var label = new TextBlock { Text = text };
        SetResource(label, TextBlock.ForegroundProperty, "Ink2");
        Grid.SetColumn(value, 1);

        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        row.Children.Add(label);
        row.Children.Add(value);
        return row;
    }

    private static StackPanel CardTitle(string icon, string text)
    {
        var title = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7 };
        title.Children.Add(new Icon { Kind = icon, Width = 16, Height = 16 });
        title.Children.Add(new TextBlock { Text = text, FontWeight = FontWeight.Bold });
        return title;
    }

    /// <summary>
    /// Only padding and the "card" style class are set here. Background, border and corners come
    /// from that class's style.
    /// </summary>
    private static Border Card(Control content)
    {
        var card = new Border
        {
            Padding = new Thickness(16, 12),
            Child = content
        };
        card.Classes.Add("card");
        return card;
    }

    private static Border Divider()
    {
        // Has no size or colour of its own. Its whole appearance depends on a style targeting the
        // "divider" class.
        var divider = new Border();
        divider.Classes.Add("divider");
        return divider;
    }

    private static Border Swatch(uint color)
    {
        return new Border
        {
            Width = 12,
            Height = 12,
            CornerRadius = new CornerRadius(3),
            Background = Solid(color)
        };
    }

    /// <summary>
    /// cssClass is an Avalonia style class name (such as "h1", "muted" or "small"). The class style
    /// controls the text's font and colour.
    /// </summary>
    private static TextBlock Caption(string text, string cssClass)
    {
        var block = new TextBlock { Text = text };
        block.Classes.Add(cssClass);
        return block;
    }

    private static TextBlock BoundCaption(string path, string cssClass)
    {
        var block = new TextBlock();
        // The path is resolved against the inherited DataContext, so the same helper serves both
        // the stat values and the notes.
        block[!TextBlock.TextProperty] = new Binding(path);
        block.Classes.Add(cssClass);
        return block;
    }

    private static IBrush Solid(uint color)
    {
        // The uint is an ARGB value with alpha in the top byte, so every literal passed in this
        // view is fully opaque.
        return new ImmutableSolidColorBrush(color);
    }

    private static void SetResource(AvaloniaObject target, AvaloniaProperty property, string key)
    {
        // Assigning through the binding indexer attaches a DynamicResourceExtension. The key is
        // looked up through the control's resources and its ancestors, and the property updates
        // when that resource changes.
        target[!property] = new DynamicResourceExtension(key);
    }
}
