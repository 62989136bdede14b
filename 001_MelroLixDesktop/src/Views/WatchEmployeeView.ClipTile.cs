/*
 * Builds in code the visual template for one camera clip tile in the employee watch view. It is a
 * rounded dark card in three rows: a top strip with a recording-state badge and the clip name, a
 * centered round play button, and a "keep clip" link at the bottom. The method only creates
 * controls and bindings and holds no state. Every value and action comes from whatever DataContext
 * the returned control gets, so one builder can serve any number of tiles.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Layout;
using Avalonia.Interactivity;
using MelroLix.Desktop.Controls;

namespace MelroLix.Desktop.Views;

public partial class WatchEmployeeView : UserControl
{
    /// <summary>
    /// One camera clip's tile. Every binding below resolves against the tile's DataContext, a
    /// ClipTile: State, Name, PlayCommand, IsReady, KeepCommand and KeepColor.
    /// </summary>
    private static Control BuildClipTile()
    {
        // ClipToBounds keeps children inside the card's 10-pixel rounded corners. The grid's
        // "Auto,*,Auto" rows let the strip and link size to their content while row 1 takes the
        // leftover height, where the play button sits centered. MinHeight 150 leaves that middle
        // row room for the 46-pixel button. The 4-pixel margin on every side puts two neighboring
        // tiles 8 pixels apart. The play button's #33FFFFFF background is white at alpha 0x33 (51
        // of 255, about 20% opaque).
        return new Border
        {
            Margin = new Avalonia.Thickness(4),
            CornerRadius = new Avalonia.CornerRadius(10),
            Background = new SolidColorBrush(Color.Parse("#1B2233")),
            MinHeight = 150,
            ClipToBounds = true,
            Child = new Grid
            {
                RowDefinitions = new RowDefinitions("Auto,*,Auto"),
                Children =
                {
                    // شريط: شارة تسجيل + حي
                    new Grid
                    {
                        // The state badge has no Grid.Column, so it lands in column 0, and the
                        // name badge is placed in column 2. The star column between them takes all
                        // the remaining width and pushes the two badges to opposite ends of the
                        // strip. The strip itself sits in row 0 by default.
                        ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                        Margin = new Avalonia.Thickness(8, 6),
                        Children =
                        {
                            new Border
                            {
                                // #99000000 is black with alpha 0x99 (153 of 255, about 60%
                                // opaque), so the dark card shows faintly through both badges. The
                                // name badge reuses the same color, radius and padding.
                                Background = new SolidColorBrush(Color.Parse("#99000000")),
                                CornerRadius = new Avalonia.CornerRadius(6),
                                Padding = new Avalonia.Thickness(6, 2),
                                Child = new StackPanel
                                {
                                    Orientation = Avalonia.Layout.Orientation.Horizontal,
                                    Spacing = 4,
                                    Children =
                                    {
                                        new Avalonia.Controls.Shapes.Ellipse
                                        {
                                            // The 6x6 red dot is fixed and not bound to State, so
                                            // it stays red whatever state text is shown. The state
                                            // text is forced left-to-right, which keeps its
                                            // characters in left-to-right order even under a
                                            // right-to-left layout. The name text inherits the
                                            // surrounding direction instead.
                                            Width = 6, Height = 6,
                                            Fill = new SolidColorBrush(Color.Parse("#E5484D"))
                                        },
                                        new TextBlock
                                        {
                                            Foreground = Brushes.White, FontSize = 10.5,
                                            FlowDirection = Avalonia.Media.FlowDirection.LeftToRight,
                                            [!TextBlock.TextProperty] = new Binding("State")
                                        }
                                    }
                                }
                            },
                            new Border
                            {
                                [Grid.ColumnProperty] = 2,
                                Background = new SolidColorBrush(Color.Parse("#99000000")),
                                CornerRadius = new Avalonia.CornerRadius(6),
                                Padding = new Avalonia.Thickness(6, 2),
                                Child = new TextBlock
                                {
                                    Foreground = Brushes.White, FontSize = 10.5,
                                    [!TextBlock.TextProperty] = new Binding("Name")
                                }
                            }
                        }
                    },

                    // زر التشغيل / الإيقاف
                    new Button
                    {
                        [Grid.RowProperty] = 1,
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Center,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Width = 46, Height = 46,
                        CornerRadius = new Avalonia.CornerRadius(23),
                        Background = new SolidColorBrush(Color.Parse("#33FFFFFF")),
                        BorderThickness = new Avalonia.Thickness(0),
                        [!Button.CommandProperty] = new Binding("PlayCommand"),
                        [!Avalonia.Input.InputElement.IsEnabledProperty] = new Binding("IsReady"),
                        Content = new Icon
                        {
                            Kind = "play",
                            Width = 18, Height = 18,
                            Foreground = Brushes.White
                        }
                    },

                    // إجراءات: حفظ المقطع
                    new Button
                    {
                        [Grid.RowProperty] = 2,
                        Classes = { "link" },
                        Margin = new Avalonia.Thickness(8, 0, 8, 6),
                        Padding = new Avalonia.Thickness(0),
                        HorizontalAlignment = Avalonia.Layout.HorizontalAlignment.Left,
                        [!Button.CommandProperty] = new Binding("KeepCommand"),
                        [!Avalonia.Visual.IsVisibleProperty] = new Binding("IsReady"),
                        Content = new StackPanel
                        {
                            Orientation = Avalonia.Layout.Orientation.Horizontal,
                            Spacing = 4,
                            Children =
                            {
                                new Icon
                                {
                                    // Only the icon takes the bound accent brush, and the label
                                    // color stays fixed. The link is hidden when IsReady is
                                    // false, while the round 46x46 play button (radius 23, half
                                    // its side) is only disabled.
                                    Kind = "star",
                                    Width = 13, Height = 13,
                                    [!Icon.ForegroundProperty] = new Binding("KeepColor")
                                },
                                new TextBlock
                                {
                                    Text = "حفظ المقطع", FontSize = 11,
                                    Foreground = new SolidColorBrush(Color.Parse("#AFC3E4"))
                                }
                            }
                        }
                    }
                }
            }
        };
    }
}
