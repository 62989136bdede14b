/*
 * Sets up the agreements view in code: once the XAML loads, it adds a string template resource and
 * gives the duration and shop lists their panels and row templates.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class AgreementsView : UserControl
    {
        public AgreementsView()
        {
            // This must run first, because it loads the XAML that assigns DurationList and
            // ShopList.
            InitializeComponent();
            // The lists' panels and rows come from the Make* helpers.
            Resources["ShopChip"] = new FuncDataTemplate<string>((_, _) => MakeChip());
            DurationList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)MakeBadge());
            DurationList.ItemTemplate = new FuncDataTemplate<DurationPick>((_, _) => MakeDur());
            ShopList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)MakePicker());
            ShopList.ItemTemplate = new FuncDataTemplate<ShopPick>((_, _) => MakeRow());
        }
    }
}
