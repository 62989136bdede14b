/*
 * Builds in code the row template for the purchase invoice's product search results, one flat
 * full-width button per hit. Each call creates fresh controls, so every binding resolves against
 * that row's own hit object. The columns show the name and code line, stock, last cost and an add
 * hint. Clicking runs AddHitCommand from the nearest UserControl ancestor's DataContext and passes
 * the hit itself. The hit's IsSelected drives both the row background and whether the hint is
 * visible.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

/// <summary>شاشة فاتورة المشتريات.</summary>
public partial class PurchaseInvoiceView : UserControl
{
    /// <summary>قالب عنصر نتيجة البحث عن صنف.</summary>
    private IDataTemplate SearchResultTemplate => new FuncDataTemplate<object>((_, _) => BuildSearchResultItem());

    /// <summary>
    /// Returns a new button on every call, so no controls are shared between rows.
    /// </summary>
    private Button BuildSearchResultItem()
    {
        var item = new Button
        {
            Padding = new Thickness(0),
            BorderThickness = new Thickness(0, 0, 0, 1),
            CornerRadius = new CornerRadius(0),
            FontWeight = FontWeight.Normal,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
        };
        // The brush is looked up once from this view's resources when the row is built. With only
        // a bottom border, it draws a separator line between rows.
        item[TemplatedControl.BorderBrushProperty] = this.FindResource("Line2");
        // The row background follows the hit's IsSelected through the PConv.SelectedBg converter.
        item.Bind(TemplatedControl.BackgroundProperty, new Binding("IsSelected") { Converter = PConv.SelectedBg });
        // The button's DataContext is the hit, not the view model, so the command is reached
        // through the DataContext of the nearest UserControl ancestor.
        item.Bind(Button.CommandProperty, new Binding("DataContext.AddHitCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        // A binding with no path passes the whole hit object as the command parameter.
        item.Bind(Button.CommandParameterProperty, new Binding());

        // The first column is fixed at 56 pixels, and the rest of the width is split
        // 2.1:0.8:1.8:0.9. For example, a 616-pixel row leaves 560 pixels over 5.6 stars, which
        // gives columns of 210, 80, 180 and 90.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("56,2.1*,0.8*,1.8*,0.9*"),
            Height = 64,
        };
        item.Content = grid;

        // أيقونة الصنف
        var icon = new Icon { Kind = "package", Width = 17, Height = 17 };
        icon[Icon.ForegroundProperty] = this.FindResource("Primary");
        var iconBox = new Border
        {
            Width = 36,
            Height = 36,
            CornerRadius = new CornerRadius(9),
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = icon,
        };
        iconBox[Border.BackgroundProperty] = this.FindResource("Blue50");
        grid.Children.Add(iconBox);

        // الاسم والرمز
        var nameStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10, 0),
        };
        Grid.SetColumn(nameStack, 1);
        var nameText = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14,
            TextTrimming = TextTrimming.CharacterEllipsis,
        };
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        nameStack.Children.Add(nameText);
        // LeftToRight keeps the code line reading left to right whatever the surrounding flow
        // direction is. Right alignment places it under the name.
        var codeText = new TextBlock
        {
            FlowDirection = FlowDirection.LeftToRight,
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        codeText.Bind(TextBlock.TextProperty, new Binding("CodeLine"));
        codeText.Classes.Add("small");
        nameStack.Children.Add(codeText);
        grid.Children.Add(nameStack);

        // الرصيد
        var stockText = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0),
        };
        Grid.SetColumn(stockText, 2);
        stockText.Bind(TextBlock.TextProperty, new Binding("StockText"));
        // The stock text colour comes from the hit's own StockFg value rather than from a view
        // resource.
        stockText.Bind(TextBlock.ForegroundProperty, new Binding("StockFg"));
        grid.Children.Add(stockText);

        // التكلفة
        var costStack = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0),
        };
        Grid.SetColumn(costStack, 3);
        var costText = new TextBlock { FontWeight = FontWeight.Bold };
        costText.Bind(TextBlock.TextProperty, new Binding("LastCostText"));
        costStack.Children.Add(costText);
        var costNote = new TextBlock();
        costNote.Bind(TextBlock.TextProperty, new Binding("LastWhoText"));
        costNote.Classes.Add("small");
        costStack.Children.Add(costNote);
        grid.Children.Add(costStack);

        // تلميح الإضافة للعنصر المحدد
        var hintStack = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 5,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(12, 0),
        };
        Grid.SetColumn(hintStack, 4);
        // The hint shows only while the hit is selected, so at most the selected rows display it.
        hintStack.Bind(Visual.IsVisibleProperty, new Binding("IsSelected"));
        var hintText = new TextBlock
        {
            Text = "Enter للإضافة",
            FontWeight = FontWeight.Bold,
            FontSize = 12,
        };
        hintText[TextBlock.ForegroundProperty] = this.FindResource("Primary");
        hintStack.Children.Add(hintText);
        grid.Children.Add(hintStack);

        return item;
    }
}
