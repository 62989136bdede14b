/*
 * Exercises the customers area of the desktop client: the paged list and its search, the customer
 * file with its invoices, payments, documents, deductions and videos tabs, the new-customer form,
 * the review queue and after-sale requests. Each test starts its own Stand and signs in with the
 * default account or as the seller. It then drives view-model commands and waits with Stand.Until
 * for the loads they start. Results are checked on the view model, on the objects in stand.Store,
 * and in the texts Stand.Shown collects from the displayed page. The assertions rest on the seeded
 * data of the three customers held in the static ids.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Desktop.ViewModels;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

public class CustomersTests
{
    /// <summary>
    /// Seeded customers the assertions depend on: OnTime has one invoice and two clips, Late has a
    /// late fourth instalment out of ten, and Waiting's documents stand at 2 of 7.
    /// </summary>
    static readonly Guid OnTime = SeedIds.Id(8, 1), Late = SeedIds.Id(8, 2), Waiting = SeedIds.Id(8, 4);

    /// <summary>Shows the shell's page in a window, as the program does, and answers the texts it shows.</summary>
    static async Task<CustomerFileViewModel> OpenFile(ShellViewModel shell, Guid id, string? tab = null)
    {
        // Opens the file, optionally on a given tab, and waits for its data to load; the cast
        // throws if the shell opened any other page.
        shell.OpenCustomer(id, tab);
        var file = (CustomerFileViewModel)shell.Page!;
        await Stand.Until(() => file.File != null && !file.IsBusy);
        return file;
    }

    [AvaloniaFact]
    public async Task Customers_list_pages_by_30_filters_by_name_phone_and_account_and_opens_a_file()
    {
        await using var stand = await Stand.StartAsync();
        // The adds run under the store's lock, which the endpoints also take, so they cannot
        // interleave with a request; 31 extra customers guarantee a second page.
        lock (stand.Store.Sync)
            for (var i = 0; i < 31; i++)
                stand.Store.Customers.Add(new Customer { Id = Guid.NewGuid(), CompanyId = SeedIds.Company1, AccountNo = $"{20000 + i}", FullName = $"زبون تجريبي {i:D2}" });
        var shell = await stand.SignInAsync();
        shell.Navigate("cust");
        var list = (CustomersViewModel)shell.Page!;
        var total = stand.Store.Customers.Count(c => c.CompanyId == SeedIds.Company1);
        await Stand.Until(() => list.Total == total && !list.IsBusy);
        Assert.Equal(30, list.Items.Count);
        Assert.Equal($"1 – 30 من {total}", list.PageText);
        await list.NextCommand.ExecuteAsync(null);
        // The second page holds the rest, total minus 30, which is true only while the company has
        // at most 60 customers.
        Assert.Equal(total - 30, list.Items.Count);
        await list.PrevCommand.ExecuteAsync(null);
        Assert.Equal(30, list.Items.Count);

        list.Query = "0770 55";                            // phone, as typed with spaces
        // Setting Query starts the search by itself, so the test waits for the result instead of
        // running a command.
        await Stand.Until(() => list.Total == 1 && !list.IsBusy);
        Assert.Equal("عبد القادر مولاي", list.Items.Single().FullName);
        var account = stand.Store.Customer(Late)!.AccountNo;
        list.Query = account;
        // Searching by Late's account number finds only that customer, listed with its Late
        // status.
        await Stand.Until(() => list.Items.Count == 1 && list.Items[0].AccountNo == account);
        Assert.Equal("Late", list.Items[0].Status);
        Assert.Contains("فاطمة الزهراء سعيدي", Stand.Shown(shell.Page!));

        // Opening a row replaces the shell's page with that customer's file.
        list.OpenCommand.Execute(list.Items[0]);
        Assert.IsType<CustomerFileViewModel>(shell.Page);
    }

    [AvaloniaFact]
    public async Task Customer_file_shows_header_score_invoices_with_their_schedule_payments_and_history()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var file = await OpenFile(shell, Late);
        var f = file.File!;
        Assert.Equal("Late", f.Status);
        Assert.True(f.Overdue > 0);
        // The balance equals the single invoice's remaining amount, so Late owes nothing outside
        // it.
        Assert.Equal(f.Invoices.Single().Remaining, f.Balance);
        Assert.Equal(10, file.Installments.Count);
        // Of the ten instalments, the first three are paid and the fourth is late; the invoice row
        // shows this as 3 / 10.
        Assert.Equal(new[] { "Paid", "Paid", "Paid" }, file.Installments.Take(3).Select(i => i.Status));
        Assert.Equal("Late", file.Installments[3].Status);
        Assert.True(file.HasScore);
        Assert.Equal("3 / 10", file.Invoices.Single().Count);
        Assert.Equal(4, file.Payments.Count);
        Assert.Contains(file.History, h => h.Label == "فتح الملف");
        // The name, the formatted balance and the fourth instalment's due date must all be among
        // the rendered texts.
        var texts = Stand.Shown(file);
        Assert.Contains(f.FullName, texts);
        Assert.Contains(file.Balance, texts);
        Assert.Contains(file.Installments[3].Due, texts);
    }

    [AvaloniaFact]
    public async Task A_payment_goes_to_the_oldest_unpaid_instalments_and_the_file_shows_the_new_balance()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var file = await OpenFile(shell, Late);
        var before = file.File!.Balance;
        file.StartPaymentCommand.Execute(null);
        var fourth = file.Installments[3].I;
        // StartPayment offers the oldest unpaid instalment's remaining amount, written without
        // decimals.
        Assert.Equal(fourth.Remaining.ToString("0"), file.PayAmount);  // the oldest unpaid instalment is offered
        // Paying 1000 over that amount clears the fourth instalment and carries 1000 onto the
        // fifth. For example, with 5000 remaining, a payment of 6000 leaves the fourth Paid, the
        // fifth at 1000 paid and the balance 6000 lower.
        file.PayAmount = (fourth.Remaining + 1000).ToString("0");
        file.PayReference = "TR-771";
        await file.SavePaymentCommand.ExecuteAsync(null);
        Assert.Null(file.Error);
        Assert.False(file.Paying);
        Assert.Equal(before - fourth.Remaining - 1000, file.File!.Balance);
        Assert.Equal("Paid", file.Installments[3].Status);
        Assert.Equal(1000, file.Installments[4].I.Paid);
        Assert.Contains(file.Payments, p => p.Reference == "TR-771");
        Assert.Contains(Fmt(file.File.Balance), Stand.Shown(file));
    }

    /// <summary>
    /// Uses the client's own amount format, so the text compared is the one the page shows.
    /// </summary>
    static string Fmt(decimal v) => MelroLix.Desktop.Services.Fmt.Amount(v);

    /// <summary>
    /// A blank or zero amount is turned down by the form before any request is sent; the oversized
    /// amount reaches the server, whose message the form shows.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("", "أدخل مبلغاً صحيحاً.")]
    [InlineData("0", "أدخل مبلغاً صحيحاً.")]
    [InlineData("99999999", "المبلغ أكبر من المتبقي على الفاتورة")]   // the server's message
    public async Task A_refused_payment_leaves_the_balance_and_says_why(string amount, string message)
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var file = await OpenFile(shell, Late);
        var before = file.File!.Balance;
        file.StartPaymentCommand.Execute(null);
        file.PayAmount = amount;
        await file.SavePaymentCommand.ExecuteAsync(null);
        // StartsWith, because the shown error may go on after the message; the form stays open and
        // the balance does not move.
        Assert.StartsWith(message, file.Error);
        Assert.True(file.Paying);
        Assert.Equal(before, file.File!.Balance);
    }

    [AvaloniaFact]
    public async Task Printing_an_invoice_asks_for_its_sale_clip_for_the_sellers_shop()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync("seller", "seller123");
        var file = await OpenFile(shell, OnTime);
        var invoice = file.SelectedInvoice!.Id;
        var clips = stand.Store.Clips.Count;
        Assert.Contains("طباعة الفاتورة", Stand.Shown(file));
        await file.PrintInvoiceCommand.ExecuteAsync(null);
        // The new clip is appended, so Last is the one printing queued: tied to the selected
        // invoice, for the seller's shop and waiting for the recorder.
        var clip = stand.Store.Clips.Last();
        Assert.Equal(clips + 1, stand.Store.Clips.Count);
        Assert.Equal((invoice, SeedIds.ShopAlger, "Sale", "Waiting"), (clip.InvoiceId!.Value, clip.ShopId, clip.Kind, clip.Status));
    }

    [AvaloniaFact]
    public async Task Documents_tab_uploads_opens_removes_reads_and_decides_the_file()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var file = await OpenFile(shell, Waiting, "docs");
        var docs = file.Docs;
        // The documents bundle loads separately from the file, so the test waits for it on its
        // own.
        await Stand.Until(() => docs.Bundle != null && !docs.IsBusy);
        Assert.Equal("2 من 7", docs.DoneText);

        var birth = docs.Slots.Single(s => s.Req.Key == "birth");
        var bytes = new byte[5000];
        // A fixed seed gives the same 5000 bytes on every run.
        new Random(1).NextBytes(bytes);
        // Dropping the file on the slot's first choice uploads it: the count goes from 2 to 3 of
        // 7, and the tab title shows 3.
        await birth.Choices[0].DropCommand.ExecuteAsync(new[] { new PickedFile("birth.pdf", bytes) });
        Assert.Equal("3 من 7", docs.DoneText);
        Assert.Equal("الوثائق (3)", file.DocsTabText);
        var row = docs.Slots.Single(s => s.Req.Key == "birth").Files.Single();

        await row.OpenCommand.ExecuteAsync(null);          // saved to a temp file, then handed to the system
        // The temp file is named by the document id in 32-digit N form with .pdf, and it must hold
        // exactly the uploaded bytes.
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "MelroLix-Docs", $"{row.Doc.Id:N}.pdf")));

        // The analysis reads the uploaded files, so the birth file is among its readings.
        await docs.AnalyzeCommand.ExecuteAsync(null);
        Assert.True(docs.HasAnalysis);
        Assert.Equal(4, docs.HighCount);                   // four required documents still missing
        Assert.Contains("3 من 7", docs.Summary);
        Assert.Contains(docs.Readings, r => r.FileName == "birth.pdf");

        // Removing the file brings the count back to 2 of 7 and marks the earlier analysis
        // outdated, while its summary stays on screen.
        await row.RemoveCommand.ExecuteAsync(null);
        Assert.Equal("2 من 7", docs.DoneText);
        Assert.True(docs.AnalysisOutdated);
        var texts = Stand.Shown(file);
        Assert.Contains(docs.Summary, texts);

        await docs.NeedsInfoCommand.ExecuteAsync(null);    // sending back needs a note
        Assert.Equal("اكتب سبب القرار في الملاحظة.", docs.Error);
        docs.ReviewNote = "الوثائق مكتملة بعد الاتصال";
        // With a note given, approval goes through even at 2 of 7 documents; the customer becomes
        // able to buy and the review banner goes away.
        await docs.ApproveCommand.ExecuteAsync(null);
        Assert.True(docs.IsApproved);
        Assert.Equal("Approved", file.File!.Review);
        Assert.True(file.CanSell);
        Assert.False(file.ShowReviewBanner);
    }

    [AvaloniaFact]
    public async Task Deductions_tab_shows_orders_months_and_attempts_and_more_on_demand()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var file = await OpenFile(shell, OnTime, "deductions");
        var d = file.Deductions;
        await Stand.Until(() => d.Loaded);
        // OnTime has one deduction order, twelve months and seven attempts; six show until
        // ShowMore reveals the seventh.
        Assert.Single(d.Orders);
        Assert.Equal(12, d.Months.Count);
        Assert.Equal(6, d.Attempts.Count);
        Assert.True(d.HasMore);
        d.ShowMoreCommand.Execute(null);
        Assert.Equal(7, d.Attempts.Count);
        Assert.False(d.HasMore);
        // A month the deductions area imported shows that file's line.
        var (batch, line) = stand.Store.DeductionBatches.SelectMany(b => b.Lines.Select(l => (b, l))).First(x => x.l.CustomerId == OnTime);
        // Takes the first imported batch line for OnTime; its month, file name and outcome must
        // appear together on one attempt.
        Assert.Contains(d.Attempts, a => a.A.Month == batch.Month && a.A.FileName == batch.FileName && a.A.Outcome == line.Outcome);
        Assert.Contains(d.CollectedText, Stand.Shown(file));

        var late = await OpenFile(shell, Late, "deductions");
        await Stand.Until(() => late.Deductions.Loaded);
        // Late's deductions carry a reason and at least one rejected attempt.
        Assert.True(late.Deductions.HasReason);
        Assert.Contains(late.Deductions.Attempts, a => a.BadgeStatus == "rejected");
    }

    [AvaloniaFact]
    public async Task Videos_tab_lists_the_customers_clips_keeps_retries_downloads_and_deletes()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var file = await OpenFile(shell, OnTime, "videos");
        var v = file.Videos;
        // OnTime has two clips, one ready and one failed, and the tab title counts both.
        await Stand.Until(() => v.Clips.Count == 2 && !v.IsBusy);
        Assert.Equal("الفيديوهات (2)", file.VideosTabText);
        var ready = v.Clips.Single(c => c.IsAvailable);
        var failed = v.Clips.Single(c => c.CanRetry);
        Assert.Contains(ready.StatusText, Stand.Shown(file));

        ready.SelectCommand.Execute(null);
        // Keeping acts on the selected clip, so the clip is selected first; the store marks it
        // kept and the button text turns to cancelling the keep.
        await v.ToggleKeepCommand.ExecuteAsync(null);
        Assert.True(stand.Store.Clips.Single(c => c.Id == ready.Clip.Id).Keep);
        Assert.Equal("إلغاء الحفظ", v.Selected!.KeepText);

        // Download writes the clip into the temp MelroLix-Clips folder, named by its id, byte for
        // byte as stored.
        await v.DownloadCommand.ExecuteAsync(null);
        Assert.Equal(stand.Store.Clips.Single(c => c.Id == ready.Clip.Id).Data,
            File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "MelroLix-Clips", $"{ready.Clip.Id:N}.mp4")));

        v.Clips.Single(c => c.Clip.Id == failed.Clip.Id).SelectCommand.Execute(null);
        // Retry sets the failed clip back to Waiting.
        await v.RetryCommand.ExecuteAsync(null);
        Assert.Equal("Waiting", v.Selected!.Clip.Status);

        // The delete removes the failed clip from both the list and the store, and the kept ready
        // clip remains.
        await v.DeleteDemoCommand.ExecuteAsync(null);
        Assert.Single(v.Clips);
        Assert.DoesNotContain(stand.Store.Clips, c => c.Id == failed.Clip.Id);
    }

    [AvaloniaFact]
    public async Task New_customer_fills_its_pickers_checks_the_form_and_opens_the_new_file_on_documents()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync("seller", "seller123");
        shell.Navigate("cust");
        var list = (CustomersViewModel)shell.Page!;
        // Waits for the list to load so that NewCustomer acts on a ready page.
        await Stand.Until(() => list.Total == stand.Store.Customers.Count(c => c.CompanyId == SeedIds.Company1));
        list.NewCustomerCommand.Execute(null);
        var form = (NewCustomerViewModel)shell.Page!;
        // The form loads its pickers by itself; the wait is for the two postal accounts, and the
        // seeded employers must be there too.
        await Stand.Until(() => form.PostalAccounts.Count == 2);
        Assert.Contains(form.Employers, e => e.Name == "سونلغاز");
        Assert.Contains("الخطوة 1 من 2: بيانات العميل. بعد الحفظ تنتقل مباشرة إلى رفع وثائقه.", Stand.Shown(form));

        // An empty form stops at the name; after that, a 5-digit national id stops at the 18-digit
        // rule, and the shell stays on the form.
        await form.SaveCommand.ExecuteAsync(null);
        Assert.Equal("اكتب اسم العميل الكامل.", form.Error);
        form.FullName = "ياسين قروي";
        form.NationalId = "12345";
        await form.SaveCommand.ExecuteAsync(null);
        Assert.Equal("رقم التعريف الوطني من 18 رقماً.", form.Error);
        Assert.Same(form, shell.Page);

        // Eighteen digits with an employer and the second postal account pass the checks; the
        // shell then opens the new file on its documents tab, pending review.
        form.NationalId = "109912345678901234";
        form.Employer = form.Employers.First(e => e.Name == "سونلغاز");
        form.PostalAccount = form.PostalAccounts[1];
        await form.SaveCommand.ExecuteAsync(null);
        var file = (CustomerFileViewModel)shell.Page!;
        Assert.True(file.TabDocs);
        await Stand.Until(() => file.File != null);
        Assert.Equal(("ياسين قروي", "Pending", "سونلغاز"), (file.File!.FullName, file.File.Review, file.File.EmployerName));
        Assert.Equal(form.PostalAccounts[1].Name, file.File.PostalAccountName);

        // Back returns to the same list object, which has reloaded and now counts and shows the
        // new customer.
        shell.Back();
        Assert.Same(list, shell.Page);
        Assert.Equal(stand.Store.Customers.Count(c => c.CompanyId == SeedIds.Company1), list.Total);
        Assert.Contains(list.Items, c => c.FullName == "ياسين قروي");
    }

    [AvaloniaFact]
    public async Task Review_queue_lists_open_files_and_a_decision_takes_one_off_and_lowers_the_badge()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        // The review item in the navigation carries the number of files waiting, as text: it reads
        // 1 for the seeded file, and null rather than "0" once none wait.
        var badge = shell.Groups.SelectMany(g => g.Items).Single(i => i.Key == "review");
        await Stand.Until(() => badge.Count == "1");
        shell.Navigate("review");
        var queue = (ReviewQueueViewModel)shell.Page!;
        await Stand.Until(() => queue.Items.Count == 1 && !queue.IsBusy);
        var row = queue.Items.Single();
        // The one waiting file has 2 of 7 documents and is not clean.
        Assert.Equal(("خديجة براهيمي", "2 / 7", false), (row.Item.FullName, row.Docs, row.Clean));
        Assert.Contains("خديجة براهيمي", Stand.Shown(queue));

        row.OpenCommand.Execute(null);
        var file = (CustomerFileViewModel)shell.Page!;
        Assert.True(file.TabDocs);
        await Stand.Until(() => file.Docs.Bundle != null && !file.Docs.IsBusy);
        file.Docs.ReviewNote = "ينقص كشف الراتب";
        // Rejecting with a note takes the file out of the queue, so the badge clears.
        await file.Docs.RejectCommand.ExecuteAsync(null);
        await Stand.Until(() => badge.Count == null);

        shell.Back();
        await Stand.Until(() => queue.Items.Count == 0 && !queue.IsBusy);
        Assert.True(queue.IsEmpty);
        // ShowAll also lists decided files; the rejected one keeps its status and note.
        queue.ShowAll = true;
        await Stand.Until(() => queue.Items.Count == 1 && !queue.IsBusy);
        Assert.Equal(("Rejected", "ينقص كشف الراتب"), (queue.Items[0].Item.Review, queue.Items[0].Item.ReviewNote));
    }

    [AvaloniaFact]
    public async Task After_sale_request_is_found_sent_approved_and_printed_and_moves_between_lists()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("aftersale");
        var page = (AfterSaleViewModel)shell.Page!;
        await Stand.Until(() => page.Data != null && !page.IsBusy);
        // No after-sale requests exist at first.
        Assert.True(page.IsEmpty);
        page.StartCreateCommand.Execute(null);
        page.CustomerQuery = "فاطمة";
        // The name search matches one customer, Late, whose invoice is checked at the end; picking
        // that customer loads the invoice.
        await Stand.Until(() => page.CustomerResults.Count == 1);
        await page.PickCustomerCommand.ExecuteAsync(page.CustomerResults[0]);
        Assert.NotNull(page.Invoice);
        var remaining = page.Invoice!.Remaining;
        page.Amount = "5000";
        page.Reason = "تسوية ودية";
        // Submitting lists one pending request, and the pending total is 5000.
        await page.SubmitCommand.ExecuteAsync(null);
        await Stand.Until(() => page.Items.Count == 1 && !page.IsBusy);
        Assert.Equal((1, 5000m), (page.Data.PendingCount, page.Data.PendingTotal));
        Assert.Contains(page.Items[0].Title, Stand.Shown(page));

        var row = page.Items[0];
        Assert.True(row.CanDecide);
        // Printing stores the request's page on the server, where it is found by the request
        // number.
        await row.PrintCommand.ExecuteAsync(null);
        Assert.Contains(stand.Store.PrintedPages.Values, html => html.Contains(row.O.No));
        // Approval moves the request from the pending list to the Approved one and lowers the
        // invoice's remaining amount by 5000, so 40000 would become 35000.
        await row.ApproveCommand.ExecuteAsync(null);
        Assert.Empty(page.Items);
        page.SetFilterCommand.Execute("Approved");
        await Stand.Until(() => page.Items.Count == 1 && !page.IsBusy);
        Assert.Equal("Approved", page.Items[0].O.Status);
        var file = await OpenFile(shell, Late);
        Assert.Equal(remaining - 5000, file.File!.Invoices.Single().Remaining);
    }

    [AvaloniaFact]
    public async Task A_seller_may_ask_for_an_after_sale_but_not_decide_it()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync("seller", "seller123");
        // Opens the after-sale page with OnTime already chosen and no invoice given.
        shell.OpenAfterSale(OnTime, null);
        var page = (AfterSaleViewModel)shell.Page!;
        await Stand.Until(() => page.Customer != null && page.Data != null && !page.IsBusy);
        page.SetKindCommand.Execute("WriteOff");
        // A write-off without a reason is refused by the form's check.
        await page.SubmitCommand.ExecuteAsync(null);
        Assert.Equal("اذكر سبب الطلب.", page.Error);
        page.Reason = "وفاة العميل";
        await page.SubmitCommand.ExecuteAsync(null);
        await Stand.Until(() => page.Items.Count == 1 && !page.IsBusy);
        // The seller may create the request but cannot decide it.
        Assert.False(page.Items[0].CanDecide);
    }
}
