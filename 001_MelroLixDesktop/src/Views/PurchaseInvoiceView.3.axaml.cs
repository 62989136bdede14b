/*
 * Creates a text block whose Text follows one property of its data context through a compiled
 * binding, refreshing as that property changes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;

namespace MelroLix.Desktop.Views;

public partial class PurchaseInvoiceView : UserControl
{
    private static partial class CellTemplates
    {
        public static object BuildTextCell(IServiceProvider serviceProvider)
        {
            var textBlock = new TextBlock();
            // The INPC accessor reads TextCellProperty and subscribes to property-change
            // notifications, so the displayed text updates whenever the source raises them.
            var path = new CompiledBindingPathBuilder(1)
                .Property(TextCellProperty, PropertyInfoAccessorFactory.CreateInpcPropertyAccessor)
                .Build();
            textBlock.Bind(TextBlock.TextProperty, new CompiledBindingExtension(path));
            return textBlock;
        }
    }
}
