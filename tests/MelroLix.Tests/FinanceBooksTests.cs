/*
 * Drives the desktop shell's finance pages end to end against an in-process server and store
 * started for each test. Each test starts a Stand, signs in, moves through the shell by menu key
 * and acts only through the view models' commands and bound properties. It then checks both what
 * the page holds and what the store recorded: vouchers, instalments, journal lines, box balances
 * and printed HTML. Every test owns its Stand and disposes it with await using, so the seeded
 * figures, such as the late customer's overdue amount, start the same each time. Asynchronous
 * loads are awaited by polling with Stand.Until, not by trusting that a command finished the
 * reload.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

/// <summary>Vouchers, late follow-up, cash boxes and the journal, from the menu through their pages.</summary>
public class FinanceBooksTests
{
    /// <summary>
    /// The seeded customer with unpaid instalments; the late follow-up test expects her to be the
    /// only overdue row.
    /// </summary>
    private static readonly Guid Fatima = SeedIds.Id(8, 2);

    /// <summary>
    /// Navigates by menu key and asserts that the shell now shows a page of type T, so the test
    /// stops here on a wrong page. It then waits until the page is idle and the caller's readiness
    /// check holds, so no assertion reads a half-loaded list.
    /// </summary>
    private static async Task<T> OpenAsync<T>(ShellViewModel shell, string key, Func<T, bool> ready) where T : ViewModelBase
    {
        shell.Navigate(key);
        var page = Assert.IsType<T>(shell.Page);
        await Stand.Until(() => !page.IsBusy && ready(page));
        return page;
    }

    /// <summary>Shows the page in a window as the program does (the view found by the ViewLocator) and returns its texts.</summary>
    private static decimal Overdue(Stand stand, Guid customer) => stand.Store.CustomerOverdue(customer);

    /// <summary>
    /// A receipt goes through the form's customer search, pays the oldest instalment first, posts
    /// to the journal, prints, and shows up in the customer's file.
    /// </summary>
    [AvaloniaFact]
    public async Task A_receipt_for_a_customer_pays_the_oldest_instalments_and_shows_in_the_list()
    {
        // Disposed at the end of the test, so records created here never reach another test.
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        // Readiness needs at least one voucher, so the seeded PV-00002 is listed before the text
        // check.
        var vch = await OpenAsync<VouchersViewModel>(shell, "vch", p => p.Items.Count > 0);
        Assert.Equal("Pending", vch.Filter); // an approver lands on the queue
        Assert.Contains("PV-00002", Stand.Shown(vch));

        // Read before saving, because the form prefills this amount and the later balance is
        // checked as due minus 10000.
        var due = Overdue(stand, Fatima);
        var inv = stand.Store.Invoices.First(i => i.CustomerId == Fatima);
        // The first instalment that still has money owed; the receipt must clear it to zero.
        var oldest = inv.Installments.First(i => i.Remaining > 0);
        // The "Receipt" kind preselects the instalment-collection category asserted next.
        vch.StartCreateCommand.Execute("Receipt");
        var form = vch.Form;
        Assert.Equal("تحصيل قسط", form.Category);
        // The account-number query must narrow the results to exactly one customer before she is
        // picked.
        form.CustomerQuery = "10002";
        await Stand.Until(() => form.CustomerResults.Count == 1);
        form.PickCustomerCommand.Execute(form.CustomerResults[0]);
        // The form keeps the amount as text, so it is parsed with the invariant culture to compare
        // it with the store's decimal.
        Assert.Equal(due, decimal.Parse(form.Amount, System.Globalization.CultureInfo.InvariantCulture)); // the overdue amount
        // The test overrides the prefill. If the overdue was D, it must be D − 10000 afterwards,
        // and the oldest instalment must reach 0 with any rest going to the next one.
        form.Amount = "10000";
        await form.SaveCommand.ExecuteAsync(null);

        Assert.Null(form.Error);
        // A successful save closes the create form.
        Assert.False(vch.Creating);
        var row = vch.Items.First();
        // A receipt is approved at once, unlike the payment in the next test, which waits for
        // approval.
        Assert.Equal("Approved", row.V.Status);
        Assert.Equal(Fatima, row.V.CustomerAccountId);
        // The toast begins with the confirmation text followed by the new voucher's number.
        Assert.StartsWith("تم تسجيل سند قبض " + row.V.No, vch.Toast);
        // The oldest unpaid instalment is filled first, the rest goes to the next one.
        Assert.Equal(0, oldest.Remaining);
        Assert.Equal(due - 10000, Overdue(stand, Fatima));
        // The journal entry tied to this voucher must credit account 411 with exactly the receipt
        // amount.
        Assert.Contains(stand.Store.Journal, e => e.VoucherId == row.V.Id && e.Lines.Any(l => l.Code == "411" && l.Credit == 10000));
        Assert.Contains(row.V.No, Stand.Shown(vch));

        // Printing leaves the rendered HTML in the store's PrintedPages, which is searched for the
        // voucher number and the customer's name.
        await row.PrintCommand.ExecuteAsync(null);
        Assert.Contains(stand.Store.PrintedPages.Values, html => html.Contains(row.V.No) && html.Contains("فاطمة الزهراء سعيدي"));

        // A search that finds nothing says so once the load is over.
        Stand.Show(vch, out var w);
        // A query that matches no voucher.
        vch.Query = "لا يوجد";
        // Waiting for both an empty list and an idle page keeps the empty-state check from firing
        // while the load is still running.
        await Stand.Until(() => vch.Items.Count == 0 && !vch.IsBusy);
        // Flushes pending dispatcher work, so bindings update before visibility is read.
        Dispatcher.UIThread.RunJobs();
        // Single fails if the empty-state text appears zero times or more than once in the window.
        Assert.True(w.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Text == "لا سندات بهذا التصفية.").IsEffectivelyVisible);
        w.Close();
        // The file shows the receipt as the instalment's last payment, under the voucher's number.
        shell.OpenCustomer(Fatima);
        // OpenCustomer replaces the page at once; the cast fails if anything else is shown.
        var file = (CustomerFileViewModel)shell.Page!;
        await Stand.Until(() => file.File != null && !file.IsBusy);
        // The file's instalment row is matched to the store's instalment by Seq.
        var paid = file.Installments.Single(i => i.I.Seq == oldest.Seq);
        // The paid date is formatted with Fmt.Date to match the page's text, and the payment
        // source is the cash label.
        Assert.Equal((Fmt.Date(row.V.Date), "نقداً"), (paid.PaidOn, paid.Source));
        Assert.Contains(file.Payments, p => p.Reference == row.V.No);
    }

    /// <summary>
    /// Payments stay pending until approved, a transfer can be rejected, and cancelling a receipt
    /// needs a reason and then reverses both the customer's debt and the journal.
    /// </summary>
    [AvaloniaFact]
    public async Task Payments_wait_for_approval_and_a_cancelled_receipt_is_reversed_only_with_a_reason()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var vch = await OpenAsync<VouchersViewModel>(shell, "vch", p => p.Items.Count > 0);
        // The form's default box. Balance looks it up again in the store on every call, so it
        // reflects later approvals.
        var box = vch.Form.Box!;
        decimal Balance() => stand.Store.BoxBalance(stand.Store.Box(box.Id)!);
        var before = Balance();

        // An operating-expense payment to a named party, saved as pending.
        vch.StartCreateCommand.Execute("Payment");
        vch.Form.Category = "مصاريف تشغيل";
        vch.Form.Amount = "5000";
        vch.Form.Party = "سونلغاز";
        await vch.Form.SaveCommand.ExecuteAsync(null);
        var payment = vch.Items.First(r => r.V.Party == "سونلغاز");
        Assert.Equal("Pending", payment.V.Status);
        // CanDecide shows the signed-in user may approve or reject this voucher.
        Assert.True(payment.CanDecide);
        Assert.Equal(before, Balance()); // no money moves before approval
        // Approval moves the money: the box drops from before to before − 5000.
        await payment.ApproveCommand.ExecuteAsync(null);
        Assert.Equal(before - 5000, Balance());
        // Looked up again by id in the current list instead of reusing the earlier row.
        var approved = vch.Items.First(r => r.V.Id == payment.V.Id);
        Assert.Equal("Approved", approved.V.Status);

        // Rejects the seeded pending transfer TR-00001; its absence from the box movements is
        // checked at the end.
        await vch.Items.First(r => r.V.No == "TR-00001").RejectCommand.ExecuteAsync(null);
        Assert.Equal("Rejected", stand.Store.Vouchers.First(v => v.No == "TR-00001").Status);

        // A receipt against the late customer, then its cancellation.
        var due = Overdue(stand, Fatima);
        // No amount is typed, so the prefilled overdue is paid in full and the customer's overdue
        // drops to 0.
        vch.StartCreateCommand.Execute("Receipt");
        vch.Form.CustomerQuery = "10002";
        await Stand.Until(() => vch.Form.CustomerResults.Count == 1);
        vch.Form.PickCustomerCommand.Execute(vch.Form.CustomerResults[0]);
        await vch.Form.SaveCommand.ExecuteAsync(null);
        Assert.Equal(0, Overdue(stand, Fatima));
        var receipt = vch.Items.First(r => r.V.CustomerAccountId == Fatima);
        // AskCancel only opens the reason step. Confirming without a reason sets the page error
        // and leaves the debt untouched.
        receipt.AskCancelCommand.Execute(null);
        Assert.True(receipt.Cancelling);
        await receipt.ConfirmCancelCommand.ExecuteAsync(null);
        Assert.Equal("اكتب سبب الإلغاء.", vch.Error);
        Assert.Equal(0, Overdue(stand, Fatima));

        // With a reason the cancellation goes through, and the overdue returns to its value before
        // the receipt.
        receipt.Reason = "أُدخل مرتين";
        await receipt.ConfirmCancelCommand.ExecuteAsync(null);
        Assert.Null(vch.Error);
        Assert.Equal("Cancelled", vch.Items.First(r => r.V.Id == receipt.V.Id).V.Status);
        Assert.Equal(due, Overdue(stand, Fatima));
        // The original entry plus its reversal. Across both, debits minus credits on account 411
        // sum to zero.
        var entries = stand.Store.Journal.Where(e => e.VoucherId == receipt.V.Id).ToList();
        Assert.Equal(2, entries.Count);
        Assert.Equal(0, entries.SelectMany(e => e.Lines).Where(l => l.Code == "411").Sum(l => l.Debit - l.Credit));

        // The boxes' moves leave out the refused transfer and the cancelled receipt.
        var cash = await OpenAsync<CashBoxesViewModel>(shell, "cash", p => p.Movements.Count > 0);
        // The default selected box lists movements without the rejected transfer.
        Assert.DoesNotContain(cash.Movements, m => m.V.No == "TR-00001");
        // Picks the box the receipt went into, so its own movements are listed.
        await cash.PickCommand.ExecuteAsync(cash.Boxes.Single(b => b.Box.Id == receipt.V.CashBoxId));
        Assert.DoesNotContain(cash.Movements, m => m.V.Id == receipt.V.Id);
    }

    /// <summary>
    /// Choosing the supplier-payment category makes the form load the company's suppliers and
    /// validate amount and supplier.
    /// </summary>
    [AvaloniaFact]
    public async Task The_form_offers_the_companys_suppliers_for_a_supplier_payment()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var vch = await OpenAsync<VouchersViewModel>(shell, "vch", p => p.Items.Count > 0);
        vch.StartCreateCommand.Execute("Payment");
        // This category sets ForSupplier. The supplier list then loads asynchronously, so the next
        // step polls for it.
        vch.Form.Category = "تسديد مورد";
        Assert.True(vch.Form.ForSupplier);
        await Stand.Until(() => vch.Form.Suppliers.Count > 0);
        // Names are sorted on both sides, so only the set of Company1's suppliers matters, not the
        // order.
        Assert.Equal(stand.Store.Suppliers.Where(s => s.CompanyId == SeedIds.Company1).Select(s => s.Name).OrderBy(n => n),
            vch.Form.Suppliers.Select(s => s.Name).OrderBy(n => n));
        // Validation checks the amount before the supplier: with an empty amount the amount error
        // wins, and once 1000 is entered the missing supplier is reported.
        await vch.Form.SaveCommand.ExecuteAsync(null);
        Assert.Equal("أدخل المبلغ.", vch.Form.Error);
        vch.Form.Amount = "1000";
        await vch.Form.SaveCommand.ExecuteAsync(null);
        Assert.Equal("اختر المورد.", vch.Form.Error);
    }

    /// <summary>
    /// Late follow-up lists the one overdue customer, filters by bucket and postal account, and
    /// works her case from opening to closing.
    /// </summary>
    [AvaloniaFact]
    public async Task Late_follow_up_lists_the_overdue_customer_and_works_her_case()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        // Readiness is the summary Data, not the row list.
        var late = await OpenAsync<LateViewModel>(shell, "late", p => p.Data != null);
        // Single asserts that the seed has exactly one late customer.
        var row = Assert.Single(late.Items);
        Assert.Equal(Fatima, row.CustomerAccountId);
        Assert.Equal(Overdue(stand, Fatima), row.Overdue);
        // Her overdue falls in the 90–180 bucket.
        Assert.Equal(1, late.Data!.Buckets.Single(b => b.Key == "90-180").Count);
        Assert.Contains("فاطمة الزهراء سعيدي", Stand.Shown(late));

        // Filters: a bucket she is not in empties the list; a second click clears it.
        late.SetBucketCommand.Execute("gt180");
        await Stand.Until(() => !late.IsBusy && late.Items.Count == 0);
        late.SetBucketCommand.Execute("gt180");
        await Stand.Until(() => !late.IsBusy && late.Items.Count == 1);
        // The postal filter: the other account's list is empty.
        Assert.True(late.HasPostals);
        late.Postal = late.Postals.Single(p => p.Name == "CCP Oran");
        await Stand.Until(() => !late.IsBusy && late.Items.Count == 0);
        late.Postal = late.Postals[0];
        await Stand.Until(() => !late.IsBusy && late.Items.Count == 1);

        // Picking her row loads the panel. NoFile means no case is open yet.
        await late.PickCommand.ExecuteAsync(row);
        Assert.True(late.NoFile);
        // A new case starts at the phone follow-up stage, and the list row shows the same stage.
        await late.OpenCaseCommand.ExecuteAsync(null);
        Assert.Equal("متابعة هاتفية", late.File!.Stage);
        Assert.Equal("متابعة هاتفية", late.Items.Single().Stage);

        // A promise note needs both a date and an amount, so the first add fails with an error.
        late.SetNoteKindCommand.Execute("promise");
        late.NoteText = "يدفع بعد الراتب";
        await late.AddNoteCommand.ExecuteAsync(null);
        Assert.Equal("للوعد تاريخ ومبلغ.", late.Error);
        // The date is given as yyyy-MM-dd text, ten days after the store's Today.
        late.PromiseDate = stand.Store.Today.AddDays(10).ToString("yyyy-MM-dd");
        late.PromiseAmount = "20000";
        await late.AddNoteCommand.ExecuteAsync(null);
        Assert.Null(late.Error);
        Assert.Contains(late.File.Notes, n => n.Kind == "promise" && n.PromiseAmount == 20000);

        // Moving the stage raises that stage's count in the summary to 1.
        await late.MoveStageCommand.ExecuteAsync("وعد بالدفع");
        Assert.Equal(1, late.Data.Stages.Single(s => s.Stage == "وعد بالدفع").Count);
        late.NoteText = "سدّد المتأخر";
        // Closing the case with a note sets the closed stage, clears CaseId on her row and drops
        // OpenCases to 0.
        await late.CloseCaseCommand.ExecuteAsync(null);
        Assert.Equal("مغلق", late.File.Stage);
        Assert.Null(late.Items.Single().CaseId);
        Assert.Equal(0, late.Data.OpenCases);
    }

    /// <summary>
    /// n selects the seeded customer SeedIds.Id(8, n); listed says whether that customer appears in
    /// the late list.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(2, true)]  // late: her row from the list
    [InlineData(3, false)] // not late yet: the panel is built from the file's figures
    public async Task Follow_up_from_a_customer_file_opens_that_customers_panel(int n, bool listed)
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var c = stand.Store.Customer(SeedIds.Id(8, n))!;
        // A minimal CustomerFile is enough to open the follow-up page. call: true preselects the
        // "call" note kind.
        shell.OpenFollowUp(new MelroLix.Contracts.CustomerFile { Id = c.Id, AccountNo = c.AccountNo, FullName = c.FullName, Phone = c.Phone }, call: true);
        var late = Assert.IsType<LateViewModel>(shell.Page);
        // Waits for both the panel's customer and the summary, since they load separately.
        await Stand.Until(() => !late.IsBusy && late.Current != null && late.Data != null);
        Assert.Equal(c.Id, late.Current!.CustomerAccountId);
        Assert.Equal(listed, late.Items.Any(i => i.CustomerAccountId == c.Id));
        // The panel is shown with no case yet, and CanGoBack allows a return to the previous page.
        Assert.True(late.HasPanel && late.NoFile && late.CanGoBack);
        Assert.Equal("call", late.NoteKind);
        // A case can be opened even for a customer who is not in the late list.
        await late.OpenCaseCommand.ExecuteAsync(null);
        Assert.Equal(c.FullName, late.File!.CustomerName);
    }

    /// <summary>
    /// Printing the call list prints only the rows that pass the screen's current filters.
    /// </summary>
    [AvaloniaFact]
    public async Task The_printed_call_list_follows_the_screens_filters()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var late = await OpenAsync<LateViewModel>(shell, "late", p => p.Data != null);
        await late.PrintCallsCommand.ExecuteAsync(null);
        Assert.Contains(stand.Store.PrintedPages.Values, h => h.Contains("فاطمة الزهراء سعيدي"));
        // The "rejected" reason filter leaves no rows.
        late.SetReasonCommand.Execute("rejected");
        await Stand.Until(() => !late.IsBusy && late.Items.Count == 0);
        // Cleared so the next assertions see only the second print.
        stand.Store.PrintedPages.Clear();
        await late.PrintCallsCommand.ExecuteAsync(null);
        Assert.DoesNotContain(stand.Store.PrintedPages.Values, h => h.Contains("فاطمة الزهراء سعيدي"));
        // Exactly one page was printed, and it leaves the customer out.
        Assert.Single(stand.Store.PrintedPages);
    }

    /// <summary>
    /// Box balances count only approved vouchers, the total converts each box by its Rate, and a
    /// box's movements include pending ones.
    /// </summary>
    [AvaloniaFact]
    public async Task Cash_boxes_show_balances_summed_from_approved_vouchers_and_a_boxs_movements()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var cash = await OpenAsync<CashBoxesViewModel>(shell, "cash", p => p.Movements.Count > 0);
        var store = stand.Store;
        // Only Company1's boxes are shown.
        var boxes = store.CashBoxes.Where(b => b.CompanyId == SeedIds.Company1).ToList();
        Assert.Equal(boxes.Count, cash.Boxes.Count);
        // Total is the sum of each box's balance times its Rate, formatted with Fmt.Money; for
        // example, balances of 1000 at rate 1 and 10 at rate 100 give 2000.
        Assert.Equal(Fmt.Money(boxes.Sum(b => store.BoxBalance(b) * b.Rate)), cash.Total);
        // The bank box is picked first; its movements include the pending transfer into it.
        Assert.Equal("Bank", cash.Selected!.Box.Kind);
        // Sign "+" marks money coming in. The pending transfer is listed here even though balances
        // leave pending vouchers out.
        Assert.Contains(cash.Movements, m => m.V.No == "TR-00001" && m.Sign == "+");
        var alger = cash.Boxes.Single(b => b.Box.Id == SeedIds.Id(20, 2));
        // The expected text is Fmt.Money of 157000, so formatting must match character for
        // character.
        Assert.Equal(Fmt.Money(120000 + 37000), alger.Balance); // the pending payment is not counted
        Assert.Contains(cash.Total, Stand.Shown(cash));

        // NewVoucher sends the shell to the vouchers page.
        cash.NewVoucherCommand.Execute(null);
        Assert.IsType<VouchersViewModel>(shell.Page);
    }

    /// <summary>
    /// Covers the source filter, the draft-entry checks, posting, and locking and reopening a month
    /// with a required reason.
    /// </summary>
    [AvaloniaFact]
    public async Task A_balanced_manual_entry_posts_and_a_closed_month_refuses_entries_until_reopened()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        // The journal opens on a month. Readiness is its summary Data.
        var j = await OpenAsync<JournalViewModel>(shell, "jrnl", p => p.Data != null);
        Assert.Contains(j.MonthTitle, Stand.Shown(j));
        // The expected count comes from the store: Company1 entries with source "deduction" whose
        // yyyy-MM date matches the page's Month.
        j.SetSourceCommand.Execute("deduction");
        var deductions = stand.Store.Journal.Count(e => e.CompanyId == SeedIds.Company1 && e.Source == "deduction" && e.Date.ToString("yyyy-MM") == j.Month);
        await Stand.Until(() => !j.IsBusy && j.Data!.Total == deductions && j.Entries.All(e => e.E.SourceLabel == "اقتطاع"));
        // An empty source clears the filter; the wait ends once a voucher-sourced entry is listed
        // again.
        j.SetSourceCommand.Execute("");
        await Stand.Until(() => !j.IsBusy && j.Entries.Any(e => e.E.SourceLabel == "سند"));
        // Baseline count, used to prove that refused saves post nothing.
        var count = j.Data!.Total;

        j.StartAddCommand.Execute(null);
        j.NewDescription = "إثبات أجور الشهر";
        // A 45000 debit against a 40000 credit leaves a difference of 5000, so DraftOk is false
        // and DraftBalance shows the gap.
        j.Draft[0].Account = j.Accounts.Single(a => a.Code == "631");
        j.Draft[0].Debit = "45000";
        j.Draft[1].Account = j.Accounts.Single(a => a.Code == "5311");
        j.Draft[1].Credit = "40000";
        Assert.False(j.DraftOk);
        Assert.Equal("الفرق " + Fmt.Money(5000), j.DraftBalance);
        await j.SaveEntryCommand.ExecuteAsync(null);
        Assert.Contains("غير متوازن", j.Error);
        Assert.Equal(count, j.Data.Total);

        // A line with an amount but no account balances the draft, yet is not sent without its account.
        j.AddLineCommand.Execute(null);
        j.Draft[2].Credit = "5000";
        Assert.True(j.DraftOk);
        await j.SaveEntryCommand.ExecuteAsync(null);
        Assert.Equal("اختر حسابًا لكل سطر فيه مبلغ.", j.Error);
        Assert.Equal(count, j.Data.Total);
        // Dropping the extra line leaves two lines; the credit is then raised to 45000 to balance.
        j.RemoveLine(j.Draft[2]);

        j.Draft[1].Credit = "45000";
        Assert.True(j.DraftOk);
        await j.SaveEntryCommand.ExecuteAsync(null);
        Assert.Null(j.Error);
        Assert.Equal(count + 1, j.Data!.Total);
        Assert.Contains(j.Entries, e => e.E.Description == "إثبات أجور الشهر" && e.E.SourceLabel == "يدوي");
        // The posted entry appears in the trial balance as a 45000 debit on account 631.
        Assert.Contains(j.Trial, t => t.Code == "631" && t.Debit == 45000);

        // Once the month is locked, even a balanced 100/100 entry is refused with the locked
        // message.
        await j.LockCommand.ExecuteAsync(null);
        Assert.True(j.IsLocked);
        j.StartAddCommand.Execute(null);
        j.NewDescription = "بعد الإقفال";
        j.Draft[0].Account = j.Accounts.Single(a => a.Code == "631");
        j.Draft[0].Debit = "100";
        j.Draft[1].Account = j.Accounts.Single(a => a.Code == "5311");
        j.Draft[1].Credit = "100";
        await j.SaveEntryCommand.ExecuteAsync(null);
        Assert.Contains("مقفل", j.Error);

        // AskReopen opens the reason step. Reopening without a reason sets an error and the month
        // stays locked.
        j.AskReopenCommand.Execute(null);
        await j.ReopenCommand.ExecuteAsync(null);
        Assert.Equal("اكتب سبب إعادة فتح الشهر.", j.Error);
        Assert.True(j.IsLocked);
        j.ReopenReason = "تصحيح قيد الأجور";
        await j.ReopenCommand.ExecuteAsync(null);
        Assert.False(j.IsLocked);
        Assert.Equal("مفتوح للتسجيل", j.LockText);
        // Locking again shows the state, the user and the kept reopen reason, separated by middle
        // dots.
        await j.LockCommand.ExecuteAsync(null);
        Assert.Equal("مقفل · كريم بن علي · تصحيح قيد الأجور", j.LockText); // the reopen reason is kept
    }
}
