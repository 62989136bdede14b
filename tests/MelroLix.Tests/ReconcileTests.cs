/*
 * Drives the deduction reconciliation page from start to finish against a running Stand, an
 * in-process server over a seeded store. OpenAsync signs in, navigates to "rec" and waits for the
 * first month to load. Each test then acts through the view model's commands and checks three
 * things: the view model, the rendered window found by control name, and stand.Store directly for
 * payments, journal entries and batches. Each test disposes its stand through await using, so the
 * server is stopped however the test ends.
 */
using System.Text;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ClosedXML.Excel;
using MelroLix.Contracts;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Views;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

/// <summary>Deductions by month: the month, its lines, post files, statement import, action lists.</summary>
public class ReconcileTests
{
    /// <summary>
    /// Computed once from the local clock in the same yyyy-MM form the month chips, the month keys
    /// and the saved file names use.
    /// </summary>
    private static readonly string ThisMonth = DateTime.Today.ToString("yyyy-MM");

    /// <summary>
    /// Hands back the stand undisposed, so the caller owns it and must dispose it. The wait needs a
    /// month, an idle page and at least one line, so assertions never run against a half-loaded
    /// first tab.
    /// </summary>
    private static async Task<(Stand, ShellViewModel, ReconcileViewModel)> OpenAsync()
    {
        var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("rec");
        var vm = Assert.IsType<ReconcileViewModel>(shell.Page);
        await Stand.Until(() => vm.Month != null && !vm.IsBusy && vm.Lines.Count > 0);
        return (stand, shell, vm);
    }

    /// <summary>
    /// First throws when no control of that type carries the name, so a renamed or missing control
    /// fails the test instead of yielding null.
    /// </summary>
    private static T Shown<T>(Window w, string name) where T : Control =>
        w.GetVisualDescendants().OfType<T>().First(c => c.Name == name);

    /// <summary>
    /// The window gets a fixed size so the page lays out fully. RunJobs then flushes pending
    /// dispatcher work so the view is built and bound before the visual tree is searched.
    /// </summary>
    private static Window Show(object page)
    {
        var w = new Window { Content = page, Width = 1400, Height = 1000 };
        w.Show();
        Dispatcher.UIThread.RunJobs();
        return w;
    }

    [AvaloniaFact]
    public async Task A_month_shows_its_figures_and_lines_and_linking_then_approving_changes_them()
    {
        var (stand, _, vm) = await OpenAsync();
        // The stand is disposed at the end of the test; the shell is not needed here.
        await using var _s = stand;

        // The newest month with a file opens, with the coming month as an empty last chip.
        Assert.Equal(ThisMonth, vm.Month!.Month);
        // Three chips are expected: the previous month, this month, and next month as the empty
        // trailing chip.
        Assert.Equal(new[] { DateTime.Today.AddMonths(-1).ToString("yyyy-MM"), ThisMonth, DateTime.Today.AddMonths(1).ToString("yyyy-MM") },
            vm.Months.Select(c => c.Month));
        Assert.Equal("Review", vm.Month.Status);
        Assert.Equal("review", vm.Tab);
        // The review tab holds two lines, and one customer is counted as having no order.
        Assert.Equal(2, vm.Lines.Count);
        Assert.Equal(1, vm.Month.NoOrder.Count);

        var w = Show(vm);
        Assert.Equal(vm.Month.Label, Shown<TextBlock>(w, "MonthTitle").Text);
        Assert.Equal(vm.CollectedAmount, Shown<TextBlock>(w, "CollectedText").Text);
        Assert.Contains(w.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "سليمان عمراني");

        // Tabs and search.
        vm.SetTabCommand.Execute("collected");
        // Changing tab reloads asynchronously, so the test waits for the page to go idle with the
        // collected tab's four lines.
        await Stand.Until(() => !vm.IsBusy && vm.Lines.Count == 4);
        Assert.All(vm.Lines, l => Assert.Equal("collected", l.OutcomeStatus));
        vm.Query = "عمراني";
        await Stand.Until(() => !vm.IsBusy && vm.Lines.Count == 1);
        Assert.Equal("سليمان عمراني", vm.Lines[0].Line.Name);

        // Confirming the suggestion by name: the customer now has his line, so "no order" drops.
        vm.Query = "";
        vm.SetTabCommand.Execute("review");
        await Stand.Until(() => !vm.IsBusy && vm.Lines.Count == 2);
        // Act makes the row the current one; the confirm command acts on it.
        vm.Act(vm.Lines.Single(l => l.Line.MatchStatus == "Suggested"));
        Assert.True(vm.CanConfirmSuggestion);
        await vm.ConfirmSuggestionCommand.ExecuteAsync(null);
        Assert.Null(vm.Error);
        // Confirming moves one line out of review, so ReviewLines falls from 2 to 1 and the
        // no-order count from 1 to 0.
        Assert.Equal(0, vm.Month.NoOrder.Count);
        Assert.Equal(1, vm.Month.ReviewLines);

        // Linking the unknown account to a customer by hand.
        vm.Act(vm.Lines.Single(l => l.Line.MatchStatus == "Unknown"));
        var customer = stand.Store.Customers.First(c => c.FullName == "عبد القادر مولاي");
        // Only the Id of the list item is filled in, which is all the link call is expected to
        // need.
        await vm.LinkToCommand.ExecuteAsync(new CustomerListItem { Id = customer.Id });
        Assert.Equal(0, vm.Month.ReviewLines);

        // Approving writes the collected lines on the instalments.
        var before = stand.Store.Payments.Count(p => p.Source == "Deduction" && p.Date == stand.Store.Today);
        await vm.ApproveCommand.ExecuteAsync(null);
        Assert.Equal("Approved", vm.Month!.Status);
        Assert.False(vm.CanApprove);
        Assert.True(stand.Store.Payments.Count(p => p.Source == "Deduction" && p.Date == stand.Store.Today) > before);
        // The collected deductions are written in the journal.
        Assert.Equal(stand.Store.Payments.Where(p => p.Source == "Deduction" && p.Date == stand.Store.Today).Sum(p => p.Amount),
            stand.Store.Journal.Where(e => e.Source == "deduction" && e.Date == stand.Store.Today).SelectMany(e => e.Lines).Sum(l => l.Credit));

        // The month report is an .xlsx built by the server, handed to the save dialog.
        (string Name, byte[] Bytes)? saved = null;
        // The save dialog is replaced by a delegate that captures the name and bytes and returns
        // null, so no dialog opens in the headless run.
        vm.SaveFile = (name, bytes) => { saved = (name, bytes); return Task.FromResult<string?>(null); };
        await vm.ReportCommand.ExecuteAsync(null);
        Assert.Equal($"تقرير الاقتطاع {ThisMonth}.xlsx", saved!.Value.Name);
        using var wb = new XLWorkbook(new MemoryStream(saved.Value.Bytes));
        // One header row plus five lines, the same five the "all" tab lists in the next test.
        Assert.Equal(1 + 5, wb.Worksheet("الأسطر").RowsUsed().Count());

        // The coming month answers Empty, not an error.
        await vm.Months.Last().PickCommand.ExecuteAsync(null);
        Assert.True(vm.IsEmptyMonth);
        Assert.Null(vm.Error);
        Assert.Empty(vm.Lines);
        w.Close();
    }

    /// <summary>
    /// The first case links to an invoice of the row's own customer and expects no error. The
    /// second uses another customer's invoice, which the server refuses with that message.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("عبد القادر مولاي", null)]                        // the customer's own open invoice
    [InlineData("فاطمة الزهراء سعيدي", "الفاتورة لا تخص هذا العميل.")] // another customer's: the server refuses
    public async Task A_line_is_linked_to_an_invoice_only_of_its_customer(string invoiceOf, string? error)
    {
        var (stand, _, vm) = await OpenAsync();
        await using var _s = stand;
        vm.SetTabCommand.Execute("all");
        await Stand.Until(() => !vm.IsBusy && vm.Lines.Count == 5);
        var row = vm.Lines.Single(l => l.Line.CustomerName == "عبد القادر مولاي");
        // The invoice owner's last invoice is taken, matched through the store's customer id.
        var invoice = stand.Store.Invoices.Last(i => i.CustomerId == stand.Store.Customers.First(c => c.FullName == invoiceOf).Id);

        vm.Act(row);
        await vm.PickInvoiceCommand.ExecuteAsync(new InvoiceSummary { Id = invoice.Id });

        Assert.Equal(error, vm.Error);
        var line = stand.Store.DeductionBatches.SelectMany(b => b.Lines).Single(l => l.Id == row.Line.Id);
        // The stored line is marked Manual only when the server accepted the link.
        Assert.Equal(error == null, line.Manual);
        if (error == null) Assert.Contains(invoice.No, vm.Lines.Single(l => l.Line.Id == row.Line.Id).MatchText);
    }

    /// <summary>
    /// Builds a pipe-separated post file: a header with the month and the account name, then one
    /// line per entry. Each line has an 18-digit account (seven fixed digits plus i padded to
    /// eleven), a name, a reference, 1000,00, a date on the 4th of the month, and a final code. The
    /// code is "01" on every tenth line, so 60 lines carry six "01" lines, the six RejectedLines
    /// asserted below.
    /// </summary>
    private static PickedFile PostFile(string month, int lines)
    {
        var sb = new StringBuilder($"ALGERIE POSTE|PRELEVEMENTS|{month}|CCP Oran\n");
        for (var i = 1; i <= lines; i++) sb.Append($"0079999{i:D11}|عميل {i}|R{i}|1000,00|{month}-04|{(i % 10 == 0 ? "01" : "00")}\n");
        return new PickedFile($"post-{month}.txt", Encoding.UTF8.GetBytes(sb.ToString()));
    }

    [AvaloniaFact]
    public async Task Uploaded_post_files_become_a_month_and_a_statement_goes_to_the_import_panel()
    {
        var (stand, _, vm) = await OpenAsync();
        await using var _s = stand;
        var month = DateTime.Today.AddMonths(1).ToString("yyyy-MM");
        // A semicolon CSV with a header row. It does not follow the post-file layout, so the
        // upload is expected to route it to the import panel.
        var statement = new PickedFile("releve.csv", Encoding.UTF8.GetBytes("Compte CCP;Nom;Montant\n007999990000000003;x;100\n"));

        // Both files go up in one call; the test checks that each takes its own path.
        await vm.UploadCommand.ExecuteAsync(new[] { PostFile(month, 60), statement });

        // The post file's month opens with its 60 lines, 50 a page.
        Assert.Equal(month, vm.Month!.Month);
        Assert.Equal("Review", vm.Month.Status);
        Assert.Equal(60, vm.Month.TotalLines);
        Assert.Equal(6, vm.Month.RejectedLines);
        Assert.Contains("60 سطراً", vm.Toast);
        vm.SetTabCommand.Execute("all");
        await Stand.Until(() => !vm.IsBusy && vm.Lines.Count == 50);
        // Pages hold 50 lines, so the first page shows 1 to 50 of 60 and the next page shows the
        // remaining 10.
        Assert.Equal("1 – 50 من 60", vm.PageText);
        await vm.NextCommand.ExecuteAsync(null);
        Assert.Equal(10, vm.Lines.Count);

        // The statement is not a post file: the import panel opens on it with its header row read.
        Assert.True(vm.Importing);
        Assert.Equal("releve.csv", vm.Import.FileName);
        Assert.Equal(new[] { "Compte CCP", "Nom", "Montant" }, vm.Import.Headers);
    }

    [AvaloniaFact]
    public async Task A_statement_is_imported_with_its_guessed_and_corrected_columns_into_the_picked_month()
    {
        var (stand, _, vm) = await OpenAsync();
        await using var _s = stand;
        // Opens the import panel with no file, so the file is supplied straight to the import view
        // model.
        vm.StartImportCommand.Execute(null);
        Assert.True(vm.Importing);

        // An .xlsx statement whose file name names the postal account.
        using var wb = new XLWorkbook();
        var ws = wb.AddWorksheet("Feuil1");
        string[] head = { "N° Compte", "Nom et prénom", "Montant prélevé", "Date", "Statut", "Montant dû" };
        for (var i = 0; i < head.Length; i++) ws.Cell(1, i + 1).Value = head[i];
        // Three rows: 6000 with status OK, and 5000 and 1000 with two different rejection texts.
        // Together they total 12000, with two lines rejected.
        ws.Cell(2, 1).Value = "007999990000000003"; ws.Cell(2, 3).Value = 6000; ws.Cell(2, 5).Value = "OK";
        ws.Cell(3, 1).Value = "007999990000000002"; ws.Cell(3, 3).Value = 5000; ws.Cell(3, 5).Value = "Rejeté";
        ws.Cell(4, 1).Value = "007999990000000001"; ws.Cell(4, 3).Value = 1000; ws.Cell(4, 5).Value = "لم يتم الاقتطاع"; // rejected too
        using var ms = new MemoryStream();
        wb.SaveAs(ms);
        // The file name contains "ccp oran", from which the panel is expected to pick the postal
        // account named "CCP Oran".
        await vm.Import.UseFileAsync("releve ccp oran.xlsx", ms.ToArray());

        var w = Show(vm);
        Assert.Equal("releve ccp oran.xlsx", Shown<TextBlock>(w, "FileText").Text);
        Assert.Equal(head, vm.Import.Headers);
        Assert.Equal("CCP Oran", vm.Import.PostalAccount!.Name);
        Assert.Equal("N° Compte", vm.Import.AccountColumn);
        Assert.Equal("Statut", vm.Import.StatusColumn);

        // Without an amount column nothing is sent.
        vm.Import.AmountColumn = null;
        await vm.Import.ImportCommand.ExecuteAsync(null);
        Assert.NotNull(vm.Import.Error);
        Assert.Equal(2, stand.Store.DeductionBatches.Count);

        var month = DateTime.Today.AddMonths(2).ToString("yyyy-MM");
        vm.Import.AmountColumn = "Montant prélevé";
        vm.Import.Month = month;
        await vm.Import.ImportCommand.ExecuteAsync(null);
        // A successful import closes the panel and switches the page to the month picked for the
        // import.
        await Stand.Until(() => vm.Month?.Month == month && !vm.IsBusy);
        Assert.False(vm.Importing);
        // 6000 + 5000 + 1000 = 12000, split between collected and rejected.
        Assert.Equal(12000, vm.Month!.Collected.Amount + vm.Month.Rejected.Amount);
        Assert.Equal(2, vm.Month.RejectedLines);
        // The newest batch is the imported one and carries the guessed postal account.
        Assert.Equal(stand.Store.PostalAccounts.Single(p => p.Name == "CCP Oran").Id, stand.Store.DeductionBatches.Last().PostalAccountId);
        w.Close();
    }

    [AvaloniaFact]
    public async Task An_action_card_lists_its_customers_exports_them_and_opens_a_customer()
    {
        var (stand, shell, vm) = await OpenAsync();
        await using var _s = stand;
        var card = vm.Actions.Single(a => a.A.Key == "finished");
        card.OpenCommand.Execute(null);
        var list = vm.ActionList!;
        // The action list loads on its own after the card opens, so the test waits for its items.
        await Stand.Until(() => !list.IsBusy && list.Items.Count > 0);
        Assert.Equal("خديجة براهيمي", list.Items.Single().FullName);
        Assert.Equal(5000, list.Items.Single().Amount);

        var w = Show(vm);
        Assert.Equal(card.A.Title, Shown<TextBlock>(w, "TitleText").Text);

        (string Name, byte[] Bytes)? saved = null;
        vm.SaveFile = (name, bytes) => { saved = (name, bytes); return Task.FromResult<string?>(null); };
        await list.ExportCommand.ExecuteAsync(null);
        Assert.Equal($"finished-{ThisMonth}.csv", saved!.Value.Name);
        // Splitting on CRLF with empty entries removed leaves the header and one row per customer.
        var csv = Encoding.UTF8.GetString(saved.Value.Bytes).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, csv.Length);
        // The header starts with the UTF-8 byte order mark, the character U+FEFF decoded back from
        // the bytes.
        Assert.StartsWith("\uFEFFالاسم", csv[0]);
        Assert.Contains("خديجة براهيمي", csv[1]);

        // Opening a customer closes the list and replaces the shell's page with the customer file.
        list.OpenCustomerCommand.Execute(list.Items[0]);
        Assert.Null(vm.ActionList);
        Assert.IsType<CustomerFileViewModel>(shell.Page);

        // The list is reopened and then a different month is picked; that must hide the list view.
        card.OpenCommand.Execute(null);                 // another month closes the list
        await vm.Months[0].PickCommand.ExecuteAsync(null);
        // Dispatcher work is flushed so visibility in the visual tree reflects the month change.
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(w.GetVisualDescendants().OfType<ActionListView>(), v => v.IsEffectivelyVisible);
        w.Close();
    }
}
