/*
 * Builds the journal screen entirely in code: InitializeComponent calls BuildLayout, which makes a
 * DockPanel the control's content and fills it with a header, a notice banner, an error banner, a
 * period strip, a manual-entry composer and a two-column body. Every changing value and every
 * action reaches the controls through string bindings resolved against the DataContext, so the
 * view keeps no state of its own beyond the controls. Visibility of the banners, the composer, the
 * closing card and the reopen form follows view-model properties, and brushes come from
 * application resources read once while the layout is built.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class JournalView : UserControl
    {
        /// <summary>There is no markup: the layout is built in code.</summary>
        private void InitializeComponent(bool loadXaml = true) => BuildLayout();

        /// <summary>
        /// Each section sets its own Dock before being added. The first five dock to the top in the
        /// order added, so this order is their top-to-bottom stacking. The body sets no Dock and is
        /// added last, so under DockPanel's default last-child fill it takes all remaining space.
        /// Moving it earlier would dock it to the left instead.
        /// </summary>
        private void BuildLayout()
        {
            var root = new DockPanel { Margin = new Thickness(24, 20, 24, 20) };
            Content = root;

            root.Children.Add(BuildHeader());
            root.Children.Add(BuildNotice());
            root.Children.Add(BuildError());
            root.Children.Add(BuildPeriods());
            root.Children.Add(BuildComposer());
            root.Children.Add(BuildBody());
        }

        /// <summary>
        /// The value is read once and assigned, not bound as a dynamic resource, so a later change
        /// to the resource does not reach controls already built. Callers cast the result with "as
        /// IBrush": a missing key or a non-brush value leaves the brush null instead of throwing,
        /// and with no current Application the null-conditional call gives null directly.
        /// </summary>
        private static object Resource(string key)
        {
            return Application.Current?.FindResource(key);
        }

        /// <summary>
        /// Returns a new immutable brush on each call; it is used for text and icons that sit on
        /// primary-styled buttons.
        /// </summary>
        private static ImmutableSolidColorBrush White()
        {
            return new ImmutableSolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Builds button content as an icon followed by a label, both white. The size applies to
        /// both width and height of the icon, so it stays square. For example, size 16 gives a 16
        /// by 16 icon seven units left of the text.
        /// </summary>
        private static StackPanel IconLabel(string kind, double size, string text)
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7 };
            panel.Children.Add(new Icon { Kind = kind, Width = size, Height = size, Foreground = White() });
            panel.Children.Add(new TextBlock { Text = text, Foreground = White() });
            return panel;
        }

        /// <summary>
        /// The star column lets the title block take the width while the Auto column sizes to the
        /// button. Bottom alignment lines the button up with the last title line, not the first.
        /// </summary>
        private Control BuildHeader()
        {
            var header = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(0, 0, 0, 14)
            };
            DockPanel.SetDock(header, Dock.Top);

            var titles = new StackPanel();
            titles.Children.Add(new TextBlock { Text = "المالية ‹ القيود", Classes = { "small" } });
            titles.Children.Add(new TextBlock { Text = "القيود وإقفال الأشهر", Classes = { "h1" } });
            titles.Children.Add(new TextBlock
            {
                Text = "السندات والاقتطاع تولّد قيودها آلياً. الشهر المقفل لا يقبل أي تسجيل، وإعادة فتحه تحتاج سبباً يبقى مسجلاً.",
                Classes = { "muted" }
            });
            header.Children.Add(titles);

            var newEntry = new Button
            {
                Classes = { "primary" },
                VerticalAlignment = VerticalAlignment.Bottom,
                Content = IconLabel("plus", 16, "قيد يدوي")
            };
            Grid.SetColumn(newEntry, 1);
            // Binding paths here and below are plain strings resolved against the DataContext at
            // runtime, so each one must name a JournalViewModel member exactly.
            newEntry.Bind(Button.CommandProperty, new Binding("StartAddCommand"));
            header.Children.Add(newEntry);

            return header;
        }

        /// <summary>
        /// A success banner shown only while Toast is non-null. An empty but non-null Toast still
        /// shows the banner, with no text beside the icon. The brushes come from the OkBg and Ok
        /// resources.
        /// </summary>
        private Control BuildNotice()
        {
            var notice = new Border
            {
                Background = Resource("OkBg") as IBrush,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 0, 0, 12)
            };
            DockPanel.SetDock(notice, Dock.Top);
            // ObjectConverters.IsNotNull turns the Toast value into the bool that IsVisible needs,
            // so clearing Toast to null hides the whole banner.
            notice.Bind(IsVisibleProperty, new Binding("Toast") { Converter = ObjectConverters.IsNotNull });

            var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            row.Children.Add(new Icon { Kind = "circle-check", Foreground = Resource("Ok") as IBrush });

            var text = new TextBlock
            {
                Foreground = Resource("Ok") as IBrush,
                FontWeight = FontWeight.SemiBold
            };
            text.Bind(TextBlock.TextProperty, new Binding("Toast"));
            row.Children.Add(text);

            notice.Child = row;
            return notice;
        }

        /// <summary>
        /// Same pattern as the notice, driven by Error and the LateBg/Late brushes. The text wraps
        /// so a long message grows the banner downward instead of being clipped.
        /// </summary>
        private Control BuildError()
        {
            var error = new Border
            {
                Background = Resource("LateBg") as IBrush,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(0, 0, 0, 12)
            };
            DockPanel.SetDock(error, Dock.Top);
            error.Bind(IsVisibleProperty, new Binding("Error") { Converter = ObjectConverters.IsNotNull });

            var text = new TextBlock
            {
                Foreground = Resource("Late") as IBrush,
                TextWrapping = TextWrapping.Wrap
            };
            text.Bind(TextBlock.TextProperty, new Binding("Error"));

            error.Child = text;
            return error;
        }

        /// <summary>
        /// Items come from Periods. FuncTemplate calls BuildPeriodsPanel to create the panel that
        /// arranges them, and each PeriodChip item is drawn by BuildPeriodChip.
        /// </summary>
        private Control BuildPeriods()
        {
            var periods = new ItemsControl { Margin = new Thickness(0, 0, 0, 14) };
            DockPanel.SetDock(periods, Dock.Top);
            periods.Bind(ItemsControl.ItemsSourceProperty, new Binding("Periods"));
            periods.ItemsPanel = new FuncTemplate<Panel>(BuildPeriodsPanel);
            periods.ItemTemplate = new FuncDataTemplate<PeriodChip>(BuildPeriodChip);
            return periods;
        }

        /// <summary>
        /// Shown only while Adding is true. Inside it are a title row with a close button bound to
        /// CancelAddCommand, a memo box, the draft lines, and an action row with add-line, a
        /// balance badge and the post button.
        /// </summary>
        private Control BuildComposer()
        {
            var composer = new Border
            {
                Classes = { "card" },
                Padding = new Thickness(18, 16, 18, 16),
                Margin = new Thickness(0, 0, 0, 14),
                BorderBrush = Resource("Blue200") as IBrush
            };
            DockPanel.SetDock(composer, Dock.Top);
            composer.Bind(IsVisibleProperty, new Binding("Adding"));

            var content = new StackPanel { Spacing = 10 };

            var titleRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            titleRow.Children.Add(new TextBlock { Text = "قيد يدوي", Classes = { "h3" } });
            var close = new Button { Classes = { "sm" }, Content = "إغلاق" };
            Grid.SetColumn(close, 1);
            close.Bind(Button.CommandProperty, new Binding("CancelAddCommand"));
            titleRow.Children.Add(close);
            content.Children.Add(titleRow);

            var memo = new TextBox { Watermark = "البيان، مثل: إثبات أجور الشهر" };
            // A TextBox Text binding is two-way by default, so typing writes straight into
            // NewDescription.
            memo.Bind(TextBox.TextProperty, new Binding("NewDescription"));
            content.Children.Add(memo);

            var lines = new ItemsControl();
            lines.Bind(ItemsControl.ItemsSourceProperty, new Binding("Draft"));
            // Both template arguments are ignored. The row still receives its DraftLine as
            // DataContext from the ItemsControl, so bindings built inside BuildDraftLineRow
            // resolve against that line.
            lines.ItemTemplate = new FuncDataTemplate<DraftLine>((_, _) => BuildDraftLineRow());
            content.Children.Add(lines);

            // Three columns: add-line at the left in Auto, the badge in the star column taking the
            // middle width, and post at the right in Auto.
            var actions = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };

            var addLineContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            addLineContent.Children.Add(new Icon { Kind = "plus", Width = 13, Height = 13 });
            addLineContent.Children.Add(new TextBlock { Text = "سطر" });
            var addLine = new Button { Classes = { "sm" }, Content = addLineContent };
            addLine.Bind(Button.CommandProperty, new Binding("AddLineCommand"));
            actions.Children.Add(addLine);

            var balance = new StatusBadge { Margin = new Thickness(12, 0, 12, 0) };
            Grid.SetColumn(balance, 1);
            // Conv.OkStatus maps the DraftOk bool to a badge status. DraftBalance supplies the
            // wording separately.
            balance.Bind(StatusBadge.StatusProperty, new Binding("DraftOk") { Converter = Conv.OkStatus });
            balance.Bind(StatusBadge.TextProperty, new Binding("DraftBalance"));
            actions.Children.Add(balance);

            var post = new Button
            {
                Classes = { "primary" },
                Content = new TextBlock { Text = "تسجيل القيد", Foreground = White() }
            };
            Grid.SetColumn(post, 2);
            post.Bind(Button.CommandProperty, new Binding("SaveEntryCommand"));
            // The post button is gated twice: by this IsEnabled binding and by whatever
            // SaveEntryCommand reports as executable. It is clickable only when both allow it.
            post.Bind(IsEnabledProperty, new Binding("DraftOk"));
            actions.Children.Add(post);

            content.Children.Add(actions);

            composer.Child = content;
            return composer;
        }

        /// <summary>
        /// The body splits width 1.7 to 1 between the entries card and the side column. For 1000
        /// units of width that is 1000 × 1.7 / 2.7 ≈ 630 for entries and about 370 for the side,
        /// before the entries card's right margin of 10.
        /// </summary>
        private Control BuildBody()
        {
            var body = new Grid { ColumnDefinitions = new ColumnDefinitions("1.7*,*") };
            body.Children.Add(BuildEntriesCard());

            var side = new StackPanel { Spacing = 12 };
            Grid.SetColumn(side, 1);
            side.Children.Add(BuildClosingCard());
            side.Children.Add(BuildTrialBalanceCard());
            body.Children.Add(side);

            return body;
        }

        /// <summary>
        /// All options share GroupName "js", so checking one unchecks the rest. RadioButton derives
        /// from Button, which is why Button.CommandProperty applies. A click runs SetSourceCommand
        /// with kind as the parameter, and the "all" option passes an empty string.
        /// </summary>
        private static RadioButton FilterOption(string text, string kind)
        {
            var option = new RadioButton
            {
                Classes = { "seg" },
                GroupName = "js",
                Content = text,
                CommandParameter = kind
            };
            option.Bind(Button.CommandProperty, new Binding("SetSourceCommand"));
            return option;
        }

        /// <summary>
        /// Top and bottom strips dock first. The ScrollViewer is added last, so it fills the space
        /// between them, and only the entry list scrolls while the filters and pager stay fixed.
        /// </summary>
        private Control BuildEntriesCard()
        {
            var card = new Border { Classes = { "card" }, Margin = new Thickness(0, 0, 10, 0) };
            var dock = new DockPanel();

            var top = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(16, 12, 16, 12)
            };
            DockPanel.SetDock(top, Dock.Top);

            var titles = new StackPanel();
            var title = new TextBlock { Classes = { "h3" } };
            title.Inlines.Add(new Run { Text = "قيود " });
            // The title combines a fixed prefix run with this run bound to MonthTitle, so the
            // month text can change without rebuilding the TextBlock.
            var period = new Run();
            // MonthTitle is display-only, so the binding is explicitly one-way and never writes
            // back.
            period.Bind(Run.TextProperty, new Binding("MonthTitle") { Mode = BindingMode.OneWay });
            title.Inlines.Add(period);
            titles.Children.Add(title);
            var summary = new TextBlock { Classes = { "small" } };
            summary.Bind(TextBlock.TextProperty, new Binding("LockText"));
            titles.Children.Add(summary);
            top.Children.Add(titles);

            var filterBox = new Border
            {
                Background = Resource("Surface2") as IBrush,
                BorderBrush = Resource("Line") as IBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(3)
            };
            Grid.SetColumn(filterBox, 1);
            var filters = new StackPanel { Orientation = Orientation.Horizontal };
            var all = FilterOption("الكل", "");
            // Set in code so one option appears selected at start. Setting IsChecked does not run
            // SetSourceCommand, so it only marks the option and does not request data.
            all.IsChecked = true;
            filters.Children.Add(all);
            filters.Children.Add(FilterOption("السندات", "voucher"));
            filters.Children.Add(FilterOption("الاقتطاع", "deduction"));
            filters.Children.Add(FilterOption("يدوية", "manual"));
            filterBox.Child = filters;
            top.Children.Add(filterBox);
            dock.Children.Add(top);

            var bottom = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(16, 10, 16, 10)
            };
            DockPanel.SetDock(bottom, Dock.Bottom);

            // Indeterminate, so it shows activity without progress. It is visible only while
            // IsBusy is true, and it keeps its 100-unit slot at the left of the bottom strip.
            var busy = new ProgressBar
            {
                IsIndeterminate = true,
                Width = 100,
                HorizontalAlignment = HorizontalAlignment.Left
            };
            busy.Bind(IsVisibleProperty, new Binding("IsBusy"));
            bottom.Children.Add(busy);

            var pager = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            Grid.SetColumn(pager, 1);
            // Left-to-right flow is forced on this text whatever direction it would inherit, so
            // the page text keeps its character order.
            var pageText = new TextBlock
            {
                Classes = { "small" },
                VerticalAlignment = VerticalAlignment.Center,
                FlowDirection = FlowDirection.LeftToRight
            };
            pageText.Bind(TextBlock.TextProperty, new Binding("PageText"));
            pager.Children.Add(pageText);

            // The previous button shows a right-pointing chevron and the next button a
            // left-pointing one, matching a right-to-left reading order. The commands, not the
            // icons, decide what each button does.
            var previous = new Button
            {
                Classes = { "square" },
                Content = new Icon { Kind = "chevron-right", Width = 14, Height = 14 }
            };
            previous.Bind(Button.CommandProperty, new Binding("PrevCommand"));
            pager.Children.Add(previous);

            var next = new Button
            {
                Classes = { "square" },
                Content = new Icon { Kind = "chevron-left", Width = 14, Height = 14 }
            };
            next.Bind(Button.CommandProperty, new Binding("NextCommand"));
            pager.Children.Add(next);

            bottom.Children.Add(pager);
            dock.Children.Add(bottom);

            var entries = new ItemsControl();
            entries.Bind(ItemsControl.ItemsSourceProperty, new Binding("Entries"));
            // Same template pattern as the draft lines: each EntryRow becomes the DataContext of
            // the row that BuildEntryRow returns.
            entries.ItemTemplate = new FuncDataTemplate<EntryRow>((_, _) => BuildEntryRow());
            dock.Children.Add(new ScrollViewer { Content = entries });

            card.Child = dock;
            return card;
        }

        private Control BuildClosingCard()
        {
            var card = new Border { Classes = { "card" }, Padding = new Thickness(16, 14, 16, 14) };
            // The whole closing card is hidden unless CanClose is true.
            card.Bind(IsVisibleProperty, new Binding("CanClose"));

            var content = new StackPanel { Spacing = 8 };

            var title = new TextBlock { Classes = { "h3" } };
            title.Inlines.Add(new Run { Text = "إقفال " });
            var period = new Run();
            period.Bind(Run.TextProperty, new Binding("MonthTitle") { Mode = BindingMode.OneWay });
            title.Inlines.Add(period);
            content.Children.Add(title);

            content.Children.Add(new TextBlock
            {
                Classes = { "small" },
                TextWrapping = TextWrapping.Wrap,
                Text = "بعد الإقفال لا يُقبل سند ولا قيد بتاريخ هذا الشهر. أجابت الشركة: الإدارة تقفل كل شهر."
            });

            // Clicking runs LockCommand. Its visibility binding below makes it disappear once
            // IsLocked turns true.
            var closeMonth = new Button
            {
                Classes = { "primary" },
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = IconLabel("lock", 15, "إقفال الشهر")
            };
            closeMonth.Bind(Button.CommandProperty, new Binding("LockCommand"));
            // The "!" prefix negates the bool. With the reopen button bound to the plain value,
            // exactly one of the two buttons shows for a given IsLocked.
            closeMonth.Bind(IsVisibleProperty, new Binding("!IsLocked"));
            content.Children.Add(closeMonth);

            var reopen = new Button
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = "إعادة فتح الشهر"
            };
            // AskReopenCommand only requests the reopen step. The actual reopen is left to the
            // confirm button inside the form that Reopening reveals.
            reopen.Bind(Button.CommandProperty, new Binding("AskReopenCommand"));
            reopen.Bind(IsVisibleProperty, new Binding("IsLocked"));
            content.Children.Add(reopen);

            var reopenForm = new StackPanel { Spacing = 6 };
            // Visibility follows Reopening on its own and is not tied to IsLocked in this
            // view.
            reopenForm.Bind(IsVisibleProperty, new Binding("Reopening"));

            var reason = new TextBox { Watermark = "سبب إعادة الفتح (يبقى مسجلاً)" };
            // Two-way by default, so the typed reason is in ReopenReason when ReopenCommand runs.
            reason.Bind(TextBox.TextProperty, new Binding("ReopenReason"));
            reopenForm.Children.Add(reason);

            var confirm = new Button
            {
                Classes = { "danger" },
                HorizontalAlignment = HorizontalAlignment.Left,
                Content = "تأكيد إعادة الفتح"
            };
            confirm.Bind(Button.CommandProperty, new Binding("ReopenCommand"));
            reopenForm.Children.Add(confirm);

            content.Children.Add(reopenForm);

            card.Child = content;
            return card;
        }

        /// <summary>
        /// A bold, right-aligned number cell placed in the given column of a totals grid. The
        /// column index must match the "*,95,95" layout, so 1 is debit and 2 is credit.
        /// Left-to-right flow keeps the digits in their usual order.
        /// </summary>
        private static TextBlock TotalCell(string path, int column)
        {
            var cell = new TextBlock
            {
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(8, 0, 8, 0),
                FlowDirection = FlowDirection.LeftToRight,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            Grid.SetColumn(cell, column);
            cell.Bind(TextBlock.TextProperty, new Binding(path));
            return cell;
        }

        /// <summary>
        /// The header grid and the totals grid use the same "*,95,95" columns. The account name
        /// takes the remaining width and debit and credit each get a fixed 95, so heads and totals
        /// line up vertically.
        /// </summary>
        private Control BuildTrialBalanceCard()
        {
            var card = new Border { Classes = { "card" } };
            var content = new StackPanel();

            var titles = new StackPanel { Margin = new Thickness(16, 14, 16, 8) };
            titles.Children.Add(new TextBlock { Text = "ميزان المراجعة للشهر", Classes = { "h3" } });
            titles.Children.Add(new TextBlock { Text = "مجموع الحركة المرحّلة لكل حساب", Classes = { "small" } });
            content.Children.Add(titles);

            var head = new Grid { Classes = { "th" }, ColumnDefinitions = new ColumnDefinitions("*,95,95") };
            head.Children.Add(new TextBlock { Text = "الحساب" });
            var debitHead = new TextBlock { Text = "مدين" };
            Grid.SetColumn(debitHead, 1);
            head.Children.Add(debitHead);
            var creditHead = new TextBlock { Text = "دائن" };
            Grid.SetColumn(creditHead, 2);
            head.Children.Add(creditHead);
            content.Children.Add(head);

            var rows = new ItemsControl();
            rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Trial"));
            // Each TrialRow is passed to BuildTrialRow, which receives the item and the namespace
            // scope as arguments.
            rows.ItemTemplate = new FuncDataTemplate<TrialRow>(BuildTrialRow);
            content.Children.Add(rows);

            // The divider separates the per-account rows from the totals line.
            content.Children.Add(new Border { Classes = { "divider" } });

            // The fixed height of 36 gives the totals row a set size. Both cells centre vertically
            // within it.
            var totals = new Grid { ColumnDefinitions = new ColumnDefinitions("*,95,95"), Height = 36 };
            totals.Children.Add(new TextBlock
            {
                Text = "المجموع",
                FontWeight = FontWeight.Bold,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(12, 0, 12, 0)
            });
            totals.Children.Add(TotalCell("TrialDebit", 1));
            totals.Children.Add(TotalCell("TrialCredit", 2));
            content.Children.Add(totals);

            card.Child = content;
            return card;
        }
    }
}
