/*
 * Builds in code the control tree for one test-clip card. The card holds a header row (a thumbnail
 * with a duration badge, title and meta text, and action buttons), then a progress bar, a list of
 * step chips and an error strip. Every changing part is bound by property path to the card's data
 * context or to a theme resource, so one builder serves any row and follows its changes. Each
 * element is opened with BeginInit, attached to its parent, configured, then closed with EndInit,
 * innermost first, so the outer card is always the last to finish.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class CamTestView : UserControl
{
    private partial class RowBuilders
    {
        /// <summary>
        /// A new, independent tree is made on every call, so each row gets its own controls. The
        /// outer Border is handed back typed as object.
        /// </summary>
        public static object BuildTestClipCard(IServiceProvider serviceProvider)
        {
            // Each binding reads one property of the card's data context (a TestClipRow).
            void BindTo(AvaloniaObject target, AvaloniaProperty property, string path) =>
                target.Bind(property, new Binding(path));

            // Theme brushes follow their resource, looked up from where the control sits in the tree.
            void Resource(Control target, AvaloniaProperty property, string key) =>
                target.Bind(property, target.GetResourceObservable(key));

            var card = new Border();
            // result is the same instance as card. The outermost BeginInit/EndInit pair goes
            // through it, and its EndInit is the last call before returning, after every child has
            // been closed.
            object result = card;
            ((ISupportInitialize)result).BeginInit();
            Resource(card, Border.BorderBrushProperty, "Line");
            // A one-pixel border on all sides, drawn with the brush bound above.
            card.BorderThickness = new Thickness(1.0, 1.0, 1.0, 1.0);
            card.CornerRadius = new CornerRadius(12.0, 12.0, 12.0, 12.0);
            // The inner padding is 10 horizontally and 9 vertically. The bottom margin of 8 is the
            // only gap between stacked cards.
            card.Padding = new Thickness(10.0, 9.0, 10.0, 9.0);
            card.Margin = new Thickness(0.0, 0.0, 0.0, 8.0);

            var body = new StackPanel();
            ((ISupportInitialize)body).BeginInit();
            card.Child = body;
            // Header, progress bar, step chips and error strip stack vertically, 7 apart. Hidden
            // children take no space, so the gaps close up.
            body.Spacing = 7.0;

            var header = new Grid();
            ((ISupportInitialize)header).BeginInit();
            body.Children.Add(header);
            // Auto, Star, Auto columns: the thumbnail and the buttons keep their natural widths
            // and the titles take the rest. For example, with 400 of header width and 100 of
            // buttons, the titles get 400 - 70 - 100 - 20 of margin = 210.
            header.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star)),
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto))
            };

            var thumbnail = new Border();
            ((ISupportInitialize)thumbnail).BeginInit();
            header.Children.Add(thumbnail);
            // The fixed 70 by 44 size is what the first Auto column measures, so that column is
            // always 70 wide.
            thumbnail.Width = 70.0;
            thumbnail.Height = 44.0;
            thumbnail.CornerRadius = new CornerRadius(8.0, 8.0, 8.0, 8.0);
            thumbnail.Background = new ImmutableSolidColorBrush(4280166200u);

            // A Panel lays all its children over the same area, so the centred icon and the
            // bottom-left badge sit on top of each other inside the thumbnail.
            var thumbnailPanel = new Panel();
            ((ISupportInitialize)thumbnailPanel).BeginInit();
            thumbnail.Child = thumbnailPanel;

            var statusIcon = new Icon();
            ((ISupportInitialize)statusIcon).BeginInit();
            thumbnailPanel.Children.Add(statusIcon);
            // The glyph comes from ThumbIcon, so a change to that value on the row swaps the icon
            // without rebuilding the card.
            BindTo(statusIcon, Icon.KindProperty, "ThumbIcon");
            statusIcon.Width = 16.0;
            statusIcon.Height = 16.0;
            statusIcon.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
            statusIcon.HorizontalAlignment = HorizontalAlignment.Center;
            statusIcon.VerticalAlignment = VerticalAlignment.Center;
            ((ISupportInitialize)statusIcon).EndInit();

            var badge = new Border();
            ((ISupportInitialize)badge).BeginInit();
            thumbnailPanel.Children.Add(badge);
            badge.HorizontalAlignment = HorizontalAlignment.Left;
            badge.VerticalAlignment = VerticalAlignment.Bottom;
            // The margin of 3 keeps the badge inset from the thumbnail's rounded corner.
            badge.Margin = new Thickness(3.0, 3.0, 3.0, 3.0);
            badge.Background = new ImmutableSolidColorBrush(2348810240u);
            badge.CornerRadius = new CornerRadius(4.0, 4.0, 4.0, 4.0);
            badge.Padding = new Thickness(4.0, 0.0, 4.0, 0.0);

            var badgeText = new TextBlock();
            ((ISupportInitialize)badgeText).BeginInit();
            badge.Child = badgeText;
            BindTo(badgeText, TextBlock.TextProperty, "Duration");
            badgeText.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
            badgeText.FontSize = 9.5;
            badgeText.FontWeight = FontWeight.Bold;
            // Pinned to left-to-right so the duration text keeps that order whatever direction the
            // card inherits.
            badgeText.FlowDirection = FlowDirection.LeftToRight;
            ((ISupportInitialize)badgeText).EndInit();
            ((ISupportInitialize)badge).EndInit();
            ((ISupportInitialize)thumbnailPanel).EndInit();
            ((ISupportInitialize)thumbnail).EndInit();

            var titles = new StackPanel();
            ((ISupportInitialize)titles).BeginInit();
            header.Children.Add(titles);
            // Column 1 is the Star column, so the titles absorb all width changes of the card.
            Grid.SetColumn(titles, 1);
            titles.Margin = new Thickness(10.0, 0.0, 10.0, 0.0);
            titles.VerticalAlignment = VerticalAlignment.Center;

            var title = new TextBlock();
            ((ISupportInitialize)title).BeginInit();
            titles.Children.Add(title);
            BindTo(title, TextBlock.TextProperty, "Title");
            title.FontWeight = FontWeight.Bold;
            title.FontSize = 12.5;
            // Long titles end in an ellipsis inside the Star column instead of pushing the buttons
            // out of view.
            title.TextTrimming = TextTrimming.CharacterEllipsis;
            ((ISupportInitialize)title).EndInit();

            var subtitle = new TextBlock();
            ((ISupportInitialize)subtitle).BeginInit();
            titles.Children.Add(subtitle);
            BindTo(subtitle, TextBlock.TextProperty, "Meta");
            // Its look comes from whatever style targets the small class.
            subtitle.Classes.Add("small");
            subtitle.TextTrimming = TextTrimming.CharacterEllipsis;
            ((ISupportInitialize)subtitle).EndInit();
            ((ISupportInitialize)titles).EndInit();

            var actions = new StackPanel();
            ((ISupportInitialize)actions).BeginInit();
            header.Children.Add(actions);
            Grid.SetColumn(actions, 2);
            actions.Orientation = Orientation.Horizontal;
            actions.Spacing = 5.0;
            actions.VerticalAlignment = VerticalAlignment.Center;

            var openButton = new Button();
            ((ISupportInitialize)openButton).BeginInit();
            actions.Children.Add(openButton);
            openButton.Classes.Add("sm");
            // The command and its visibility both come from the row. When CanOpen is false the
            // button collapses, and the other buttons in the horizontal stack move over.
            BindTo(openButton, Button.CommandProperty, "OpenCommand");
            BindTo(openButton, Visual.IsVisibleProperty, "CanOpen");
            ToolTip.SetTip(openButton, "فتح في ملف العميل");
            var openContent = new StackPanel();
            ((ISupportInitialize)openContent).BeginInit();
            openButton.Content = openContent;
            openContent.Orientation = Orientation.Horizontal;
            openContent.Spacing = 4.0;
            var openIcon = new Icon();
            ((ISupportInitialize)openIcon).BeginInit();
            openContent.Children.Add(openIcon);
            // These icons and texts are fixed, not bound, so every card shows the same button
            // faces.
            openIcon.Kind = "external-link";
            openIcon.Width = 13.0;
            openIcon.Height = 13.0;
            ((ISupportInitialize)openIcon).EndInit();
            var openText = new TextBlock();
            ((ISupportInitialize)openText).BeginInit();
            openContent.Children.Add(openText);
            openText.Text = "فتح";
            ((ISupportInitialize)openText).EndInit();
            ((ISupportInitialize)openContent).EndInit();
            ((ISupportInitialize)openButton).EndInit();

            var retryButton = new Button();
            ((ISupportInitialize)retryButton).BeginInit();
            actions.Children.Add(retryButton);
            retryButton.Classes.Add("square");
            BindTo(retryButton, Button.CommandProperty, "RetryCommand");
            // Retry appears only while the row reports IsFailed.
            BindTo(retryButton, Visual.IsVisibleProperty, "IsFailed");
            ToolTip.SetTip(retryButton, "إعادة المحاولة");
            var retryIcon = new Icon();
            ((ISupportInitialize)retryIcon).BeginInit();
            retryButton.Content = retryIcon;
            retryIcon.Kind = "refresh-cw";
            retryIcon.Width = 13.0;
            retryIcon.Height = 13.0;
            ((ISupportInitialize)retryIcon).EndInit();
            ((ISupportInitialize)retryButton).EndInit();

            // This button has no visibility binding, so it is shown on every card.
            var deleteButton = new Button();
            ((ISupportInitialize)deleteButton).BeginInit();
            actions.Children.Add(deleteButton);
            deleteButton.Classes.Add("square");
            BindTo(deleteButton, Button.CommandProperty, "DeleteCommand");
            ToolTip.SetTip(deleteButton, "حذف هذا المقطع التجريبي");
            var deleteIcon = new Icon();
            ((ISupportInitialize)deleteIcon).BeginInit();
            deleteButton.Content = deleteIcon;
            deleteIcon.Kind = "trash-2";
            deleteIcon.Width = 13.0;
            deleteIcon.Height = 13.0;
            // It uses the same Late resource as the error icon and text, so all three change
            // together when that resource changes.
            Resource(deleteIcon, Icon.ForegroundProperty, "Late");
            ((ISupportInitialize)deleteIcon).EndInit();
            ((ISupportInitialize)deleteButton).EndInit();
            ((ISupportInitialize)actions).EndInit();
            ((ISupportInitialize)header).EndInit();

            var progressBar = new ProgressBar();
            ((ISupportInitialize)progressBar).BeginInit();
            body.Children.Add(progressBar);
            BindTo(progressBar, RangeBase.ValueProperty, "Progress");
            // With Maximum 100 and the default Minimum of 0, Progress is read as a percentage: a
            // value of 40 fills 40 of 100 parts of the track.
            progressBar.Maximum = 100.0;
            progressBar.Height = 5.0;
            // No lower width limit is set here, so the bar spans whatever width the body gives it.
            progressBar.MinWidth = 0.0;
            progressBar.CornerRadius = new CornerRadius(3.0, 3.0, 3.0, 3.0);
            Resource(progressBar, TemplatedControl.BackgroundProperty, "Line2");
            Resource(progressBar, TemplatedControl.ForegroundProperty, "Blue500");
            // The fill always grows from the left, whatever flow direction the card inherits.
            progressBar.FlowDirection = FlowDirection.LeftToRight;
            // The bar is shown only while ShowProgress is true. When it is hidden, the step chips
            // move up by one spacing gap.
            BindTo(progressBar, Visual.IsVisibleProperty, "ShowProgress");
            ((ISupportInitialize)progressBar).EndInit();

            var steps = new ItemsControl();
            ((ISupportInitialize)steps).BeginInit();
            body.Children.Add(steps);
            // The chips follow the row's Steps collection, one chip per item, using the two
            // templates below.
            BindTo(steps, ItemsControl.ItemsSourceProperty, "Steps");
            // The step chips: five to a row, each a StepChip.
            steps.ItemsPanel = CreateTilePanelTemplate();
            steps.ItemTemplate = CreateTileTemplate();
            ((ISupportInitialize)steps).EndInit();

            var errorCard = new Border();
            ((ISupportInitialize)errorCard).BeginInit();
            body.Children.Add(errorCard);
            Resource(errorCard, Border.BackgroundProperty, "LateBg");
            errorCard.CornerRadius = new CornerRadius(8.0, 8.0, 8.0, 8.0);
            errorCard.Padding = new Thickness(8.0, 5.0, 8.0, 5.0);
            // The whole error strip, icon included, stays collapsed unless HasMessage is true.
            BindTo(errorCard, Visual.IsVisibleProperty, "HasMessage");

            var errorGrid = new Grid();
            ((ISupportInitialize)errorGrid).BeginInit();
            errorCard.Child = errorGrid;
            // The icon takes its natural width, and the text gets the remaining width to wrap
            // within.
            errorGrid.ColumnDefinitions = new ColumnDefinitions
            {
                new ColumnDefinition(new GridLength(0.0, GridUnitType.Auto)),
                new ColumnDefinition(new GridLength(1.0, GridUnitType.Star))
            };

            var errorIcon = new Icon();
            ((ISupportInitialize)errorIcon).BeginInit();
            errorGrid.Children.Add(errorIcon);
            errorIcon.Kind = "circle-x";
            errorIcon.Width = 14.0;
            errorIcon.Height = 14.0;
            Resource(errorIcon, Icon.ForegroundProperty, "Late");
            // Top alignment plus a one-pixel nudge keeps the icon level with the first text line
            // when a long message wraps onto several lines.
            errorIcon.VerticalAlignment = VerticalAlignment.Top;
            errorIcon.Margin = new Thickness(0.0, 1.0, 0.0, 0.0);
            ((ISupportInitialize)errorIcon).EndInit();

            var errorText = new TextBlock();
            ((ISupportInitialize)errorText).BeginInit();
            errorGrid.Children.Add(errorText);
            Grid.SetColumn(errorText, 1);
            // The left margin of 6 is the only gap between the icon and the message.
            errorText.Margin = new Thickness(6.0, 0.0, 0.0, 0.0);
            BindTo(errorText, TextBlock.TextProperty, "Message");
            Resource(errorText, TextBlock.ForegroundProperty, "Late");
            errorText.FontSize = 11.5;
            // Wrapping lets a long message make the strip taller instead of being cut off.
            errorText.TextWrapping = TextWrapping.Wrap;
            ((ISupportInitialize)errorText).EndInit();
            ((ISupportInitialize)errorGrid).EndInit();
            ((ISupportInitialize)errorCard).EndInit();

            ((ISupportInitialize)body).EndInit();
            ((ISupportInitialize)result).EndInit();
            // The card is returned only after every EndInit, including its own, has run.
            return result;
        }
    }
}
