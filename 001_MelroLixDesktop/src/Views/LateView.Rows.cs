using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class LateView
{
    /// <summary>
    /// The row's DataContext is one item, so screen-level members come from the nearest UserControl
    /// ancestor's DataContext instead.
    /// </summary>
    private static Binding ViewModel(string path) => new($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// Returns null when the key is missing or the resource is not a brush, which leaves that brush
    /// unset.
    /// </summary>
    private IBrush? Brush(string key) => this.FindResource(key) as IBrush;

    private static TextBlock Text(string path, IValueConverter? converter = null)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(path) { Converter = converter });
        return text;
    }

    /// <summary>صفّ متأخر واحد: زرّ يحمل العرض المفصَّل والعرض المختصر.</summary>
    private Control BuildLateRow()
    {
        // A flat button makes the whole row clickable, and its one-pixel bottom border is the
        // separator between rows.
        var row = new Button
        {
            Padding = new Thickness(0),
            Background = Brushes.Transparent,
            BorderThickness = new Thickness(0, 0, 0, 1),
            BorderBrush = Brush("Line2"),
            CornerRadius = new CornerRadius(0),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            FontWeight = FontWeight.Normal
        };
        row.Bind(Button.CommandProperty, ViewModel("OpenCommand"));
        // An empty binding passes the row item itself, so OpenCommand receives the student row
        // that was clicked.
        row.Bind(Button.CommandParameterProperty, new Binding());

        // A Panel stacks both layouts in the same space. Exactly one of IsDetailed and IsCompact
        // should be true: both true overlap them, and both false leave an empty row.
        var panel = new Panel();
        panel.Children.Add(BuildDetailedRow());
        panel.Children.Add(BuildCompactRow());
        row.Content = panel;
        return row;
    }

    private Grid BuildDetailedRow()
    {
        // There are seven columns, one per child below, in the order the children set them.
        // Months, amount, date and file have fixed widths and the rest share the remaining width.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.4*,2*,112,130,96,0.8*,112"),
            MinHeight = 54
        };
        grid.Classes.Add("tr");
        grid.Bind(Visual.IsVisibleProperty, ViewModel("IsDetailed"));

        // الطالب
        var student = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0) };
        var name = Text("StudentName");
        name.FontWeight = FontWeight.SemiBold;
        name.Margin = new Thickness(0);
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        student.Children.Add(name);
        var className = Text("ClassName");
        className.Classes.Add("small");
        className.Margin = new Thickness(0);
        student.Children.Add(className);
        grid.Children.Add(student);

        // السبب
        var reason = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 6, 12, 6) };
        Grid.SetColumn(reason, 1);
        var title = Text("Reason.Title");
        title.FontWeight = FontWeight.SemiBold;
        title.FontSize = 12.5;
        // The converter receives the whole Reason object, not just its title.
        title.Bind(TextBlock.ForegroundProperty, new Binding("Reason") { Converter = Ded.ReasonFg });
        title.Margin = new Thickness(0);
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        reason.Children.Add(title);
        var detail = Text("Reason.Detail");
        detail.Classes.Add("small");
        detail.FontSize = 11;
        detail.Margin = new Thickness(0);
        detail.TextTrimming = TextTrimming.CharacterEllipsis;
        // The detail line is trimmed, so the tooltip carries the full description.
        detail.Bind(ToolTip.TipProperty, new Binding("Reason.Description"));
        reason.Children.Add(detail);
        grid.Children.Add(reason);

        // آخر ستة أشهر
        var months = new ItemsControl
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0),
            ItemsPanel = new FuncTemplate<Panel?>(CreateMonthsPanel),
            ItemTemplate = new FuncDataTemplate<string>((month, _) => CreateMonthCell(month))
        };
        Grid.SetColumn(months, 2);
        months.Bind(ItemsControl.ItemsSourceProperty, new Binding("RecentMonths"));
        ToolTip.SetTip(months, "آخر 6 أشهر: الأقدم يميناً والأحدث يساراً");
        grid.Children.Add(months);

        // المبلغ
        var amount = new TextBlock();
        Grid.SetColumn(amount, 3);
        // The leading left-to-right mark keeps the number before "DA" inside right-to-left text.
        // For example, 12345.5 shows as "12,345.50 DA".
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "\u200E{0:#,0.00} DA" });
        amount.Classes.Add("num");
        amount.FontWeight = FontWeight.Bold;
        amount.Foreground = Brush("Late");
        amount.HorizontalAlignment = HorizontalAlignment.Right;
        grid.Children.Add(amount);

        // آخر دفع
        var lastPayment = Text("LastPaymentDate", Ded.DateOrNever);
        Grid.SetColumn(lastPayment, 4);
        lastPayment.Bind(TextBlock.ForegroundProperty, new Binding("LastPaymentDate") { Converter = Ded.DateFg });
        grid.Children.Add(lastPayment);

        // ولي الأمر
        var phone = Text("GuardianPhone");
        Grid.SetColumn(phone, 5);
        phone.Foreground = Brush("Ink2");
        phone.TextTrimming = TextTrimming.CharacterEllipsis;
        grid.Children.Add(phone);

        // الملف
        var file = new Panel { Margin = new Thickness(12, 0, 12, 0) };
        Grid.SetColumn(file, 6);
        // Only one of this badge and the one below is visible, depending on whether FileNumber is
        // null.
        var fileBadge = new StatusBadge { Status = "blue", ShowDot = false };
        fileBadge.Bind(StatusBadge.TextProperty, new Binding("FileNumber"));
        fileBadge.Bind(Visual.IsVisibleProperty, new Binding("FileNumber") { Converter = ObjectConverters.IsNotNull });
        file.Children.Add(fileBadge);
        var noFile = new StatusBadge { Status = "grey", Text = "دون ملف" };
        noFile.Bind(Visual.IsVisibleProperty, new Binding("FileNumber") { Converter = ObjectConverters.IsNull });
        file.Children.Add(noFile);
        grid.Children.Add(file);

        return grid;
    }

    private Grid BuildCompactRow()
    {
        // Compact rows use a fixed height, while detailed rows have a minimum and can grow.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,1.1*,0.7*,1*,0.9*,1*,1.2*"),
            Height = 50
        };
        grid.Classes.Add("tr");
        grid.Bind(Visual.IsVisibleProperty, ViewModel("IsCompact"));

        // الطالب
        var student = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0) };
        var name = Text("StudentName");
        name.FontWeight = FontWeight.SemiBold;
        name.Margin = new Thickness(0);
        student.Children.Add(name);
        var info = new TextBlock { Margin = new Thickness(0) };
        info.Classes.Add("small");
        var className = new Run();
        // One-way, because the row only displays these values.
        className.Bind(Run.TextProperty, new Binding("ClassName") { Mode = BindingMode.OneWay });
        info.Inlines!.Add(className);
        info.Inlines.Add(new Run { Text = "  ·  " });
        var code = new Run();
        code.Bind(Run.TextProperty, new Binding("Code") { Mode = BindingMode.OneWay });
        info.Inlines.Add(code);
        student.Children.Add(info);
        grid.Children.Add(student);

        // ولي الأمر
        var guardian = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0) };
        Grid.SetColumn(guardian, 1);
        var guardianName = Text("GuardianName");
        guardianName.Margin = new Thickness(0);
        guardianName.FontSize = 12;
        guardian.Children.Add(guardianName);
        var phone = Text("GuardianPhone");
        phone.Classes.Add("small");
        phone.Margin = new Thickness(0);
        guardian.Children.Add(phone);
        grid.Children.Add(guardian);

        // المتأخر
        var period = Text("Period");
        Grid.SetColumn(period, 2);
        period.Classes.Add("num");
        grid.Children.Add(period);

        // المبلغ
        var amount = new TextBlock();
        Grid.SetColumn(amount, 3);
        // This uses the same format and mark as the detailed layout, so amounts read the same in
        // both layouts.
        amount.Bind(TextBlock.TextProperty, new Binding("Amount") { StringFormat = "\u200E{0:#,0.00} DA" });
        amount.Classes.Add("num");
        amount.FontWeight = FontWeight.Bold;
        amount.Foreground = Brush("Late");
        amount.HorizontalAlignment = HorizontalAlignment.Right;
        grid.Children.Add(amount);

        // السبب
        var monthsLate = Text("MonthsLate", Conv.MonthsText);
        Grid.SetColumn(monthsLate, 4);
        monthsLate.FontWeight = FontWeight.Bold;
        grid.Children.Add(monthsLate);

        // آخر دفع
        var lastPayment = new TextBlock();
        Grid.SetColumn(lastPayment, 5);
        // When LastPayment is null, the text reads "لم يدفع" instead of staying blank.
        lastPayment.Bind(TextBlock.TextProperty, new Binding("LastPayment") { TargetNullValue = "لم يدفع" });
        // Left-to-right keeps the digits and separators in order, and right alignment still pins
        // the text to the column's right-to-left edge.
        lastPayment.FlowDirection = FlowDirection.LeftToRight;
        lastPayment.HorizontalAlignment = HorizontalAlignment.Right;
        lastPayment.Foreground = Brush("Ink2");
        grid.Children.Add(lastPayment);

        // الملف
        var file = new Panel { Margin = new Thickness(12, 0, 12, 0) };
        Grid.SetColumn(file, 6);
        var fileBadge = new StatusBadge { Status = "blue", ShowDot = false };
        fileBadge.Bind(StatusBadge.TextProperty, new Binding("FileNumber"));
        fileBadge.Bind(Visual.IsVisibleProperty, new Binding("FileNumber") { Converter = ObjectConverters.IsNotNull });
        file.Children.Add(fileBadge);
        var noFile = new TextBlock { Text = "دون ملف" };
        noFile.Classes.Add("small");
        noFile.Bind(Visual.IsVisibleProperty, new Binding("FileNumber") { Converter = ObjectConverters.IsNull });
        noFile.Margin = new Thickness(0);
        file.Children.Add(noFile);
        grid.Children.Add(file);

        return grid;
    }
}
