using System;
using Avalonia;
using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

#pragma warning disable AVLN5001
public partial class LateView : UserControl
{
    public LateView()
    {
        InitializeComponent();
#if DEBUG
        this.AttachDevTools();
#endif
    }
    private void InitializeComponent()
    {
        #pragma warning disable 0618
        AvaloniaXamlLoader.Load(this);
        #pragma warning restore 0618
    }

    internal static readonly FuncDataTemplate<LateItem> LateItemTemplate =
        new FuncDataTemplate<LateItem>((item, scope) =>
        {
            var button = new Button
            {
                Padding = new Thickness(11, 4),
                Margin = new Thickness(0, 0, 6, 6),
                CornerRadius = new CornerRadius(20)
            };
            button.Classes.Add("sm");
            button.Bind(Button.BorderThicknessProperty, new Binding("DueDate") { Converter = Conv.DueBorder });
            SetResource(button, Button.BorderBrushProperty, "Primary");
            button.Bind(Button.CommandProperty, new Binding("DataContext.DoneCommand")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
            });
            button.Bind(Button.CommandParameterProperty, new Binding("Item.Id"));

            var content = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };
            button.Content = content;

            var icon = new Icon { Kind = "clock", Width = 13, Height = 13 };
            SetResource(icon, Icon.ForegroundProperty, "Muted");
            content.Children.Add(icon);

            var subject = new TextBlock { FontSize = 12.5 };
            subject.Bind(TextBlock.TextProperty, new Binding("Item.Subj"));
            content.Children.Add(subject);

            var badge = new Border
            {
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(6, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            SetResource(badge, Border.BackgroundProperty, "Line2");
            var due = new TextBlock { FontSize = 11 };
            due.Bind(TextBlock.TextProperty, new Binding("Item.DueDate"));
            badge.Child = due;
            content.Children.Add(badge);

            return button;
        });

    internal static readonly FuncDataTemplate<LateDay> DayHeaderTemplate =
        new FuncDataTemplate<LateDay>((day, scope) =>
        {
            var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 6 };

            var icon = new Icon { Kind = "landmark", Width = 13, Height = 13 };
            SetResource(icon, Icon.ForegroundProperty, "Muted");
            header.Children.Add(icon);

            var label = new TextBlock { FontSize = 12.5 };
            label.Bind(TextBlock.TextProperty, new Binding("DayLabel"));
            header.Children.Add(label);

            return header;
        });

    internal static readonly FuncTemplate<Panel> ItemsRowPanel =
        new FuncTemplate<Panel>(() =>
        {
            var grid = new UniformGrid();
            grid.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
            return grid;
        });

    private static void SetResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
}
