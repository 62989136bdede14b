/*
 * Connects a cheque-entry view to its AgreementChequeViewModel by handing the view model a
 * file-picking delegate whenever the data context becomes one, and sets up templates and the items
 * panel for its two lists. The picker reads the chosen file fully into memory before returning it.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class AgreementChequeView : UserControl
{
    public AgreementChequeView()
    {
        InitializeComponent();
        // يعرض الـ VM نافذة اختيار صورة عبر StorageProvider؛ وعند فقدان التركيز ننسّق المبلغ.
        DataContextChanged += (_, __) =>
        {
            if (DataContext is AgreementChequeViewModel two)
            {
                two.PickImage = PickAsync;
            }
        };
        AmountBox.LostFocus += (_, __) => (DataContext as AgreementChequeViewModel)?.TidyAmount();
        AgreementBox.ItemTemplate = new FuncDataTemplate<MelroLix.Contracts.AgreementDto>((_, _) => ChequeHeaderTemplate.Build());
        LineList.ItemsPanel = ChequeItemsPanel;
        LineList.ItemTemplate = new FuncDataTemplate<ChequeLineRow>((_, _) => BuildChequeRow());
    }

    private async Task<PickedFile?> PickAsync()
    {
        var top = TopLevel.GetTopLevel(this);
        // No top level means the control is not attached to a window, so no dialog can open;
        // callers see the same null as a cancelled pick.
        if (top is null) return null;
        var picked = (await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "اختر صورة الشيك",
            AllowMultiple = false,
            FileTypeFilter = new[] { new FilePickerFileType("صورة أو PDF") { Patterns = new[] { "*.jpg", "*.jpeg", "*.png", "*.webp", "*.pdf" } } },
        })).ToList();
        // Cancelling the dialog yields an empty list.
        if (picked.Count == 0) return null;
        // The bytes are copied into memory so they stay usable after both streams are disposed.
        using var stream = await picked[0].OpenReadAsync();
        using var ms = new MemoryStream();
        await stream.CopyToAsync(ms);
        return new PickedFile(picked[0].Name, ms.ToArray());
    }
}
