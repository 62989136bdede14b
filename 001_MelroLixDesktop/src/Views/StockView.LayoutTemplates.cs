namespace MelroLix.Desktop.Views {
    using Avalonia.Controls;
    using Avalonia.Controls.Templates;
    using Avalonia.Data;
    using Avalonia.Layout;

    /// <summary>
    /// StockView
    /// </summary>
    public partial class StockView : Avalonia.Controls.UserControl {
        private static readonly IDataTemplate TextItemTemplate =
            new FuncDataTemplate<object>((item, scope) => new TextBlock
            {
                [!TextBlock.TextProperty] = new Binding("Name")
            });

        private static readonly ITemplate<Panel> HorizontalItemsPanel =
            new FuncTemplate<Panel>(() => new StackPanel { Orientation = Orientation.Horizontal });

        private static readonly IDataTemplate CategoryButtonTemplate =
            new FuncDataTemplate<object>((item, scope) =>
            {
                var button = new RadioButton { GroupName = "cat" };
                button.Classes.Add("seg");
                button[!ContentControl.ContentProperty] = new Binding();
                button[!Button.CommandProperty] = new Binding("DataContext.SetCategoryCommand")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                    {
                        AncestorType = typeof(UserControl)
                    }
                };
                button[!Button.CommandParameterProperty] = new Binding();
                return button;
            });

        private static readonly ITemplate<Panel> VirtualizingItemsPanel =
            new FuncTemplate<Panel>(() => new VirtualizingStackPanel());
    }
}
