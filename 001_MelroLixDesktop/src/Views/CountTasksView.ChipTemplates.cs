/*
 * Builds in code the panel and item templates for three kinds of toggle chips: store chips with an
 * icon and a name, plain name chips, and chips with a name plus a muted detail. Each panel
 * template makes a WrapPanel, and each item template makes a ToggleButton whose checked state is
 * bound to the item's IsSelected. Bindings go by path against each item's data context, so items
 * must expose IsSelected and Name, and Detail for detailed chips.
 */
using MelroLix.Contracts;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace MelroLix.Desktop.Views
{
    public partial class CountTasksView : UserControl
    {
        /// <summary>
        /// Expression-bodied, so every read returns a new template, and the WrapPanel moves chips
        /// to a new row when the width runs out.
        /// </summary>
        private ITemplate<Panel> StoreChipsPanel => new FuncTemplate<Panel>(() => new WrapPanel());

        private IDataTemplate StoreChipTemplate => new FuncDataTemplate<object>((item, scope) =>
        {
            // The right and bottom margins of 8 space chips apart across a row and between wrapped
            // rows, without adding space on the left or top edge.
            var toggle = new ToggleButton
            {
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(12, 7, 12, 7),
                CornerRadius = new CornerRadius(10)
            };
            // The item is typed as object, so a missing IsSelected shows up only as a failed
            // binding at runtime.
            toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));

            var content = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6
            };
            // The icon kind is fixed, so every store chip shows the same glyph.
            content.Children.Add(new Icon
            {
                Kind = "store",
                Width = 14,
                Height = 14
            });

            var label = new TextBlock();
            label.Bind(TextBlock.TextProperty, new Binding("Name"));
            content.Children.Add(label);

            toggle.Content = content;
            return toggle;
        });

        private ITemplate<Panel> ChoiceChipsPanel => new FuncTemplate<Panel>(() => new WrapPanel());

        private IDataTemplate ChoiceChipTemplate => new FuncDataTemplate<object>((item, scope) =>
        {
            var toggle = new ToggleButton
            {
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(12, 6, 12, 6),
                CornerRadius = new CornerRadius(10)
            };
            toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));
            // Binding Content straight to Name lets the button show its text without building a
            // TextBlock.
            toggle.Bind(ContentControl.ContentProperty, new Binding("Name"));
            return toggle;
        });

        private ITemplate<Panel> DetailedChipsPanel => new FuncTemplate<Panel>(() => new WrapPanel());

        private IDataTemplate DetailedChipTemplate => new FuncDataTemplate<object>((item, scope) =>
        {
            var toggle = new ToggleButton
            {
                Margin = new Thickness(0, 0, 8, 8),
                Padding = new Thickness(12, 6, 12, 6),
                CornerRadius = new CornerRadius(10)
            };
            toggle.Bind(ToggleButton.IsCheckedProperty, new Binding("IsSelected"));

            var text = new TextBlock();

            // Runs inside one TextBlock keep the name, separator and detail flowing as a single
            // piece of text.
            var name = new Run();
            name.Bind(Run.TextProperty, new Binding("Name"));
            text.Inlines.Add(name);

            // The resource is looked up from the view each time a chip is built, and the as cast
            // gives null rather than throwing if Muted is absent or is not a brush.
            var separator = new Run
            {
                Text = " · ",
                Foreground = this.FindResource("Muted") as IBrush
            };
            text.Inlines.Add(separator);

            var detail = new Run
            {
                Foreground = this.FindResource("Muted") as IBrush
            };
            detail.Bind(Run.TextProperty, new Binding("Detail"));
            text.Inlines.Add(detail);

            toggle.Content = text;
            return toggle;
        });
    }
}
