/*
 * Builds the whole purchase return screen in code and installs it as the view's Content.
 * BuildLayout adds view-scoped styles, then assembles a DockPanel with a header, two status
 * banners and a body where an invoice picker and a two-column editor share one cell. Each Build
 * method returns a self-contained part, and the static Create helpers make captions, icons, table
 * rows, dividers and hints. Displayed values come from bindings to the view model in the
 * DataContext. The Picking, HasSource, IsEditable, IsReadOnly, IsBusy and CanCancel flags switch
 * parts on and off. Theme brushes are fetched through Res at build time.
 */
using System;
using System.Linq;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace MelroLix.Desktop.Views;

public partial class PurchaseReturnView : UserControl
{
    /// <summary>
    /// Colors are packed as 0xAARRGGBB with full alpha. Both are used on the dark Navy900 total
    /// box.
    /// </summary>
    private const uint SoftText = 0xFFA7B5D0;
    /// <summary>
    /// Used for the large total figure and for the text and check icon on the approve button.
    /// </summary>
    private const uint White = 0xFFFFFFFF;

    /// <summary>
    /// Replaces Content with a freshly built tree. The styles must be added here before the
    /// controls are created, since the builders assign the "lbl" and "step" classes they target.
    /// </summary>
    private void BuildLayout()
    {
        // Styles added here apply only within this view. "lbl" is the caption style that
        // CreateCaption uses. "step" sizes buttons to 32 × 36 with no padding or border.
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("lbl"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 12d),
                new Setter(TextBlock.ForegroundProperty, Res("Muted")),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 4)),
            }
        });
        // An alpha byte of 00 makes this background fully transparent while still supplying a
        // brush.
        Styles.Add(new Style(x => x.OfType<Button>().Class("step"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 32d),
                new Setter(Layoutable.HeightProperty, 36d),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
            }
        });

        // Leaves 24 pixels at each side and 18 at top and bottom around the whole screen.
        var root = new DockPanel { Margin = new Thickness(24, 18, 24, 18) };
        Content = root;

        // DockPanel docks children in the order they are added: the header, then the success
        // banner, then the error banner, all at the top. The body is added last so it fills
        // whatever space remains.
        root.Children.Add(BuildHeader());
        // Shown only while Toast is non-null. The error banner below is shown only while Error is
        // non-null, and the two are independent, so both can appear together.
        root.Children.Add(BuildSuccessBanner());
        root.Children.Add(BuildErrorBanner());

        // A plain Panel puts all its children in one cell, so the invoice picker and the editor
        // sit on top of each other. Their opposite Picking bindings leave only one of
        // them visible.
        var body = new Panel();
        root.Children.Add(body);
        // The picker is added before the editor, so the editor draws on top wherever both cover
        // the same area. The Picking bindings decide which of the two is actually seen.
        body.Children.Add(BuildInvoicePicker());

        // The left side takes all width not used by the fixed 370-pixel summary column. For
        // example, a 1200-pixel editor leaves 830 pixels for the source and lines cards.
        var editor = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,370"),
            [!Visual.IsVisibleProperty] = new Binding("!Picking"),
        };
        body.Children.Add(editor);

        var left = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        editor.Children.Add(left);
        // The source card stays in row 0 (Auto). The lines card and the posted card are both
        // placed in row 1 (*), and their HasSource and IsPosted bindings decide what shows there.
        left.Children.Add(BuildSourceCard());
        left.Children.Add(BuildLinesCard());
        left.Children.Add(BuildPostedCard());

        // BuildSummaryCard places itself in column 1, the fixed 370-pixel column.
        editor.Children.Add(BuildSummaryCard());
    }

    /// <summary>
    /// The title block sits in the star column and the print button in the Auto column at the
    /// opposite edge.
    /// </summary>
    private Control BuildHeader()
    {
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 12),
        };
        // The header sets its own dock side, so BuildLayout only has to add it to the root.
        DockPanel.SetDock(header, Dock.Top);

        var titleStack = new StackPanel();
        header.Children.Add(titleStack);

        // Zero padding and the "link" class make the back control look like inline link text.
        // Clicking it runs BackCommand.
        var backButton = new Button
        {
            Padding = new Thickness(0),
            [!Button.CommandProperty] = new Binding("BackCommand"),
        };
        backButton.Classes.Add("link");
        var backContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        backContent.Children.Add(CreateIcon("chevron-right", 14, "Primary"));
        var backText = new TextBlock { Text = "المشتريات والموردون" };
        backText.SetValue(TextBlock.ForegroundProperty, Res("Primary"));
        backContent.Children.Add(backText);
        backButton.Content = backContent;
        titleStack.Children.Add(backButton);

        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        // The title text comes from TitleText and is styled by the "h1" class. The status badge
        // beside it gets both a key and a display text from the view model.
        var title = new TextBlock { [!TextBlock.TextProperty] = new Binding("TitleText") };
        title.Classes.Add("h1");
        titleRow.Children.Add(title);
        titleRow.Children.Add(new StatusBadge
        {
            [!StatusBadge.StatusProperty] = new Binding("StatusKey"),
            [!StatusBadge.TextProperty] = new Binding("StatusText"),
        });
        titleStack.Children.Add(titleRow);

        // Printing is offered only once a source invoice exists. Top alignment keeps the button
        // level with the back link rather than centered on the taller title block.
        var printButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Top,
            [!Button.CommandProperty] = new Binding("PrintCommand"),
            [!Visual.IsVisibleProperty] = new Binding("HasSource"),
        };
        Grid.SetColumn(printButton, 1);
        var printContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 7 };
        printContent.Children.Add(CreateIcon("printer", 15));
        printContent.Children.Add(new TextBlock { Text = "طباعة الفاتورة" });
        printButton.Content = printContent;
        header.Children.Add(printButton);

        return header;
    }

    private Control BuildSuccessBanner()
    {
        // ObjectConverters.IsNotNull hides the banner only for null, so an empty Toast string
        // still shows an empty banner.
        var banner = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9, 12, 9),
            Margin = new Thickness(0, 0, 0, 10),
            [!Visual.IsVisibleProperty] = new Binding("Toast") { Converter = ObjectConverters.IsNotNull },
        };
        DockPanel.SetDock(banner, Dock.Top);
        // Res returns object?, so resource brushes go through SetValue rather than the typed
        // Background initializer.
        banner.SetValue(Border.BackgroundProperty, Res("OkBg"));

        var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // Passing no size keeps the Icon's own width and height; only the brush is set.
        content.Children.Add(CreateIcon("circle-check", null, "Ok"));
        // Wrapping lets a long message grow the banner's height instead of running past its width.
        var message = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("Toast"),
        };
        message.SetValue(TextBlock.ForegroundProperty, Res("Ok"));
        content.Children.Add(message);
        banner.Child = content;

        return banner;
    }

    /// <summary>
    /// Built like the success banner, but it has no icon and uses the LateBg and Late brushes. Like
    /// the success banner, an empty Error string still shows it.
    /// </summary>
    private Control BuildErrorBanner()
    {
        var banner = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9, 12, 9),
            Margin = new Thickness(0, 0, 0, 10),
            [!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
        };
        DockPanel.SetDock(banner, Dock.Top);
        banner.SetValue(Border.BackgroundProperty, Res("LateBg"));

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            [!TextBlock.TextProperty] = new Binding("Error"),
        };
        message.SetValue(TextBlock.ForegroundProperty, Res("Late"));
        banner.Child = message;

        return banner;
    }

    /// <summary>
    /// Visible only while Picking is true. The card is capped at 900 pixels wide and top-aligned,
    /// so it does not stretch over the whole body.
    /// </summary>
    private Control BuildInvoicePicker()
    {
        var card = new Border
        {
            Padding = new Thickness(18, 16, 18, 16),
            VerticalAlignment = VerticalAlignment.Top,
            MaxWidth = 900,
            [!Visual.IsVisibleProperty] = new Binding("Picking"),
        };
        card.Classes.Add("card");

        var stack = new StackPanel { Spacing = 10 };
        card.Child = stack;

        var pickerHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        var titles = new StackPanel { Spacing = 3 };
        titles.Children.Add(CreateClassedText("من أي فاتورة يُرَدّ؟", "h3"));
        titles.Children.Add(CreateClassedText("المردود يكون دائماً من فاتورة مستلمة: تخرج كل قطعة بالتكلفة التي دخلت بها.", "small"));
        pickerHeader.Children.Add(titles);

        // Shown only when HasSource is true. With no invoice chosen yet, the picker offers no
        // close button here.
        var closeButton = new Button
        {
            Content = "إغلاق",
            [!Button.CommandProperty] = new Binding("ClosePickerCommand"),
            [!Visual.IsVisibleProperty] = new Binding("HasSource"),
        };
        closeButton.Classes.Add("sm");
        Grid.SetColumn(closeButton, 1);
        pickerHeader.Children.Add(closeButton);
        stack.Children.Add(pickerHeader);

        // The search glyph sits inside the text box through InnerLeftContent, 10 pixels in from
        // the box's left edge.
        var searchIcon = CreateIcon("search", 15, "Muted");
        searchIcon.Margin = new Thickness(10, 0, 0, 0);
        // TextBox.Text binds two-way by default, so each edit is written back to PickQuery.
        // Nothing here filters the list itself.
        stack.Children.Add(new TextBox
        {
            Watermark = "ابحث برقم الفاتورة أو رقم فاتورة المورد أو اسم المورد أو الصنف",
            InnerLeftContent = searchIcon,
            [!TextBox.TextProperty] = new Binding("PickQuery"),
        });

        // Each PurchaseRowVm in PickRows is drawn by BuildInvoiceRow, whose row button runs the
        // pick command for that item.
        stack.Children.Add(new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<PurchaseRowVm>((row, _) => BuildInvoiceRow(row)),
            [!ItemsControl.ItemsSourceProperty] = new Binding("PickRows"),
        });

        return card;
    }

    /// <summary>
    /// Shown only when HasSource is true. It sits in the Auto row 0 of the left grid, so its height
    /// follows its content.
    /// </summary>
    private Control BuildSourceCard()
    {
        var card = new Border
        {
            Padding = new Thickness(18, 14, 18, 14),
            Margin = new Thickness(0, 0, 0, 12),
            [!Visual.IsVisibleProperty] = new Binding("HasSource"),
        };
        card.Classes.Add("card");

        // Seven columns: the icon, the stretching invoice title, four fields in columns 2–5, and
        // the change button in column 6. CreateSourceField takes the column index it is given.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto,Auto,Auto") };
        card.Child = grid;

        // A fixed 44-pixel square with 11-pixel radius holds the file icon on the Blue50
        // background.
        var iconBox = new Border
        {
            Width = 44,
            Height = 44,
            CornerRadius = new CornerRadius(11),
            VerticalAlignment = VerticalAlignment.Center,
            Child = CreateIcon("file-text", 20, "Primary"),
        };
        iconBox.SetValue(Border.BackgroundProperty, Res("Blue50"));
        grid.Children.Add(iconBox);

        // This is the only star column, so the invoice title absorbs any width shortage and trims
        // with an ellipsis while the four Auto fields keep their natural widths.
        var invoiceField = new StackPanel
        {
            Margin = new Thickness(12, 0, 12, 0),
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(invoiceField, 1);
        invoiceField.Children.Add(CreateCaption("يُرَدّ من فاتورة الشراء"));
        invoiceField.Children.Add(new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 15,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("SourceTitle"),
        });
        grid.Children.Add(invoiceField);

        // The date is forced left-to-right and right-aligned so its digits and separators stay in
        // order under the caption.
        var dateField = CreateSourceField(2, "التاريخ");
        dateField.Children.Add(new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right,
            [!TextBlock.TextProperty] = new Binding("SourceDate"),
        });
        grid.Children.Add(dateField);

        // "Source.Warehouse" walks into the view model's Source object. While Source is null the
        // text stays empty, and the card is hidden then unless HasSource says otherwise.
        var warehouseField = CreateSourceField(3, "المخزن");
        warehouseField.Children.Add(new TextBlock
        {
            FontWeight = FontWeight.Bold,
            TextTrimming = TextTrimming.CharacterEllipsis,
            [!TextBlock.TextProperty] = new Binding("Source.Warehouse"),
        });
        grid.Children.Add(warehouseField);

        var totalField = CreateSourceField(4, "مبلغ الفاتورة");
        totalField.Children.Add(new TextBlock
        {
            FontWeight = FontWeight.Bold,
            [!TextBlock.TextProperty] = new Binding("SourceTotal"),
        });
        grid.Children.Add(totalField);

        var freightField = CreateSourceField(5, "النقل");
        freightField.Children.Add(new TextBlock
        {
            FontWeight = FontWeight.Bold,
            [!TextBlock.TextProperty] = new Binding("SourceTransport"),
        });
        grid.Children.Add(freightField);

        // Changing the source invoice is offered only while IsEditable is true; it runs
        // OtherInvoiceCommand.
        var changeButton = new Button
        {
            VerticalAlignment = VerticalAlignment.Center,
            [!Button.CommandProperty] = new Binding("OtherInvoiceCommand"),
            [!Visual.IsVisibleProperty] = new Binding("IsEditable"),
        };
        changeButton.Classes.Add("sm");
        Grid.SetColumn(changeButton, 6);
        var changeContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        changeContent.Children.Add(CreateIcon("refresh-cw", 13));
        changeContent.Children.Add(new TextBlock { Text = "فاتورة أخرى" });
        changeButton.Content = changeContent;
        grid.Children.Add(changeButton);

        return card;
    }

    private Control BuildLinesCard()
    {
        // Shown only while HasSource is true. It shares row 1 of the left grid with the posted
        // card built next.
        var card = new Border { [!Visual.IsVisibleProperty] = new Binding("HasSource") };
        Grid.SetRow(card, 1);
        card.Classes.Add("card");

        var dock = new DockPanel();
        card.Child = dock;

        var titleRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 10,
            Margin = new Thickness(18, 14, 18, 14),
        };
        DockPanel.SetDock(titleRow, Dock.Top);
        titleRow.Children.Add(CreateClassedText("ما يُرَدّ من هذه الفاتورة", "h3"));
        // The note states the cap on each line. For example, 10 bought with 3 already returned
        // leaves at most 7 for this return.
        var limitNote = CreateClassedText("لا يمكن ردّ أكثر مما اشتُري منها ناقص ما رُدّ سابقاً", "small");
        limitNote.VerticalAlignment = VerticalAlignment.Center;
        titleRow.Children.Add(limitNote);
        dock.Children.Add(titleRow);

        // Docked to the bottom before the table header and the list are added, so the footer stays
        // pinned under the scrolling list.
        var footer = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Margin = new Thickness(18, 12, 18, 14),
        };
        DockPanel.SetDock(footer, Dock.Bottom);

        // The 8-pixel inner margins on the reason and note fields give a 16-pixel gap between the
        // two equal columns.
        var reasonField = new StackPanel { Margin = new Thickness(0, 0, 8, 0) };
        reasonField.Children.Add(CreateCaption("سبب الرد"));
        // MinimumPrefixLength 0 opens the suggestions before anything is typed, and Contains
        // matches anywhere in a suggestion. Text is bound to Reason, so wording that is not in the
        // list is kept as typed.
        reasonField.Children.Add(new AutoCompleteBox
        {
            FilterMode = AutoCompleteFilterMode.Contains,
            MinimumPrefixLength = 0,
            Watermark = "عيب في الصنع، تلف أثناء النقل…",
            [!AutoCompleteBox.TextProperty] = new Binding("Reason"),
            [!AutoCompleteBox.ItemsSourceProperty] = new Binding("Reasons"),
        });
        footer.Children.Add(reasonField);

        var noteField = new StackPanel { Margin = new Thickness(8, 0, 0, 0) };
        Grid.SetColumn(noteField, 1);
        noteField.Children.Add(CreateCaption("ملاحظة"));
        noteField.Children.Add(new TextBox
        {
            Watermark = "مثلاً: وصلت الخزانتان بباب مكسور، أُبلغ المورد هاتفياً",
            [!TextBox.TextProperty] = new Binding("Note"),
        });
        footer.Children.Add(noteField);
        dock.Children.Add(footer);

        // The header is a separate Grid and shares no column sizing with the rows below. Each row
        // has to use the same six column definitions to stay aligned under its header cell.
        var tableHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("2.4*,0.8*,0.8*,1.3*,140,1.1*") };
        // Fixed 140 pixels go to the quantity column first, and the stars split the rest by 6.4.
        // For example, 780 pixels leave 640, or 100 per star, giving 240, 80, 80, 130, 140 and
        // 110.
        DockPanel.SetDock(tableHeader, Dock.Top);
        tableHeader.Classes.Add("th");
        // Header cells only set their column. Their look comes from the "th" class on the grid.
        tableHeader.Children.Add(CreateHeaderCell("الصنف", 0));
        tableHeader.Children.Add(CreateHeaderCell("اشتُري · رُدّ", 1));
        tableHeader.Children.Add(CreateHeaderCell("يمكن ردّه", 2));
        tableHeader.Children.Add(CreateHeaderCell("تكلفة القطعة", 3));
        tableHeader.Children.Add(CreateHeaderCell("كمية الرد", 4));
        tableHeader.Children.Add(CreateHeaderCell("قيمة الرد", 5));
        dock.Children.Add(tableHeader);

        // This is added after the title, footer and header are docked. As the DockPanel's last
        // child, the list takes the remaining height and scrolls inside it.
        dock.Children.Add(new ScrollViewer
        {
            Content = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<ReturnLineVm>((line, _) => BuildReturnLineRow(line)),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Lines"),
            },
        });

        return card;
    }

    private Control BuildPostedCard()
    {
        // Visible only while IsReadOnly is true. Every path below starts at Saved, the stored
        // return record.
        var card = new Border { [!Visual.IsVisibleProperty] = new Binding("IsReadOnly") };
        Grid.SetRow(card, 1);
        card.Classes.Add("card");

        var dock = new DockPanel();
        card.Child = dock;

        var titles = new StackPanel { Margin = new Thickness(18, 14, 18, 14), Spacing = 3 };
        DockPanel.SetDock(titles, Dock.Top);

        // The heading is built from inline runs rather than one formatted string, so the number
        // and the date each keep a separate binding joined by a fixed separator.
        var heading = new TextBlock
        {
            Inlines = new InlineCollection
            {
                CreateBoundRun("Saved.No"),
                new Run { Text = "  ·  " },
                CreateBoundRun("Saved.Date"),
            },
        };
        heading.Classes.Add("h3");
        titles.Children.Add(heading);

        var details = new TextBlock
        {
            Inlines = new InlineCollection
            {
                CreateBoundRun("Saved.SupplierName"),
                new Run { Text = "  ·  " },
                CreateBoundRun("Saved.Reason"),
            },
        };
        details.Classes.Add("small");
        titles.Children.Add(details);
        dock.Children.Add(titles);

        var tableHeader = new Grid { ColumnDefinitions = new ColumnDefinitions("2.4*,0.7*,1.2*,2.4*") };
        // The four star columns split the width by 6.7. For example, 670 pixels give 240, 70, 120
        // and 240.
        DockPanel.SetDock(tableHeader, Dock.Top);
        tableHeader.Classes.Add("th");
        tableHeader.Children.Add(CreateHeaderCell("الصنف", 0));
        tableHeader.Children.Add(CreateHeaderCell("الكمية", 1));
        tableHeader.Children.Add(CreateHeaderCell("تكلفة القطعة", 2));
        tableHeader.Children.Add(CreateHeaderCell("القطع", 3));
        dock.Children.Add(tableHeader);

        // Each PurchaseReturnLineDto in Saved.Lines is drawn by BuildPostedLineRow inside a scroll
        // area that fills the rest of the card.
        dock.Children.Add(new ScrollViewer
        {
            Content = new ItemsControl
            {
                ItemTemplate = new FuncDataTemplate<PurchaseReturnLineDto>((line, _) => BuildPostedLineRow(line)),
                [!ItemsControl.ItemsSourceProperty] = new Binding("Saved.Lines"),
            },
        });

        return card;
    }

    private Control BuildSummaryCard()
    {
        // Zero padding lets the navy total box reach the card edges. ClipToBounds keeps it from
        // drawing outside the card.
        var card = new Border
        {
            Margin = new Thickness(12, 0, 0, 0),
            Padding = new Thickness(0),
            ClipToBounds = true,
        };
        Grid.SetColumn(card, 1);
        card.Classes.Add("card");

        var dock = new DockPanel();
        card.Child = dock;

        // Docked to the top, the navy box spans the full card width because the card has no
        // padding.
        var totalBox = new Border { Padding = new Thickness(20, 16, 20, 16) };
        DockPanel.SetDock(totalBox, Dock.Top);
        totalBox.SetValue(Border.BackgroundProperty, Res("Navy900"));

        // The caption takes its natural width, and the amount block is left-aligned in the
        // remaining star column.
        var totalGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        totalGrid.Children.Add(new TextBlock
        {
            Text = "قيمة المردود",
            Foreground = new ImmutableSolidColorBrush(SoftText),
            VerticalAlignment = VerticalAlignment.Center,
        });

        // Forced LeftToRight so the figure is always followed by "DA" and its digits are not
        // reordered by a right-to-left parent.
        var amount = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Left,
            FlowDirection = FlowDirection.LeftToRight,
            Spacing = 6,
        };
        Grid.SetColumn(amount, 1);
        amount.Children.Add(new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(White),
            FontSize = 30,
            FontWeight = FontWeight.Bold,
            [!TextBlock.TextProperty] = new Binding("TotalAmount"),
        });
        amount.Children.Add(new TextBlock
        {
            Text = "DA",
            Foreground = new ImmutableSolidColorBrush(SoftText),
            FontSize = 15,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(0, 0, 0, 5),
        });
        totalGrid.Children.Add(amount);
        totalBox.Child = totalGrid;
        dock.Children.Add(totalBox);

        // Actions are docked to the bottom before the details are added. The details, as the last
        // child, then fill the space between the total box and the buttons.
        dock.Children.Add(BuildActions());
        dock.Children.Add(BuildSummaryDetails());

        return card;
    }

    /// <summary>
    /// The whole action block, including approve, draft and cancel, is hidden while IsEditable is
    /// false.
    /// </summary>
    private Control BuildActions()
    {
        var actions = new StackPanel
        {
            Spacing = 10,
            Margin = new Thickness(18, 12, 18, 14),
            [!Visual.IsVisibleProperty] = new Binding("IsEditable"),
        };
        DockPanel.SetDock(actions, Dock.Bottom);

        // The "!IsBusy" binding disables approving while the view model reports work in progress,
        // so the command cannot be started again mid-run.
        var postButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            MinHeight = 46,
            [!Button.CommandProperty] = new Binding("ApproveCommand"),
            [!InputElement.IsEnabledProperty] = new Binding("!IsBusy"),
        };
        postButton.Classes.Add("primary");
        var postContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var checkIcon = CreateIcon("check", 17);
        // The icon is set white explicitly because CreateIcon without a brush key leaves its
        // foreground untouched.
        checkIcon.SetValue(Icon.ForegroundProperty, new ImmutableSolidColorBrush(White));
        postContent.Children.Add(checkIcon);
        postContent.Children.Add(new TextBlock
        {
            Text = "اعتماد المردود",
            Foreground = new ImmutableSolidColorBrush(White),
            FontSize = 14,
        });
        postButton.Content = postContent;
        actions.Children.Add(postButton);

        var draftButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            MinHeight = 44,
            [!Button.CommandProperty] = new Binding("SaveDraftCommand"),
        };
        var draftContent = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        draftContent.Children.Add(CreateIcon("save", 16));
        draftContent.Children.Add(new TextBlock { Text = "حفظ كمسودة", FontSize = 14 });
        draftButton.Content = draftContent;
        actions.Children.Add(draftButton);

        // Both the saved-state text and its color come from the view model, so SavedFg must supply
        // a brush.
        actions.Children.Add(new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            FontSize = 12,
            [!TextBlock.TextProperty] = new Binding("SavedText"),
            [!TextBlock.ForegroundProperty] = new Binding("SavedFg"),
        });

        // Shown only when CanCancel is true and the parent action panel is visible, because a
        // hidden parent hides it as well.
        var cancelButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Content = "إلغاء هذه المسودة",
            FontSize = 12,
            [!Button.CommandProperty] = new Binding("CancelCommand"),
            [!Visual.IsVisibleProperty] = new Binding("CanCancel"),
        };
        cancelButton.Classes.Add("link");
        // The Late brush is applied after the "link" class is added. A local value set this way
        // takes precedence over style setters.
        cancelButton.SetValue(TemplatedControl.ForegroundProperty, Res("Late"));
        actions.Children.Add(cancelButton);

        return actions;
    }

    private Control BuildSummaryDetails()
    {
        var stack = new StackPanel();

        // The pieces row is shown whether or not a source invoice is chosen.
        var piecesRow = CreateSummaryRow("القطع", "PiecesText");
        stack.Children.Add(piecesRow.Row);
        stack.Children.Add(CreateDivider());

        // Both balance rows depend on a chosen invoice, so they are hidden together until
        // HasSource is true.
        var balances = new StackPanel { [!Visual.IsVisibleProperty] = new Binding("HasSource") };
        balances.Children.Add(CreateSummaryRow("المستحق للمورد الآن", "BalanceNow").Row);
        balances.Children.Add(CreateDivider());
        // The value block is returned alongside the row so the after-posting balance can be
        // colored with the Ok brush.
        var afterRow = CreateSummaryRow("بعد اعتماد المردود", "BalanceAfter");
        // A local SetValue on the value block takes precedence over its default foreground, so
        // only this figure is colored Ok.
        afterRow.Value.SetValue(TextBlock.ForegroundProperty, Res("Ok"));
        balances.Children.Add(afterRow.Row);
        stack.Children.Add(balances);

        // Two static notes follow the totals. Blue50 and Surface2 are resource keys passed to
        // CreateHint and resolved through Res.
        stack.Children.Add(CreateHint("Blue50", "info",
            "تخرج كل قطعة بالتكلفة التي دخلت بها المخزن من هذه الفاتورة: سعر المورد مع حصتها من النقل. فلا يبقى فرق في قيمة المخزون."));
        stack.Children.Add(CreateHint("Surface2", "package",
            "للأصناف ذات الرقم التسلسلي تختار القطع نفسها. لا تظهر إلا القطع الموجودة في المخزن."));

        // This is wrapped in a ScrollViewer because it gets only the height left between the total
        // box and the actions, and the wrapped hints can exceed it.
        return new ScrollViewer { Content = stack };
    }

    /// <summary>
    /// Returns the row for layout and the value TextBlock separately so callers can restyle the
    /// value.
    /// </summary>
    private static (Grid Row, TextBlock Value) CreateSummaryRow(string caption, string valuePath)
    {
        // The caption fills the star column and the bold value sits at the far edge in the Auto
        // column. The valuePath is bound against the view model in the DataContext.
        var row = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(20, 12, 20, 12),
        };
        row.Children.Add(CreateClassedText(caption, "muted"));
        var value = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            [!TextBlock.TextProperty] = new Binding(valuePath),
        };
        Grid.SetColumn(value, 1);
        row.Children.Add(value);
        return (row, value);
    }

    /// <summary>
    /// The backgroundKey is a resource key resolved once through Res, not a color value.
    /// </summary>
    private static Control CreateHint(string backgroundKey, string iconKind, string text)
    {
        var hint = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(18, 10, 18, 0),
        };
        hint.SetValue(Border.BackgroundProperty, Res(backgroundKey));

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        var icon = CreateIcon(iconKind, 16, "Primary");
        // The icon is top-aligned with a 2-pixel offset so it lines up with the first line of text
        // when the message wraps.
        icon.VerticalAlignment = VerticalAlignment.Top;
        icon.Margin = new Thickness(0, 2, 8, 0);
        grid.Children.Add(icon);

        var message = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 12.5,
            Text = text,
        };
        Grid.SetColumn(message, 1);
        message.SetValue(TextBlock.ForegroundProperty, Res("Ink2"));
        grid.Children.Add(message);

        hint.Child = grid;
        return hint;
    }

    /// <summary>
    /// Returns the panel with its caption already added and its column set. The caller appends the
    /// value TextBlock and adds the panel to the grid.
    /// </summary>
    private static StackPanel CreateSourceField(int column, string caption)
    {
        var field = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(8, 0, 8, 0),
        };
        Grid.SetColumn(field, column);
        field.Children.Add(CreateCaption(caption));
        return field;
    }

    /// <summary>
    /// Each call creates a separate Run whose text follows the given path from the DataContext.
    /// </summary>
    private static Run CreateBoundRun(string path)
    {
        // Forced OneWay: these runs only display the posted record and never write back to it.
        return new Run { [!Run.TextProperty] = new Binding(path) { Mode = BindingMode.OneWay } };
    }

    /// <summary>
    /// The divider has no size or brush of its own; the "divider" class must supply them.
    /// </summary>
    private static Border CreateDivider()
    {
        var divider = new Border();
        divider.Classes.Add("divider");
        return divider;
    }

    private static TextBlock CreateCaption(string text)
    {
        return CreateClassedText(text, "lbl");
    }

    /// <summary>
    /// Shared by captions, headings and notes; the look comes entirely from styleClass.
    /// </summary>
    private static TextBlock CreateClassedText(string text, string styleClass)
    {
        var block = new TextBlock { Text = text };
        block.Classes.Add(styleClass);
        return block;
    }

    /// <summary>
    /// Header cells carry no class of their own, so the "th" class on the parent grid styles them.
    /// </summary>
    private static TextBlock CreateHeaderCell(string text, int column)
    {
        var cell = new TextBlock { Text = text };
        Grid.SetColumn(cell, column);
        return cell;
    }

    /// <summary>
    /// A null size leaves the Icon's own width and height. A null brushKey leaves its foreground
    /// untouched.
    /// </summary>
    private static Icon CreateIcon(string kind, double? size = null, string? brushKey = null)
    {
        var icon = new Icon { Kind = kind };
        // The pattern match only applies a size when one is given. Width and height are always set
        // to the same value.
        if (size is double s)
        {
            icon.Width = s;
            icon.Height = s;
        }
        if (brushKey != null)
        {
            icon.SetValue(Icon.ForegroundProperty, Res(brushKey));
        }
        return icon;
    }

    /// <summary>
    /// Resources are looked up once, when the control is built, and stored as plain values. Later
    /// changes to an app resource are not picked up. With no current Application the result is
    /// null.
    /// </summary>
    private static object? Res(string key)
    {
        // FindResource searches the Application's resources and themes for the key. A missing key
        // gives null, which callers pass on as a property value.
        return Application.Current?.FindResource(key);
    }
}
