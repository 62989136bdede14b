/*
 * Builds one camera card's control tree in code and returns its root Border. Every binding reads a
 * property of the card's data context (a CameraRow). IsMain controls the border brush, the badge
 * and the make-primary button.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace MelroLix.Desktop.Views
{
    public partial class ShopsSetupView : UserControl
    {
        private partial class ItemBuilders
        {
            public static object BuildCameraCard(IServiceProvider serviceProvider)
            {
                // Binds one property of the card's data context (a CameraRow), optionally through a converter.
                Binding BindingTo(string path, IValueConverter? converter = null) => new Binding(path) { Converter = converter };
                void Bind(AvaloniaObject target, AvaloniaProperty property, Binding binding) => target.Bind(property, binding);

                var card = new Border();
                card.Margin = new Thickness(0, 0, 8, 8);
                card.CornerRadius = new CornerRadius(10);
                card.Height = 104;
                card.Background = new ImmutableSolidColorBrush(4280166200);
                card.BorderThickness = new Thickness(2);
                // IsMain through WConv.Gold gives the border brush, so the card outline follows the
                // value that also switches the badge and the button.
                Bind(card, Border.BorderBrushProperty, BindingTo("IsMain", MelroLix.Desktop.ViewModels.WConv.Gold));

                var body = new Grid();
                card.Child = body;
                // The header and edit rows size to their content, and the star row takes what is
                // left. With a fixed Height of 104, 4 for the top and bottom border and 12 for the
                // top and bottom margin, the three rows share 88, and the icon row gets 88 minus
                // the other two rows.
                body.RowDefinitions = new RowDefinitions
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(new GridLength(1, GridUnitType.Star)),
                    new RowDefinition(GridLength.Auto)
                };
                body.Margin = new Thickness(8, 6, 8, 6);

                var header = new Grid();
                body.Children.Add(header);
                // The title has no column set, so it stays in column 0. The star column in the
                // middle pushes column 2 to the far edge.
                header.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto)
                };

                var title = new TextBlock();
                header.Children.Add(title);
                Bind(title, TextBlock.TextProperty, BindingTo("ChannelText"));
                title.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
                title.FontWeight = FontWeight.Bold;
                title.FontSize = 11;
                // Sets the title's flow direction explicitly instead of taking the value inherited
                // from its parents.
                title.FlowDirection = FlowDirection.LeftToRight;

                var badge = new Border();
                header.Children.Add(badge);
                Grid.SetColumn(badge, 2);
                // The badge's fill follows the "Gold" resource.
                badge.Bind(Border.BackgroundProperty, badge.GetResourceObservable("Gold"));
                badge.CornerRadius = new CornerRadius(6);
                badge.Padding = new Thickness(6, 1, 6, 1);
                // The badge binds to IsMain, and the make-primary button in the same column binds to
                // its negation. Only one of the two is visible at a time, so they never overlap.
                Bind(badge, Visual.IsVisibleProperty, BindingTo("IsMain"));
                badge.Child = new TextBlock
                {
                    Text = "أساسية",
                    FontSize = 10.5,
                    FontWeight = FontWeight.Bold,
                    Foreground = new ImmutableSolidColorBrush(4282001920)
                };

                var makePrimaryButton = new Button();
                header.Children.Add(makePrimaryButton);
                Grid.SetColumn(makePrimaryButton, 2);
                makePrimaryButton.Classes.Add("link");
                makePrimaryButton.Padding = new Thickness(0);
                Bind(makePrimaryButton, Button.CommandProperty, BindingTo("MakeMainCommand"));
                // "!IsMain" inverts the value before it reaches IsVisible, so the button shows
                // exactly when the badge is hidden.
                Bind(makePrimaryButton, Visual.IsVisibleProperty, BindingTo("!IsMain"));
                makePrimaryButton.Content = new TextBlock
                {
                    Text = "جعلها أساسية",
                    FontSize = 10.5,
                    Foreground = new ImmutableSolidColorBrush(4289709028)
                };

                // Its row alone places the icon in the star row.
                var videoIcon = new MelroLix.Desktop.Controls.Icon();
                body.Children.Add(videoIcon);
                Grid.SetRow(videoIcon, 1);
                videoIcon.Kind = "video";
                videoIcon.Width = 22;
                videoIcon.Height = 22;
                videoIcon.Foreground = new ImmutableSolidColorBrush(4283127923);
                videoIcon.HorizontalAlignment = HorizontalAlignment.Center;
                videoIcon.VerticalAlignment = VerticalAlignment.Center;

                var editRow = new Grid();
                body.Children.Add(editRow);
                Grid.SetRow(editRow, 2);
                // The text box takes the remaining width, and the check box and remove button size
                // to their content.
                editRow.ColumnDefinitions = new ColumnDefinitions
                {
                    new ColumnDefinition(new GridLength(1, GridUnitType.Star)),
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(GridLength.Auto)
                };

                var entryBox = new TextBox();
                editRow.Children.Add(entryBox);
                // Avalonia's TextBox.Text binds two-way by default, so typing writes back to Name.
                Bind(entryBox, TextBox.TextProperty, BindingTo("Name"));
                entryBox.MinHeight = 26;
                entryBox.Padding = new Thickness(6, 2, 6, 2);
                entryBox.FontSize = 12;
                entryBox.Background = new ImmutableSolidColorBrush(4280956240);
                entryBox.Foreground = new ImmutableSolidColorBrush(uint.MaxValue);
                entryBox.BorderThickness = new Thickness(0);

                var enabledCheck = new CheckBox();
                editRow.Children.Add(enabledCheck);
                Grid.SetColumn(enabledCheck, 1);
                // IsChecked also binds two-way by default, so toggling updates Enabled.
                Bind(enabledCheck, ToggleButton.IsCheckedProperty, BindingTo("Enabled"));
                enabledCheck.Margin = new Thickness(4, 0, 0, 0);
                ToolTip.SetTip(enabledCheck, "مفعّلة");

                var removeButton = new Button();
                editRow.Children.Add(removeButton);
                Grid.SetColumn(removeButton, 2);
                removeButton.Classes.Add("link");
                removeButton.Padding = new Thickness(2);
                // The remove button runs RemoveCommand; its content is a small icon.
                Bind(removeButton, Button.CommandProperty, BindingTo("RemoveCommand"));
                var removeIcon = new MelroLix.Desktop.Controls.Icon();
                removeButton.Content = removeIcon;
                removeIcon.Kind = "x";
                removeIcon.Width = 13;
                removeIcon.Height = 13;
                removeIcon.Foreground = new ImmutableSolidColorBrush(4286813363);

                return card;
            }
        }
    }
}
