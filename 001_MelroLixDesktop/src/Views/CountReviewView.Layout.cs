/*
 * Builds the count review screen in code rather than markup. The constructor sets Content to a
 * DockPanel tree, and every changing text, visibility, enabled state and command in it comes from
 * a binding path resolved against the view's DataContext, such as Title, Toast, Data.Short, Lines
 * or SaveCommand. The top-docked header, notices, totals row and unknown-barcode strip stack in
 * the order they are added, and the lines card fills the space left below them. Colors come
 * through Res from application resources. Rows for lines and for unknown barcodes are built per
 * item by BuildCountRow and BuildUnknownBarcode through item templates.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class CountReviewView : UserControl
{
    public CountReviewView()
    {
        // BuildLayout runs once per instance and nothing rebuilds the tree later, so every later
        // change on screen has to arrive through the bindings it sets up.
        this.InitializeComponent();
    }

    private void InitializeComponent()
    {
        Content = BuildLayout();
    }

    /// <summary>
    /// Returns null when there is no current Application, when the key is not found, or when the
    /// resource is not an IBrush. A null brush assigned below leaves that property unpainted
    /// instead of throwing.
    /// </summary>
    private static IBrush? Res(string key) =>
        Application.Current?.FindResource(key) as IBrush;

    private Control BuildLayout()
    {
        // A DockPanel stretches its last child over the remaining space. The card is added last
        // and has no dock, so it takes everything under the top-docked rows. Any new top section
        // must be added before root.Children.Add(card).
        var root = new DockPanel { Margin = new Thickness(24, 18, 24, 18) };

        // Header: back button, breadcrumb, title and subtitle
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Margin = new Thickness(0, 0, 0, 12)
        };
        DockPanel.SetDock(header, Dock.Top);
        var back = new Button
        {
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 0, 12, 0),
            Content = new Icon { Kind = "chevron-right", Width = 18, Height = 18 }
        };
        back.Classes.Add("square");
        // None of the bindings in this view set a Source, so each path resolves against the
        // DataContext this view inherits.
        back[!Button.CommandProperty] = new Binding("BackCommand");
        header.Children.Add(back);

        var titles = new StackPanel();
        Grid.SetColumn(titles, 1);
        var crumb = new TextBlock { Text = "الجرد ‹ نتائج للمراجعة" };
        crumb.Classes.Add("small");
        titles.Children.Add(crumb);
        var title = new TextBlock();
        title.Classes.Add("h1");
        title[!TextBlock.TextProperty] = new Binding("Title");
        titles.Children.Add(title);
        var subtitle = new TextBlock();
        subtitle.Classes.Add("muted");
        subtitle[!TextBlock.TextProperty] = new Binding("Sub");
        titles.Children.Add(subtitle);
        header.Children.Add(titles);
        root.Children.Add(header);

        // Success notice
        var okBanner = new Border
        {
            Background = Res("OkBg"),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9, 12, 9),
            Margin = new Thickness(0, 0, 0, 10)
        };
        DockPanel.SetDock(okBanner, Dock.Top);
        // IsNotNull tests only for null. An empty-string Toast still shows the green banner, just
        // with no text. The error banner below follows the same rule for Error.
        okBanner[!Visual.IsVisibleProperty] = new Binding("Toast") { Converter = ObjectConverters.IsNotNull };
        var okText = new TextBlock { Foreground = Res("Ok"), FontWeight = FontWeight.SemiBold };
        okText[!TextBlock.TextProperty] = new Binding("Toast");
        okBanner.Child = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new Icon { Kind = "circle-check", Foreground = Res("Ok") },
                okText
            }
        };
        root.Children.Add(okBanner);

        // Error notice
        var errorBanner = new Border
        {
            Background = Res("LateBg"),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 9, 12, 9),
            Margin = new Thickness(0, 0, 0, 10)
        };
        DockPanel.SetDock(errorBanner, Dock.Top);
        errorBanner[!Visual.IsVisibleProperty] = new Binding("Error") { Converter = ObjectConverters.IsNotNull };
        var errorText = new TextBlock { Foreground = Res("Late"), TextWrapping = TextWrapping.Wrap };
        errorText[!TextBlock.TextProperty] = new Binding("Error");
        errorBanner.Child = errorText;
        root.Children.Add(errorBanner);

        // Totals and filter
        var statsRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            Margin = new Thickness(0, 0, 0, 12)
        };
        DockPanel.SetDock(statsRow, Dock.Top);
        var pills = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        // Each pill binds its number to a path under Data and pairs it with a fixed label. Only
        // the Late, Due and conflict pills pass valueBrush, so only their numbers are recolored.
        pills.Children.Add(Pill(new Icon { Kind = "package", Width = 15, Height = 15 }, "Data.Lines.Count", "صنفاً"));
        pills.Children.Add(Pill(Dot("Ok"), "Data.Matching", "مطابق"));
        pills.Children.Add(Pill(Dot("Late"), "Data.Short", "نقص", Res("Late")));
        pills.Children.Add(Pill(Dot("Due"), "Data.Over", "زيادة", Res("Due")));
        pills.Children.Add(Pill(new Icon
        {
            Kind = "users",
            Width = 15,
            Height = 15,
            Foreground = new ImmutableSolidColorBrush(0xFF7C3AED)
        }, "Data.Twice", "عُدّت مرتين"));
        var conflictPill = Pill(new Icon { Kind = "git-compare", Width = 15, Height = 15, Foreground = Res("Part") },
            "Data.Disagree", "اختلاف بين العدّين", Res("Part"));
        // These are set after Pill returns, and local values outrank setters from the "pill" class
        // style. So only this pill gets the different border and background.
        conflictPill.BorderBrush = Res("Gold");
        conflictPill.Background = Res("Gold100");
        pills.Children.Add(conflictPill);
        pills.Children.Add(Pill(new Icon { Kind = "clock", Width = 15, Height = 15, Foreground = Res("Muted") },
            "Data.NotCounted", "لم يُعدّ"));
        statsRow.Children.Add(pills);

        var filter = new Border
        {
            Background = Res("Surface2"),
            BorderBrush = Res("Line"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(3)
        };
        Grid.SetColumn(filter, 1);
        var segments = new StackPanel { Orientation = Orientation.Horizontal };
        // Only the first segment starts checked. The three RadioButtons share group "rf", so
        // checking one unchecks the others.
        segments.Children.Add(Segment("الكل", "all", true));
        segments.Children.Add(Segment("الفروق", "diff", false));
        segments.Children.Add(Segment("عُدّت مرتين", "twice", false));
        filter.Child = segments;
        statsRow.Children.Add(filter);
        root.Children.Add(statsRow);

        // Unknown barcodes reported by workers
        var unknownBox = new Border
        {
            Background = Res("Surface2"),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 12, 8),
            Margin = new Thickness(0, 0, 0, 10)
        };
        DockPanel.SetDock(unknownBox, Dock.Top);
        // This binding has no converter, so HasUnknown must itself be a boolean for the visibility
        // to follow it.
        unknownBox[!Visual.IsVisibleProperty] = new Binding("HasUnknown");
        var unknownList = new ItemsControl
        {
            ItemsPanel = UnknownBarcodesPanel,
            ItemTemplate = new FuncDataTemplate<UnknownRow>((_, _) => BuildUnknownBarcode())
        };
        unknownList[!ItemsControl.ItemsSourceProperty] = new Binding("Unknown");
        unknownBox.Child = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8,
            Children =
            {
                new Icon { Kind = "scan-line", Width = 15, Height = 15, Foreground = Res("Part") },
                new TextBlock { Text = "باركود غير معروف أبلغ عنه العمال:", FontWeight = FontWeight.Bold },
                unknownList
            }
        };
        root.Children.Add(unknownBox);

        // Lines card
        var card = new Border();
        card.Classes.Add("card");
        var cardPanel = new DockPanel();

        var footer = new Border
        {
            BorderBrush = Res("Line"),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(16, 10, 16, 10)
        };
        // The footer is docked Bottom and added before the table header and the ScrollViewer, so
        // it claims its strip first. The ScrollViewer, added last, fills what remains between
        // header and footer. As a result, only the lines scroll.
        DockPanel.SetDock(footer, Dock.Bottom);
        // Hiding the footer when Editable is false removes save, recount and approve together.
        footer[!Visual.IsVisibleProperty] = new Binding("Editable");
        var footerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto,Auto") };

        var conflictNote = new Border
        {
            Background = Res("PartBg"),
            BorderBrush = new ImmutableSolidColorBrush(0xFFF2DDB4),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 7, 12, 7),
            HorizontalAlignment = HorizontalAlignment.Left
        };
        // Blocked decides only whether the note shows. Its text comes from a separate path,
        // Data.BlockReason, so the two can disagree.
        conflictNote[!Visual.IsVisibleProperty] = new Binding("Blocked");
        var conflictText = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFF8A5606),
            FontSize = 12.5,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = 520
        };
        conflictText[!TextBlock.TextProperty] = new Binding("Data.BlockReason");
        conflictNote.Child = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
            Children =
            {
                new Icon
                {
                    Kind = "git-compare",
                    Width = 15,
                    Height = 15,
                    Foreground = new ImmutableSolidColorBrush(0xFF8A5606)
                },
                conflictText
            }
        };
        footerGrid.Children.Add(conflictNote);

        var save = new Button
        {
            Margin = new Thickness(0, 0, 8, 0),
            Content = new TextBlock { Text = "حفظ الكميات" }
        };
        Grid.SetColumn(save, 1);
        save[!Button.CommandProperty] = new Binding("SaveCommand");
        footerGrid.Children.Add(save);

        var recount = new Button { Margin = new Thickness(0, 0, 8, 0) };
        Grid.SetColumn(recount, 2);
        recount[!Button.CommandProperty] = new Binding("RecountCommand");
        // The enabled state comes from RecountCount through Conv.NotZero, separately from the
        // command. The same count fills the label through StringFormat, so a count of 3 ends the
        // text with "(3)".
        recount[!InputElement.IsEnabledProperty] = new Binding("RecountCount") { Converter = Conv.NotZero };
        var recountText = new TextBlock();
        recountText[!TextBlock.TextProperty] = new Binding("RecountCount")
        {
            StringFormat = "إعادة عدّ المختلفة وغير المعدودة ({0})"
        };
        recount.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            Children =
            {
                new Icon { Kind = "rotate-ccw", Width = 14, Height = 14 },
                recountText
            }
        };
        footerGrid.Children.Add(recount);

        var approve = new Button();
        Grid.SetColumn(approve, 3);
        approve.Classes.Add("primary");
        approve[!Button.CommandProperty] = new Binding("ApproveCommand");
        approve[!Visual.IsVisibleProperty] = new Binding("CanApprove");
        // Approve is shown by CanApprove but enabled by Data.CanApprove. It can be visible and
        // still disabled.
        approve[!InputElement.IsEnabledProperty] = new Binding("Data.CanApprove");
        approve.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 7,
            Children =
            {
                new Icon
                {
                    Kind = "check-check",
                    Width = 15,
                    Height = 15,
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF)
                },
                new TextBlock
                {
                    Text = "اعتماد الجرد وتسوية المخزون",
                    Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF)
                }
            }
        };
        footerGrid.Children.Add(approve);
        footer.Child = footerGrid;
        cardPanel.Children.Add(footer);

        // Star columns share the width in proportion to their weights. The weights sum to 10.2, so
        // the first column gets 2.2 / 10.2, about 21.6 percent.
        var tableHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2.2*,0.9*,1.2*,1.3*,1.3*,0.9*,*,1.4*")
        };
        DockPanel.SetDock(tableHeader, Dock.Top);
        tableHeader.Classes.Add("th");
        string[] headings =
        {
            "الصنف", "في النظام وقت العدّ", "حركة بعد العدّ", "العدّ الأول",
            "العدّ الثاني", "المعتمد", "الفرق", "ملاحظة"
        };
        // Heading i is placed in column i, so the headings array and the column definitions must
        // have the same count. Both have eight now.
        for (var i = 0; i < headings.Length; i++)
        {
            var heading = new TextBlock { Text = headings[i] };
            Grid.SetColumn(heading, i);
            tableHeader.Children.Add(heading);
        }
        cardPanel.Children.Add(tableHeader);

        var lines = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<ReviewLine>((_, _) => BuildCountRow())
        };
        lines[!ItemsControl.ItemsSourceProperty] = new Binding("Lines");
        cardPanel.Children.Add(new ScrollViewer { Content = lines });

        card.Child = cardPanel;
        root.Children.Add(card);

        return root;
    }

    /// <summary>
    /// Gives a fixed 8 by 8 colored mark for a pill. If the brush key is missing, Fill is null and
    /// the dot does not show.
    /// </summary>
    private static Ellipse Dot(string brushKey) =>
        new Ellipse { Width = 8, Height = 8, Fill = Res(brushKey) };

    /// <summary>
    /// valuePath is resolved against the view's DataContext, for example "Data.Short". When
    /// valueBrush is null, the value keeps the inherited foreground.
    /// </summary>
    private static Border Pill(Control mark, string valuePath, string label, IBrush? valueBrush = null)
    {
        // The number is a binding, so it stays blank until the path resolves. The label is plain
        // text added after it in the same row.
        var value = new TextBlock { FontWeight = FontWeight.Bold };
        value[!TextBlock.TextProperty] = new Binding(valuePath);
        if (valueBrush != null)
            value.Foreground = valueBrush;

        var pill = new Border
        {
            Child = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Children = { mark, value, new TextBlock { Text = label } }
            }
        };
        pill.Classes.Add("pill");
        return pill;
    }

    /// <summary>
    /// The filter string becomes the CommandParameter, so clicking the second segment calls
    /// SetFilterCommand with "diff".
    /// </summary>
    private static RadioButton Segment(string text, string filter, bool isChecked)
    {
        var segment = new RadioButton
        {
            GroupName = "rf",
            Content = text,
            CommandParameter = filter
        };
        // Setting IsChecked here does not run SetFilterCommand, because the command runs only on
        // click. The view model's starting filter must already match "all".
        if (isChecked)
            segment.IsChecked = true;
        segment.Classes.Add("seg");
        // Button.CommandProperty applies here because RadioButton derives from ToggleButton, which
        // derives from Button.
        segment[!Button.CommandProperty] = new Binding("SetFilterCommand");
        return segment;
    }
}
