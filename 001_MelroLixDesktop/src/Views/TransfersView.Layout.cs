/*
 * Builds the whole transfers page in code and puts it in Content: a header with a new-transfer
 * button, success and error notices, and a two-column area with a filtered transfer list on the
 * left and either a new-transfer form or a transfer's detail on the right. Every changing value
 * and every action comes from bindings by property name against the view's DataContext, so the
 * view model's property and command names must match these strings exactly. Brushes are read from
 * application resources once, while the tree is built, and are not rebound afterwards. Row
 * controls for the lists and combos come from helper builders outside this layout.
 */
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
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;
public partial class TransfersView : UserControl
{
    /// <summary>
    /// Looks up an application resource by key and returns it only if it is a brush. It returns
    /// null when there is no current Application, when the key is missing, or when the value is not
    /// an IBrush. The result is assigned as a plain value, so a control keeps the brush that
    /// existed when BuildLayout ran. A resource swapped in later does not reach controls that are
    /// already built.
    /// </summary>
    private static IBrush? Res(string key) => Application.Current?.FindResource(key) as IBrush;

    /// <summary>
    /// Builds the full control tree in one object-initializer expression and assigns it to Content,
    /// so each call replaces any earlier tree. No control is kept in a field, so the built controls
    /// can only be reached through the tree or through their bindings. Because the Res lookups
    /// happen here, the resources must already be loaded when this runs, or those brushes come out
    /// null.
    /// </summary>
    private void BuildLayout()
    {
        // Children without a Dock setting fill what is left, because DockPanel fills with its last
        // child by default. The header, success notice and error notice all dock to the top and
        // stack in the order they are declared. The undocked two-column grid at the end takes all
        // remaining space. A hidden notice takes no room. If Toast and Error are both non-null,
        // both notices show, with the success notice above the error notice.
        Content = new DockPanel
        {
            Margin = new Thickness(24, 20, 24, 20),
            Children =
            {
                // Page header
                new Grid
                {
                    // The "*,Auto" columns give the button exactly its own width and give the
                    // title stack everything else. Bottom alignment keeps the button level with
                    // the last line of the text stack rather than its first. If StartCreateCommand
                    // is renamed on the view model, this binding finds nothing and the button gets
                    // no command.
                    [DockPanel.DockProperty] = Dock.Top,
                    ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                    Margin = new Thickness(0, 0, 0, 14),
                    Children =
                    {
                        new StackPanel
                        {
                            // This stack has no column set, so it sits in column 0. It shows three
                            // fixed lines: a small breadcrumb, the main title and a muted line
                            // about how sent units stay in transit until the receiving shop scans
                            // them. Their sizes and colours come from styles that match the
                            // "small", "h1" and "muted" classes, not from this code.
                            Children =
                            {
                                new TextBlock { Text = "المخزون ‹ التحويلات", Classes = { "small" } },
                                new TextBlock { Classes = { "h1" }, Text = "التحويلات بين المحلات" },
                                new TextBlock
                                {
                                    Classes = { "muted" },
                                    Text = "القطع المرسلة تبقى «في الطريق» حتى يمسح المحل المستلم أرقامها. لا تضيع قطعة بين محلين."
                                }
                            }
                        },
                        new Button
                        {
                            [Grid.ColumnProperty] = 1,
                            Classes = { "primary" },
                            VerticalAlignment = VerticalAlignment.Bottom,
                            [!Button.CommandProperty] = new Binding("StartCreateCommand"),
                            Content = new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 7,
                                Children =
                                {
                                    new Icon { Kind = "plus", Width = 16, Height = 16, Foreground = Brushes.White },
                                    new TextBlock { Text = "تحويل جديد", Foreground = Brushes.White }
                                }
                            }
                        }
                    }
                },

                // Success notice
                new Border
                {
                    [DockPanel.DockProperty] = Dock.Top,
                    Background = Res("OkBg"),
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
                            new Icon { Kind = "circle-check", Foreground = Res("Ok") },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("Toast"),
                                Foreground = Res("Ok"),
                                FontWeight = FontWeight.SemiBold
                            }
                        }
                    }
                },

                // Error notice
                new Border
                {
                    [DockPanel.DockProperty] = Dock.Top,
                    Background = Res("LateBg"),
                    CornerRadius = new CornerRadius(10),
                    Padding = new Thickness(12, 9, 12, 9),
                    Margin = new Thickness(0, 0, 0, 12),
                    [!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
                    Child = new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("Error"),
                        Foreground = Res("Late"),
                        TextWrapping = TextWrapping.Wrap
                    }
                },

                new Grid
                {
                    ColumnDefinitions = new ColumnDefinitions("380,*"),
                    Children =
                    {
                        // Transfer list with filter
                        new Border
                        {
                            // The new-transfer card and the selected-transfer card both sit in
                            // column 1 and overlap. Only their Creating and HasDetail bindings
                            // decide which one shows, so the view model must never set both to
                            // true. If both are true, the detail card is drawn over the
                            // new-transfer card because it is added later. The list column is
                            // fixed at 380 wide and the right column takes the rest.
                            Classes = { "card" },
                            Margin = new Thickness(0, 0, 12, 0),
                            Child = new DockPanel
                            {
                                Children =
                                {
                                    new Border
                                    {
                                        // The segment bar docks to the top of the list card, so
                                        // the last child, the Panel holding the empty message and
                                        // the list, fills the rest of the card. Left alignment
                                        // lets the bar take only the width of its three segments
                                        // instead of stretching across the 380-wide column. The
                                        // shared GroupName "tf" makes the three radio buttons
                                        // exclusive, so checking one unchecks the other two.
                                        [DockPanel.DockProperty] = Dock.Top,
                                        Margin = new Thickness(12),
                                        Background = Res("Surface2"),
                                        BorderBrush = Res("Line"),
                                        BorderThickness = new Thickness(1),
                                        CornerRadius = new CornerRadius(10),
                                        Padding = new Thickness(3),
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        Child = new StackPanel
                                        {
                                            Orientation = Orientation.Horizontal,
                                            Children =
                                            {
                                                new RadioButton
                                                {
                                                    // IsChecked = true only sets how this segment looks
                                                    // at the start. It does not run SetFilterCommand, so
                                                    // the view model must already start on the "Sent"
                                                    // filter or the highlight and the shown list
                                                    // disagree. The checked state is not bound, so
                                                    // changing the filter from code will not move the
                                                    // highlight. "Sent", "Received" and "All" are passed
                                                    // as plain strings and must match what SetFilterCommand
                                                    // accepts.
                                                    Classes = { "seg" },
                                                    GroupName = "tf",
                                                    Content = "في الطريق",
                                                    IsChecked = true,
                                                    [!Button.CommandProperty] = new Binding("SetFilterCommand"),
                                                    CommandParameter = "Sent"
                                                },
                                                new RadioButton
                                                {
                                                    Classes = { "seg" },
                                                    GroupName = "tf",
                                                    Content = "المستلمة",
                                                    [!Button.CommandProperty] = new Binding("SetFilterCommand"),
                                                    CommandParameter = "Received"
                                                },
                                                new RadioButton
                                                {
                                                    Classes = { "seg" },
                                                    GroupName = "tf",
                                                    Content = "الكل",
                                                    [!Button.CommandProperty] = new Binding("SetFilterCommand"),
                                                    CommandParameter = "All"
                                                }
                                            }
                                        }
                                    },
                                    new Panel
                                    {
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // The empty message and the list share one Panel and
                                                // overlap. IsEmpty alone decides whether the message
                                                // shows, so it must follow the Items collection.
                                                // The row templates ignore their arguments: each row
                                                // gets its item as DataContext and binds from there.
                                                // FuncDataTemplate<TransferDto> matches only items
                                                // of that type.
                                                Text = "لا توجد تحويلات هنا",
                                                Classes = { "muted" },
                                                HorizontalAlignment = HorizontalAlignment.Center,
                                                Margin = new Thickness(0, 30, 0, 30),
                                                [!Visual.IsVisibleProperty] = new Binding("IsEmpty")
                                            },
                                            new ScrollViewer
                                            {
                                                Content = new ItemsControl
                                                {
                                                    [!ItemsControl.ItemsSourceProperty] = new Binding("Items"),
                                                    ItemTemplate = new FuncDataTemplate<TransferDto>((_, _) => (Control)TransferListRow.Build(null))
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        },

                        // New transfer
                        new Border
                        {
                            [Grid.ColumnProperty] = 1,
                            Classes = { "card" },
                            Padding = new Thickness(18, 16, 18, 16),
                            [!Visual.IsVisibleProperty] = new Binding("Creating"),
                            Child = new DockPanel
                            {
                                Children =
                                {
                                    new StackPanel
                                    {
                                        // The top part of the form holds the title, the from/to
                                        // warehouse pickers and the search and note boxes. In the
                                        // "*,Auto,*" grid, the two pickers split the spare width
                                        // equally and the arrow icon gets only its own width plus
                                        // margins. The icon's top margin of 18 lowers it past the
                                        // small labels so it lines up with the combos. Nothing
                                        // here stops From and To from being the same warehouse, so
                                        // any such check has to live in the view model. The search
                                        // and note boxes share a "*,*" grid, so each gets half the
                                        // width.
                                        [DockPanel.DockProperty] = Dock.Top,
                                        Spacing = 10,
                                        Children =
                                        {
                                            new TextBlock { Classes = { "h3" }, Text = "تحويل جديد" },
                                            new Grid
                                            {
                                                ColumnDefinitions = new ColumnDefinitions("*,Auto,*"),
                                                Children =
                                                {
                                                    new StackPanel
                                                    {
                                                        // SelectedItem binds two-way by default in Avalonia,
                                                        // so picking a warehouse writes From. A
                                                        // value set from code shows in the combo only if it
                                                        // matches one of the items in Warehouses. Both
                                                        // combos read the same list and use the same item
                                                        // template.
                                                        Children =
                                                        {
                                                            new TextBlock { Text = "من مخزن", Classes = { "small" }, Margin = new Thickness(0, 0, 0, 4) },
                                                            new ComboBox
                                                            {
                                                                [!ItemsControl.ItemsSourceProperty] = new Binding("Warehouses"),
                                                                [!SelectingItemsControl.SelectedItemProperty] = new Binding("From"),
                                                                ItemTemplate = new FuncDataTemplate<WarehouseDto>((_, _) => BuildNameText())
                                                            }
                                                        }
                                                    },
                                                    new Icon
                                                    {
                                                        [Grid.ColumnProperty] = 1,
                                                        Kind = "arrow-left",
                                                        Width = 20,
                                                        Height = 20,
                                                        Foreground = Res("Gold600"),
                                                        Margin = new Thickness(14, 18, 14, 0)
                                                    },
                                                    new StackPanel
                                                    {
                                                        [Grid.ColumnProperty] = 2,
                                                        Children =
                                                        {
                                                            new TextBlock { Text = "إلى مخزن", Classes = { "small" }, Margin = new Thickness(0, 0, 0, 4) },
                                                            new ComboBox
                                                            {
                                                                [!ItemsControl.ItemsSourceProperty] = new Binding("Warehouses"),
                                                                [!SelectingItemsControl.SelectedItemProperty] = new Binding("To"),
                                                                ItemTemplate = new FuncDataTemplate<WarehouseDto>((_, _) => BuildNameText())
                                                            }
                                                        }
                                                    }
                                                }
                                            },
                                            new Grid
                                            {
                                                ColumnDefinitions = new ColumnDefinitions("*,*"),
                                                Children =
                                                {
                                                    new TextBox
                                                    {
                                                        // Unlike the receive box, this box has no Enter key
                                                        // binding. It only feeds UnitQuery, which updates
                                                        // on every change of the text.
                                                        [!TextBox.TextProperty] = new Binding("UnitQuery"),
                                                        Watermark = "ابحث برقم تسلسلي أو امسحه",
                                                        Margin = new Thickness(0, 0, 8, 0),
                                                        InnerLeftContent = new Icon
                                                        {
                                                            Kind = "scan-line",
                                                            Width = 16,
                                                            Height = 16,
                                                            Foreground = Res("Muted"),
                                                            Margin = new Thickness(12, 0, 0, 0)
                                                        }
                                                    },
                                                    new TextBox
                                                    {
                                                        [Grid.ColumnProperty] = 1,
                                                        [!TextBox.TextProperty] = new Binding("Note"),
                                                        Watermark = "ملاحظة (اختيارية)"
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    new Grid
                                    {
                                        [DockPanel.DockProperty] = Dock.Bottom,
                                        ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"),
                                        Margin = new Thickness(0, 12, 0, 0),
                                        Children =
                                        {
                                            new TextBlock
                                            {
                                                // The action bar docks to the bottom before the
                                                // Available ScrollViewer is added, so that
                                                // ScrollViewer is the last child and fills the space
                                                // between the top form and this bar. If the two were
                                                // swapped, the bar would become the filler and the
                                                // list would shrink to its docked size. PickedText
                                                // takes the star column, and the two buttons take
                                                // only their own widths. The Send button is enabled
                                                // only when both its IsEnabled binding, PickedCount
                                                // through Conv.NotZero, and SendCommand's ability to
                                                // run allow it. Each Available item of type PickUnit
                                                // gets a row from BuildPickUnitRow, and that row
                                                // binds to the item as its DataContext.
                                                [!TextBlock.TextProperty] = new Binding("PickedText"),
                                                FontWeight = FontWeight.Bold,
                                                VerticalAlignment = VerticalAlignment.Center
                                            },
                                            new Button
                                            {
                                                [Grid.ColumnProperty] = 1,
                                                Content = "إلغاء",
                                                Margin = new Thickness(0, 0, 8, 0),
                                                [!Button.CommandProperty] = new Binding("CancelCreateCommand")
                                            },
                                            new Button
                                            {
                                                [Grid.ColumnProperty] = 2,
                                                Classes = { "primary" },
                                                [!Button.CommandProperty] = new Binding("SendCommand"),
                                                [!InputElement.IsEnabledProperty] = new Binding("PickedCount") { Converter = Conv.NotZero },
                                                Content = new StackPanel
                                                {
                                                    Orientation = Orientation.Horizontal,
                                                    Spacing = 7,
                                                    Children =
                                                    {
                                                        new Icon { Kind = "arrow-left-right", Width = 15, Height = 15, Foreground = Brushes.White },
                                                        new TextBlock { Text = "إرسال التحويل", Foreground = Brushes.White }
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    new ScrollViewer
                                    {
                                        Margin = new Thickness(0, 10, 0, 0),
                                        Content = new ItemsControl
                                        {
                                            [!ItemsControl.ItemsSourceProperty] = new Binding("Available"),
                                            ItemTemplate = new FuncDataTemplate<PickUnit>((_, _) => BuildPickUnitRow())
                                        }
                                    }
                                }
                            }
                        },

                        // Detail transfer
                        new Border
                        {
                            [Grid.ColumnProperty] = 1,
                            Classes = { "card" },
                            Padding = new Thickness(18, 16, 18, 16),
                            [!Visual.IsVisibleProperty] = new Binding("HasDetail"),
                            Child = new DockPanel
                            {
                                Children =
                                {
                                    new StackPanel
                                    {
                                        // This card uses the same docking as the new-transfer
                                        // card. The header and receive box sit on top, then the
                                        // column header row, then the units list fills the rest.
                                        // The header row's "2*,1.5*,*" widths line up with the
                                        // unit rows only if BuildTransferUnitRow uses the same widths.
                                        [DockPanel.DockProperty] = Dock.Top,
                                        Spacing = 8,
                                        Children =
                                        {
                                            new Grid
                                            {
                                                // The title block takes the star column and the
                                                // status badge takes the Auto column, aligned to the
                                                // top so that a two-line title does not stretch or
                                                // centre it. The badge's binding to Detail.Status
                                                // has no Mode set, so it uses the default mode of
                                                // StatusBadge.StatusProperty. This differs from the
                                                // runs beside it, which are forced to OneWay.
                                                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                                Children =
                                                {
                                                    new StackPanel
                                                    {
                                                        // The separator runs are literal text, not bindings.
                                                        // If HasDetail is true while Detail is still null,
                                                        // the card shows only the bare arrow on the first
                                                        // line and the dots and the "sent by" label on the
                                                        // second, with no values between them. The first
                                                        // line reads From, arrow, To. The second line reads
                                                        // No, the sender, then SentAt, separated by middle
                                                        // dots.
                                                        Children =
                                                        {
                                                            new TextBlock
                                                            {
                                                                // These runs bind OneWay because the values are only
                                                                // shown and never written back to Detail. While
                                                                // Detail is null the runs stay empty. SentAt has
                                                                // no string format, so it appears however its value
                                                                // converts to text.
                                                                FontSize = 18,
                                                                FontWeight = FontWeight.Bold,
                                                                Inlines = new InlineCollection
                                                                {
                                                                    new Run { [!Run.TextProperty] = new Binding("Detail.From") { Mode = BindingMode.OneWay } },
                                                                    new Run { Text = "  ←  " },
                                                                    new Run { [!Run.TextProperty] = new Binding("Detail.To") { Mode = BindingMode.OneWay } }
                                                                }
                                                            },
                                                            new TextBlock
                                                            {
                                                                Classes = { "small" },
                                                                Inlines = new InlineCollection
                                                                {
                                                                    new Run { [!Run.TextProperty] = new Binding("Detail.No") { Mode = BindingMode.OneWay } },
                                                                    new Run { Text = "  ·  أرسله " },
                                                                    new Run { [!Run.TextProperty] = new Binding("Detail.SentBy") { Mode = BindingMode.OneWay } },
                                                                    new Run { Text = "  ·  " },
                                                                    new Run { [!Run.TextProperty] = new Binding("Detail.SentAt") { Mode = BindingMode.OneWay } }
                                                                }
                                                            }
                                                        }
                                                    },
                                                    new StatusBadge
                                                    {
                                                        [Grid.ColumnProperty] = 1,
                                                        [!StatusBadge.StatusProperty] = new Binding("Detail.Status"),
                                                        VerticalAlignment = VerticalAlignment.Top
                                                    }
                                                }
                                            },
                                            new Border
                                            {
                                                Background = Res("Blue50"),
                                                BorderBrush = Res("Blue200"),
                                                BorderThickness = new Thickness(1),
                                                CornerRadius = new CornerRadius(10),
                                                Padding = new Thickness(12, 10, 12, 10),
                                                [!Visual.IsVisibleProperty] = new Binding("CanReceive"),
                                                Child = new StackPanel
                                                {
                                                    Spacing = 8,
                                                    Children =
                                                    {
                                                        new TextBlock
                                                        {
                                                            // The whole receive box depends on CanReceive. The
                                                            // cancel-transfer button sits inside this box, so it
                                                            // shows only when both CanReceive and CanCancel are
                                                            // true. For example, CanCancel true with CanReceive
                                                            // false shows no cancel button at all. In the
                                                            // "*,Auto,Auto,Auto" grid, the serial box takes the
                                                            // spare width and the add, receive and cancel
                                                            // buttons take their own widths. The receive button
                                                            // has no IsEnabled binding, so ReceiveCommand alone
                                                            // decides whether it can be pressed. ScanText above
                                                            // the row is only displayed.
                                                            [!TextBlock.TextProperty] = new Binding("ScanText"),
                                                            Foreground = Res("Primary"),
                                                            FontWeight = FontWeight.SemiBold
                                                        },
                                                        new Grid
                                                        {
                                                            ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto"),
                                                            Children =
                                                            {
                                                                new TextBox
                                                                {
                                                                    // AddScanCommand takes no parameter and reads
                                                                    // Scan from the view model. The text
                                                                    // reaches Scan on every change, so it is
                                                                    // already there when Enter or the add button fires.
                                                                    // Left-to-right keeps a serial's characters in
                                                                    // typing order whatever the surrounding flow
                                                                    // direction is.
                                                                    [!TextBox.TextProperty] = new Binding("Scan"),
                                                                    Watermark = "الرقم التسلسلي",
                                                                    FlowDirection = FlowDirection.LeftToRight,
                                                                    Margin = new Thickness(0, 0, 8, 0),
                                                                    KeyBindings =
                                                                    {
                                                                        new KeyBinding
                                                                        {
                                                                            // A KeyBinding is not part of the visual or logical
                                                                            // tree, so it does not inherit a DataContext, and a
                                                                            // plain "AddScanCommand" path would have nothing to
                                                                            // resolve against. Setting Source to the view and
                                                                            // reading DataContext.AddScanCommand reaches the
                                                                            // same view model that the add button binds to.
                                                                            // Because the path starts at DataContext, the
                                                                            // binding follows if the view's DataContext is
                                                                            // replaced. Below this box, the column header row
                                                                            // and the Detail.Lines list follow. While Detail is
                                                                            // null the list has no source and shows no rows, and
                                                                            // each StockUnitDto line gets a row from
                                                                            // BuildTransferUnitRow.
                                                                            Gesture = KeyGesture.Parse("Enter"),
                                                                            [!KeyBinding.CommandProperty] = new Binding("DataContext.AddScanCommand") { Source = this }
                                                                        }
                                                                    }
                                                                },
                                                                new Button
                                                                {
                                                                    [Grid.ColumnProperty] = 1,
                                                                    Content = "إضافة",
                                                                    Margin = new Thickness(0, 0, 8, 0),
                                                                    [!Button.CommandProperty] = new Binding("AddScanCommand")
                                                                },
                                                                new Button
                                                                {
                                                                    [Grid.ColumnProperty] = 2,
                                                                    Classes = { "primary" },
                                                                    Margin = new Thickness(0, 0, 8, 0),
                                                                    [!Button.CommandProperty] = new Binding("ReceiveCommand"),
                                                                    Content = new StackPanel
                                                                    {
                                                                        Orientation = Orientation.Horizontal,
                                                                        Spacing = 6,
                                                                        Children =
                                                                        {
                                                                            new Icon { Kind = "check-check", Width = 15, Height = 15, Foreground = Brushes.White },
                                                                            new TextBlock { Text = "استلام", Foreground = Brushes.White }
                                                                        }
                                                                    }
                                                                },
                                                                new Button
                                                                {
                                                                    [Grid.ColumnProperty] = 3,
                                                                    Classes = { "danger" },
                                                                    Content = "إلغاء التحويل",
                                                                    [!Button.CommandProperty] = new Binding("CancelTransferCommand"),
                                                                    [!Visual.IsVisibleProperty] = new Binding("CanCancel")
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    },
                                    new Grid
                                    {
                                        [DockPanel.DockProperty] = Dock.Top,
                                        Classes = { "th" },
                                        ColumnDefinitions = new ColumnDefinitions("2*,1.5*,*"),
                                        Margin = new Thickness(0, 12, 0, 0),
                                        Children =
                                        {
                                            new TextBlock { Text = "الصنف" },
                                            new TextBlock { [Grid.ColumnProperty] = 1, Text = "الرقم التسلسلي" },
                                            new TextBlock { [Grid.ColumnProperty] = 2, Text = "الحالة" }
                                        }
                                    },
                                    new ScrollViewer
                                    {
                                        Content = new ItemsControl
                                        {
                                            [!ItemsControl.ItemsSourceProperty] = new Binding("Detail.Lines"),
                                            ItemTemplate = new FuncDataTemplate<StockUnitDto>((_, _) => BuildTransferUnitRow())
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        };
    }
}
