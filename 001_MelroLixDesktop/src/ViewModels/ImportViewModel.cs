/*
 * Drives importing a deduction spreadsheet: a file arrives from the picker or drag & drop, the
 * server returns its header row, and each field's column is guessed by keyword before the user
 * adjusts it. Import then posts the file, postal account, month and column mapping as multipart
 * form data. The file bytes live in a field between the two steps, and Form() rebuilds the
 * multipart content on each request so retries work. Postal accounts load from api/setup on first
 * use, and a finished batch goes to the owning ReconcileViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace MelroLix.Desktop.ViewModels
{
    public partial class ImportViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplies the shared ApiClient through Api.
        /// </summary>
        private readonly ShellViewModel shell;
        private readonly ReconcileViewModel owner;

        /// <summary>Returns the chosen file (name + bytes), or null if cancelled.</summary>
        public Func<Task<(string Name, byte[] Bytes)?>>? PickFile { get; set; }

        [ObservableProperty] private string? fileName;
        /// <summary>
        /// Kept between ReadColumnsAsync and ImportAsync; cleared after a successful import.
        /// </summary>
        private byte[]? bytes;

        [ObservableProperty] private PostalAccountDto? postalAccount;
        [ObservableProperty] private string month;
        [ObservableProperty] private string? accountColumn;
        [ObservableProperty] private string? nameColumn;
        [ObservableProperty] private string? referenceColumn;
        [ObservableProperty] private string? amountColumn;
        [ObservableProperty] private string? dateColumn;
        [ObservableProperty] private string? statusColumn;

        public ObservableCollection<string> Headers { get; } = new();
        public ObservableCollection<PostalAccountDto> PostalAccounts { get; } = new();
        /// <summary>
        /// Derived from FileName, so it is raised by hand after FileName changes.
        /// </summary>
        public bool HasFile => FileName != null;

        public ImportViewModel(ShellViewModel shell, ReconcileViewModel owner)
        {
            this.shell = shell;
            this.owner = owner;
            month = DateTime.Today.ToString("yyyy-MM");
        }

        [RelayCommand]
        private Task ChooseAsync() => RunAsync(async () =>
        {
            // Guarded by count, so if the server returns no accounts the next attempt asks again.
            if (PostalAccounts.Count == 0)
                foreach (var a in (await shell.Api.GetAsync<SetupBundle>("api/setup")).PostalAccounts)
                    PostalAccounts.Add(a);

            // A missing PickFile delegate is treated like a cancelled pick.
            var picked = PickFile == null ? null : await PickFile();
            if (picked == null) return;
            await ReadColumnsAsync(picked.Value.Name, picked.Value.Bytes);
        });

        /// <summary>Used by drag & drop.</summary>
        public Task UseFileAsync(string name, byte[] content) => RunAsync(async () =>
        {
            if (PostalAccounts.Count == 0)
                foreach (var a in (await shell.Api.GetAsync<SetupBundle>("api/setup")).PostalAccounts)
                    PostalAccounts.Add(a);

            await ReadColumnsAsync(name, content);
        });

        private async Task ReadColumnsAsync(string name, byte[] content)
        {
            // Stored before the server call because Form() reads FileName and bytes.
            FileName = name;
            bytes = content;

            var cols = await shell.Api.PostFormAsync<ColumnsResult>("api/deductions/columns", () => Form());
            Headers.Clear();
            foreach (var h in cols.Headers) Headers.Add(h);

            // Returns the first header, in file order, containing any key case-insensitively; for
            // example "N° CCP" matches "ccp" for the account column, and no match leaves that
            // column null.
            string? Match(params string[] keys) =>
                Headers.FirstOrDefault(h => keys.Any(k => h.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0));

            AccountColumn = Match("ccp", "compte", "account", "حساب");
            NameColumn = Match("nom", "name", "اسم");
            ReferenceColumn = Match("ref", "مرجع");
            AmountColumn = Match("montant", "amount", "مبلغ");
            DateColumn = Match("date", "تاريخ");
            StatusColumn = Match("etat", "statut", "status", "حالة");

            // Picks the first account whose Name appears in the file name (both lower-cased), else
            // the first account, or null if none are loaded.
            var lower = FileName!.ToLowerInvariant();
            PostalAccount = PostalAccounts.FirstOrDefault(p => lower.Contains(p.Name.ToLowerInvariant())) ?? PostalAccounts.FirstOrDefault();

            OnPropertyChanged(nameof(HasFile));
        }

        private MultipartFormDataContent Form()
        {
            var form = new MultipartFormDataContent();
            var file = new ByteArrayContent(bytes!);
            file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(file, "file", FileName!);
            return form;
        }

        [RelayCommand]
        private Task ImportAsync() => RunAsync(async () =>
        {
            // Only account and amount columns are required; name, reference, date and status may
            // stay unset.
            if (bytes == null || PostalAccount == null || AccountColumn == null || AmountColumn == null)
            {
                Error = "اختر الملف والحساب البريدي، وحدد عمود الحساب وعمود المبلغ على الأقل.";
                return;
            }

            // Unset optional columns go as empty strings except StatusColumn, which stays null;
            // the header row is fixed at 1.
            var mapping = new ImportMapping
            {
                AccountColumn = AccountColumn,
                NameColumn = NameColumn ?? "",
                ReferenceColumn = ReferenceColumn ?? "",
                AmountColumn = AmountColumn,
                DateColumn = DateColumn ?? "",
                StatusColumn = StatusColumn,
                HeaderRow = 1
            };

            // Each attempt builds a fresh form: the file part plus account id, month and the
            // mapping serialised as a JSON string.
            var batch = await shell.Api.PostFormAsync<DeductionBatchDto>("api/deductions/import", () =>
            {
                var form = Form();
                form.Add(new StringContent(PostalAccount.Id.ToString()), "postalAccountId");
                form.Add(new StringContent(Month), "month");
                form.Add(new StringContent(JsonSerializer.Serialize(mapping, ApiClient.Json)), "mapping");
                return form;
            });

            // Reached only after the post returned, so a failed import keeps the file loaded for
            // another try.
            FileName = null;
            bytes = null;
            OnPropertyChanged(nameof(HasFile));

            await owner.ImportedAsync(batch);
        });
    }

    /// <summary>
    /// Shape of the api/deductions/columns response; Headers is empty rather than null if the field
    /// is absent.
    /// </summary>
    public class ColumnsResult
    {
        public List<string> Headers { get; set; } = new();
    }
}
