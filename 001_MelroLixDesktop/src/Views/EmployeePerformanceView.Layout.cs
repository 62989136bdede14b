/*
 * Builds the employee activity and performance screen in code as a tree of Avalonia controls.
 * Text, commands, visibility and item lists bind by path to the DataContext, and colours come from
 * dynamic resources. InitializeComponent hands the view to PopulateLayout, which fills a DockPanel
 * from the top: a header with a period selector, success and error banners, a row of five stat
 * cards, then a grid holding the activity log and a side panel. Each Build method returns a
 * detached subtree, and small helpers produce the repeated pieces. User choices reach the view
 * model through bound commands with fixed string parameters and through toggle bindings.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class EmployeePerformanceView : UserControl
{
    /// <summary>
    /// Builds the whole visual tree into this view instance.
    /// </summary>
    private void InitializeComponent() => PopulateLayout(null!, this);

    /// <summary>
    /// The order of the Add calls matters. DockPanel stacks the Dock.Top children in the order they
    /// are added. The last child, the two-column grid, gets no dock value and fills whatever space
    /// remains below them.
    /// </summary>
    private static void PopulateLayout(IServiceProvider serviceProvider, EmployeePerformanceView view)
    {
        // The root is a DockPanel inset by 24 px on the left and right and 16 px at the top and
        // bottom. It becomes the view's only content.
        var root = new DockPanel { Margin = new Thickness(24, 16, 24, 16) };
        view.Content = root;

        root.Children.Add(BuildHeader());
        root.Children.Add(BuildNoticeBanner());
        root.Children.Add(BuildErrorBanner());
        root.Children.Add(BuildStatCards());
        // The activity log keeps the default column 0, the star column, and takes the remaining
        // width. The side panel sets column 1 itself and gets a fixed 330 px.
        root.Children.Add(new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,330"),
            Children =
            {
                BuildActivityLog(),
                BuildSidePanel(view)
            }
        });

        // After the tree is built, a fresh name scope is attached to the view and marked complete.
        // No control is registered in it here.
        var nameScope = new NameScope();
        NameScope.SetNameScope(view, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Wraps a resource key as a DynamicResource binding. A brush bound this way is looked up from
    /// the control's resources and is updated if that resource entry changes later.
    /// </summary>
    private static IBinding ResourceBinding(string key) => new DynamicResourceExtension(key);

    /// <summary>
    /// The header card is docked top with a 12 px gap below. Its grid holds a back button, an
    /// initials badge, a star column for the titles, and the period selector on the far edge.
    /// </summary>
    private static Border BuildHeader()
    {
        return new Border
        {
            [DockPanel.DockProperty] = Dock.Top,
            Classes = { "card" },
            Padding = new Thickness(16, 12, 16, 12),
            Margin = new Thickness(0, 0, 0, 12),
            Child = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"),
                Children =
                {
                    new Button
                    {
                        // The back button binds to BackCommand. Its icon and size are fixed here.
                        Classes = { "square" },
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, 0, 10, 0),
                        [!Button.CommandProperty] = new Binding("BackCommand"),
                        Content = new Icon { Kind = "chevron-right", Width = 18, Height = 18 }
                    },
                    new Border
                    {
                        [Grid.ColumnProperty] = 1,
                        Width = 46,
                        Height = 46,
                        CornerRadius = new CornerRadius(14),
                        [!Border.BackgroundProperty] = ResourceBinding("Gold100"),
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("Initials"),
                            [!TextBlock.ForegroundProperty] = ResourceBinding("Gold600"),
                            FontWeight = FontWeight.Bold,
                            FontSize = 16,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    },
                    new StackPanel
                    {
                        [Grid.ColumnProperty] = 2,
                        Margin = new Thickness(12, 0, 12, 0),
                        VerticalAlignment = VerticalAlignment.Center,
                        Children =
                        {
                            new TextBlock { Text = "النشاط والأداء ‹ الموظف", Classes = { "small" } },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("Data.FullName"),
                                FontSize = 19,
                                FontWeight = FontWeight.Bold
                            },
                            new TextBlock
                            {
                                [!TextBlock.TextProperty] = new Binding("Meta"),
                                Classes = { "muted" }
                            }
                        }
                    },
                    new Border
                    {
                        [Grid.ColumnProperty] = 3,
                        VerticalAlignment = VerticalAlignment.Center,
                        [!Border.BackgroundProperty] = ResourceBinding("Surface2"),
                        [!Border.BorderBrushProperty] = ResourceBinding("Line"),
                        BorderThickness = new Thickness(1),
                        CornerRadius = new CornerRadius(10),
                        Padding = new Thickness(3),
                        Child = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Children =
                            {
                                Segment("ep", "اليوم", "SetPeriodCommand", "today"),
                                Segment("ep", "هذا الأسبوع", "SetPeriodCommand", "week", true),
                                Segment("ep", "هذا الشهر", "SetPeriodCommand", "month")
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// This success banner appears only while Toast is not null. ObjectConverters.IsNotNull treats
    /// an empty string as present, so Toast = "" still shows the bar.
    /// </summary>
    private static Border BuildNoticeBanner()
    {
        return new Border
        {
            [DockPanel.DockProperty] = Dock.Top,
            [!Border.BackgroundProperty] = ResourceBinding("OkBg"),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 10),
            [!Visual.IsVisibleProperty] = new Binding("Toast") { Converter = ObjectConverters.IsNotNull },
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 8,
                Children =
                {
                    new Icon { Kind = "circle-check", [!Icon.ForegroundProperty] = ResourceBinding("Ok") },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("Toast"),
                        [!TextBlock.ForegroundProperty] = ResourceBinding("Ok"),
                        FontWeight = FontWeight.SemiBold
                    }
                }
            }
        };
    }

    /// <summary>
    /// The error banner follows the same rule with Error. Its text wraps, so a long message grows
    /// the banner downward instead of being clipped.
    /// </summary>
    private static Border BuildErrorBanner()
    {
        return new Border
        {
            [DockPanel.DockProperty] = Dock.Top,
            [!Border.BackgroundProperty] = ResourceBinding("LateBg"),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 10),
            [!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
            Child = new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Error"),
                [!TextBlock.ForegroundProperty] = ResourceBinding("Late"),
                TextWrapping = TextWrapping.Wrap
            }
        };
    }

    /// <summary>
    /// Lays out five equal star columns in a 90 px tall row. The outer cards have no outer margin
    /// and the inner edges take 5 px each. Two neighbouring cards are therefore 5 + 5 = 10 px
    /// apart, while the first and last sit flush with the row.
    /// </summary>
    private static Grid BuildStatCards()
    {
        // The accuracy value is built first so its foreground can be overridden with the Ok brush.
        // It is the only stat value given its own colour.
        var accuracy = StatValue("Accuracy");
        accuracy[!TextBlock.ForegroundProperty] = ResourceBinding("Ok");

        return new Grid
        {
            [DockPanel.DockProperty] = Dock.Top,
            ColumnDefinitions = new ColumnDefinitions("*,*,*,*,*"),
            Margin = new Thickness(0, 0, 0, 12),
            Height = 90,
            Children =
            {
                StatCard(0, new Thickness(0, 0, 5, 0), "fingerprint", "الحضور",
                    StatValue("Attendance"), StatNote("LateNote")),
                StatCard(1, new Thickness(5, 0, 5, 0), "list-checks", "المهام في وقتها",
                    StatValue("Tasks"), StatNote("TasksNote")),
                StatCard(2, new Thickness(5, 0, 5, 0), "clipboard-list", "الأصناف المجرودة",
                    StatValue("Items"), StatNote("ItemsNote")),
                StatCard(3, new Thickness(5, 0, 5, 0), "check-check", "دقة الجرد",
                    accuracy, new TextBlock { Text = "مطابقة للنتيجة المعتمدة", Classes = { "small" } }),
                StatCard(4, new Thickness(5, 0, 0, 0), "eye", "الاطلاع على الأسعار",
                    StatValue("Views"),
                    new StackPanel
                    {
                        Orientation = Orientation.Horizontal,
                        Spacing = 6,
                        Children =
                        {
                            new StatusBadge
                            {
                                // The badge's status and text come from two separate view-model
                                // properties, ViewsKind and ViewsStatus.
                                [!StatusBadge.StatusProperty] = new Binding("ViewsKind"),
                                [!StatusBadge.TextProperty] = new Binding("ViewsStatus")
                            },
                            StatNote("ViewsNote")
                        }
                    })
            }
        };
    }

    /// <summary>
    /// Builds one stat card. A title row with a muted 14 px icon goes on top, and the extra rows
    /// follow in the order passed, which is value then note at every call site.
    /// </summary>
    private static Border StatCard(int column, Thickness margin, string iconKind, string title, params Control[] rows)
    {
        var content = new StackPanel
        {
            Children =
            {
                new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Spacing = 6,
                    Children =
                    {
                        new Icon
                        {
                            Kind = iconKind,
                            Width = 14,
                            Height = 14,
                            [!Icon.ForegroundProperty] = ResourceBinding("Muted")
                        },
                        new TextBlock { Text = title, Classes = { "muted" } }
                    }
                }
            }
        };
        // The rows are appended after the title row, so passing no rows leaves a card with only
        // its title.
        content.Children.AddRange(rows);

        // The column index is set as an attached property, so the card lands in the stat grid's
        // column of that number.
        return new Border
        {
            [Grid.ColumnProperty] = column,
            Classes = { "card" },
            Padding = new Thickness(14, 10, 14, 10),
            Margin = margin,
            Child = content
        };
    }

    /// <summary>
    /// Creates the large number of a card bound to the given path. FontSize is a local value, so
    /// the 23 set here wins over any size from the "big" style class.
    /// </summary>
    private static TextBlock StatValue(string path)
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(path),
            Classes = { "big" },
            FontSize = 23,
            HorizontalAlignment = HorizontalAlignment.Left
        };
    }

    /// <summary>
    /// Creates the small caption line of a card, bound to the given path.
    /// </summary>
    private static TextBlock StatNote(string path)
    {
        return new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding(path),
            Classes = { "small" }
        };
    }

    /// <summary>
    /// Creates one segmented option. Radio buttons that share a group name uncheck each other, so
    /// "ep" and "ag" keep the period selector and the activity filter independent.
    /// </summary>
    private static RadioButton Segment(string group, string text, string commandPath, string parameter, bool isChecked = false)
    {
        // Clicking the option runs the command found at commandPath, passing the fixed parameter
        // string.
        var button = new RadioButton
        {
            Classes = { "seg" },
            GroupName = group,
            Content = text,
            [!Button.CommandProperty] = new Binding(commandPath),
            CommandParameter = parameter
        };
        // IsChecked is only ever set, never bound. Which option looks selected is held by the
        // radio buttons themselves, starting from the one given isChecked.
        if (isChecked)
            button.IsChecked = true;
        return button;
    }

    /// <summary>
    /// Builds the activity card. A header row holds the day navigation and the filters, a footer is
    /// docked at the bottom, and the activity list fills the space between them.
    /// </summary>
    private static Border BuildActivityLog()
    {
        // The previous and next day buttons bind to PrevDayCommand and NextDayCommand. DayText,
        // between them, shows the day the view model currently holds.
        var dayNavigation = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new TextBlock
                {
                    Text = "سجل النشاط",
                    Classes = { "h3" },
                    VerticalAlignment = VerticalAlignment.Center
                },
                new Button
                {
                    Classes = { "square" },
                    [!Button.CommandProperty] = new Binding("PrevDayCommand"),
                    Content = new Icon { Kind = "chevron-right", Width = 14, Height = 14 }
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("DayText"),
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight = FontWeight.SemiBold
                },
                new Button
                {
                    Classes = { "square" },
                    [!Button.CommandProperty] = new Binding("NextDayCommand"),
                    Content = new Icon { Kind = "chevron-left", Width = 14, Height = 14 }
                }
            }
        };

        // Each filter key ("all", "attendance", "prices", "counts", "requests", "security") is
        // passed as-is to SetGroupCommand, and "all" is the one shown selected at
        // start.
        var filters = new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Children =
            {
                Segment("ag", "الكل", "SetGroupCommand", "all", true),
                Segment("ag", "الحضور", "SetGroupCommand", "attendance"),
                Segment("ag", "الأسعار", "SetGroupCommand", "prices"),
                Segment("ag", "الجرد", "SetGroupCommand", "counts"),
                Segment("ag", "الطلبات", "SetGroupCommand", "requests"),
                Segment("ag", "الأمان", "SetGroupCommand", "security")
            }
        };

        // The footer is added to the DockPanel before the list. This lets the list, added last,
        // fill what is left above it. Added after the list, the footer would not be docked.
        var footer = new Border
        {
            [DockPanel.DockProperty] = Dock.Bottom,
            [!Border.BorderBrushProperty] = ResourceBinding("Line"),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(16, 9, 16, 9),
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 7,
                Children =
                {
                    new Icon
                    {
                        Kind = "lock",
                        Width = 14,
                        Height = 14,
                        [!Icon.ForegroundProperty] = ResourceBinding("Muted")
                    },
                    new TextBlock
                    {
                        Classes = { "small" },
                        Text = "السجل لا يُعدَّل ولا يُحذف · كل حدث بوقت الخادم وموقع الهاتف"
                    }
                }
            }
        };

        // The empty-state text and the list share one cell. The text shows only while
        // EmptyActivity is true, so that flag has to track Activity.
        var activities = new Panel
        {
            Children =
            {
                new TextBlock
                {
                    // This text sits in the same cell as the ScrollViewer. Both stay in the tree,
                    // and only this text's visibility changes.
                    Text = "لا نشاط مسجّل في هذا اليوم",
                    Classes = { "muted" },
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    [!Visual.IsVisibleProperty] = new Binding("EmptyActivity")
                },
                new ScrollViewer
                {
                    Content = new ItemsControl
                    {
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Activity"),
                        Margin = new Thickness(8, 0, 8, 0),
                        ItemTemplate = new FuncDataTemplate<ActivityRow>(
                            (_, _) => BuildActivityRow())
                    }
                }
            }
        };

        // The card keeps a 14 px gap on its right edge. The DockPanel children go in order: top
        // header grid, bottom footer, then the list.
        return new Border
        {
            Classes = { "card" },
            Margin = new Thickness(0, 0, 14, 0),
            Child = new DockPanel
            {
                Children =
                {
                    new Grid
                    {
                        // The filters sit in the Auto column and keep their natural width. The day
                        // navigation takes the star column and gives up space first.
                        [DockPanel.DockProperty] = Dock.Top,
                        ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                        Margin = new Thickness(16, 12, 16, 8),
                        Children = { dayNavigation, filters }
                    },
                    footer,
                    activities
                }
            }
        };
    }

    /// <summary>
    /// Builds the side column. The view is passed in because each bar's visual comes from
    /// BuildPerformanceColumn, called on the view instance. The other builders here are static and
    /// need no instance.
    /// </summary>
    private static StackPanel BuildSidePanel(EmployeePerformanceView view)
    {
        // The screenshot note is the one passed with wrapNote set. The price note stays on a
        // single line.
        var screenshotRow = PermissionRow("camera", "السماح بلقطة الشاشة",
            "ممنوعة في كل التطبيق افتراضياً · تمنحها الإدارة", true, "AllowScreenshots");
        // The row and the divider below it are both tied to CanScreenshotPerm, so no divider is
        // left behind when the row is hidden. Keep the two bindings the same.
        screenshotRow[!Visual.IsVisibleProperty] = new Binding("CanScreenshotPerm");

        // The panel places itself in column 1 of the parent grid and stacks two cards 12 px apart.
        return new StackPanel
        {
            [Grid.ColumnProperty] = 1,
            Spacing = 12,
            Children =
            {
                new Border
                {
                    // The permissions card lists two rows with a divider between them.
                    Classes = { "card" },
                    Padding = new Thickness(16, 12, 16, 12),
                    Child = new StackPanel
                    {
                        Spacing = 4,
                        Children =
                        {
                            new TextBlock
                            {
                                // The prices row is always visible. Only the screenshot row and
                                // its divider depend on CanScreenshotPerm.
                                Text = "صلاحيات التطبيق",
                                Classes = { "h3" },
                                Margin = new Thickness(0, 0, 0, 4)
                            },
                            screenshotRow,
                            new Border
                            {
                                Classes = { "divider" },
                                [!Visual.IsVisibleProperty] = new Binding("CanScreenshotPerm")
                            },
                            PermissionRow("tags", "عرض الأسعار",
                                "داخل المحل فقط وبعد تسجيل الدخول", false, "CanViewPrices")
                        }
                    }
                },
                new Border
                {
                    Classes = { "card" },
                    Padding = new Thickness(16, 12, 16, 12),
                    Child = new StackPanel
                    {
                        Spacing = 8,
                        Children =
                        {
                            new Grid
                            {
                                // The activity chart binds Bars to a list with a fixed 140 px
                                // height. Templates.BuildRowsPanel supplies the list's layout
                                // panel, and each DayBar item is drawn by the view's
                                // BuildPerformanceColumn.
                                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                Children =
                                {
                                    new TextBlock { Text = "النشاط في المدة", Classes = { "h3" } },
                                    new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        Text = "عدد الأحداث",
                                        Classes = { "small" }
                                    }
                                }
                            },
                            new ItemsControl
                            {
                                [!ItemsControl.ItemsSourceProperty] = new Binding("Bars"),
                                Height = 140,
                                ItemsPanel = new FuncTemplate<Panel?>(
                                    () => Templates.BuildRowsPanel()),
                                ItemTemplate = new FuncDataTemplate<DayBar>(
                                    (_, _) => view.BuildPerformanceColumn())
                            },
                            new StackPanel
                            {
                                Orientation = Orientation.Horizontal,
                                Spacing = 10,
                                HorizontalAlignment = HorizontalAlignment.Center,
                                Children =
                                {
                                    LegendItem(new Ellipse { [!Shape.FillProperty] = ResourceBinding("Blue500") }, "الأسعار"),
                                    LegendItem(new Ellipse { Fill = new ImmutableSolidColorBrush(Color.FromUInt32(0xFF7C3AED)) }, "الجرد"),
                                    LegendItem(new Ellipse { [!Shape.FillProperty] = ResourceBinding("Gold") }, "المهام والطلبات")
                                }
                            }
                        }
                    }
                }
            }
        };
    }

    /// <summary>
    /// The toggle's IsChecked binds two-way by default, so flipping it writes straight to the named
    /// view-model property (AllowScreenshots or CanViewPrices).
    /// </summary>
    private static Grid PermissionRow(string iconKind, string title, string note, bool wrapNote, string checkedPath)
    {
        // The note is built apart from the grid so its wrapping can be switched on before it is
        // placed.
        var noteText = new TextBlock { Text = note, Classes = { "small" } };
        if (wrapNote)
            noteText.TextWrapping = TextWrapping.Wrap;

        // The grid has three columns: the icon box sized to content, the title and note in the
        // star column, and the toggle sized to content on the far edge.
        return new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 6, 0, 6),
            Children =
            {
                new Border
                {
                    // The icon box's size and shape come from the "iconbox" style class. Only the
                    // background brush is set here.
                    Classes = { "iconbox" },
                    [!Border.BackgroundProperty] = ResourceBinding("Surface2"),
                    Child = new Icon { Kind = iconKind, Width = 16, Height = 16 }
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 1,
                    Margin = new Thickness(10, 0, 10, 0),
                    Children =
                    {
                        new TextBlock { Text = title, FontWeight = FontWeight.Bold },
                        noteText
                    }
                },
                new ToggleSwitch
                {
                    [Grid.ColumnProperty] = 2,
                    [!ToggleButton.IsCheckedProperty] = new Binding(checkedPath),
                    OnContent = "",
                    OffContent = "",
                    MinWidth = 0
                }
            }
        };
    }

    /// <summary>One activity: time, the type's icon in its group's tone, title and detail, and where it happened.</summary>
    private static Control BuildActivityRow() => new Border
    {
        [!Border.BackgroundProperty] = new Binding("RowBg"),
        CornerRadius = new CornerRadius(8),
        Padding = new Thickness(8, 6, 8, 6),
        Margin = new Thickness(0, 1, 0, 1),
        Child = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("48,Auto,*,Auto"),
            Children =
            {
                new TextBlock { Classes = { "small" }, VerticalAlignment = VerticalAlignment.Center, [!TextBlock.TextProperty] = new Binding("Time") },
                new Border
                {
                    [Grid.ColumnProperty] = 1, Width = 30, Height = 30, CornerRadius = new CornerRadius(8),
                    [!Border.BackgroundProperty] = new Binding("IconBg"),
                    Child = new Icon { Width = 15, Height = 15, [!Icon.KindProperty] = new Binding("Icon"), [!Icon.ForegroundProperty] = new Binding("IconFg") }
                },
                new StackPanel
                {
                    [Grid.ColumnProperty] = 2, Margin = new Thickness(10, 0, 10, 0), VerticalAlignment = VerticalAlignment.Center,
                    Children =
                    {
                        new TextBlock { FontWeight = FontWeight.SemiBold, [!TextBlock.TextProperty] = new Binding("A.Title"), [!TextBlock.ForegroundProperty] = new Binding("TitleFg") },
                        new TextBlock { Classes = { "small" }, TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("A.Detail") }
                    }
                },
                new TextBlock
                {
                    [Grid.ColumnProperty] = 3, Classes = { "small" }, VerticalAlignment = VerticalAlignment.Center,
                    [!TextBlock.TextProperty] = new Binding("Place"), [!Visual.IsVisibleProperty] = new Binding("HasPlace")
                }
            }
        }
    };

    /// <summary>
    /// Sets the given ellipse to 8 by 8 in place, so callers pass dots without a size. The ellipse
    /// object passed in is the one changed and shown.
    /// </summary>
    private static StackPanel LegendItem(Ellipse dot, string text)
    {
        dot.Width = 8;
        dot.Height = 8;
        // Each legend entry is a dot followed by its label, 4 px apart.
        return new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Children =
            {
                dot,
                new TextBlock { Text = text, Classes = { "small" } }
            }
        };
    }
}
