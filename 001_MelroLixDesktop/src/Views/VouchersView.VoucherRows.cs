/*
 * Builds, in code, the visual tree for one voucher row: a top-bordered panel whose header grid
 * holds an icon tile, a text column, an amount column and action buttons, with a cancellation
 * strip underneath. Every changing value comes from bindings with no explicit Source, so they
 * resolve against whatever DataContext the row is given, and the control keeps no voucher state of
 * its own. Brushes are looked up once, when the row is built, through FindBrush. Which buttons
 * show, and whether the cancel strip is open, is decided entirely by boolean properties on the
 * data object.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views
{
    public partial class VouchersView
    {
        /// <summary>The row template of the voucher list.</summary>
        public static readonly IDataTemplate VoucherItemTemplate =
            new FuncDataTemplate<MelroLix.Desktop.ViewModels.VoucherRow>((_, _) => BuildVoucherItem());

        /// <summary>
        /// Returns a fresh, independent tree on every call, so it can serve as a per-item template;
        /// the caller supplies the data context.
        /// </summary>
        private static Control BuildVoucherItem()
        {
            // Only the top edge gets a border, so stacked rows are divided by single lines rather
            // than doubled ones.
            var row = new Border
            {
                BorderBrush = FindBrush("Line2"),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(16, 11, 16, 11)
            };

            var content = new StackPanel { Spacing = 8 };
            row.Child = content;

            // The icon, amounts and actions columns size to their content, while the star column
            // gives the text block whatever width is left; that bounded width is what lets the
            // details line trim with an ellipsis.
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };
            content.Children.Add(header);

            var iconBox = new Border
            {
                Width = 38,
                Height = 38,
                CornerRadius = new CornerRadius(11),
                Background = FindBrush("Blue50"),
                VerticalAlignment = VerticalAlignment.Top
            };
            var kindIcon = new Icon { Width = 18, Height = 18, Foreground = FindBrush("Primary") };
            kindIcon.Bind(Icon.KindProperty, new Binding("Icon"));
            iconBox.Child = kindIcon;
            header.Children.Add(iconBox);

            var info = new StackPanel { Margin = new Thickness(12, 0, 12, 0) };
            Grid.SetColumn(info, 1);
            header.Children.Add(info);

            var titleLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
            info.Children.Add(titleLine);

            var title = new TextBlock { FontWeight = FontWeight.Bold, FontSize = 13.5 };
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            titleLine.Children.Add(title);

            var status = new StatusBadge();
            status.Bind(StatusBadge.StatusProperty, new Binding("V.Status"));
            titleLine.Children.Add(status);

            // Left-to-right flow is forced on the number so its digits and separators keep their
            // order even when the surrounding layout runs right-to-left.
            var number = new TextBlock
            {
                FlowDirection = FlowDirection.LeftToRight,
                VerticalAlignment = VerticalAlignment.Center
            };
            number.Classes.Add("small");
            number.Bind(TextBlock.TextProperty, new Binding("V.No"));
            titleLine.Children.Add(number);

            var details = new TextBlock
            {
                Margin = new Thickness(0, 3, 0, 0),
                Foreground = FindBrush("Ink2"),
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            var party = new Run();
            // Both runs are bound one-way because the details line only displays party and date
            // and never writes back to the source.
            party.Bind(Run.TextProperty, new Binding("Boxes") { Mode = BindingMode.OneWay });
            var date = new Run();
            date.Bind(Run.TextProperty, new Binding("Meta") { Mode = BindingMode.OneWay });
            // Party and date share one TextBlock with a fixed separator run between them, so the
            // whole line trims as one unit when space runs short.
            details.Inlines = new InlineCollection
            {
                party,
                new Run { Text = "  ·  " },
                date
            };
            info.Children.Add(details);

            var description = new TextBlock { Margin = new Thickness(0, 2, 0, 0) };
            description.Classes.Add("small");
            description.Bind(TextBlock.TextProperty, new Binding("V.Description"));
            info.Children.Add(description);

            var amounts = new StackPanel
            {
                Margin = new Thickness(14, 0, 14, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(amounts, 2);
            header.Children.Add(amounts);

            // Amount and currency sit in a left-to-right panel so they keep the same order
            // whatever the parent's flow direction is, and the panel hugs the right edge of its
            // column.
            var amountLine = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                FlowDirection = FlowDirection.LeftToRight,
                Spacing = 2
            };
            amounts.Children.Add(amountLine);

            var amount = new TextBlock { FontSize = 17, FontWeight = FontWeight.Bold };
            amount.Bind(TextBlock.TextProperty, new Binding("AmountText"));
            // Amount and sign both take AmountColor, so their colour is chosen by the data
            // object, not here.
            amount.Bind(TextBlock.ForegroundProperty, new Binding("AmountColor"));

            // AmountText carries its currency; the sign (in or out) goes before it.
            var sign = new TextBlock { FontSize = 17, FontWeight = FontWeight.Bold };
            sign.Bind(TextBlock.TextProperty, new Binding("Sign"));
            sign.Bind(TextBlock.ForegroundProperty, new Binding("AmountColor"));
            amountLine.Children.Add(sign);
            amountLine.Children.Add(amount);

            var amountNote = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
            amountNote.Classes.Add("small");
            amountNote.Bind(TextBlock.TextProperty, new Binding("Dzd"));
            // The note is hidden while Foreign is false, so a row without a note leaves no
            // empty line under the amount.
            amountNote.Bind(Visual.IsVisibleProperty, new Binding("Foreign"));
            amounts.Children.Add(amountNote);

            var actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actions, 3);
            header.Children.Add(actions);

            var printButton = new Button { Content = new Icon { Kind = "printer", Width = 14, Height = 14 } };
            printButton.Classes.Add("square");
            printButton.Bind(Button.CommandProperty, new Binding("PrintCommand"));
            ToolTip.SetTip(printButton, "طباعة السند");
            actions.Children.Add(printButton);

            var customerButton = new Button { Content = "ملف العميل" };
            customerButton.Classes.Add("sm");
            customerButton.Bind(Button.CommandProperty, new Binding("OpenCustomerCommand"));
            customerButton.Bind(Visual.IsVisibleProperty, new Binding("HasCustomer"));
            actions.Children.Add(customerButton);

            var rejectButton = new Button { Content = "رفض" };
            rejectButton.Classes.Add("sm");
            rejectButton.Classes.Add("danger");
            rejectButton.Bind(Button.CommandProperty, new Binding("RejectCommand"));
            // Reject and approve are both bound to CanDecide (pending, and the user may approve), so
            // they always appear and disappear together.
            rejectButton.Bind(Visual.IsVisibleProperty, new Binding("CanDecide"));
            actions.Children.Add(rejectButton);

            var approveContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
            approveContent.Children.Add(new Icon { Kind = "check", Width = 13, Height = 13, Foreground = Brushes.White });
            approveContent.Children.Add(new TextBlock { Text = "اعتماد", Foreground = Brushes.White });
            var approveButton = new Button { Content = approveContent };
            approveButton.Classes.Add("sm");
            approveButton.Classes.Add("primary");
            approveButton.Bind(Button.CommandProperty, new Binding("ApproveCommand"));
            approveButton.Bind(Visual.IsVisibleProperty, new Binding("CanDecide"));
            actions.Children.Add(approveButton);

            // This button only runs AskCancelCommand; the cancellation itself runs from the confirm
            // button in the strip below, which shows only while Cancelling is true.
            var cancelButton = new Button { Content = "إلغاء" };
            cancelButton.Classes.Add("sm");
            cancelButton.Bind(Button.CommandProperty, new Binding("AskCancelCommand"));
            cancelButton.Bind(Visual.IsVisibleProperty, new Binding("CanCancel"));
            actions.Children.Add(cancelButton);

            // The strip goes in the outer stack, not the header grid, so it spans beneath the
            // whole header; the 50-unit inset equals the 38-unit icon tile plus the info column's
            // 12-unit margin, which lines the reason box up with the text column.
            var cancelPanel = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                Margin = new Thickness(50, 0, 0, 0)
            };
            cancelPanel.Bind(Visual.IsVisibleProperty, new Binding("Cancelling"));
            content.Children.Add(cancelPanel);

            var reasonBox = new TextBox { Watermark = "سبب الإلغاء (إلزامي). يُلغى القيد ويُعاد توزيع الدفعة إن وُجدت." };
            // TextBox text binds two-way by default, so the typed reason flows into Reason;
            // nothing in this view checks the text before ConfirmCancelCommand runs.
            reasonBox.Bind(TextBox.TextProperty, new Binding("Reason"));
            cancelPanel.Children.Add(reasonBox);

            var confirmButton = new Button
            {
                Margin = new Thickness(8, 0, 0, 0),
                Content = "تأكيد الإلغاء"
            };
            Grid.SetColumn(confirmButton, 1);
            confirmButton.Classes.Add("sm");
            confirmButton.Classes.Add("danger");
            confirmButton.Bind(Button.CommandProperty, new Binding("ConfirmCancelCommand"));
            cancelPanel.Children.Add(confirmButton);

            return row;
        }

        /// <summary>
        /// Returns null when there is no current application, the key is absent or the resource is
        /// not a brush, so a missing key leaves that property unpainted instead of throwing.
        /// </summary>
        private static IBrush FindBrush(string key)
        {
            return Application.Current?.FindResource(key) as IBrush;
        }
    }
}
