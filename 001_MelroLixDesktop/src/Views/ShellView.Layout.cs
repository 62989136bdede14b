/*
 * Builds the shell's whole interface in code: a side menu, a top bar with a search box and a
 * drop-down of quick results, a notice strip, a host for the current page, and a dialog overlay
 * about a sale request that has not been sent for approval. PopulateLayout creates the control
 * tree and reads each brush once through FindBrush. It then registers three named controls in a
 * NameScope and attaches that scope to the root. InitializeComponent calls PopulateLayout and
 * looks those three controls up into fields, which only works once the scope is attached. All data
 * reaches the view through string bindings on the DataContext.
 */
#pragma warning disable
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views
{
    public partial class ShellView : UserControl
    {
        /// <summary>
        /// Gets a brush by resource key, first from root's own lookup and then from the
        /// application. The brush object is read once while the tree is being built. Because it is
        /// assigned as a plain value and not as a dynamic resource, a later change to the resource
        /// under that key does not repaint controls that were built earlier. Returns null when
        /// neither lookup finds a brush.
        /// </summary>
        private static IBrush FindBrush(ShellView root, string key)
        {
            // The lookup starts at root and climbs through its parents. If the key is found but
            // holds something other than an IBrush, the pattern test fails and the code falls
            // through to the application lookup instead of returning a wrong type.
            if (root.TryFindResource(key, out var value) && value is IBrush brush)
                return brush;
            // Asks the application's resources directly, so the brush is still found while root
            // has no parents to climb through. The ?. gives null when there is no current
            // application, and the as gives null for a value that is not a brush. A null
            // Background paints nothing and, unlike a transparent brush, does not catch pointer
            // input.
            return Application.Current?.FindResource(key) as IBrush;
        }

        /// <summary>
        /// Builds the whole shell in code and assigns it as root's content. Every binding below is
        /// a string path resolved against root's DataContext, except inside the dialog card, which
        /// rebinds to LeavePrompt. Renaming a view-model member breaks its binding with no
        /// compile error.
        /// </summary>
        private static void PopulateLayout(IServiceProvider services, ShellView root)
        {
            // Setting Name on a control built in code does not register it anywhere. Only the
            // three controls registered at the end of this method can be found by name, and
            // InitializeComponent looks up exactly those three. Controls created inside item
            // templates are not in this scope.
            var nameScope = new NameScope();

            // TextBox.Text binds two-way by default, so typing writes SearchText and changes made
            // by the view model show up in the box. The left inner content holds a magnifier icon.
            // The right inner content is a small bordered key-hint badge. The badge's LeftToRight
            // flow keeps the key label in reading order even when the surrounding layout flows
            // right to left.
            var search = new TextBox
            {
                Name = "Search",
                [!TextBox.TextProperty] = new Binding("SearchText"),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Watermark = "ابحث عن عميل بالاسم أو الهاتف أو رقم الحساب",
                Background = FindBrush(root, "Surface2"),
                InnerLeftContent = new Icon
                {
                    Kind = "search",
                    Width = 16,
                    Height = 16,
                    Foreground = FindBrush(root, "Muted"),
                    Margin = new Thickness(12, 0, 0, 0)
                },
                InnerRightContent = new Border
                {
                    Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    BorderBrush = FindBrush(root, "Line"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(5),
                    Padding = new Thickness(6, 1, 6, 1),
                    Margin = new Thickness(0, 0, 10, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Child = new TextBlock
                    {
                        Text = "Ctrl K",
                        FontSize = 10.5,
                        FontWeight = FontWeight.SemiBold,
                        Foreground = FindBrush(root, "Ink2"),
                        FlowDirection = FlowDirection.LeftToRight
                    }
                }
            };

            // The quick-results drop-down sits inside a Canvas that gives it a fixed offset from
            // the search cell's origin: 58 down and 60 to the negative side. A Canvas reports no
            // desired size, so the panel does not push the search box or the top bar around. It is
            // drawn over whatever lies below. Inside a Canvas it is measured with unlimited width,
            // so its width comes from its widest content rather than from the search cell. The
            // shadow string gives a 16-pixel downward offset and a 40-pixel blur in a color with
            // alpha 0x2A, which is 42/255, about 16 percent. Visibility follows QuickOpen.
            var quickPanel = new Border
            {
                Name = "QuickPanel",
                [Canvas.TopProperty] = 58d,
                [Canvas.LeftProperty] = -60d,
                Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                BorderBrush = FindBrush(root, "Line"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(14),
                BoxShadow = BoxShadows.Parse("0 16 40 0 #2A0B1A33"),
                ClipToBounds = true,
                [!Visual.IsVisibleProperty] = new Binding("QuickOpen"),
                Child = new StackPanel
                {
                    Children =
                    {
                        new Grid
                        {
                            // The header row puts a fixed caption in the star column and the
                            // QuickHeader text in the Auto column at the far side. Because the
                            // panel is measured with unlimited width, the star column sizes to its
                            // text here instead of filling a set width. The no-match message shows
                            // when QuickNone is true. Each item in QuickHits is drawn by
                            // root.BuildQuickHitRow, and its bindings resolve against that hit.
                            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                            Margin = new Thickness(16, 10, 16, 6),
                            Children =
                            {
                                new TextBlock { Text = "العملاء", Classes = { "small" }, FontWeight = FontWeight.SemiBold },
                                new TextBlock
                                {
                                    [Grid.ColumnProperty] = 1,
                                    [!TextBlock.TextProperty] = new Binding("QuickHeader"),
                                    Classes = { "small" }
                                }
                            }
                        },
                        new TextBlock
                        {
                            Text = "لا عميل بهذا الاسم أو الهاتف أو رقم الحساب.",
                            Classes = { "muted" },
                            Margin = new Thickness(16, 8, 16, 8),
                            [!Visual.IsVisibleProperty] = new Binding("QuickNone")
                        },
                        new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("QuickHits"),
                            ItemTemplate = new FuncDataTemplate<QuickHit>((hit, _) => root.BuildQuickHitRow())
                        },
                        new Border { Classes = { "divider" }, Margin = new Thickness(0, 4, 0, 0) },
                        new TextBlock { Text = "انتقل إلى", Classes = { "small" }, FontWeight = FontWeight.SemiBold, Margin = new Thickness(16, 8, 16, 0) },
                        new Button
                        {
                            Padding = new Thickness(16, 9, 16, 9),
                            Background = new ImmutableSolidColorBrush(0x00FFFFFF),
                            BorderThickness = new Thickness(0),
                            CornerRadius = new CornerRadius(0),
                            FontWeight = FontWeight.Normal,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            HorizontalContentAlignment = HorizontalAlignment.Stretch,
                            [!Button.CommandProperty] = new Binding("SearchCommand"),
                            Content = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                                Children =
                                {
                                    new Border
                                    {
                                        // The row button has a background with zero alpha instead
                                        // of none. Unlike a null background, that still receives
                                        // pointer input, so the whole stretched row runs
                                        // SearchCommand when clicked. The 34-by-34 tile with
                                        // corner radius 17, half its side, comes out as a circle.
                                        // The QuickAllText label fills the middle column, and a
                                        // key hint sits in the last one.
                                        Width = 34,
                                        Height = 34,
                                        CornerRadius = new CornerRadius(17),
                                        Background = FindBrush(root, "Gold100"),
                                        Child = new Icon { Kind = "list-checks", Width = 16, Height = 16, Foreground = FindBrush(root, "Gold600") }
                                    },
                                    new TextBlock
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        [!TextBlock.TextProperty] = new Binding("QuickAllText"),
                                        FontWeight = FontWeight.Bold,
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Margin = new Thickness(10, 0, 10, 0)
                                    },
                                    new Border
                                    {
                                        [Grid.ColumnProperty] = 2,
                                        BorderBrush = FindBrush(root, "Line"),
                                        BorderThickness = new Thickness(1),
                                        CornerRadius = new CornerRadius(5),
                                        Padding = new Thickness(6, 1, 6, 1),
                                        VerticalAlignment = VerticalAlignment.Center,
                                        Child = new TextBlock { Text = "Ctrl Enter", FontSize = 10.5, FontWeight = FontWeight.SemiBold, FlowDirection = FlowDirection.LeftToRight }
                                    }
                                }
                            }
                        },
                        new Border
                        {
                            Background = FindBrush(root, "Surface2"),
                            BorderBrush = FindBrush(root, "Line"),
                            BorderThickness = new Thickness(0, 1, 0, 0),
                            Padding = new Thickness(16, 8, 16, 8),
                            Child = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                Children =
                                {
                                    new TextBlock { Classes = { "small" }, Text = "↑ ↓ تنقّل   ·   Enter فتح ملف العميل   ·   Esc إغلاق" },
                                    new TextBlock { [Grid.ColumnProperty] = 1, Classes = { "small" }, Text = "النتائج تظهر أثناء الكتابة، من الحرف الثاني" }
                                }
                            }
                        }
                    }
                }
            };

            // A Panel stacks its children in the same space, so the Canvas layers the drop-down
            // over the search box without adding height. MaxWidth 560 caps the cell in the top
            // bar's star column. When the column is wider, a stretched element that hits its
            // MaxWidth is centered in its slot, so the search box stays in the middle of the bar.
            // It keeps a 14-pixel margin on each side.
            var searchCell = new Panel
            {
                Name = "SearchCell",
                [Grid.ColumnProperty] = 1,
                Margin = new Thickness(14, 0, 14, 0),
                MaxWidth = 560,
                Children =
                {
                    search,
                    new Canvas { Children = { quickPanel } }
                }
            };

            // Two columns: a fixed 248-pixel side menu and a main area that takes the rest. Later
            // children paint above earlier ones, so the dialog overlay, which comes last and spans
            // both columns, covers the whole window. Its background 0x660B1A33 has alpha 0x66,
            // 102/255, about 40 percent. Because that background is non-null, the overlay also
            // takes pointer input, and nothing beneath it can be clicked while LeavePrompt is
            // set. In the main area, the notice strip shows whenever Notice is non-null, even when
            // it holds an empty string. The page content cross-fades for 120 ms when CurrentView
            // changes.
            root.Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("248,*"),
                Children =
                {
                    new Border
                    {
                        // The side menu fills column 0, the fixed 248-pixel column, with the
                        // SideGradient brush. Its groups come from Groups. Each NavItem row is
                        // built by NavBuilders.BuildNavRow with the services argument that
                        // PopulateLayout received, and the result is cast to Control for the
                        // template.
                        [Grid.ColumnProperty] = 0,
                        Background = FindBrush(root, "SideGradient"),
                        Child = new DockPanel
                        {
                            Margin = new Thickness(14, 18, 14, 14),
                            Children =
                            {
                                new StackPanel
                                {
                                    // DockPanel places children in order. This header takes the
                                    // top. The version text is docked to the bottom first, so it
                                    // sits at the very bottom, and the user card docked next
                                    // stacks just above it. The ScrollViewer, as the last child,
                                    // fills whatever height is left. That lets a long list of
                                    // groups scroll while the header and user card stay in place.
                                    [DockPanel.DockProperty] = Dock.Top,
                                    Orientation = Orientation.Horizontal,
                                    Spacing = 11,
                                    Margin = new Thickness(8, 2, 8, 16),
                                    Children =
                                    {
                                        new Border
                                        {
                                            // A 42-by-42 badge with corner radius 21, half its
                                            // side, is a circle. A 1.5-pixel border uses the Gold
                                            // brush, and a 25-by-25 CrownMark sits inside. The two
                                            // text lines beside it are fixed, not bound.
                                            Width = 42,
                                            Height = 42,
                                            CornerRadius = new CornerRadius(21),
                                            Background = FindBrush(root, "MarkGradient"),
                                            BorderBrush = FindBrush(root, "Gold"),
                                            BorderThickness = new Thickness(1.5),
                                            Child = new CrownMark { Width = 25, Height = 25 }
                                        },
                                        new StackPanel
                                        {
                                            VerticalAlignment = VerticalAlignment.Center,
                                            Children =
                                            {
                                                new TextBlock { Text = "النخيل للأقساط", Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF), FontWeight = FontWeight.Bold, FontSize = 17 },
                                                new TextBlock { Text = "Nakhil Crédit", Foreground = FindBrush(root, "SideMuted"), FontSize = 11.5 }
                                            }
                                        }
                                    }
                                },
                                new TextBlock
                                {
                                    [DockPanel.DockProperty] = Dock.Bottom,
                                    [!TextBlock.TextProperty] = new Binding("Main.VersionText"),
                                    Foreground = FindBrush(root, "SideHeader"),
                                    FontSize = 10.5,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    Margin = new Thickness(0, 8, 0, 0)
                                },
                                new Border
                                {
                                    [DockPanel.DockProperty] = Dock.Bottom,
                                    Background = new ImmutableSolidColorBrush(0x0DFFFFFF),
                                    CornerRadius = new CornerRadius(12),
                                    Padding = new Thickness(10),
                                    Margin = new Thickness(0, 10, 0, 0),
                                    Child = new Grid
                                    {
                                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                                        Children =
                                        {
                                            new Border
                                            {
                                                // The user card puts a 34-pixel circle showing
                                                // Initials in the Auto column, name and role in the
                                                // star column, and a sign-out button bound to
                                                // SignOutCommand in the last Auto column. Initials
                                                // and the User.* paths resolve against root's
                                                // DataContext, not against a user object.
                                                Width = 34,
                                                Height = 34,
                                                CornerRadius = new CornerRadius(17),
                                                Background = FindBrush(root, "Gold100"),
                                                Child = new TextBlock
                                                {
                                                    [!TextBlock.TextProperty] = new Binding("Initials"),
                                                    Foreground = FindBrush(root, "Gold600"),
                                                    FontWeight = FontWeight.Bold,
                                                    HorizontalAlignment = HorizontalAlignment.Center,
                                                    VerticalAlignment = VerticalAlignment.Center
                                                }
                                            },
                                            new StackPanel
                                            {
                                                [Grid.ColumnProperty] = 1,
                                                Margin = new Thickness(10, 0, 10, 0),
                                                VerticalAlignment = VerticalAlignment.Center,
                                                Children =
                                                {
                                                    new TextBlock
                                                    {
                                                        // CharacterEllipsis cuts a long full name to the
                                                        // width of the star column instead of letting it
                                                        // push the sign-out button out of the card. The role
                                                        // line below has no trimming.
                                                        [!TextBlock.TextProperty] = new Binding("User.FullName"),
                                                        Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                                        FontWeight = FontWeight.SemiBold,
                                                        TextTrimming = TextTrimming.CharacterEllipsis
                                                    },
                                                    new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("User.Role"),
                                                        Foreground = FindBrush(root, "SideMuted"),
                                                        FontSize = 11
                                                    }
                                                }
                                            },
                                            new Button
                                            {
                                                [Grid.ColumnProperty] = 2,
                                                Classes = { "nav" },
                                                Padding = new Thickness(6),
                                                [!Button.CommandProperty] = new Binding("SignOutCommand"),
                                                [ToolTip.TipProperty] = "تسجيل الخروج",
                                                Content = new Icon { Kind = "log-out", Width = 17, Height = 17 }
                                            }
                                        }
                                    }
                                },
                                new ScrollViewer
                                {
                                    VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                    Content = new ItemsControl
                                    {
                                        [!ItemsControl.ItemsSourceProperty] = new Binding("Groups"),
                                        ItemTemplate = new FuncDataTemplate<NavGroup>((group, _) => new DockPanel
                                        {
                                            Children =
                                            {
                                                new TextBlock
                                                {
                                                    // Each group's title is docked above its items, each
                                                    // item drawn by the nav row template.
                                                    [DockPanel.DockProperty] = Dock.Top,
                                                    [!TextBlock.TextProperty] = new Binding("Title"),
                                                    Classes = { "small" },
                                                    FontWeight = FontWeight.SemiBold
                                                },
                                                new ItemsControl { [!ItemsControl.ItemsSourceProperty] = new Binding("Items"), ItemTemplate = new FuncDataTemplate<NavItem>((_, _) => (Control)NavBuilders.BuildNavRow(services)) }
                                            }
                                        })
                                    }
                                }
                            }
                        }
                    },
                    new DockPanel
                    {
                        [Grid.ColumnProperty] = 1,
                        Children =
                        {
                            new Border
                            {
                                // The top bar is 62 pixels high with a 1-pixel bottom rule. Its
                                // ZIndex of 10 matters because the quick-results panel hangs below
                                // the bar. Without it, the notice strip and page host, which come
                                // later in this DockPanel and would otherwise paint on top, would
                                // cover the drop-down. Its Auto,*,Auto grid puts the company and
                                // shop controls on one side, the search cell in the middle, and
                                // the update, year and status items on the other.
                                [DockPanel.DockProperty] = Dock.Top,
                                Height = 62,
                                Background = new ImmutableSolidColorBrush(0xFFFFFFFF),
                                BorderBrush = FindBrush(root, "Line"),
                                BorderThickness = new Thickness(0, 0, 0, 1),
                                ZIndex = 10,
                                Child = new Grid
                                {
                                    ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                                    Margin = new Thickness(24, 0, 24, 0),
                                    Children =
                                    {
                                        new StackPanel
                                        {
                                            // The company selector and the shop pill share column
                                            // 0, which is Auto, so this group takes only the width
                                            // it needs. The ComboBox's MinWidth of 200 keeps that
                                            // column from shrinking to a short company name.
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 10,
                                            Children =
                                            {
                                                new ComboBox
                                                {
                                                    // SelectedItem binds two-way by default, so choosing
                                                    // a company writes CurrentCompany and setting
                                                    // CurrentCompany selects it here. The selected item
                                                    // is compared against the items in Companies. Each
                                                    // CompanyDto shows its Name. In the shop pill,
                                                    // FallbackValue and TargetNullValue hold the same
                                                    // label, so it shows both when the User.ShopName
                                                    // path cannot be resolved and when ShopName is null.
                                                    [!ItemsControl.ItemsSourceProperty] = new Binding("Companies"),
                                                    [!SelectingItemsControl.SelectedItemProperty] = new Binding("CurrentCompany"),
                                                    MinWidth = 200,
                                                    FontWeight = FontWeight.SemiBold,
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    ItemTemplate = new FuncDataTemplate<CompanyDto>((company, _) => new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("Name")
                                                    })
                                                },
                                                new Border
                                                {
                                                    Classes = { "pill" },
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    Child = new StackPanel
                                                    {
                                                        Orientation = Orientation.Horizontal,
                                                        Spacing = 8,
                                                        Children =
                                                        {
                                                            new Icon { Kind = "store", Width = 15, Height = 15, Foreground = FindBrush(root, "Muted") },
                                                            new TextBlock
                                                            {
                                                                [!TextBlock.TextProperty] = new Binding("User.ShopName") { FallbackValue = "كل المحلات", TargetNullValue = "كل المحلات" },
                                                                FontWeight = FontWeight.SemiBold
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        },
                                        searchCell,
                                        new StackPanel
                                        {
                                            [Grid.ColumnProperty] = 2,
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 10,
                                            Children =
                                            {
                                                new Button
                                                {
                                                    // The update button shows only while Main.HasUpdate
                                                    // is true and runs Main.ShowUpdateCommand. These
                                                    // paths go through the Main property of root's
                                                    // DataContext, so they stop working if Main is null
                                                    // or replaced by an object without those members.
                                                    // Its icon and Main.UpdateLabel text use the Navy900
                                                    // brush.
                                                    Classes = { "gold", "sm" },
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    [!Visual.IsVisibleProperty] = new Binding("Main.HasUpdate"),
                                                    [!Button.CommandProperty] = new Binding("Main.ShowUpdateCommand"),
                                                    [ToolTip.TipProperty] = "عرض تفاصيل التحديث",
                                                    Content = new StackPanel
                                                    {
                                                        Orientation = Orientation.Horizontal,
                                                        Spacing = 6,
                                                        Children =
                                                        {
                                                            new Icon { Kind = "download", Width = 14, Height = 14, Foreground = FindBrush(root, "Navy900") },
                                                            new TextBlock
                                                            {
                                                                [!TextBlock.TextProperty] = new Binding("Main.UpdateLabel"),
                                                                Foreground = FindBrush(root, "Navy900"),
                                                                FontWeight = FontWeight.Bold,
                                                                FontSize = 12
                                                            }
                                                        }
                                                    }
                                                },
                                                new Border
                                                {
                                                    Classes = { "pill" },
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    Child = new StackPanel
                                                    {
                                                        Orientation = Orientation.Horizontal,
                                                        Spacing = 8,
                                                        Children =
                                                        {
                                                            new Icon { Kind = "calendar-days", Width = 15, Height = 15, Foreground = FindBrush(root, "Muted") },
                                                            new TextBlock { Text = "2026", FontWeight = FontWeight.SemiBold }
                                                        }
                                                    }
                                                },
                                                new Border
                                                {
                                                    Width = 38,
                                                    Height = 38,
                                                    CornerRadius = new CornerRadius(10),
                                                    BorderBrush = FindBrush(root, "Line"),
                                                    BorderThickness = new Thickness(1),
                                                    [ToolTip.TipProperty] = "متصل بالخادم",
                                                    Child = new Icon { Kind = "wifi", Foreground = FindBrush(root, "Primary") }
                                                }
                                            }
                                        }
                                    }
                                }
                            },
                            new Border
                            {
                                [DockPanel.DockProperty] = Dock.Top,
                                Background = FindBrush(root, "LateBg"),
                                Padding = new Thickness(24, 8, 24, 8),
                                [!Visual.IsVisibleProperty] = new Binding("Notice") { Converter = ObjectConverters.IsNotNull, FallbackValue = false },
                                Child = new TextBlock
                                {
                                    [!TextBlock.TextProperty] = new Binding("Notice"),
                                    Foreground = FindBrush(root, "Late")
                                }
                            },
                            new TransitioningContentControl
                            {
                                [!ContentControl.ContentProperty] = new Binding("Page"),
                                PageTransition = new CrossFade { Duration = TimeSpan.FromMilliseconds(120) }
                            }
                        }
                    },
                    new Border
                    {
                        [Grid.ColumnSpanProperty] = 2,
                        Background = new ImmutableSolidColorBrush(0x660B1A33),
                        [!Visual.IsVisibleProperty] = new Binding("LeavePrompt") { Converter = ObjectConverters.IsNotNull },
                        Child = new Border
                        {
                            Width = 460,
                            Classes = { "card" },
                            Padding = new Thickness(24, 22, 24, 22),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center,
                            [!StyledElement.DataContextProperty] = new Binding("LeavePrompt"),
                            Child = new StackPanel
                            {
                                Spacing = 14,
                                Children =
                                {
                                    new Grid
                                    {
                                        // The dialog header is an Auto,* grid, with the icon tile
                                        // in the first column and the title and explanation
                                        // stacked in the second. The explanation wraps inside the
                                        // card's fixed 460-pixel width. Below it, an error box
                                        // shows only when the prompt's Error is non-null. Because
                                        // the card's DataContext is LeavePrompt, Error here is the
                                        // prompt's property, not the shell's.
                                        ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                                        Children =
                                        {
                                            new Border
                                            {
                                                // A 44-pixel tile with corner radius 12, less than
                                                // half its side, gives a rounded square, unlike the
                                                // circular tiles elsewhere. The icon color is a
                                                // fixed ARGB value, not a resource brush.
                                                Width = 44,
                                                Height = 44,
                                                CornerRadius = new CornerRadius(12),
                                                Background = FindBrush(root, "Gold100"),
                                                Child = new Icon { Kind = "save", Width = 22, Height = 22, Foreground = new ImmutableSolidColorBrush(0xFF7A5E1E) }
                                            },
                                            new StackPanel
                                            {
                                                [Grid.ColumnProperty] = 1,
                                                Margin = new Thickness(14, 0, 0, 0),
                                                VerticalAlignment = VerticalAlignment.Center,
                                                Spacing = 3,
                                                Children =
                                                {
                                                    new TextBlock { Classes = { "h3" }, Text = "طلب البيع لم يُرسل للاعتماد بعد" },
                                                    new TextBlock { Classes = { "small" }, TextWrapping = TextWrapping.Wrap, Text = "حُفظ تلقائياً كمسودة. هل تريد إبقاءه في المسودات لإكماله لاحقاً، أم تجاهله وحذفه؟" }
                                                }
                                            }
                                        }
                                    },
                                    new Border
                                    {
                                        Background = FindBrush(root, "LateBg"),
                                        CornerRadius = new CornerRadius(10),
                                        Padding = new Thickness(12, 9, 12, 9),
                                        [!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull },
                                        Child = new TextBlock
                                        {
                                            [!TextBlock.TextProperty] = new Binding("Error"),
                                            Foreground = FindBrush(root, "Late"),
                                            FontSize = 12,
                                            TextWrapping = TextWrapping.Wrap
                                        }
                                    },
                                    new Grid
                                    {
                                        ColumnDefinitions = new ColumnDefinitions("*,10,*"),
                                        Children =
                                        {
                                            new Button
                                            {
                                                // All three dialog buttons are disabled while IsBusy
                                                // is true, on top of any CanExecute of their
                                                // commands, so none can be pressed while IsBusy is
                                                // set. These paths resolve against LeavePrompt,
                                                // the card's DataContext. The "*,10,*" grid gives
                                                // the two main buttons equal halves with a 10-pixel
                                                // gap between them.
                                                Classes = { "primary" },
                                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                                HorizontalContentAlignment = HorizontalAlignment.Center,
                                                Padding = new Thickness(12, 10, 12, 10),
                                                [!Button.CommandProperty] = new Binding("KeepCommand"),
                                                [!InputElement.IsEnabledProperty] = new Binding("Busy") { Converter = BoolConverters.Not },
                                                Content = new StackPanel
                                                {
                                                    Orientation = Orientation.Horizontal,
                                                    Spacing = 8,
                                                    Children =
                                                    {
                                                        new Icon { Kind = "save", Width = 15, Height = 15, Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF) },
                                                        new TextBlock { Text = "إبقاؤه كمسودة", Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF) }
                                                    }
                                                }
                                            },
                                            new Button
                                            {
                                                [Grid.ColumnProperty] = 2,
                                                Classes = { "danger" },
                                                HorizontalAlignment = HorizontalAlignment.Stretch,
                                                HorizontalContentAlignment = HorizontalAlignment.Center,
                                                Padding = new Thickness(12, 10, 12, 10),
                                                Content = "تجاهل الطلب وحذفه",
                                                [!Button.CommandProperty] = new Binding("DiscardCommand"),
                                                [!InputElement.IsEnabledProperty] = new Binding("Busy") { Converter = BoolConverters.Not }
                                            }
                                        }
                                    },
                                    new Button
                                    {
                                        Classes = { "link" },
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        FontSize = 12.5,
                                        Content = "الرجوع لإكمال الطلب",
                                        [!Button.CommandProperty] = new Binding("StayCommand"),
                                        [!InputElement.IsEnabledProperty] = new Binding("Busy") { Converter = BoolConverters.Not }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            // The names passed here must match the strings that InitializeComponent gives to
            // FindControl. A second registration under a name that is already taken throws, and so
            // does any registration after Complete.
            nameScope.Register("SearchCell", searchCell);
            nameScope.Register("Search", search);
            nameScope.Register("QuickPanel", quickPanel);
            // FindControl looks up the name scope attached to the control it is called on.
            // Attaching the scope to root is what lets this.FindControl in InitializeComponent see
            // the three registrations.
            NameScope.SetNameScope(root, nameScope);
            // Complete marks the scope as finished, so no further names can be registered in it.
            nameScope.Complete();
        }
    
        /// <summary>
        /// The initial null! only silences nullable warnings. The field holds the search box after
        /// InitializeComponent has assigned it from the name scope.
        /// </summary>
        private TextBox Search = null!;
        /// <summary>
        /// This field holds the quick-results Border after InitializeComponent looks it up under
        /// the name QuickPanel.
        /// </summary>
        private Border QuickPanel = null!;
        /// <summary>
        /// This field holds the Panel that layers the search box and the drop-down's Canvas, looked
        /// up under the name SearchCell.
        /// </summary>
        private Panel SearchCell = null!;

        /// <summary>The shell has no .axaml: the layout is built in code and its named parts looked up.</summary>
        private void InitializeComponent()
        {
            PopulateLayout(null!, this);
            Search = this.FindControl<TextBox>("Search")!;
            QuickPanel = this.FindControl<Border>("QuickPanel")!;
            SearchCell = this.FindControl<Panel>("SearchCell")!;
        }
    }
}
