/*
 * Gives the deductions panel's lists their item panels and item templates from the static builders
 * kept by CustomerFileView, so each piece is built the same way as in the customer file.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class CustomerDeductionsPanelView : UserControl
{
    public CustomerDeductionsPanelView()
    {
        InitializeComponent();
        // The rows are the customer file's deduction pieces.
        MiniBar.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)CustomerFileView.DeductionTemplates.BuildOneRowPanel(null!));
        // Each mini-bar item is a brush, drawn as one segment bar.
        MiniBar.ItemTemplate = new FuncDataTemplate<IBrush>((_, _) => CustomerFileView.ItemTemplates.BuildSegmentBar());
        OrderList.ItemTemplate = new FuncDataTemplate<DeductionOrderCard>((_, _) => (Control)CustomerFileView.DeductionTemplates.BuildOrderCard(null!));
        // The month cells use the same one-row panel as the mini bar.
        MonthList.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)CustomerFileView.DeductionTemplates.BuildOneRowPanel(null!));
        MonthList.ItemTemplate = new FuncDataTemplate<DeductionMonthCell>((_, _) => (Control)CustomerFileView.DeductionTemplates.BuildMonthCell(null!));
        AttemptList.ItemTemplate = new FuncDataTemplate<DeductionAttemptRow>((_, _) => CustomerFileView.BuildLineRow());
    }
}
