/*
 * Builds the late-customer table rows in code instead of markup. BuildLateRow wraps a flat button
 * around the grid from BuildDetailedRow, and the button hands the clicked item to the view model's
 * PickCommand. Each cell binds by relative path to the row's own item. The static ViewModel helper
 * instead climbs to the enclosing UserControl for view-model members. Brush looks up theme
 * resources from this control, so its results depend on resources reachable from here.
 */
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
    /// The binding walks up to the nearest UserControl and reads from its DataContext, so a control
    /// whose own DataContext is the row item can still reach view-model members.
    /// </summary>
    private static Binding ViewModel(string path) => new($"DataContext.{path}")
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// Gives null when the key is missing or the resource is not a brush, so the target property is
    /// left with no brush.
    /// </summary>
    private IBrush? Brush(string key) => this.FindResource(key) as IBrush;

    private static TextBlock Text(string path, IValueConverter? converter = null)
    {
        var text = new TextBlock();
        // The path resolves against the TextBlock's inherited DataContext, which is the row item;
        // the converter is optional.
        text.Bind(TextBlock.TextProperty, new Binding(path) { Converter = converter });
        return text;
    }

    /// <summary>صفّ متأخر واحد: زرّ يحمل تفاصيل العميل.</summary>
    private Control BuildLateRow()
    {
        // Zero padding, a transparent background and only a one-pixel bottom border make the
        // button look like a table row with a divider, and the stretch settings let the grid fill
        // its width.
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
        row.Bind(Button.CommandProperty, ViewModel("PickCommand"));
        // An empty binding passes the row item itself, so PickCommand receives the late customer
        // that was clicked.
        row.Bind(Button.CommandParameterProperty, new Binding());

        row.Content = BuildDetailedRow();
        return row;
    }

    private Grid BuildDetailedRow()
    {
        // The seven columns match the seven cells below, indexed 0 to 6. The fixed columns take
        // 450 px, and the star columns share the rest at 1.4:2:0.8; at 870 px wide that gives 140,
        // 200 and 80.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("1.4*,2*,112,130,96,0.8*,112"),
            MinHeight = 54
        };
        grid.Classes.Add("tr");

        // العميل
        var customer = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 12, 0) };
        var name = Text("FullName");
        name.FontWeight = FontWeight.SemiBold;
        name.Margin = new Thickness(0);
        name.TextTrimming = TextTrimming.CharacterEllipsis;
        customer.Children.Add(name);
        var accountNo = Text("AccountNo");
        accountNo.Classes.Add("small");
        accountNo.Margin = new Thickness(0);
        customer.Children.Add(accountNo);
        // No Grid.SetColumn call, so the customer stack sits in column 0.
        grid.Children.Add(customer);

        // السبب
        var reason = new StackPanel { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 6, 12, 6) };
        Grid.SetColumn(reason, 1);
        var title = Text("Reason.Title");
        title.FontWeight = FontWeight.SemiBold;
        title.FontSize = 12.5;
        // The colour binds to the whole Reason object rather than its Title, so the converter sees
        // the full reason.
        title.Bind(TextBlock.ForegroundProperty, new Binding("Reason") { Converter = Ded.ReasonFg });
        title.Margin = new Thickness(0);
        title.TextTrimming = TextTrimming.CharacterEllipsis;
        reason.Children.Add(title);
        var detail = Text("Reason.Detail");
        detail.Classes.Add("small");
        detail.FontSize = 11;
        detail.Margin = new Thickness(0);
        detail.TextTrimming = TextTrimming.CharacterEllipsis;
        // The detail line is trimmed, so the tooltip shows the full description.
        detail.Bind(ToolTip.TipProperty, new Binding("Reason.Description"));
        reason.Children.Add(detail);
        grid.Children.Add(reason);

        // آخر ستة أشهر
        var months = new ItemsControl
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 0, 0),
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)CreateMarkerRow()),
            ItemTemplate = new FuncDataTemplate<string>((_, _) => CreateRecentMarker())
        };
        Grid.SetColumn(months, 2);
        // The item template ignores its item argument, so any per-month look must come from inside
        // the marker that CreateRecentMarker builds.
        months.Bind(ItemsControl.ItemsSourceProperty, new Binding("RecentMonths"));
        ToolTip.SetTip(months, "آخر 6 أشهر: الأقدم يميناً والأحدث يساراً");
        grid.Children.Add(months);

        // المبلغ
        var amount = new TextBlock();
        Grid.SetColumn(amount, 3);
        // The leading U+200E left-to-right mark keeps the number before "DA" in right-to-left
        // layout; 12345.5 shows as 12,345.50 DA with the current culture's separators.
        amount.Bind(TextBlock.TextProperty, new Binding("Overdue") { StringFormat = "\u200E{0:#,0.00} DA" });
        amount.Classes.Add("num");
        amount.FontWeight = FontWeight.Bold;
        amount.Foreground = Brush("Late");
        amount.HorizontalAlignment = HorizontalAlignment.Right;
        grid.Children.Add(amount);

        // آخر دفع
        var lastPayment = Text("LastPaymentDate", Ded.DateOrNever);
        Grid.SetColumn(lastPayment, 4);
        // Text and colour both come from LastPaymentDate, each through its own converter.
        lastPayment.Bind(TextBlock.ForegroundProperty, new Binding("LastPaymentDate") { Converter = Ded.DateFg });
        grid.Children.Add(lastPayment);

        // الهاتف
        var phone = Text("Phone");
        Grid.SetColumn(phone, 5);
        phone.Foreground = Brush("Ink2");
        phone.TextTrimming = TextTrimming.CharacterEllipsis;
        grid.Children.Add(phone);

        // الملف
        var file = new Panel { Margin = new Thickness(12, 0, 12, 0) };
        Grid.SetColumn(file, 6);
        // Only one of this badge and the one below is visible, depending on whether the customer
        // has an open case (Stage is null without one).
        var fileBadge = new StatusBadge { Status = "blue", ShowDot = false };
        fileBadge.Bind(StatusBadge.TextProperty, new Binding("Stage"));
        fileBadge.Bind(Visual.IsVisibleProperty, new Binding("Stage") { Converter = ObjectConverters.IsNotNull });
        file.Children.Add(fileBadge);
        var noFile = new StatusBadge { Status = "grey", Text = "دون ملف" };
        noFile.Bind(Visual.IsVisibleProperty, new Binding("Stage") { Converter = ObjectConverters.IsNull });
        file.Children.Add(noFile);
        grid.Children.Add(file);

        return grid;
    }
}
