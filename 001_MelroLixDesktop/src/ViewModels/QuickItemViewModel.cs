/*
 * Creates a new item from a starting name and the fields the cashier fills in, then hands the
 * saved item back to the caller. The constructor starts loading a suggested code plus brand and
 * category lists without awaiting them. The create command trims each field, posts the item, and
 * passes the server's item, a quantity and a cost to the created callback.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

// Quick-create a brand-new item from the pick screen, without leaving
// the invoice. Brand and category suggestions come from the business's
// own archive — live autocomplete, never forcing a stored value. The
// item is created with its code and barcode held in separate fields.
public partial class QuickItemViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    /// <summary>
    /// Receives the server's item, the quantity and the cost, in that order.
    /// </summary>
    private readonly Action<ItemDto, int, decimal> created;
    private readonly Action close;

    [ObservableProperty] private string name;
    [ObservableProperty] private string code = "";
    [ObservableProperty] private string barcode = "";
    [ObservableProperty] private string brand = "";
    [ObservableProperty] private string category = "";
    [ObservableProperty] private string qty = "1";
    [ObservableProperty] private string cost = "";
    [ObservableProperty] private bool tracksSerial;

    public ObservableCollection<string> Brands { get; } = new();
    public ObservableCollection<string> Categories { get; } = new();

    public QuickItemViewModel(ShellViewModel shell, string name,
        Action<ItemDto, int, decimal> created, Action close)
    {
        this.shell = shell;
        this.name = name;
        this.created = created;
        this.close = close;

        RunAsync(async () =>
        {
            // Code is set when this response arrives, replacing whatever it holds at that moment.
            var info = await shell.Api.GetAsync<NewItemInfo>("api/items/new-info");
            Code = info.SuggestedCode;
            foreach (var b in info.Brands) Brands.Add(b);
            foreach (var c in info.Categories) Categories.Add(c);
        });
    }

    [RelayCommand]
    private void Close() => close();

    [RelayCommand]
    private Task CreateAsync() => RunAsync(async () =>
    {
        // A blank or whitespace-only name stops here, before any request, so created is not
        // called.
        if (string.IsNullOrWhiteSpace(Name)) { Error = "اكتب اسم الصنف."; return; }
        var item = await shell.Api.PostAsync<ItemDto>("api/items", new CreateItemRequest
        {
            Name = Name.Trim(),
            Code = Code.Trim(),
            Barcode = Barcode.Trim(),
            Brand = Brand.Trim(),
            Category = Category.Trim(),
            TracksSerial = TracksSerial,
        });
        // A Qty that is not a whole number, such as "2.5" or "", gives 1; a null from Num.Parse
        // gives a cost of 0.
        created(item, int.TryParse(Qty, out var q) ? q : 1, Num.Parse(Cost) ?? 0);
    });
}
