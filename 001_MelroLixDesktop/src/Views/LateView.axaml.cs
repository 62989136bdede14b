/*
 * Avalonia user control whose constructor loads its layout from the paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;

namespace MelroLix.Desktop.Views
{
    public partial class LateView : UserControl
    {
        /// <summary>
        /// Without InitializeComponent, the markup is never loaded and the control shows nothing.
        /// </summary>
        public LateView() { InitializeComponent(); }
    }
}
