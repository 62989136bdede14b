/*
 * Builds one TextBlock whose inline runs show the bound Title, a fixed " · " separator and the
 * bound Status, with the last two colored by the "Muted" resource looked up through the given
 * service provider. The bindings name no source, so their values come from the data context of the
 * returned block.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using MelroLix.Desktop.Dialogs;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class RequestsView : UserControl
    {
        private partial class XamlClosure_31
        {
            public static object Build_9(IServiceProvider serviceProvider)
            {
                var textBlock = new TextBlock();

                var titleRun = new Run();
                titleRun.Bind(Run.TextProperty, new Binding("Title"));
                textBlock.Inlines.Add(titleRun);

                var separatorRun = new Run();
                separatorRun.Text = " · ";
                // The "as" cast sets Foreground to null instead of throwing if the resource is not
                // an IBrush.
                separatorRun.Foreground = new StaticResourceExtension("Muted").ProvideValue(serviceProvider) as IBrush;
                textBlock.Inlines.Add(separatorRun);

                var detailRun = new Run();
                detailRun.Bind(Run.TextProperty, new Binding("Status"));
                detailRun.Foreground = new StaticResourceExtension("Muted").ProvideValue(serviceProvider) as IBrush;
                textBlock.Inlines.Add(detailRun);

                return textBlock;
            }
        }
    }
}
