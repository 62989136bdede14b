/*
 * The constructor joins the layout (ReconcileView.axaml) with the item templates and the pickers.
 * BuildRow builds one table row in code: a bottom-bordered seven-column grid whose cells bind by name to
 * the row's data context. NumberCell makes the right-aligned numeric cells. The file button takes
 * its command from the nearest enclosing UserControl and passes the row's own entry as the
 * parameter.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Platform.Storage;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using MelroLix.Desktop.ViewModels;

namespace MelroLix.Desktop.Views;

public partial class ReconcileView : UserControl
{
    public ReconcileView()
    {
        InitializeComponent();
        // The lists take the item layouts the view's pieces build in code.
        MonthStrip.ItemsPanel = ChipPanelTemplate;
        MonthStrip.ItemTemplate = ChipTemplate;
        OlderBox.ItemTemplate = LabelTemplate;
        FileList.ItemTemplate = new FuncDataTemplate<DeductionFileDto>((_, _) => BuildFileCard());
        ActionCards.ItemsPanel = SingleRowPanelTemplate;
        ActionCards.ItemTemplate = new FuncDataTemplate<ActionCard>((_, _) => BuildActionCard());
        LineList.ItemTemplate = new FuncDataTemplate<LineRow>((_, _) => BuildLineRow());
        LinkResultsList.ItemTemplate = LinkCandidateTemplate;
        LinkInvoiceList.ItemsPanel = OpenItemsPanel;
        LinkInvoiceList.ItemTemplate = OpenInvoiceTemplate;

        // The view models cannot open dialogs: they get this view's pickers and the save dialog.
        DataContextChanged += (_, _) =>
        {
            if (DataContext is not ReconcileViewModel vm) return;
            vm.PickTxt = PickFilesAsync;
            vm.SaveFile = SaveDialog.SaveAsync;
            vm.Import.PickFile = PickStatementAsync;
        };
    }

    private async Task<IReadOnlyList<PickedFile>?> PickFilesAsync()
    {
        if (TopLevel.GetTopLevel(this) is not { } top) return null;
        var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "اختر ملفات الاقتطاع البريدية",
            AllowMultiple = true,
            FileTypeFilter = new[] { new FilePickerFileType("ملفات البريد أو كشوف") { Patterns = new[] { "*.txt", "*.csv", "*.xlsx" } } },
        });
        var list = new List<PickedFile>();
        foreach (var f in files) list.Add(new PickedFile(f.Name, await ReadAsync(f)));
        return list;
    }

    private async Task<(string Name, byte[] Bytes)?> PickStatementAsync()
    {
        if (TopLevel.GetTopLevel(this) is not { } top) return null;
        var files = await top.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "اختر الكشف البنكي أو البريدي",
            FileTypeFilter = new[] { new FilePickerFileType("كشف CSV أو Excel") { Patterns = new[] { "*.csv", "*.txt", "*.xlsx" } } },
        });
        return files.Count == 0 ? null : (files[0].Name, await ReadAsync(files[0]));
    }

    private static async Task<byte[]> ReadAsync(IStorageFile f)
    {
        await using var s = await f.OpenReadAsync();
        using var ms = new MemoryStream();
        await s.CopyToAsync(ms);
        return ms.ToArray();
    }

    private Control BuildRow()
    {
        var border = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1)
        };
        // The divider brush is set only when the resource is found and is an IBrush.
        if (this.TryFindResource("Line2", out var line))
            border.BorderBrush = line as IBrush;

        // Star columns split the free width in proportion, and the last is a fixed 70 pixels for
        // the button.
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("2*,1*,1.1*,1*,0.9*,2.2*,70"),
            MinHeight = 40
        };
        grid.Classes.Add("tr");
        border.Child = grid;

        var party = new TextBlock
        {
            FontWeight = FontWeight.SemiBold,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        party.Bind(TextBlock.TextProperty, new Binding("Party"));
        grid.Children.Add(party);

        grid.Children.Add(NumberCell(1, new Binding("Reference"), FontWeight.Normal));
        // TargetNullValue shows a dash for a null value. Reference has none, so a null reference
        // leaves its cell blank.
        grid.Children.Add(NumberCell(2, new Binding("Invoice") { TargetNullValue = "—" }, FontWeight.Normal));
        grid.Children.Add(NumberCell(3, new Binding("Receipt") { TargetNullValue = "—" }, FontWeight.Normal));
        // The leading left-to-right mark keeps the amount's order in right-to-left text. For
        // example, 1234.5 shows as 1,234.50 DA.
        grid.Children.Add(NumberCell(4, new Binding("Amount") { StringFormat = "\u200E{0:#,0.00} DA" }, FontWeight.Bold));

        var note = new TextBlock
        {
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        Grid.SetColumn(note, 5);
        note.Classes.Add("small");
        note.Bind(TextBlock.TextProperty, new Binding("Note"));
        // The tooltip shows the full note when trimming cuts it short.
        note.Bind(ToolTip.TipProperty, new Binding("Note"));
        grid.Children.Add(note);

        var open = new Button
        {
            Content = "الملف",
            HorizontalAlignment = HorizontalAlignment.Center
        };
        Grid.SetColumn(open, 6);
        open.Classes.Add("sm");
        open.Classes.Add("link");
        // The row's DataContext is the entry, so the command is found on the ancestor
        // UserControl's DataContext.
        open.Bind(Button.CommandProperty, new Binding("DataContext.Documents.OpenCommand")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(UserControl) }
        });
        open.Bind(Button.CommandParameterProperty, new Binding());
        grid.Children.Add(open);

        return border;
    }

    private static TextBlock NumberCell(int column, Binding binding, FontWeight weight)
    {
        var cell = new TextBlock
        {
            FontWeight = weight,
            HorizontalAlignment = HorizontalAlignment.Right
        };
        Grid.SetColumn(cell, column);
        cell.Classes.Add("num");
        cell.Bind(TextBlock.TextProperty, binding);
        return cell;
    }
}
