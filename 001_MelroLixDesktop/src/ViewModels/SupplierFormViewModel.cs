using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels;

// Creating or editing a supplier file. It can be opened right in the
// invoice you are recording, so a new supplier is saved and picked for
// that invoice without leaving it.
public partial class SupplierFormViewModel : ViewModelBase
{
    private readonly ShellViewModel shell;
    private readonly Guid? editing;
    private readonly Action<SupplierFile> saved;
    private readonly Action close;

    [ObservableProperty] private string name;
    [ObservableProperty] private string phone = "";
    [ObservableProperty] private string city = "";
    [ObservableProperty] private string address = "";
    [ObservableProperty] private string rc = "";
    [ObservableProperty] private string nif = "";
    [ObservableProperty] private string category = "";
    [ObservableProperty] private string opening = "";
    [ObservableProperty] private string similar;

    public List<string> Categories { get; } = new()
    {
        "أجهزة كهرومنزلية", "إلكترونيات", "أثاث", "أفرشة", "أواني منزلية",
    };

    public bool IsNew => editing is null;

    /// True when the dialog is opened over an invoice being recorded.
    public bool ForInvoice { get; }

    public string Title => IsNew ? "مورد جديد" : "تعديل بيانات المورد";

    public string Subtitle => IsNew
        ? (ForInvoice ? "يُحفظ في قائمة الموردين ويُختار لهذه الفاتورة" : "يُحفظ في قائمة الموردين")
        : "تُحفظ التغييرات في ملف المورد.";

    public string SaveText => IsNew && ForInvoice ? "احفظ واختره للفاتورة" : "حفظ";

    public bool HasSimilar => Similar is not null;

    private readonly Typing similarTyping = new(300);

    public SupplierFormViewModel(ShellViewModel shell, SupplierDto edit, string name,
        bool forInvoice, Action<SupplierFile> saved, Action close)
    {
        this.shell = shell;
        this.saved = saved;
        this.close = close;
        ForInvoice = forInvoice;
        editing = edit?.Id;
        // The field is set directly, so OnNameChanged does not fire here; the similar-name check
        // below is started explicitly instead.
        this.name = edit?.Name ?? name?.Trim() ?? "";
        if (edit is not null)
        {
            var phone = edit.Phone ?? ""; var address = edit.Address ?? ""; var rc = edit.Rc ?? "";
            var nif = edit.Nif ?? ""; var category = edit.Category ?? "";
            this.phone = phone; this.address = address; this.rc = rc; this.nif = nif; this.category = category;
        }

        // Same-name guard, only when adding. A live check, not one at
        // save time: the cashier sees it before they have typed the rest.
        if (IsNew && this.name.Length > 0)
            similarTyping.Run(CheckSimilarAsync, force: true);
    }

    partial void OnNameChanged(string value)
    {
        if (IsNew) similarTyping.Run(CheckSimilarAsync, force: false);
    }

    /// <summary>
    /// HasSimilar is computed from Similar, so its change must be raised here for the binding to
    /// update.
    /// </summary>
    partial void OnSimilarChanged(string value) => OnPropertyChanged(nameof(HasSimilar));

    private async Task CheckSimilarAsync(Typing.Ticket ticket)
    {
        // Only words of three or more letters count: "Al Nour Trading" yields "Nour" and
        // "Trading".
        var words = Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
            .Where(w => w.Length >= 3).ToList();
        if (words.Count == 0) { Similar = null; return; }
        // The server matches whole-phrase, so a multi-word name is not
        // found by its own parts and a reversed name is missed entirely.
        // Search one word, then take an exact match or a name sharing at
        // least two of the words.
        try
        {
            // If the lookup fails, the current warning is kept unchanged.
            var found = await shell.Api.GetAsync<List<SupplierDto>>("api/suppliers?q=" + Num.Q(words[0]));
            // A newer name edit has started another check, so this result is stale.
            if (!ticket.Current) return;
            // A one-word name needs one shared word and longer names need two, so "Trading Nour"
            // matches "Nour Trading".
            var h = found.FirstOrDefault(h => string.Equals(h.Name.Trim(), Name.Trim(), StringComparison.OrdinalIgnoreCase))
                ?? found.FirstOrDefault(h => h.Name.Split(' ').Intersect(words).Count() >= Math.Min(2, words.Count));
            Similar = h is null ? null : $"يشبه اسماً موجوداً: «{h.Name}». تأكد أنه مورد آخر.";
        }
        catch (ApiException)
        {
        }
    }

    [RelayCommand]
    private void Close() => close();

    [RelayCommand]
    private Task SaveAsync() => RunAsync(async () =>
    {
        if (string.IsNullOrWhiteSpace(Name)) { Error = "اكتب اسم المورد."; return; }
        // Address and City are saved as one field with empty parts skipped, so a city alone is
        // saved without a separator.
        var address = string.Join("، ", new[] { Address.Trim(), City.Trim() }
            .Where(s => s.Length > 0));
        var request = new SaveSupplierRequest
        {
            Name = Name.Trim(),
            Phone = Phone.Trim(),
            Address = address,
            Rc = Rc.Trim(),
            Nif = Nif.Trim(),
            Category = Category.Trim(),
            OpeningBalance = IsNew ? Num.Parse(Opening) ?? 0 : 0,
        };
        // An edit updates the existing id and a new supplier is posted. Either way the returned
        // file goes to saved.
        var file = editing is { } id
            ? await shell.Api.PutAsync<SupplierFile>($"api/suppliers/{id}", request)
            : await shell.Api.PostAsync<SupplierFile>("api/suppliers", request);
        saved(file);
    });
}
