/*
 * Builds, in code, the visual tree for one clip entry: a button whose content is a two-column grid
 * with a thumbnail (play icon and duration tag) and a text column (title, optional trial badge,
 * subtitle, status). Every per-clip value is a binding resolved against the row's data context, so
 * one builder serves every item, while fixed styling is set directly. Clicking runs the data
 * context's SelectCommand, and IsSelected drives the row's fill and outline through converters.
 */
namespace MelroLix.Desktop.Views {
    using System;
    using Avalonia;
    using Avalonia.Controls;
    using Avalonia.Controls.Primitives;
    using Avalonia.Data;
    using Avalonia.Data.Converters;
    using Avalonia.Data.Core;
    using Avalonia.Layout;
    using Avalonia.Markup.Xaml.MarkupExtensions;
    using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
    using Avalonia.Media;
    using Avalonia.Media.Immutable;
    using MelroLix.Desktop.ViewModels;
    
    
    public partial class CustomerVideosPanelView : UserControl {

        private partial class ClipTemplates {

            /// <summary>
            /// One row of the clip list, bound to a VideoClipItem.
            /// </summary>
            public static object BuildClipRow(IServiceProvider serviceProvider) {
                                var row = new Button();
                // The command is resolved on the row's own data context, so clicking acts on that
                // row's item.
                row.Bind(Button.CommandProperty, new Binding("SelectCommand"));
                row.Margin = new Thickness(0, 0, 0, 6);
                row.Padding = new Thickness(8, 8, 8, 8);
                row.HorizontalAlignment = HorizontalAlignment.Stretch;
                row.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                row.FontWeight = FontWeight.Normal;
                // Fill and border both follow IsSelected but through separate converters, so each
                // can change independently when selection changes.
                row.Bind(TemplatedControl.BackgroundProperty, new Binding("IsSelected") { Converter = WConv.RowSelected });
                row.Bind(TemplatedControl.BorderBrushProperty, new Binding("IsSelected") { Converter = WConv.CardSelected });

                var layout = new Grid();
                row.Content = layout;
                // The thumbnail column is fixed at 78 pixels and the star column takes the rest,
                // so a narrower panel shrinks only the text.
                layout.ColumnDefinitions = new ColumnDefinitions {
                    new ColumnDefinition(new GridLength(78, GridUnitType.Pixel)),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                };

                // No column is set, so the thumbnail sits in column 0; its height is fixed at 46
                // and its width comes from that column.
                var thumbnail = new Border();
                layout.Children.Add(thumbnail);
                thumbnail.Height = 46;
                thumbnail.CornerRadius = new CornerRadius(7, 7, 7, 7);
                thumbnail.Background = new ImmutableSolidColorBrush(0xFF1E2738u);
                // The colour is a live resource lookup keyed "Gold", while the thickness comes
                // from IsDemo through a converter, so the outline appears only when the converter
                // returns a non-zero thickness.
                thumbnail.Bind(Border.BorderBrushProperty, thumbnail.GetResourceObservable("Gold"));
                thumbnail.Bind(Border.BorderThicknessProperty, new Binding("IsDemo") { Converter = VideoConv.TestBorder });

                // A Panel stacks its children in the same area, letting the centred icon and the
                // bottom-left tag share the thumbnail.
                var overlay = new Panel();
                thumbnail.Child = overlay;

                var playIcon = new MelroLix.Desktop.Controls.Icon();
                overlay.Children.Add(playIcon);
                playIcon.Kind = "play";
                playIcon.Width = 15;
                playIcon.Height = 15;
                playIcon.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu);
                playIcon.HorizontalAlignment = HorizontalAlignment.Center;
                playIcon.VerticalAlignment = VerticalAlignment.Center;

                var durationBox = new Border();
                overlay.Children.Add(durationBox);
                // Colour literals are ARGB; alpha 0x99 (153 of 255, about 60 percent) lets the
                // thumbnail show through the tag.
                durationBox.Background = new ImmutableSolidColorBrush(0x99000000u);
                durationBox.CornerRadius = new CornerRadius(4, 4, 4, 4);
                durationBox.Padding = new Thickness(4, 0, 4, 0);
                durationBox.HorizontalAlignment = HorizontalAlignment.Left;
                durationBox.VerticalAlignment = VerticalAlignment.Bottom;
                durationBox.Margin = new Thickness(3, 3, 3, 3);

                var durationText = new TextBlock();
                durationBox.Child = durationText;
                durationText.Bind(TextBlock.TextProperty, new Binding("DurationText"));
                durationText.Foreground = new ImmutableSolidColorBrush(0xFFFFFFFFu);
                durationText.FontSize = 10;
                // Forced left to right so the duration keeps its character order even if an
                // ancestor lays out right to left.
                durationText.FlowDirection = FlowDirection.LeftToRight;


                var details = new StackPanel();
                layout.Children.Add(details);
                // Placed in the star column, with an 8-pixel left gap from the thumbnail.
                Grid.SetColumn(details, 1);
                details.Margin = new Thickness(8, 0, 0, 0);

                var titleLine = new StackPanel();
                details.Children.Add(titleLine);
                titleLine.Orientation = Orientation.Horizontal;
                titleLine.Spacing = 5;

                var title = new TextBlock();
                titleLine.Children.Add(title);
                title.Bind(TextBlock.TextProperty, new Binding("Title"));
                title.FontWeight = FontWeight.Bold;
                title.FontSize = 12.5;
                title.TextTrimming = TextTrimming.CharacterEllipsis;

                var trialBadge = new Border();
                titleLine.Children.Add(trialBadge);
                trialBadge.Background = new ImmutableSolidColorBrush(0xFFFBF1D6u);
                trialBadge.BorderBrush = new ImmutableSolidColorBrush(0xFFEBCB78u);
                trialBadge.BorderThickness = new Thickness(1, 1, 1, 1);
                trialBadge.CornerRadius = new CornerRadius(5, 5, 5, 5);
                trialBadge.Padding = new Thickness(4, 0, 4, 0);
                trialBadge.VerticalAlignment = VerticalAlignment.Center;
                // Visibility binds to IsDemo with no converter, so that property must yield a
                // boolean; the badge text is a fixed literal.
                trialBadge.Bind(Visual.IsVisibleProperty, new Binding("IsDemo"));

                var trialText = new TextBlock();
                trialBadge.Child = trialText;
                trialText.Text = "تجريبي";
                trialText.FontSize = 10;
                trialText.FontWeight = FontWeight.Bold;
                trialText.Foreground = new ImmutableSolidColorBrush(0xFF6B4F10u);


                var subtitle = new TextBlock();
                details.Children.Add(subtitle);
                subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
                subtitle.Classes.Add("small");
                subtitle.FontSize = 10.5;

                var status = new TextBlock();
                details.Children.Add(status);
                status.Bind(TextBlock.TextProperty, new Binding("StatusText"));
                status.FontSize = 10.5;
                // Colour comes from StatusBrush on the data context, so the item chooses the
                // status colour rather than this builder.
                status.Bind(TextBlock.ForegroundProperty, new Binding("StatusBrush"));
                status.TextTrimming = TextTrimming.CharacterEllipsis;
                status.FontWeight = FontWeight.SemiBold;

                // Only the root button is returned; the nested controls are reached through its
                // Content.
                return row;
            }
        }
    }
}
