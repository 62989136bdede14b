using Avalonia.Markup.Xaml;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class RequestsView : UserControl
    {
        public RequestsView()
        {
            InitializeComponent(true);
            // The rows and chips are built in code (the other pieces); the layout names where they go.
            ChipList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)ChipBuilders.BuildChipPanel(null));
            ChipList.ItemTemplate = new FuncDataTemplate<TypeChip>((_, _) => (Control)ChipBuilders.BuildTypeChip(null));
            RowList.ItemTemplate = new FuncDataTemplate<RequestItem>((_, _) => CreateRequestRow());
            FieldList.ItemTemplate = new FuncDataTemplate<FieldRow>((_, _) => Kv());
            PlanList.ItemsPanel = new FuncTemplate<Panel?>(PillPanel);
            PlanList.ItemTemplate = new FuncDataTemplate<string>((_, _) => Pill());
            StepList.ItemTemplate = new FuncDataTemplate<StepRow>((_, _) => CompactStep());
        }
    }
}
