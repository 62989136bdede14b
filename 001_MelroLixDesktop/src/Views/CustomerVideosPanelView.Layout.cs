/*
 * Builds the customer clip panel's visual tree in code. BuildLayout puts four sections into
 * Content: a notice banner, an error banner, an empty-state message and a two-column clip area.
 * Each builder returns one self-contained control, and bindings supply its visibility, text and
 * enabled state, so the view model decides what shows. The detail column switches its DataContext
 * to the selected clip item, while the clip list beside it keeps the panel's own context. Buttons
 * in the detail column reach commands on the panel's view model through an ancestor lookup, and
 * theme brushes are fetched once by resource key while the tree is built.
 */
using Avalonia;
using Avalonia.Controls;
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

/// <summary>
/// لوحة مقاطع الفيديو الخاصة بعميل.
/// </summary>
public partial class CustomerVideosPanelView : UserControl
{
    /// <summary>
    /// Stacks the four sections top to bottom in this order. Each section binds its own IsVisible,
    /// so a hidden section drops out of the stack's layout instead of leaving a gap.
    /// </summary>
    private void BuildLayout()
    {
        var root = new StackPanel { Margin = new Thickness(16, 14, 16, 14), Spacing = 10 };
        Content = root;

        root.Children.Add(BuildNoticeBanner());
        root.Children.Add(BuildErrorBanner());
        root.Children.Add(BuildEmptyState());
        root.Children.Add(BuildClipsArea());
    }

    /// <summary>
    /// Looks the key up from this control first and falls back to the application's resources. The
    /// fallback matters when the view is not yet attached to a tree whose lookup would reach the
    /// application. The result is read once, so callers pass it to SetValue as a fixed value that
    /// does not follow later changes to the resource.
    /// </summary>
    private object? FindStatic(string key) =>
        this.TryFindResource(key, out var value) ? value : Application.Current?.FindResource(key);

    /// <summary>
    /// Command bindings live on the panel's view model, not on the clip item that the detail column
    /// uses as DataContext. The binding therefore climbs to the nearest UserControl ancestor and
    /// reads its DataContext. Its path is prefixed with "DataContext." so that, for example,
    /// "PlayCommand" becomes "DataContext.PlayCommand" on that ancestor.
    /// </summary>
    private static Binding PanelCommand(string path) => new Binding("DataContext." + path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
    };

    /// <summary>
    /// The binding path resolves against whatever DataContext the TextBlock inherits where it is
    /// placed. The same helper therefore reads from the selected clip inside the detail column and
    /// from the panel view model in the list column.
    /// </summary>
    private static TextBlock BoundText(string path)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }

    /// <summary>
    /// The icon is added before the label, so it sits on the leading side of the horizontal row
    /// under the inherited flow direction.
    /// </summary>
    private static StackPanel IconLabel(Control icon, Control label)
    {
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        row.Children.Add(icon);
        row.Children.Add(label);
        return row;
    }

    /// <summary>
    /// Adds the "small" class to the caller's label TextBlock itself before stacking it above the
    /// value. The caller passes the margin so each pill can leave gaps only toward its neighbours.
    /// </summary>
    private static Border Pill(TextBlock label, TextBlock value, Thickness margin)
    {
        label.Classes.Add("small");
        var stack = new StackPanel();
        stack.Children.Add(label);
        stack.Children.Add(value);
        var pill = new Border { Margin = margin, Child = stack };
        pill.Classes.Add("pill");
        return pill;
    }

    private Control BuildNoticeBanner()
    {
        var banner = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 12, 8)
        };
        // The background brush comes from the "OkBg" resource as a one-time value, as FindStatic
        // describes.
        banner.SetValue(Border.BackgroundProperty, FindStatic("OkBg"));
        // The notice shows whenever the Notice property is not null, so setting it to null is what
        // hides the banner.
        banner.Bind(IsVisibleProperty, new Binding("Notice") { Converter = ObjectConverters.IsNotNull });

        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var icon = new Icon { Kind = "circle-check" };
        icon.SetValue(Icon.ForegroundProperty, FindStatic("Ok"));
        row.Children.Add(icon);

        // The icon and the text both take the "Ok" brush, so they share one colour. Wrapping lets
        // a long notice grow the banner in height instead of being cut off.
        var text = BoundText("Notice");
        text.SetValue(TextBlock.ForegroundProperty, FindStatic("Ok"));
        text.FontWeight = FontWeight.SemiBold;
        text.TextWrapping = TextWrapping.Wrap;
        row.Children.Add(text);

        banner.Child = row;
        return banner;
    }

    private Control BuildErrorBanner()
    {
        var banner = new Border
        {
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(12, 8, 12, 8)
        };
        // Built like the notice banner but without an icon. It uses the "LateBg" and "Late"
        // resources instead.
        banner.SetValue(Border.BackgroundProperty, FindStatic("LateBg"));
        // Visible exactly while Error is non-null, independent of the notice banner, so both
        // banners can show at once.
        banner.Bind(IsVisibleProperty, new Binding("Error") { Converter = ObjectConverters.IsNotNull });

        var text = BoundText("Error");
        text.SetValue(TextBlock.ForegroundProperty, FindStatic("Late"));
        text.TextWrapping = TextWrapping.Wrap;

        banner.Child = text;
        return banner;
    }

    private Control BuildEmptyState()
    {
        var empty = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            Spacing = 8,
            Margin = new Thickness(0, 30, 0, 30)
        };
        // IsEmpty and HasClips are bound separately, so the view model must keep them consistent
        // for only one of the empty state and the clip area to show.
        empty.Bind(IsVisibleProperty, new Binding("IsEmpty"));

        var icon = new Icon { Kind = "video", Width = 34, Height = 34, HorizontalAlignment = HorizontalAlignment.Center };
        icon.SetValue(Icon.ForegroundProperty, FindStatic("Muted"));
        empty.Children.Add(icon);

        // Fixed Arabic heading and hint text, styled through the "h3" and "muted" classes instead
        // of local font settings.
        var title = new TextBlock { Text = "لا توجد مقاطع لهذا العميل بعد", HorizontalAlignment = HorizontalAlignment.Center };
        title.Classes.Add("h3");
        empty.Children.Add(title);

        var hint = new TextBlock
        {
            Text = "يُلتقط المقطع تلقائياً من كاميرا المحل حين تُطبع ورقة العميل في محل جهاز تسجيله مضبوط.",
            HorizontalAlignment = HorizontalAlignment.Center
        };
        hint.Classes.Add("muted");
        empty.Children.Add(hint);

        return empty;
    }

    private Control BuildClipsArea()
    {
        // Two columns: the detail column takes the remaining width ("*") and the clip list gets a
        // fixed 250 units on the far side.
        var area = new Grid { ColumnDefinitions = new ColumnDefinitions("*,250") };
        area.Bind(IsVisibleProperty, new Binding("HasClips"));

        var details = new StackPanel { Spacing = 10, Margin = new Thickness(0, 0, 12, 0) };
        // Setting DataContext here makes every relative binding in the header, player, timeline,
        // facts, demo note and status row read from the selected item rather than from the panel
        // view model. This is why their buttons need PanelCommand to reach commands.
        details.Bind(DataContextProperty, new Binding("Selected"));
        details.Children.Add(BuildClipHeader());
        details.Children.Add(BuildPlayer());
        details.Children.Add(BuildTimeline());
        details.Children.Add(BuildFacts());
        details.Children.Add(BuildDemoNote());
        details.Children.Add(BuildStatusRow());
        area.Children.Add(details);

        // The list is a sibling of the details stack, not a child of it, so its bindings
        // ("CountText", "Clips", "HasStorageWarning") still resolve against the panel view model.
        area.Children.Add(BuildClipList());
        return area;
    }

    private Control BuildClipHeader()
    {
        // The title block takes the star column, and the action buttons take an Auto column sized
        // to their content.
        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };

        var titles = new StackPanel();
        var titleRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var title = BoundText("Title");
        title.FontWeight = FontWeight.Bold;
        title.FontSize = 15;
        titleRow.Children.Add(title);

        // This badge uses fixed colours instead of theme resources. The same background, border
        // and text colour values recur in the demo note built by BuildDemoNote.
        var demoBadge = new Border
        {
            Background = new ImmutableSolidColorBrush(4294701526u),
            BorderBrush = new ImmutableSolidColorBrush(4293643128u),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(6, 0, 6, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Child = new TextBlock
            {
                Text = "تجريبي",
                FontSize = 11,
                FontWeight = FontWeight.Bold,
                Foreground = new ImmutableSolidColorBrush(4285222672u)
            }
        };
        // IsDemo comes from the selected clip item, so the badge follows the selection.
        demoBadge.Bind(IsVisibleProperty, new Binding("IsDemo"));
        titleRow.Children.Add(demoBadge);
        titles.Children.Add(titleRow);

        var subtitle = BoundText("Subtitle");
        subtitle.Classes.Add("small");
        subtitle.TextWrapping = TextWrapping.Wrap;
        titles.Children.Add(subtitle);
        header.Children.Add(titles);

        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 6,
            VerticalAlignment = VerticalAlignment.Top
        };
        // The actions sit in the Auto column and align to the top, so a subtitle that wraps onto
        // several lines does not push the buttons down.
        Grid.SetColumn(actions, 1);

        var openInvoice = new Button
        {
            Content = IconLabel(new Icon { Kind = "file-text", Width = 13, Height = 13 }, new TextBlock { Text = "فتح الفاتورة" })
        };
        openInvoice.Classes.Add("sm");
        // The path steps into the item's Clip object. The button is hidden, not just disabled,
        // when that clip has no invoice id.
        openInvoice.Bind(IsVisibleProperty, new Binding("Clip.InvoiceId") { Converter = ObjectConverters.IsNotNull });
        openInvoice.Bind(Button.CommandProperty, PanelCommand("OpenInvoiceCommand"));
        actions.Children.Add(openInvoice);

        var download = new Button
        {
            Content = IconLabel(new Icon { Kind = "download", Width = 13, Height = 13 }, new TextBlock { Text = "تحميل" })
        };
        download.Classes.Add("sm");
        // Unlike the invoice button, download stays visible and is only disabled when IsAvailable
        // is false. The play and keep buttons follow the same rule.
        download.Bind(IsEnabledProperty, new Binding("IsAvailable"));
        download.Bind(Button.CommandProperty, PanelCommand("DownloadCommand"));
        actions.Children.Add(download);

        var trashIcon = new Icon { Kind = "trash-2", Width = 13, Height = 13 };
        // Both the icon and the label take the "Late" resource brush, while the border colour is a
        // fixed value.
        trashIcon.SetValue(Icon.ForegroundProperty, FindStatic("Late"));
        var deleteText = new TextBlock { Text = "حذف المقطع التجريبي" };
        deleteText.SetValue(TextBlock.ForegroundProperty, FindStatic("Late"));
        var deleteDemo = new Button
        {
            BorderBrush = new ImmutableSolidColorBrush(4294100158u),
            Content = IconLabel(trashIcon, deleteText)
        };
        deleteDemo.Classes.Add("sm");
        // Shown only for demo items. The command itself lives on the panel view model and comes
        // through PanelCommand.
        deleteDemo.Bind(IsVisibleProperty, new Binding("IsDemo"));
        deleteDemo.Bind(Button.CommandProperty, PanelCommand("DeleteDemoCommand"));
        actions.Children.Add(deleteDemo);

        header.Children.Add(actions);
        return header;
    }

    private Control BuildPlayer()
    {
        // The player has a fixed height of 250. ClipToBounds cuts every overlay to the rounded
        // box. The gradient runs diagonally from the top-left corner (0,0) to the bottom-right
        // corner (1,1) in relative units, so it scales with the player's size.
        var player = new Border
        {
            CornerRadius = new CornerRadius(12),
            Height = 250,
            ClipToBounds = true,
            Background = new LinearGradientBrush
            {
                StartPoint = new RelativePoint(0, 0, RelativeUnit.Relative),
                EndPoint = new RelativePoint(1, 1, RelativeUnit.Relative),
                GradientStops =
                {
                    new GradientStop(Color.FromUInt32(4282008920u), 0),
                    new GradientStop(Color.FromUInt32(4279968307u), 1)
                }
            }
        };

        // A Panel lays all children over the same area, and the order they are added is their
        // drawing order. The play button and the corner labels are added after the scenery so they
        // draw on top of it.
        var stage = new Panel();
        player.Child = stage;

        // Centred, but the bottom margin of 90 shrinks its layout slot, which lifts its centre by
        // 45. In the 250-high player this caption centres at 80 from the top, while the 64-high
        // play button centres at 125.
        stage.Children.Add(new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 170,
            Height = 46,
            CornerRadius = new CornerRadius(8),
            Background = new ImmutableSolidColorBrush(587202559u),
            Margin = new Thickness(0, 0, 0, 90),
            Child = new TextBlock
            {
                Text = "معرض الواحة",
                Foreground = new ImmutableSolidColorBrush(4293046588u),
                FontWeight = FontWeight.Bold,
                FontSize = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            }
        });

        // Stretches across the width except for 60 units on each side, with its bottom edge 40
        // units above the player's bottom.
        stage.Children.Add(new Border
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Bottom,
            Height = 60,
            Background = new ImmutableSolidColorBrush(1429809690u),
            Margin = new Thickness(60, 0, 60, 40),
            CornerRadius = new CornerRadius(6)
        });

        var timestamp = BoundText("TimestampText");
        timestamp.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
        timestamp.FontWeight = FontWeight.Bold;
        timestamp.FontSize = 12;
        // Forced left-to-right so the digits and separators of the time keep their order whatever
        // flow direction the panel inherits.
        timestamp.FlowDirection = FlowDirection.LeftToRight;
        // The timestamp, recording label, print badge and print time each sit in a different
        // corner, using Left/Right and Top/Bottom alignment with a 10-unit margin.
        stage.Children.Add(new Border
        {
            Background = new ImmutableSolidColorBrush(2566914048u),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(10),
            Child = timestamp
        });

        var recordingText = BoundText("RecordingLabel");
        recordingText.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
        recordingText.FontSize = 12;
        // A 7-unit filled dot placed before the bound RecordingLabel text, both inside one small
        // padded box.
        var recordingRow = IconLabel(
            new Ellipse { Width = 7, Height = 7, Fill = new ImmutableSolidColorBrush(4293216333u) },
            recordingText);
        stage.Children.Add(new Border
        {
            Background = new ImmutableSolidColorBrush(2566914048u),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(10),
            Child = recordingRow
        });

        var playIcon = new Icon { Kind = "play", Width = 24, Height = 24 };
        playIcon.SetValue(Icon.ForegroundProperty, FindStatic("Navy900"));
        var play = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Width = 64,
            Height = 64,
            CornerRadius = new CornerRadius(32),
            Background = new ImmutableSolidColorBrush(3657433087u),
            BorderThickness = new Thickness(0),
            Content = playIcon
        };
        // Enabled from the selected item's IsAvailable. The command comes from the panel view
        // model.
        play.Bind(IsEnabledProperty, new Binding("IsAvailable"));
        play.Bind(Button.CommandProperty, PanelCommand("PlayCommand"));
        stage.Children.Add(play);

        var badge = new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(9, 4, 9, 4),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(10)
        };
        // The badge background is the "Gold" resource. Its text and icons share one fixed
        // foreground colour.
        badge.SetValue(Border.BackgroundProperty, FindStatic("Gold"));
        var badgeRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        var printerIcon = new Icon
        {
            Kind = "printer",
            Width = 13,
            Height = 13,
            Foreground = new ImmutableSolidColorBrush(4282001920u)
        };
        // The printer icon shows when the item has a print mark and the flask icon shows when it
        // is a demo. Both are bound independently, so both, either or neither can appear before
        // BadgeText.
        printerIcon.Bind(IsVisibleProperty, new Binding("HasPrintMark"));
        badgeRow.Children.Add(printerIcon);
        var demoIcon = new Icon
        {
            Kind = "flask-conical",
            Width = 13,
            Height = 13,
            Foreground = new ImmutableSolidColorBrush(4282001920u)
        };
        demoIcon.Bind(IsVisibleProperty, new Binding("IsDemo"));
        badgeRow.Children.Add(demoIcon);
        var badgeText = BoundText("BadgeText");
        badgeText.Foreground = new ImmutableSolidColorBrush(4282001920u);
        badgeText.FontWeight = FontWeight.Bold;
        badgeText.FontSize = 12;
        badgeRow.Children.Add(badgeText);
        badge.Child = badgeRow;
        stage.Children.Add(badge);

        // Print time sits at the bottom corner opposite the badge, behind a bell icon of the same
        // fixed foreground colour.
        var printTime = BoundText("PrintTimeText");
        printTime.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
        printTime.FontSize = 12;
        var printRow = IconLabel(
            new Icon { Kind = "bell", Width = 12, Height = 12, Foreground = new ImmutableSolidColorBrush(uint.MaxValue) },
            printTime);
        stage.Children.Add(new Border
        {
            Background = new ImmutableSolidColorBrush(2566914048u),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(8, 3, 8, 3),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(10),
            Child = printRow
        });

        return player;
    }

    private Control BuildTimeline()
    {
        // Three columns: start text, a stretching track and end text. The whole row is hidden when
        // the item has no print mark, since the marker position would have nothing to show.
        var timeline = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto") };
        timeline.Bind(IsVisibleProperty, new Binding("HasPrintMark"));

        var start = BoundText("StartText");
        start.Classes.Add("small");
        start.VerticalAlignment = VerticalAlignment.Center;
        timeline.Children.Add(start);

        // The track forces left-to-right so its first column is always the physical start of the
        // rail, whatever flow direction is inherited.
        var track = new Grid
        {
            Margin = new Thickness(10, 0, 10, 0),
            Height = 18,
            FlowDirection = FlowDirection.LeftToRight
        };
        Grid.SetColumn(track, 1);

        // The column widths come from PrintPosition through VideoConv's Before and After
        // converters. The binding names the track as its source so the path reads the track's
        // inherited DataContext, the selected item.
        var before = new ColumnDefinition();
        before.Bind(ColumnDefinition.WidthProperty,
            new Binding("DataContext.PrintPosition") { Source = track, Converter = VideoConv.Before });
        track.ColumnDefinitions.Add(before);
        // The middle Auto column is exactly as wide as the 3-unit marker, so the two converted
        // widths split only the rest of the track.
        track.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
        var after = new ColumnDefinition();
        after.Bind(ColumnDefinition.WidthProperty,
            new Binding("DataContext.PrintPosition") { Source = track, Converter = VideoConv.After });
        track.ColumnDefinitions.Add(after);

        var rail = new Border
        {
            Height = 6,
            CornerRadius = new CornerRadius(3),
            VerticalAlignment = VerticalAlignment.Center
        };
        // The rail spans all three columns as the full background line.
        Grid.SetColumnSpan(rail, 3);
        rail.SetValue(Border.BackgroundProperty, FindStatic("Line2"));
        track.Children.Add(rail);

        var elapsed = new Border
        {
            Height = 6,
            CornerRadius = new CornerRadius(3),
            VerticalAlignment = VerticalAlignment.Center
        };
        elapsed.SetValue(Border.BackgroundProperty, FindStatic("Blue500"));
        // No column is set, so this bar stays in column 0 and fills the "before" width, shading
        // the rail up to the marker.
        track.Children.Add(elapsed);

        // The marker goes in the middle column and is 18 units tall, the full track height, so it
        // stands out above the 6-unit rail.
        var marker = new Border { Width = 3, Height = 18, CornerRadius = new CornerRadius(1) };
        Grid.SetColumn(marker, 1);
        marker.SetValue(Border.BackgroundProperty, FindStatic("Gold"));
        track.Children.Add(marker);

        timeline.Children.Add(track);

        var end = BoundText("EndText");
        Grid.SetColumn(end, 2);
        end.Classes.Add("small");
        end.VerticalAlignment = VerticalAlignment.Center;
        timeline.Children.Add(end);

        return timeline;
    }

    private Control BuildFacts()
    {
        // Four equal star columns. Only inner edges get margins: each neighbouring pair adds 4 +
        // 4, so there are 8 units between pills and none at the outer edges.
        var facts = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*,*") };

        var dateValue = BoundText("DateText");
        dateValue.FontWeight = FontWeight.Bold;
        facts.Children.Add(Pill(BoundText("DateLabel"), dateValue, new Thickness(0, 0, 4, 0)));

        var durationValue = BoundText("DurationText");
        durationValue.FontWeight = FontWeight.Bold;
        var durationPill = Pill(BoundText("DurationLabel"), durationValue, new Thickness(4, 0, 4, 0));
        Grid.SetColumn(durationPill, 1);
        facts.Children.Add(durationPill);

        // Reads CameraName through the item's Clip object. Its label, like the size pill's, is
        // fixed text, while the date and duration labels are bound.
        var cameraValue = BoundText("Clip.CameraName");
        cameraValue.FontWeight = FontWeight.Bold;
        var cameraPill = Pill(new TextBlock { Text = "الكاميرا" }, cameraValue, new Thickness(4, 0, 4, 0));
        Grid.SetColumn(cameraPill, 2);
        facts.Children.Add(cameraPill);

        var sizeValue = BoundText("SizeText");
        sizeValue.FontWeight = FontWeight.Bold;
        // Left-to-right keeps the order of numbers and units in the size text. Right alignment
        // keeps it on the same side as the labels above it.
        sizeValue.FlowDirection = FlowDirection.LeftToRight;
        sizeValue.HorizontalAlignment = HorizontalAlignment.Right;
        var sizePill = Pill(new TextBlock { Text = "الحجم والجودة" }, sizeValue, new Thickness(4, 0, 0, 0));
        Grid.SetColumn(sizePill, 3);
        facts.Children.Add(sizePill);

        return facts;
    }

    private Control BuildDemoNote()
    {
        // Bound to IsDemo, so this note appears together with the demo badge and the delete button
        // for the same item.
        var note = new Border
        {
            Background = new ImmutableSolidColorBrush(4294701526u),
            BorderBrush = new ImmutableSolidColorBrush(4293643128u),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(9),
            Padding = new Thickness(10, 6, 10, 6)
        };
        note.Bind(IsVisibleProperty, new Binding("IsDemo"));

        // The Auto column holds the icon and the star column holds the wrapping text. The icon's
        // top margin of 2 lines it up with the first text line rather than the middle.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        grid.Children.Add(new Icon
        {
            Kind = "flask-conical",
            Width = 14,
            Height = 14,
            Foreground = new ImmutableSolidColorBrush(4290283050u),
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 2, 0, 0)
        });

        var text = new TextBlock
        {
            Margin = new Thickness(7, 0, 0, 0),
            FontSize = 12,
            Foreground = new ImmutableSolidColorBrush(4285222672u),
            TextWrapping = TextWrapping.Wrap,
            Text = "مقاطع التجربة ليست مقاطع بيع، وعند امتلاء التخزين تُحذف قبلها. احذفها من هنا، أو كلها دفعة واحدة من وضع التجربة."
        };
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);

        note.Child = grid;
        return note;
    }

    private Control BuildStatusRow()
    {
        // Columns are eye icon, status text (star, wraps), retry and keep. The status text takes
        // whatever width the two buttons leave.
        var row = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto") };

        var eye = new Icon { Kind = "eye", Width = 14, Height = 14 };
        eye.SetValue(Icon.ForegroundProperty, FindStatic("Muted"));
        row.Children.Add(eye);

        var status = BoundText("StatusText");
        Grid.SetColumn(status, 1);
        status.Classes.Add("small");
        status.Margin = new Thickness(6, 0, 6, 0);
        status.TextWrapping = TextWrapping.Wrap;
        status.VerticalAlignment = VerticalAlignment.Center;
        row.Children.Add(status);

        var retry = new Button
        {
            Margin = new Thickness(0, 0, 6, 0),
            Content = IconLabel(new Icon { Kind = "refresh-cw", Width = 13, Height = 13 }, new TextBlock { Text = "إعادة المحاولة" })
        };
        Grid.SetColumn(retry, 2);
        retry.Classes.Add("sm");
        // Retry is shown or hidden by CanRetry. Keep instead stays visible and only follows
        // IsAvailable for being enabled.
        retry.Bind(IsVisibleProperty, new Binding("CanRetry"));
        retry.Bind(Button.CommandProperty, PanelCommand("RetryCommand"));
        row.Children.Add(retry);

        var keep = new Button
        {
            Content = IconLabel(new Icon { Kind = "star", Width = 13, Height = 13 }, BoundText("KeepText"))
        };
        Grid.SetColumn(keep, 3);
        keep.Classes.Add("sm");
        keep.Bind(IsEnabledProperty, new Binding("IsAvailable"));
        keep.Bind(Button.CommandProperty, PanelCommand("ToggleKeepCommand"));
        row.Children.Add(keep);

        return row;
    }

    private Control BuildClipList()
    {
        var list = new StackPanel { Spacing = 8 };
        // Puts the list into the fixed 250-unit column of the clip area grid.
        Grid.SetColumn(list, 1);

        var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        header.Children.Add(new TextBlock { Text = "مقاطع هذا العميل", FontWeight = FontWeight.Bold });
        var count = BoundText("CountText");
        Grid.SetColumn(count, 1);
        count.Classes.Add("small");
        header.Children.Add(count);
        list.Children.Add(header);

        // Each VideoClipItem in Clips gets a row from ClipTemplates.BuildClipRow. The lambda
        // ignores the item and name-scope arguments it receives, so the row gets its data from the
        // DataContext the items control assigns to it.
        var clips = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<VideoClipItem>((_, _) => (Control)ClipTemplates.BuildClipRow(null!))
        };
        // Clips is read from the panel view model, because this list sits outside the details
        // stack.
        clips.Bind(ItemsControl.ItemsSourceProperty, new Binding("Clips"));
        list.Children.Add(clips);

        var hint = new Border
        {
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10, 8, 10, 8)
        };
        // The hint's background, border and text brushes all come from theme resources ("Blue50",
        // "Blue100", "Primary").
        hint.SetValue(Border.BackgroundProperty, FindStatic("Blue50"));
        hint.SetValue(Border.BorderBrushProperty, FindStatic("Blue100"));
        var hintText = new TextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            FontSize = 11.5,
            Text = "يُلتقط المقطع تلقائياً عند طباعة ورقة العميل، من الكاميرا الأساسية للمحل، بالمدة المضبوطة قبل الطباعة وبعدها."
        };
        hintText.SetValue(TextBlock.ForegroundProperty, FindStatic("Primary"));
        hint.Child = hintText;
        list.Children.Add(hint);

        var warning = new Border
        {
            BorderBrush = new ImmutableSolidColorBrush(4294106548u),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Padding = new Thickness(10, 8, 10, 8)
        };
        warning.SetValue(Border.BackgroundProperty, FindStatic("PartBg"));
        // Shown while HasStorageWarning is true. The text comes from StorageWarning on the same
        // panel view model.
        warning.Bind(IsVisibleProperty, new Binding("HasStorageWarning"));
        var warningText = BoundText("StorageWarning");
        warningText.TextWrapping = TextWrapping.Wrap;
        warningText.FontSize = 11.5;
        warningText.Foreground = new ImmutableSolidColorBrush(4287256070u);
        warning.Child = warningText;
        list.Children.Add(warning);

        return list;
    }
}
