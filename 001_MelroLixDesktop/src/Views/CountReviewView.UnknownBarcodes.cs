/*
 * Builds in code how the count review shows unknown barcodes: a wrap panel lays the entries out in
 * rows that wrap, and each entry is a horizontal row of bound text plus a link-styled photo
 * button. Each entry binds to its data context's Text, PhotoCommand and HasPhoto, so the template
 * does not depend on the item's type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views
{
    public partial class CountReviewView : UserControl
    {
        private static readonly FuncTemplate<Panel> UnknownBarcodesPanel =
            new FuncTemplate<Panel>(() => new WrapPanel());

        /// <summary>
        /// The item and scope arguments are ignored, and the bindings resolve against whatever data
        /// context the host gives the returned control.
        /// </summary>
        private static readonly FuncDataTemplate<object> UnknownBarcodeTemplate =
            new FuncDataTemplate<object>((item, scope) => BuildUnknownBarcode());

        private static Control BuildUnknownBarcode()
        {
            // Looked up once per entry; if there is no current application, primary is null.
            var primary = Application.Current?.FindResource("Primary");

            var item = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 6,
                Margin = new Thickness(0, 0, 16, 0)
            };

            var label = new TextBlock();
            label.Bind(TextBlock.TextProperty, new Binding("Text"));
            item.Children.Add(label);

            var photoButton = new Button
            {
                Padding = new Thickness(0)
            };
            photoButton.Classes.Add("link");
            photoButton.Bind(Button.CommandProperty, new Binding("PhotoCommand"));
            // Hides the button when HasPhoto is false, so entries without a photo show only their
            // text.
            photoButton.Bind(Visual.IsVisibleProperty, new Binding("HasPhoto"));

            var buttonContent = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };

            var icon = new Icon
            {
                Kind = "camera",
                Width = 13,
                Height = 13
            };
            // The icon and the caption both take the primary resource so they share one colour.
            icon.SetValue(Icon.ForegroundProperty, primary);
            buttonContent.Children.Add(icon);

            var caption = new TextBlock
            {
                Text = "الصورة"
            };
            caption.SetValue(TextBlock.ForegroundProperty, primary);
            buttonContent.Children.Add(caption);

            photoButton.Content = buttonContent;
            item.Children.Add(photoButton);

            return item;
        }
    }
}
