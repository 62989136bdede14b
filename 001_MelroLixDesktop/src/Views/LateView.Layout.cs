/*
 * Builds the whole late-customers screen in code and binds each part by path to the view model in
 * DataContext. A header with the titles and the export and print actions sits at the top. Below
 * it, a two-column grid places the main column (banners, totals, reason cards, age buckets,
 * filters and the paged customer list) beside a fixed-width case panel for the chosen customer.
 * Helpers dock, bind and colour the controls. The order of the Top calls is the top-to-bottom
 * order on screen, and the last undocked child of each DockPanel takes the remaining space.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

/// <summary>The late follow-up screen, built in code from the pieces' cards, chips and rows.</summary>
public partial class LateView
{
    /// <summary>There is no markup: the layout is built in code.</summary>
    private void InitializeComponent() => Content = BuildLayout();

    /// <summary>
    /// Visible only while the bound text is neither null nor empty.
    /// </summary>
    private static readonly IValueConverter Shown = StringConverters.IsNotNullOrEmpty;

    private Control BuildLayout()
    {
        // The header is docked to the top first; body, added last and undocked, fills the rest.
        var root = new DockPanel { Margin = new Thickness(24, 20, 24, 20) };

        // Title, rule and the two list actions.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), Margin = new Thickness(0, 0, 0, 12) };
        // Runs BackCommand and shows only while CanGoBack is true.
        var back = new Button { Classes = { "square" }, Margin = new Thickness(0, 0, 10, 0), VerticalAlignment = VerticalAlignment.Top,
            Content = new Icon { Kind = "arrow-right", Width = 16, Height = 16 } };
        back.Bind(Button.CommandProperty, new Binding("BackCommand"));
        back.Bind(IsVisibleProperty, new Binding("CanGoBack"));
        header.Children.Add(back);
        var titles = new StackPanel();
        Grid.SetColumn(titles, 1);
        titles.Children.Add(new TextBlock { Text = "التحصيل ‹ المتأخرون", Classes = { "small" } });
        titles.Children.Add(new TextBlock { Text = "متابعة المتأخرين", Classes = { "h1" } });
        // Subtitle and ReasonsUntil come from the view model; the two lines above them are fixed
        // text.
        titles.Children.Add(Bound(new TextBlock { Classes = { "muted" }, TextWrapping = TextWrapping.Wrap }, "Subtitle"));
        titles.Children.Add(Bound(new TextBlock { Classes = { "small" } }, "ReasonsUntil"));
        header.Children.Add(titles);
        var actions = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8, VerticalAlignment = VerticalAlignment.Bottom };
        Grid.SetColumn(actions, 2);
        actions.Children.Add(Command(new Button { Content = "تصدير Excel" }, "ExportCommand"));
        actions.Children.Add(Command(new Button { Classes = { "primary" }, Content = new TextBlock { Text = "طباعة قائمة الاتصال", Foreground = Brushes.White } }, "PrintCallsCommand"));
        header.Children.Add(actions);
        Top(root, header);

        // Beside everything below the title, the chosen customer's case takes the full height.
        var main = new DockPanel();

        // The Toast and Error strips appear only while their text is set.
        Top(main, Banner("Toast", "OkBg", "Ok"));
        Top(main, Banner("Error", "LateBg", "Late"));
        // This warning has fixed text and no path, so PostFileLate alone decides whether it shows.
        var postLate = Banner(null, "PartBg", "Part", "ملف البريد للشهر الماضي لم يصل بعد: الأسباب قد لا تكون محدّثة.");
        postLate.Bind(IsVisibleProperty, new Binding("PostFileLate"));
        Top(main, postLate);
        // Its text comes from AwaitingText, and its visibility is also bound to HasAwaiting.
        var awaiting = Banner("AwaitingText", "DueBg", "Due");
        awaiting.Bind(IsVisibleProperty, new Binding("HasAwaiting"));
        Top(main, awaiting);

        // Totals, then the reason cards (when the post files tell them) and the age buckets.
        var totals = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 24, Margin = new Thickness(0, 0, 0, 12) };
        // Count and Overdue are bound values; the overdue figure uses the Late brush.
        totals.Children.Add(Figure("عملاء متأخرون", "Count", null));
        totals.Children.Add(Figure("المبلغ المتأخر", "Overdue", "Late"));
        totals.Children.Add(Bound(new TextBlock { Classes = { "small" }, VerticalAlignment = VerticalAlignment.Bottom }, "Rule"));
        Top(main, totals);

        // Shown only when HasReasons is true, laid out in one row by this view's single-row panel
        // and card template.
        var reasons = new ItemsControl { ItemsPanel = SingleRowItemsPanel, ItemTemplate = ReasonCardTemplate, Margin = new Thickness(0, 0, 0, 12) };
        reasons.Bind(ItemsControl.ItemsSourceProperty, new Binding("Reasons"));
        reasons.Bind(IsVisibleProperty, new Binding("HasReasons"));
        Top(main, reasons);

        // The panel and cards come from the FilterTemplates builders, which are called with null!
        // as their argument.
        var buckets = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)FilterTemplates.BuildBucketPanel(null!)),
            ItemTemplate = new FuncDataTemplate<BucketChip>((_, _) => (Control)FilterTemplates.BuildBucketCard(null!)),
            Margin = new Thickness(0, 0, 0, 12),
        };
        buckets.Bind(ItemsControl.ItemsSourceProperty, new Binding("Buckets"));
        Top(main, buckets);

        // Filters: stages, reasons, search and postal account.
        var stages = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
            ItemTemplate = new FuncDataTemplate<StageChip>((_, _) => { var c = (Control)FilterTemplates.BuildStageChip(null!); c.Margin = new Thickness(0, 0, 6, 6); return c; }),
        };
        // Stage chips wrap onto new lines, each with a 6-unit gap to its side and below it.
        stages.Bind(ItemsControl.ItemsSourceProperty, new Binding("Stages"));
        Top(main, stages);
        var chips = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)FilterTemplates.BuildReasonChipPanel(null!)),
            ItemTemplate = new FuncDataTemplate<ReasonChip>((_, _) => (Control)FilterTemplates.BuildReasonChip(null!)),
        };
        chips.Bind(ItemsControl.ItemsSourceProperty, new Binding("ReasonChips"));
        Top(main, chips);
        var search = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 10) };
        // Text is bound to Query, so typing updates the view model's search text.
        var query = new TextBox { Classes = { "search" }, Watermark = "بحث بالاسم أو رقم الحساب أو الهاتف" };
        query.Bind(TextBox.TextProperty, new Binding("Query"));
        search.Children.Add(query);
        // The postal account list sits in the Auto column beside the search box, hides when
        // HasPostals is false, and binds its chosen item to Postal.
        var postals = new ComboBox { Margin = new Thickness(10, 0, 0, 0), MinWidth = 220,
            ItemTemplate = new FuncDataTemplate<PostalAccountDto>((p, _) => new TextBlock { Text = p?.Name }) };
        Grid.SetColumn(postals, 1);
        postals.Bind(ItemsControl.ItemsSourceProperty, new Binding("Postals"));
        postals.Bind(Avalonia.Controls.Primitives.SelectingItemsControl.SelectedItemProperty, new Binding("Postal"));
        postals.Bind(IsVisibleProperty, new Binding("HasPostals"));
        search.Children.Add(postals);
        Top(main, search);

        // Added last and undocked, the list fills whatever height the docked items above leave.
        main.Children.Add(BuildList());
        // The star column holds the main content and the Auto column holds the case panel, whose
        // card is fixed at 360 wide.
        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        body.Children.Add(main);
        var panel = BuildCasePanel();
        Grid.SetColumn(panel, 1);
        body.Children.Add(panel);
        root.Children.Add(body);
        return root;
    }

    private Control BuildList()
    {
        var card = new Border { Classes = { "card" }, Padding = new Thickness(0) };
        var dock = new DockPanel();
        // Seven columns, one for each header name below; the three middle columns and the last one
        // have fixed widths.
        var head = new Grid { Classes = { "th" }, ColumnDefinitions = new ColumnDefinitions("1.4*,2*,112,130,96,0.8*,112"), MinHeight = 34 };
        var names = new[] { "العميل", "السبب", "آخر 6 أشهر", "المتأخر", "آخر دفع", "الهاتف", "الملف" };
        for (var i = 0; i < names.Length; i++)
        {
            var t = new TextBlock { Text = names[i], Margin = new Thickness(12, 0, 12, 0), VerticalAlignment = VerticalAlignment.Center };
            Grid.SetColumn(t, i);
            head.Children.Add(t);
        }
        // The head is docked to the top and the pager to the bottom before the rows are added, so
        // the scrolling rows get the space between them.
        DockPanel.SetDock(head, Dock.Top);
        dock.Children.Add(head);

        var pager = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(16, 8, 16, 8) };
        DockPanel.SetDock(pager, Dock.Bottom);
        // An indeterminate bar that shows only while IsBusy is true.
        var busy = new ProgressBar { IsIndeterminate = true, Width = 100, HorizontalAlignment = HorizontalAlignment.Left };
        busy.Bind(IsVisibleProperty, new Binding("IsBusy"));
        pager.Children.Add(busy);
        var nav = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        Grid.SetColumn(nav, 1);
        nav.Children.Add(Bound(new TextBlock { Classes = { "small" }, FlowDirection = FlowDirection.LeftToRight, VerticalAlignment = VerticalAlignment.Center }, "PageText"));
        nav.Children.Add(Command(new Button { Classes = { "square" }, Content = new Icon { Kind = "chevron-right", Width = 14, Height = 14 } }, "PrevCommand"));
        nav.Children.Add(Command(new Button { Classes = { "square" }, Content = new Icon { Kind = "chevron-left", Width = 14, Height = 14 } }, "NextCommand"));
        pager.Children.Add(nav);
        dock.Children.Add(pager);

        // Each LateCustomerDto in Items is drawn by BuildLateRow.
        var rows = new ItemsControl { ItemTemplate = new FuncDataTemplate<LateCustomerDto>((_, _) => BuildLateRow()) };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
        dock.Children.Add(new ScrollViewer { Content = rows });
        card.Child = dock;
        return card;
    }

    private Control BuildCasePanel()
    {
        var card = new Border { Classes = { "card" }, Width = 360, Margin = new Thickness(12, 0, 0, 0) };
        // The whole case card hides when HasPanel is false, and its Auto column then leaves the
        // main column the full width.
        card.Bind(IsVisibleProperty, new Binding("HasPanel"));
        var stack = new StackPanel { Spacing = 8 };

        var top = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var who = new StackPanel();
        who.Children.Add(Bound(new TextBlock { Classes = { "h3" } }, "Current.FullName"));
        var meta = new TextBlock { Classes = { "small" } };
        // Joins only non-empty strings: account "A12" with no phone shows "A12", and with a phone
        // it shows "A12  ·  " followed by the phone. Values that are not strings are dropped.
        meta.Bind(TextBlock.TextProperty, new MultiBinding
        {
            Bindings = { new Binding("Current.AccountNo"), new Binding("Current.Phone") },
            Converter = new FuncMultiValueConverter<object?, string>(v => string.Join("  ·  ", v.Where(x => x is string { Length: > 0 }))),
        });
        who.Children.Add(meta);
        var overdue = new TextBlock { FontWeight = FontWeight.Bold, Foreground = AppBrush("Late") };
        // The left-to-right mark before the number keeps it in order inside the Arabic text; the
        // amount shows with digit grouping and two decimals.
        overdue.Bind(TextBlock.TextProperty, new Binding("Current.Overdue") { StringFormat = "متأخر \u200E{0:#,0.00} DA" });
        who.Children.Add(overdue);
        top.Children.Add(who);
        var close = Command(new Button { Classes = { "square" }, VerticalAlignment = VerticalAlignment.Top, Content = new Icon { Kind = "x", Width = 14, Height = 14 } }, "ClosePanelCommand");
        Grid.SetColumn(close, 1);
        top.Children.Add(close);
        stack.Children.Add(top);
        stack.Children.Add(Command(new Button { Classes = { "sm" }, Content = "ملف العميل" }, "OpenCustomerCommand"));

        // No case yet: open one.
        var none = new StackPanel { Spacing = 6 };
        // NoFile and HasFile switch between the open-case prompt and the case itself.
        none.Bind(IsVisibleProperty, new Binding("NoFile"));
        none.Children.Add(new TextBlock { Text = "لا ملف متابعة لهذا العميل.", Classes = { "muted" } });
        none.Children.Add(Command(new Button { Classes = { "primary" }, Content = new TextBlock { Text = "فتح ملف متابعة", Foreground = Brushes.White } }, "OpenCaseCommand"));
        stack.Children.Add(none);

        // The case: its stage, the moves, a note and its history.
        var file = new StackPanel { Spacing = 8 };
        file.Bind(IsVisibleProperty, new Binding("HasFile"));
        var stage = new StatusBadge { Status = "blue", ShowDot = false };
        stage.Bind(StatusBadge.TextProperty, new Binding("File.Stage"));
        file.Children.Add(stage);
        var moves = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => new WrapPanel()),
            ItemTemplate = new FuncDataTemplate<LateStageCount>((s, _) =>
            {
                // Inside the template the DataContext is a LateStageCount, so the command is bound
                // through ViewModel("MoveStageCommand") and the stage name is passed as its
                // parameter.
                var b = new Button { Classes = { "sm" }, Margin = new Thickness(0, 0, 6, 6), Content = s?.Stage, CommandParameter = s?.Stage };
                b.Bind(Button.CommandProperty, ViewModel("MoveStageCommand"));
                return b;
            }),
        };
        moves.Bind(ItemsControl.ItemsSourceProperty, new Binding("Data.Stages"));
        file.Children.Add(moves);

        var kinds = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
        // The key is the value used by SetNoteKindCommand and the NoteKind check; the label is
        // only displayed.
        foreach (var (key, label) in new[] { ("call", "اتصال"), ("promise", "وعد بالدفع"), ("note", "ملاحظة") })
        {
            var k = new RadioButton { Classes = { "seg" }, GroupName = "noteKind", Content = label, CommandParameter = key };
            k.Bind(Button.CommandProperty, new Binding("SetNoteKindCommand"));
            // One-way: the checked state only follows NoteKind, which the command sets, so the
            // view model decides which kind is shown as chosen.
            k.Bind(Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding("NoteKind") { Converter = Conv.Is, ConverterParameter = key, Mode = BindingMode.OneWay });
            kinds.Children.Add(k);
        }
        file.Children.Add(kinds);
        var text = new TextBox { Watermark = "ما قاله العميل، أو ملاحظة الإغلاق", AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 56 };
        text.Bind(TextBox.TextProperty, new Binding("NoteText"));
        file.Children.Add(text);
        var promise = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*") };
        // The date and amount fields show only for a promise note; the date is typed as text in
        // yyyy-MM-dd form.
        promise.Bind(IsVisibleProperty, new Binding("IsPromise"));
        var date = new TextBox { Watermark = "تاريخ الوعد yyyy-MM-dd", FlowDirection = FlowDirection.LeftToRight, Margin = new Thickness(0, 0, 6, 0) };
        date.Bind(TextBox.TextProperty, new Binding("PromiseDate"));
        promise.Children.Add(date);
        var amount = new TextBox { Watermark = "المبلغ", FlowDirection = FlowDirection.LeftToRight };
        Grid.SetColumn(amount, 1);
        amount.Bind(TextBox.TextProperty, new Binding("PromiseAmount"));
        promise.Children.Add(amount);
        file.Children.Add(promise);
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(Command(new Button { Classes = { "primary" }, Content = new TextBlock { Text = "إضافة", Foreground = Brushes.White } }, "AddNoteCommand"));
        buttons.Children.Add(Command(new Button { Classes = { "danger" }, Content = "إغلاق الملف" }, "CloseCaseCommand"));
        file.Children.Add(buttons);

        var notes = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<CaseNoteDto>((n, _) =>
            {
                var item = new StackPanel { Margin = new Thickness(0, 6, 0, 0) };
                item.Children.Add(new TextBlock { Text = n?.Text, TextWrapping = TextWrapping.Wrap, FontWeight = FontWeight.SemiBold });
                // The promise line is added only when the note has a date, and a missing amount
                // shows as 0.
                if (n?.PromiseDate is { } d)
                    item.Children.Add(new TextBlock { Text = $"وعد بدفع {Services.Fmt.Money(n.PromiseAmount ?? 0)} في {Services.Fmt.Date(d)}", Foreground = AppBrush("Part") });
                // The author and the time of the note, with the time converted to local time.
                item.Children.Add(new TextBlock { Classes = { "small" }, Text = $"{n?.By} · {n?.At.LocalDateTime:yyyy-MM-dd HH:mm}" });
                return item;
            }),
        };
        notes.Bind(ItemsControl.ItemsSourceProperty, new Binding("File.Notes"));
        file.Children.Add(notes);
        stack.Children.Add(file);

        // The case content scrolls inside the card when it is taller than the available space.
        card.Child = new ScrollViewer { Content = stack };
        return card;
    }

    /// <summary>The layout is built before the view joins the window, so brushes come from the application.</summary>
    private static IBrush? AppBrush(string key) => Application.Current?.FindResource(key) as IBrush;

    private static void Top(DockPanel root, Control c)
    {
        // Children docked this way stack in call order, so the first call is the highest on
        // screen.
        DockPanel.SetDock(c, Dock.Top);
        root.Children.Add(c);
    }

    /// <summary>
    /// Binds Text and returns the same block, so a text can be created and bound inside one
    /// expression.
    /// </summary>
    private static T Bound<T>(T text, string path) where T : TextBlock
    {
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    private static Button Command(Button button, string path)
    {
        button.Bind(Button.CommandProperty, new Binding(path));
        return button;
    }

    /// <summary>A coloured strip with a bound text (shown while it is not empty) or a fixed one.</summary>
    private Border Banner(string? path, string bg, string fg, string? fixedText = null)
    {
        // AppBrush returns null for a missing key, which leaves that colour unset.
        var text = new TextBlock { Foreground = AppBrush(fg), TextWrapping = TextWrapping.Wrap, Text = fixedText };
        var border = new Border { Background = AppBrush(bg), CornerRadius = new CornerRadius(10), Padding = new Thickness(12, 9), Margin = new Thickness(0, 0, 0, 10), Child = text };
        // With a path, the text is bound and the strip shows only while that text is non-empty;
        // without one, the fixed text stays and the caller controls visibility.
        if (path != null)
        {
            text.Bind(TextBlock.TextProperty, new Binding(path));
            border.Bind(IsVisibleProperty, new Binding(path) { Converter = Shown });
        }
        return border;
    }

    private StackPanel Figure(string caption, string path, string? brush)
    {
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = caption, Classes = { "muted" } });
        var value = Bound(new TextBlock { Classes = { "big" }, FlowDirection = FlowDirection.LeftToRight, HorizontalAlignment = HorizontalAlignment.Left }, path);
        // A null brush leaves the big value in its default colour.
        if (brush != null) value.Foreground = AppBrush(brush);
        panel.Children.Add(value);
        return panel;
    }
}
