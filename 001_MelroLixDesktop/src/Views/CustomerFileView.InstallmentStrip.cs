/*
 * Builds the pieces of an installment strip: a single-row grid panel, a cell for one installment
 * and a virtualizing list panel. Each call creates new controls, and a cell reads its data only
 * through bindings to its DataContext item (PillBg, PillFg, IsDue, MonthShort, Amount).
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;
namespace MelroLix.Desktop.Views;

public partial class CustomerFileView : UserControl
{
    private static Panel BuildSingleRowPanel()
    {
        var panel = new UniformGrid();
        // Template priority lets a style or local value override the single row; with one row, the
        // grid gives every child an equal share of the width.
        panel.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
        return panel;
    }

    private static Control BuildDueCell()
    {
        var cell = new StackPanel
        {
            Margin = new Thickness(3, 0, 3, 0)
        };

        var box = new Border
        {
            Height = 30,
            CornerRadius = new CornerRadius(8, 8, 8, 8)
        };
        box.Bind(Border.BackgroundProperty, new Binding("PillBg"));
        box.Bind(Border.BorderBrushProperty, new Binding("PillFg"));
        // The border color reuses PillFg to match the label, while IsDue controls only the
        // thickness through Conv.DueBorder.
        box.Bind(Border.BorderThicknessProperty, new Binding("IsDue") { Converter = Conv.DueBorder });

        var label = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 12,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        label.Bind(TextBlock.TextProperty, new Binding("MonthShort"));
        label.Bind(TextBlock.ForegroundProperty, new Binding("PillFg"));
        box.Child = label;
        cell.Children.Add(box);

        var caption = new TextBlock
        {
            FontSize = 10.5,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 5, 0, 0),
            FlowDirection = FlowDirection.LeftToRight
        };
        caption.Bind(TextBlock.TextProperty, new Binding("Amount"));
        // The "small" class lets styles target the caption text.
        caption.Classes.Add("small");
        cell.Children.Add(caption);

        return cell;
    }

    private static Panel BuildVirtualizingPanel()
    {
        return new VirtualizingStackPanel();
    }
}
