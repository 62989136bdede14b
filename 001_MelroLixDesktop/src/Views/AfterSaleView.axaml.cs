/*
 * Builds the after-sale requests screen in code rather than markup, and binds every live part to
 * the DataContext by property name, such as Kind, Filter, Creating, Items and the various
 * commands. The root DockPanel stacks the header, a success banner, an error banner and the
 * request form along the top, and the request list takes the remaining space. The form appears
 * only while Creating is true. Within it, NeedsInvoice, IsReturn, NeedsAmount and IsReschedule
 * decide which fields appear. Brushes are read once from resources while the layout is built, so
 * they are stored as fixed values on the controls.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class AfterSaleView : UserControl
{
    /// <summary>
    /// All controls are created during construction, because InitializeComponent only calls
    /// Populate and loads no markup.
    /// </summary>
    public AfterSaleView() => InitializeComponent();

    /// <summary>The layout is built in code; the service provider is only handed on to the row builders, which ignore it.</summary>
    private void InitializeComponent() => Populate(null!, this);

    /// <summary>
    /// The local helpers close over view, so every resource lookup runs against this view. The
    /// whole tree is created once here, and later changes reach it only through bindings.
    /// </summary>
    private static void Populate(IServiceProvider serviceProvider, AfterSaleView view)
    {
        // Brushes are fetched through this helper and passed to SetValue, so each control keeps
        // the value found now, not a reference that follows later resource changes.
        object? Res(string key) => view.FindResource(key);

        // Builds an icon whose foreground comes from the named brush resource. Callers that need a
        // size other than the default set Width and Height on the result afterwards.
        Icon ResourceIcon(string kind, string brushKey)
        {
            var icon = new Icon { Kind = kind };
            icon.SetValue(Icon.ForegroundProperty, Res(brushKey));
            return icon;
        }

        // Gives each input a small caption with a 4-pixel gap below it. The amount caption further
        // down repeats these settings by hand, because its text is bound rather than fixed.
        TextBlock FieldLabel(string text) => new TextBlock
        {
            Text = text,
            Classes = { "small" },
            Margin = new Thickness(0, 0, 0, 4)
        };

        // The same kind string is used both as the command parameter and as the converter
        // parameter for IsChecked. For example, the Fee button sends "Fee" to SetKindCommand, and
        // its checked state comes from Kind passed through Conv.Is with "Fee". The binding is
        // one-way, so the check mark is driven by Kind, not written back to it. The group name
        // keeps these buttons separate from the filter buttons.
        RadioButton KindButton(string text, string kind) => new RadioButton
        {
            Classes = { "seg" },
            GroupName = "ak",
            Content = text,
            [!ToggleButtonIsChecked] = new Binding("Kind") { Converter = Conv.Is, ConverterParameter = kind, Mode = BindingMode.OneWay },
            [!Button.CommandProperty] = new Binding("SetKindCommand"),
            CommandParameter = kind
        };

        // Uses the same pattern as the kind buttons, but with Filter and SetFilterCommand and a
        // group of its own. This means choosing a filter never clears the selected kind.
        RadioButton FilterButton(string text, string filter) => new RadioButton
        {
            Classes = { "seg" },
            GroupName = "af",
            Content = text,
            [!Button.CommandProperty] = new Binding("SetFilterCommand"),
            CommandParameter = filter,
            [!ToggleButtonIsChecked] = new Binding("Filter") { Converter = Conv.Is, ConverterParameter = filter, Mode = BindingMode.OneWay }
        };

        // Wraps a row of segment buttons in one rounded, bordered box. Both the kind selector and
        // the list filter use it, so they share the Surface2 background and the Line border.
        Border SegmentBox(StackPanel buttons)
        {
            var box = new Border
            {
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(3),
                Child = buttons
            };
            box.SetValue(Border.BackgroundProperty, Res("Surface2"));
            box.SetValue(Border.BorderBrushProperty, Res("Line"));
            return box;
        }

        // DockPanel lays out its children in the order they are added: the top-docked ones stack
        // from the top down, and the last child fills whatever space is left.
        var root = new DockPanel { Margin = new Thickness(24, 20, 24, 20) };
        view.Content = root;

        // Header
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 14)
        };
        // Docked first, so the header stays above the banners and the form.
        DockPanel.SetDock(header, Dock.Top);
        root.Children.Add(header);

        // The icon is resized after it is built, because ResourceIcon leaves the size unset.
        var backIcon = ResourceIcon("chevron-right", "Muted");
        backIcon.Width = 13;
        backIcon.Height = 13;

        // The back link collapses whenever CanGoBack is false, and then the breadcrumb text moves
        // to the start of the row.
        var backButton = new Button
        {
            Classes = { "link" },
            FontWeight = FontWeight.Normal,
            [!Button.CommandProperty] = new Binding("BackCommand"),
            [!Visual.IsVisibleProperty] = new Binding("CanGoBack"),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4,
                Children =
                {
                    backIcon,
                    new TextBlock { Text = "رجوع", Classes = { "small" } }
                }
            }
        };

        // This stack has no column set, so it sits in the star column and takes the width the
        // button in column 1 leaves free.
        header.Children.Add(new StackPanel
        {
            Children =
            {
                new StackPanel
                {
                    // Puts the back link and the breadcrumb side by side, 6 pixels apart.
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        backButton,
                        new TextBlock { Text = "المبيعات ‹ ما بعد البيع", Classes = { "small" } }
                    }
                },
                new TextBlock { Classes = { "h1" }, Text = "ما بعد البيع" },
                new TextBlock
                {
                    Classes = { "muted" },
                    Text = "التخفيض والأتعاب والإعدام وإعادة الجدولة والمردود: يطلبها الموظف بسبب، ولا تُطبَّق إلا باعتماد المدير المالي، وتولّد قيودها آلياً."
                }
            }
        });

        // The icon and label are given opaque white directly instead of a resource brush, so they
        // do not change with the theme. The button is bottom-aligned so it lines up with the last
        // line of the header text.
        var newRequestButton = new Button
        {
            Classes = { "primary" },
            VerticalAlignment = VerticalAlignment.Bottom,
            [!Button.CommandProperty] = new Binding("StartCreateCommand"),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 7,
                Children =
                {
                    new Icon { Kind = "plus", Width = 16, Height = 16, Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF) },
                    new TextBlock { Text = "طلب عملية", Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF) }
                }
            }
        };
        // Column 1 is Auto, so the button keeps its natural width at the end of the header row.
        Grid.SetColumn(newRequestButton, 1);
        header.Children.Add(newRequestButton);

        // Success notice
        var noticeText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Toast"),
            FontWeight = FontWeight.SemiBold,
            TextWrapping = TextWrapping.Wrap
        };
        // The text takes the Ok brush, matching the check icon inside the banner.
        noticeText.SetValue(TextBlock.ForegroundProperty, Res("Ok"));

        // IsNotNull is true for an empty string as well, so the view model must set Toast back to
        // null, not to empty, to hide the banner.
        var noticeBanner = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9, 12, 9),
            Margin = new Thickness(0, 0, 0, 12),
            [!Visual.IsVisibleProperty] = new Binding("Toast") { Converter = ObjectConverters.IsNotNull },
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    ResourceIcon("circle-check", "Ok"),
                    noticeText
                }
            }
        };
        // Docked after the header, so the banner pushes the form and the list down while it is
        // shown.
        noticeBanner.SetValue(Border.BackgroundProperty, Res("OkBg"));
        DockPanel.SetDock(noticeBanner, Dock.Top);
        root.Children.Add(noticeBanner);

        // Error notice
        var errorText = new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("Error"),
            TextWrapping = TextWrapping.Wrap
        };
        // Error text uses the Late brush on the LateBg background set below.
        errorText.SetValue(TextBlock.ForegroundProperty, Res("Late"));

        // Visibility follows Error with the same null check as the success banner, so Error has to
        // be reset to null to hide it.
        var errorBanner = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9, 12, 9),
            Margin = new Thickness(0, 0, 0, 12),
            [!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
            Child = errorText
        };
        errorBanner.SetValue(Border.BackgroundProperty, Res("LateBg"));
        DockPanel.SetDock(errorBanner, Dock.Top);
        root.Children.Add(errorBanner);

        // Request form
        var formStack = new StackPanel { Spacing = 12 };

        // The card is shown only while Creating is true. Because it is docked above the list, the
        // list shrinks while a request is being written.
        var formCard = new Border
        {
            Classes = { "card" },
            Padding = new Thickness(18, 16, 18, 16),
            Margin = new Thickness(0, 0, 0, 14),
            [!Visual.IsVisibleProperty] = new Binding("Creating"),
            Child = formStack
        };
        // The card's border brush is set from Blue200, so the open form stands out from the list
        // card below.
        formCard.SetValue(Border.BorderBrushProperty, Res("Blue200"));
        DockPanel.SetDock(formCard, Dock.Top);
        root.Children.Add(formCard);

        // Runs CancelCreateCommand. Placing it in the Auto column keeps it at the end of the
        // form's title row.
        var closeButton = new Button
        {
            Classes = { "sm" },
            Content = "إغلاق",
            [!Button.CommandProperty] = new Binding("CancelCreateCommand")
        };
        Grid.SetColumn(closeButton, 1);

        // The title sits in the star column and the close button in the Auto column.
        formStack.Children.Add(new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Children =
            {
                new TextBlock { Classes = { "h3" }, Text = "طلب عملية ما بعد البيع" },
                closeButton
            }
        });

        // Customer and invoice
        var clearIcon = ResourceIcon("x", "Muted");
        // Set smaller than the back icon, because it sits inside the compact customer pill.
        clearIcon.Width = 14;
        clearIcon.Height = 14;

        // Runs ClearCustomerCommand. Column 1 keeps it beside the customer name and details inside
        // the pill.
        var clearCustomerButton = new Button
        {
            Classes = { "link" },
            [!Button.CommandProperty] = new Binding("ClearCustomerCommand"),
            Content = clearIcon
        };
        Grid.SetColumn(clearCustomerButton, 1);

        // The search box binds to !HasCustomer and the pill binds to HasCustomer, so exactly one
        // of them is shown at a time. The result list below them comes from CustomerResults. Its
        // template ignores both lambda arguments, so each row control gets its item only through
        // the DataContext the ItemsControl gives it.
        var customerColumn = new StackPanel
        {
            Margin = new Thickness(0, 0, 10, 0),
            Children =
            {
                FieldLabel("العميل"),
                new TextBox
                {
                    [!TextBox.TextProperty] = new Binding("CustomerQuery"),
                    Watermark = "ابحث بالاسم أو رقم الحساب",
                    [!Visual.IsVisibleProperty] = new Binding("!HasCustomer")
                },
                new Border
                {
                    Classes = { "pill" },
                    [!Visual.IsVisibleProperty] = new Binding("HasCustomer"),
                    Padding = new Thickness(10, 7, 10, 7),
                    Child = new Grid
                    {
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Children =
                        {
                            new StackPanel
                            {
                                // Shows the customer's full name in bold, with the CustomerMeta
                                // line under it in small text.
                                Children =
                                {
                                    new TextBlock
                                    {
                                        // The pill is hidden while no customer is selected, so a
                                        // null Customer only leaves this text empty.
                                        [!TextBlock.TextProperty] = new Binding("Customer.FullName"),
                                        FontWeight = FontWeight.Bold
                                    },
                                    new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("CustomerMeta"),
                                        Classes = { "small" }
                                    }
                                }
                            },
                            clearCustomerButton
                        }
                    }
                },
                new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("CustomerResults"),
                    ItemTemplate = new FuncDataTemplate<CustomerListItem>((_, _) => (Control)PickerTemplates.BuildCustomerResult(serviceProvider))
                }
            }
        };

        // The invoice picker appears only when NeedsInvoice is true. It sits in the second of
        // two equal columns next to the customer column.
        var invoiceColumn = new StackPanel
        {
            [!Visual.IsVisibleProperty] = new Binding("NeedsInvoice"),
            Children =
            {
                FieldLabel("الفاتورة"),
                new ComboBox
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Invoices"),
                    [!ComboBox.SelectedItemProperty] = new Binding("Invoice"),
                    PlaceholderText = "اختر الفاتورة",
                    ItemTemplate = new FuncDataTemplate<InvoiceSummary>((_, _) => (Control)PickerTemplates.BuildInvoiceItem(serviceProvider))
                }
            }
        };
        // The columns are star-sized, so when NeedsInvoice hides this column it stays empty and
        // the customer column still takes only half the width.
        Grid.SetColumn(invoiceColumn, 1);

        // Customer on the left, invoice on the right, split into equal shares.
        formStack.Children.Add(new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Children = { customerColumn, invoiceColumn }
        });

        // Operation kind
        var kindBox = SegmentBox(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                KindButton("تخفيض", "Discount"),
                KindButton("أتعاب", "Fee"),
                KindButton("إعادة جدولة", "Reschedule"),
                KindButton("مردود", "Return"),
                KindButton("إعدام الدين", "WriteOff"),
                KindButton("إخراج من المعدومة", "WriteOffExit")
            }
        });
        // Aligning it left keeps the box as wide as its six buttons, instead of stretching across
        // the form.
        kindBox.HorizontalAlignment = HorizontalAlignment.Left;
        formStack.Children.Add(kindBox);

        // KindHint is bound under the selector and wraps, so a hint of any length fits the form's
        // width.
        formStack.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("KindHint"),
            Classes = { "muted" },
            TextWrapping = TextWrapping.Wrap
        });

        // Operation details
        formStack.Children.Add(new WrapPanel
        {
            Children =
            {
                new StackPanel
                {
                    // Every field has a fixed width plus a 10-pixel gap, and the WrapPanel moves
                    // fields to a new line when they no longer fit. Hidden fields take no room.
                    // For example, with only IsReschedule true, the row needs 150 + 200 + 420 =
                    // 770 pixels before the reason field wraps. The reason field is always shown,
                    // whatever the kind.
                    Width = 300,
                    Margin = new Thickness(0, 0, 10, 0),
                    [!Visual.IsVisibleProperty] = new Binding("IsReturn"),
                    Children =
                    {
                        FieldLabel("الصنف المردود"),
                        new ComboBox
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Lines"),
                            [!ComboBox.SelectedItemProperty] = new Binding("Line"),
                            ItemTemplate = new FuncDataTemplate<InvoiceLineDto>((_, _) => (Control)PickerTemplates.BuildReturnLineItem(serviceProvider))
                        }
                    }
                },
                new StackPanel
                {
                    Width = 280,
                    Margin = new Thickness(0, 0, 10, 0),
                    [!Visual.IsVisibleProperty] = new Binding("NeedsAmount"),
                    Children =
                    {
                        new TextBlock
                        {
                            // The caption is bound to AmountLabel, so it can change with the kind,
                            // and FieldLabel cannot be used because it takes fixed text. The
                            // amount box below runs left to right, so numbers typed into the
                            // right-to-left form keep their digit order.
                            [!TextBlock.TextProperty] = new Binding("AmountLabel"),
                            Classes = { "small" },
                            Margin = new Thickness(0, 0, 0, 4)
                        },
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("Amount"),
                            FlowDirection = FlowDirection.LeftToRight
                        }
                    }
                },
                new StackPanel
                {
                    Width = 140,
                    Margin = new Thickness(0, 0, 10, 0),
                    [!Visual.IsVisibleProperty] = new Binding("IsReschedule"),
                    Children =
                    {
                        FieldLabel("عدد الأقساط الجديد"),
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("Months"),
                            FlowDirection = FlowDirection.LeftToRight
                        }
                    }
                },
                new StackPanel
                {
                    Width = 190,
                    Margin = new Thickness(0, 0, 10, 0),
                    [!Visual.IsVisibleProperty] = new Binding("IsReschedule"),
                    Children =
                    {
                        FieldLabel("أول استحقاق (اختياري)"),
                        new TextBox
                        {
                            [!TextBox.TextProperty] = new Binding("FirstDue"),
                            FlowDirection = FlowDirection.LeftToRight,
                            Watermark = "yyyy-MM-dd"
                        }
                    }
                },
                new StackPanel
                {
                    Width = 420,
                    Children =
                    {
                        FieldLabel("السبب (إلزامي)"),
                        new TextBox { [!TextBox.TextProperty] = new Binding("Reason") }
                    }
                }
            }
        });

        // The button needs HasCustomer to be true. SubmitCommand can still disable it through its
        // own can-execute state, because a button is enabled only when both allow it.
        formStack.Children.Add(new Button
        {
            Classes = { "primary" },
            HorizontalAlignment = HorizontalAlignment.Left,
            [!Button.CommandProperty] = new Binding("SubmitCommand"),
            [!InputElement.IsEnabledProperty] = new Binding("HasCustomer"),
            Content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 7,
                Children =
                {
                    new Icon { Kind = "check", Width = 16, Height = 16, Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF) },
                    new TextBlock { Text = "إرسال للمدير المالي", Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF) }
                }
            }
        });

        // Request list
        var listPanel = new DockPanel();

        // A single star column holds the list card. The card's 12-pixel right margin keeps it off
        // the root's edge.
        var listGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*") };
        listGrid.Children.Add(new Border
        {
            Classes = { "card" },
            Margin = new Thickness(0, 0, 12, 0),
            Child = listPanel
        });
        // Added last with no dock set, so the DockPanel stretches the list over all the space the
        // header, banners and form leave.
        root.Children.Add(listGrid);

        // The filter box takes its natural width in the Auto column, and the pending summary gets
        // the rest of the row.
        var filterBar = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Margin = new Thickness(14, 12, 14, 12)
        };
        // Docked to the top of the list card, so the rows area added next fills the space below
        // it.
        DockPanel.SetDock(filterBar, Dock.Top);
        listPanel.Children.Add(filterBar);

        // Four filter buttons share one box. Their strings reach SetFilterCommand and are matched
        // against Filter.
        filterBar.Children.Add(SegmentBox(new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children =
            {
                FilterButton("بانتظار الاعتماد", "Pending"),
                FilterButton("المعتمدة", "Approved"),
                FilterButton("المرفوضة", "Rejected"),
                FilterButton("الكل", "All")
            }
        }));

        // Three runs form one line: the bold pending count, fixed text, and the pending total. The
        // total's format puts a left-to-right mark before the number, so the amount and its DA
        // suffix keep their order in right-to-left text. Under a culture with comma grouping,
        // 12345.5 becomes "12,345.50 DA".
        var pendingSummary = new TextBlock
        {
            Classes = { "small" },
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0, 12, 0),
            Inlines = new InlineCollection
            {
                new Run
                {
                    // One-way, because the count is shown only. If Data is null, the run stays
                    // empty rather than failing.
                    [!Run.TextProperty] = new Binding("Data.PendingCount") { Mode = BindingMode.OneWay },
                    FontWeight = FontWeight.Bold
                },
                new Run { Text = " طلباً بانتظار الاعتماد · " },
                new Run
                {
                    [!Run.TextProperty] = new Binding("Data.PendingTotal") { StringFormat = "\u200E{0:#,0.00} DA", Mode = BindingMode.OneWay }
                }
            }
        };
        // Column 1 is the star column, so the summary sits after the filter box and uses whatever
        // width is left.
        Grid.SetColumn(pendingSummary, 1);
        filterBar.Children.Add(pendingSummary);

        // Sized larger than the other icons and centred above the empty-list caption.
        var emptyIcon = ResourceIcon("inbox", "Muted");
        emptyIcon.Width = 34;
        emptyIcon.Height = 34;
        emptyIcon.HorizontalAlignment = HorizontalAlignment.Center;

        // The empty message and the scrolling rows share one cell, and both stay in layout. The
        // message depends only on IsEmpty, not on how many Items there are, so the two must agree.
        // Each row comes from BuildRequestRow, which is given neither the AfterSaleRow item nor
        // the template's second argument.
        listPanel.Children.Add(new Panel
        {
            Children =
            {
                new StackPanel
                {
                    // Kept at the top with a 40-pixel margin, so the message appears near the
                    // filter bar rather than in the middle of a tall list.
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Top,
                    Margin = new Thickness(0, 40, 0, 40),
                    Spacing = 8,
                    [!Visual.IsVisibleProperty] = new Binding("IsEmpty"),
                    Children =
                    {
                        emptyIcon,
                        new TextBlock
                        {
                            Text = "لا توجد عمليات هنا",
                            Classes = { "h3" },
                            HorizontalAlignment = HorizontalAlignment.Center
                        }
                    }
                },
                new ScrollViewer
                {
                    Content = new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Items"),
                        ItemTemplate = new FuncDataTemplate<AfterSaleRow>((_, _) => BuildRequestRow())
                    }
                }
            }
        });

        // Gives the view its own name scope and seals it with Complete. No control built above is
        // given a Name, so the scope stays empty.
        var nameScope = new NameScope();
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Shortens the long property path used by both segment-button helpers, whose file does not
    /// import the Primitives namespace. RadioButton derives from ToggleButton, so the property
    /// applies to these buttons.
    /// </summary>
    private static AvaloniaProperty ToggleButtonIsChecked => Avalonia.Controls.Primitives.ToggleButton.IsCheckedProperty;
}
