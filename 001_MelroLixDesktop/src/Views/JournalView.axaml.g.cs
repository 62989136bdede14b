namespace MelroLix.Desktop.Views {
    using global::Avalonia;
    using global::Avalonia.Controls;
    using global::Avalonia.Controls.Primitives;
    using global::Avalonia.Controls.Templates;
    using global::Avalonia.Data;
    using global::Avalonia.Layout;
    using global::Avalonia.Media;
    using global::Avalonia.Media.Immutable;
    using MelroLix.Desktop.Controls;
    using MelroLix.Desktop.Services;
    using MelroLix.Desktop.ViewModels;

    public partial class JournalView : global::Avalonia.Controls.UserControl {
        private static class SubLinkTemplates {
            public static readonly ITemplate<Panel> PanelTemplate = new FuncTemplate<Panel>(BuildPanel);

            public static readonly IDataTemplate ItemTemplate = new FuncDataTemplate<SidebarLinkVm>((link, scope) => BuildItem());

            public static Panel BuildPanel() {
                var _ = new UniformGrid();
                _.Rows = 1;
                return _;
            }

            public static Control BuildItem() {
                var _ = new Button();
                _.Margin = new Thickness(0d, 0d, 8d, 0d);
                _.Padding = new Thickness(0d, 0d, 0d, 0d);
                _.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
                _.BorderThickness = new Thickness(0d, 0d, 0d, 0d);
                _.HorizontalAlignment = HorizontalAlignment.Stretch;
                _.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                _.Bind(Button.CommandProperty, new Binding("DataContext." + nameof(JournalViewModel.OpenSub)) {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) },
                });
                _.Bind(Button.CommandParameterProperty, new Binding());

                var _1 = new Border();
                _1.Classes.Add("card");
                _1.Padding = new Thickness(12d, 10d, 12d, 10d);
                _1.Bind(Border.BorderThicknessProperty, new Binding(nameof(SidebarLinkVm.I)) { Converter = Conv.DueBorder });
                _1.Bind(Border.BorderBrushProperty, _1.GetResourceObservable("Primary"));
                _.Content = _1;

                var _2 = new Grid();
                _2.ColumnDefinitions = new ColumnDefinitions() {
                    new ColumnDefinition(new GridLength(1d, GridUnitType.Star)),
                    new ColumnDefinition(new GridLength(0d, GridUnitType.Auto)),
                };
                _1.Child = _2;

                var _3 = new StackPanel();
                _2.Children.Add(_3);

                var _4 = new TextBlock();
                _4.Bind(TextBlock.TextProperty, new Binding(nameof(SidebarLinkVm.L)));
                _4.FontWeight = FontWeight.Bold;
                _3.Children.Add(_4);

                var _5 = new TextBlock();
                _5.Bind(TextBlock.TextProperty, new Binding(nameof(SidebarLinkVm.S)));
                _5.Classes.Add("small");
                _3.Children.Add(_5);

                var _6 = new Icon();
                Grid.SetColumn(_6, 1);
                _6.Bind(Icon.KindProperty, new Binding(nameof(SidebarLinkVm.Glyph)));
                _6.Width = 16d;
                _6.Height = 16d;
                _6.Bind(Icon.ForegroundProperty, _6.GetResourceObservable("Gold600"));
                _6.VerticalAlignment = VerticalAlignment.Center;
                _2.Children.Add(_6);

                return _;
            }
        }
    }
}
