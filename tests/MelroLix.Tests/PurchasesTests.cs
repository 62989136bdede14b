/*
 * Exercises the purchases desk and its pages through the shell: the lists, tabs and filters,
 * paying a supplier, and building and autosaving a purchase invoice. It also covers receiving an
 * invoice into stock, draft tabs, the leave prompt, the detail and print, returns and the supplier
 * form. DeskAsync starts a Stand, signs in and opens the desk, waiting for the seed's two invoice
 * rows with one draft among them. Each test then disposes that Stand with await using. Tests act
 * through commands and check the store's purchases, units, supplier balances and printed pages,
 * polling with Stand.Until for loads and autosaves.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Desktop.ViewModels;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

/// <summary>The purchases desk, purchase invoice, detail, return and the supplier form.</summary>
public class PurchasesTests
{
    /// <summary>
    /// The seeded supplier, received invoice and draft invoice. Tests rely on the seed's contents,
    /// such as the received invoice's two fridge serials and the draft's serial-tracked air
    /// conditioners.
    /// </summary>
    private static readonly Guid Atlas = SeedIds.Id(7, 1), ReceivedId = SeedIds.Id(13, 1), DraftId = SeedIds.Id(13, 2);

    /// <summary>
    /// The Stand is returned undisposed, so the caller must dispose it. Readiness needs exactly two
    /// rows and one draft in the summary.
    /// </summary>
    private static async Task<(Stand, ShellViewModel, PurchasesViewModel)> DeskAsync()
    {
        var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("purch");
        var desk = Assert.IsType<PurchasesViewModel>(shell.Page);
        await Stand.Until(() => desk.Rows.Count == 2 && desk.Summary.Drafts == 1);
        return (stand, shell, desk);
    }

    /// <summary>Shows the shell's page in a window (the view found through the ViewLocator) and returns its texts.</summary>
    [AvaloniaFact]
    public async Task The_desk_lists_filters_and_pays_a_supplier_through_a_pending_voucher()
    {
        var (stand, shell, desk) = await DeskAsync();
        // The discard holds the Stand so that await using disposes it when the test ends.
        await using var _ = stand;
        var received = stand.Store.Purchases.First(p => p.Id == ReceivedId);
        Assert.Contains(desk.Rows, r => r.Row.No == received.No && r.BadgeText == "مستلمة");
        // Owed equals the sum of Company1's suppliers' balances in the store.
        Assert.Equal(stand.Store.Suppliers.Where(s => s.CompanyId == SeedIds.Company1).Sum(s => s.Balance), desk.Summary.Owed);
        // Show renders the page in a window and returns its texts; the window is closed right
        // after.
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains(received.No, texts);
        w.Close();

        // The drafts tab shows only the draft. Back on the invoices tab, the query narrows the
        // list to the received invoice.
        desk.SetTabCommand.Execute("drafts");
        await Stand.Until(() => desk.Rows.Count == 1 && desk.Rows[0].IsDraft);
        desk.SetTabCommand.Execute("invoices");
        desk.Query = "AT-2291";
        await Stand.Until(() => desk.Rows.Count == 1 && desk.Rows[0].Row.Id == ReceivedId);

        // Both suppliers are listed; the "owed" filter keeps only the one with a balance.
        desk.SetTabCommand.Execute("suppliers");
        await Stand.Until(() => desk.SupplierRows.Count == 2);
        desk.SetSupplierFilterCommand.Execute("owed");
        await Stand.Until(() => desk.SupplierRows.Count == 1);
        await desk.OpenSupplierCommand.ExecuteAsync(desk.SupplierRows[0]);
        Assert.Equal(Atlas, desk.File.Supplier.Id);
        // Its moves come in this order: the purchase, then the opening balance.
        Assert.Equal(new[] { "Purchase", "Opening" }, desk.Moves.Select(m => m.M.Kind));
        // The first move's running balance equals the supplier's current balance.
        Assert.Equal(desk.File.Supplier.Balance, desk.File.Moves[0].Balance);

        // Paying sends a pending payment voucher. The move shows the waiting-for-approval text
        // instead of an amount, and PaymentsCount becomes 1.
        desk.StartPayCommand.Execute(null);
        desk.PayAmount = "50000";
        await desk.PayCommand.ExecuteAsync(null);
        Assert.Null(desk.Error);
        Assert.StartsWith("أُرسل سند الصرف", desk.Toast);
        var pending = Assert.Single(desk.Moves, m => m.M.Kind == "Payment");
        Assert.Equal("ينتظر الاعتماد", pending.AmountText);
        Assert.Equal(1, desk.File.PaymentsCount);
    }

    /// <summary>
    /// A new invoice autosaves as a draft after edits; receiving it approves it, stocks its serials
    /// and raises the supplier's due.
    /// </summary>
    [AvaloniaFact]
    public async Task A_new_invoice_autosaves_as_a_draft_and_receiving_puts_its_units_in_stock()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.NewInvoiceCommand.Execute(null);
        var inv = Assert.IsType<PurchaseInvoiceViewModel>(shell.Page);
        // Waits for the first tab and the warehouses before the view is shown.
        await Stand.Until(() => inv.Current != null && inv.Warehouses.Count > 0);
        var texts = Stand.Show(shell.Page!, out var w);
        // The item search box is found by its name in the rendered view.
        Assert.NotNull(w.GetVisualDescendants().OfType<TextBox>().SingleOrDefault(t => t.Name == "ItemSearch"));
        Assert.Contains("بلا مورد بعد", texts);

        // Opening the supplier picker lists both seeded suppliers.
        inv.ToggleSupplierCommand.Execute(null);
        await Stand.Until(() => inv.SupplierHits.Count == 2);
        inv.PickSupplierCommand.Execute(inv.SupplierHits.First(s => s.Id == Atlas));
        // The query must open results with exactly one hit before it is added.
        inv.ItemQuery = "TV-55";
        await Stand.Until(() => inv.ResultsOpen && inv.ItemHits.Count == 1);
        inv.AddHitCommand.Execute(inv.ItemHits[0]);
        var line = Assert.Single(inv.Current!.Lines);
        line.Cost = "70000";
        // Two serials in one entry separated by a space; AddSerial adds both, so Qty becomes 2.
        // They end up stored in upper case.
        line.SerialEntry = "tv-1 tv-2";
        line.AddSerial();
        Assert.Equal(2, line.Qty);
        // The autosave posts the draft (1.5 s after the last edit).
        await Stand.Until(() => inv.Current.State == "saved", 6000);
        var draft = stand.Store.Purchases.Single(p => p.Id == inv.Current.Id);
        Assert.Equal("Draft", draft.Status);
        // 2 units × 70000 = 140000.
        Assert.Equal(140000, draft.Total);

        // Read before receiving, so the supplier's due can be checked to rise by exactly 140000.
        var balance = stand.Store.Supplier(Atlas)!.Balance;
        await inv.ReceiveCommand.ExecuteAsync(null);
        Assert.Null(inv.Error);
        Assert.StartsWith("استُلمت " + draft.No, inv.Toast);
        Assert.Equal("Approved", draft.Status);
        Assert.Equal(new[] { "TV-1", "TV-2" }, stand.Store.PurchasedUnits.Where(u => u.PurchaseId == draft.Id && u.State == "InStock").Select(u => u.Serial));
        Assert.Equal(2, stand.Store.Units.Count(u => u.Serial is "TV-1" or "TV-2" && u.Status == "InStock")); // in the stock's units
        Assert.Equal(balance + 140000, stand.Store.Supplier(Atlas)!.Balance);
        // A received invoice's tab is closed.
        Assert.DoesNotContain(inv.Tabs, t => t.Id == draft.Id);
        w.Close();
    }

    /// <summary>
    /// Draft tabs live on shell.PurchaseDesk and survive leaving the page; a draft with missing
    /// serials cannot be received but can be cancelled.
    /// </summary>
    [AvaloniaFact]
    public async Task Draft_tabs_stay_on_the_shell_desk_a_draft_cancels_and_missing_serials_block_receiving()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.OpenRowCommand.Execute(desk.Rows.First(r => r.IsDraft));
        var inv = Assert.IsType<PurchaseInvoiceViewModel>(shell.Page);
        await Stand.Until(() => inv.Current?.Id == DraftId);
        // NewTab adds a second tab to the shell-owned desk.
        inv.NewTabCommand.Execute(null);
        Assert.Equal(2, shell.PurchaseDesk.Tabs.Count);

        // Leaving and coming back keeps both tabs.
        shell.Navigate("purch");
        ((PurchasesViewModel)shell.Page).NewInvoiceCommand.Execute(null);
        // Returning through the desk's new-invoice command adds a third tab next to the two kept
        // ones.
        inv = Assert.IsType<PurchaseInvoiceViewModel>(shell.Page);
        await Stand.Until(() => inv.Tabs.Count == 3 && inv.Current != null);
        inv.SelectTabCommand.Execute(inv.Tabs.First(t => t.Id == DraftId));

        // The seeded draft holds 4 air conditioners, which track serials: receiving is refused.
        await inv.ReceiveCommand.ExecuteAsync(null);
        Assert.Equal(inv.Current!.MissingText, inv.Error);
        Assert.Equal("Draft", stand.Store.Purchases.Single(p => p.Id == DraftId).Status);

        // Cancelling marks the draft Cancelled in the store and closes its tab.
        await inv.CancelDraftCommand.ExecuteAsync(null);
        Assert.Null(inv.Error);
        Assert.Equal("Cancelled", stand.Store.Purchases.Single(p => p.Id == DraftId).Status);
        Assert.DoesNotContain(inv.Tabs, t => t.Id == DraftId);

        // "All drafts" opens the desk on its drafts tab (shell.OpenPurchases).
        inv.AllDraftsCommand.Execute(null);
        var drafts = Assert.IsType<PurchasesViewModel>(shell.Page);
        Assert.True(drafts.IsDrafts);
        // With the only draft cancelled, the drafts tab ends up empty.
        await Stand.Until(() => drafts.HasNoRows && drafts.Total == 0);
    }

    /// <summary>
    /// The server rejects a serial that is already in stock; the invoice stays open and nothing is
    /// approved.
    /// </summary>
    [AvaloniaFact]
    public async Task Receiving_a_serial_already_in_stock_is_refused_with_the_servers_message()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.NewInvoiceCommand.Execute(null);
        var inv = Assert.IsType<PurchaseInvoiceViewModel>(shell.Page);
        await Stand.Until(() => inv.Current?.Warehouse != null);
        // The supplier is picked directly from the store's DTO, without the picker.
        inv.PickSupplierCommand.Execute(stand.Store.SupplierDto(stand.Store.Supplier(Atlas)!));
        inv.ItemQuery = "FR-350";
        // AddSelectedAsync adds the hit for the typed query without waiting for the results list.
        await inv.AddSelectedAsync();
        var line = Assert.Single(inv.Current!.Lines);
        // The cost is prefilled with the last cost paid, formatted as text.
        Assert.Equal("60,000.00", line.Cost); // the last cost paid
        // Typed in lower case; the server's message shows it upper-cased, matching the received
        // invoice's serial.
        line.SerialEntry = "fr350-a1001";
        line.AddSerial();
        await inv.ReceiveCommand.ExecuteAsync(null);
        Assert.Equal("الرقم التسلسلي FR350-A1001 موجود في المخزن من قبل.", inv.Error);
        // No purchase other than the seeded received one is approved.
        Assert.DoesNotContain(stand.Store.Purchases, p => p.Status == "Approved" && p.Id != ReceivedId);
        Assert.Contains(inv.Current, inv.Tabs);
        // Only the original unit with that serial exists.
        Assert.Single(stand.Store.PurchasedUnits, u => u.Serial == "FR350-A1001");
    }

    /// <summary>
    /// Leaving a changed draft raises the leave prompt, and a failed save on tab close keeps the
    /// tab and the change.
    /// </summary>
    [AvaloniaFact]
    public async Task Leaving_a_changed_draft_asks_through_the_leave_prompt()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.OpenRowCommand.Execute(desk.Rows.First(r => r.IsDraft));
        var inv = Assert.IsType<PurchaseInvoiceViewModel>(shell.Page);
        await Stand.Until(() => inv.Current?.Id == DraftId);
        // Editing the note marks the draft changed. Navigating away then raises the prompt and
        // keeps the page.
        inv.Current!.Note = "يصل الخميس";
        shell.Navigate("purch");
        Assert.NotNull(shell.LeavePrompt);
        Assert.Same(inv, shell.Page);
        // Keep saves the change and then completes the navigation.
        await shell.LeavePrompt!.KeepCommand.ExecuteAsync(null);
        Assert.IsType<PurchasesViewModel>(shell.Page);
        Assert.Equal("يصل الخميس", stand.Store.Purchases.Single(p => p.Id == DraftId).Note);

        // Closing a changed tab whose save the server refuses keeps the tab and its change, and says why.
        var back = (PurchasesViewModel)shell.Page!;
        await Stand.Until(() => back.Rows.Any(r => r.IsDraft));
        back.OpenRowCommand.Execute(back.Rows.First(r => r.IsDraft));
        inv = Assert.IsType<PurchaseInvoiceViewModel>(shell.Page);
        await Stand.Until(() => inv.Current?.Id == DraftId);
        // Removes the draft from the store under its Sync lock, so the next save finds no invoice.
        lock (stand.Store.Sync) stand.Store.Purchases.RemoveAll(p => p.Id == DraftId);
        inv.Current!.Note = "يصل الجمعة";
        // Closing the changed tab tries to save first. The server's error is shown and the tab
        // keeps the edited note.
        await inv.CloseTabCommand.ExecuteAsync(inv.Current);
        Assert.Equal("الفاتورة غير موجودة.", inv.Error);
        Assert.Contains(inv.Tabs, t => t.Id == DraftId && t.Note == "يصل الجمعة");
    }

    /// <summary>
    /// The detail of the received invoice shows its lines and serials, prints, and opens a return
    /// on that invoice.
    /// </summary>
    [AvaloniaFact]
    public async Task The_detail_of_a_received_invoice_shows_its_lines_and_starts_a_return()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.OpenRowCommand.Execute(desk.Rows.First(r => r.Row.Id == ReceivedId));
        var detail = Assert.IsType<PurchaseDetailViewModel>(shell.Page);
        await Stand.Until(() => detail.P != null);
        Assert.True(detail.CanReturn);
        // The seed's invoice total and its first line's two serials.
        Assert.Equal(213000, detail.P!.Total);
        Assert.Equal(new[] { "FR350-A1001", "FR350-A1002" }, detail.P.Lines[0].Serials);
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains("فاتورة شراء " + detail.P.No, texts);
        Assert.Contains("FR350-A1002", texts);
        w.Close();

        // Printing asks the stand-in for the "purchase" page (opening the browser is the system's part).
        await detail.PrintCommand.ExecuteAsync(null);
        Assert.Contains(stand.Store.PrintedPages.Values, h => h.Contains("فاتورة شراء " + detail.P.No) && h.Contains("FR350-A1002"));

        // The return page loads with this invoice as its source.
        detail.ReturnCommand.Execute(null);
        var ret = Assert.IsType<PurchaseReturnViewModel>(shell.Page);
        await Stand.Until(() => ret.Source?.PurchaseId == ReceivedId);
    }

    /// <summary>
    /// Approving a return removes the picked units from stock and lowers the supplier's due;
    /// returned or transferred units can't be returned again.
    /// </summary>
    [AvaloniaFact]
    public async Task Approving_a_return_takes_the_picked_units_out_of_stock_and_lowers_the_supplier_due()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.OpenRowCommand.Execute(desk.Rows.First(r => r.Row.Id == ReceivedId));
        ((PurchaseDetailViewModel)shell.Page).ReturnCommand.Execute(null);
        var ret = Assert.IsType<PurchaseReturnViewModel>(shell.Page);
        // Two lines: one serial-tracked (fridges) and one without serials (cookers).
        await Stand.Until(() => ret.Lines.Count == 2);
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains("FR350-A1001", texts);

        // Approving with nothing picked fails with the pick-at-least-one message.
        await ret.ApproveCommand.ExecuteAsync(null);
        Assert.Equal("اختر ما يُرَدّ: كمية صنف واحد على الأقل.", ret.Error);

        var fridges = ret.Lines.First(l => l.L.TracksSerial);
        fridges.Pieces.First(p => p.Serial == "FR350-A1002").IsChecked = true;
        var cookers = ret.Lines.First(l => !l.L.TracksSerial);
        // Two increments pick 2 cookers.
        cookers.IncCommand.Execute(null);
        cookers.IncCommand.Execute(null);
        ret.Reason = ret.Reasons[0];
        var balance = stand.Store.Supplier(Atlas)!.Balance;
        // Expected drop in the supplier's due: one fridge's landed cost plus 2 × a cooker's landed
        // cost.
        var value = fridges.L.LandedCost + 2 * cookers.L.LandedCost;
        await ret.ApproveCommand.ExecuteAsync(null);
        Assert.Null(ret.Error);
        Assert.Equal("Approved", ret.Saved!.Status);
        Assert.True(ret.IsReadOnly);
        Assert.Equal(balance - value, stand.Store.Supplier(Atlas)!.Balance);
        var units = stand.Store.PurchasedUnits.Where(u => u.PurchaseId == ReceivedId).ToList();
        Assert.Equal("Returned", units.Single(u => u.Serial == "FR350-A1002").State);
        // The returned serial leaves the stock's units entirely.
        Assert.DoesNotContain(stand.Store.Units, u => u.Serial == "FR350-A1002"); // it left the stock
        // The two non-serial units are marked Returned.
        Assert.Equal(2, units.Count(u => u.Serial == null && u.State == "Returned"));
        // Flushes the dispatcher so the returned title is rendered before it is searched.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(w.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "مردود مشتريات " + ret.Saved.No);
        w.Close();

        // A unit sent away in a transfer has left the invoice's warehouse.
        shell.Navigate("trf");
        var trf = Assert.IsType<TransfersViewModel>(shell.Page);
        await Stand.Until(() => trf.Warehouses.Count > 0);
        // Sends FR350-A1001 away in a transfer, which takes it out of the invoice's warehouse.
        trf.StartCreateCommand.Execute(null);
        trf.UnitQuery = "FR350-A1001";
        await Stand.Until(() => trf.Available.Count == 1);
        trf.Available[0].Picked = true;
        await trf.SendCommand.ExecuteAsync(null);

        // What was returned or sent away is no longer returnable.
        shell.Push(new PurchaseReturnViewModel(shell, ReceivedId));
        var next = (PurchaseReturnViewModel)shell.Page;
        await Stand.Until(() => next.Lines.Count == 2);
        // Neither fridge serial can be picked, so the fridge line has nothing left to return.
        Assert.False(next.Lines.First(l => l.L.TracksSerial).Pieces.Single(p => p.Serial == "FR350-A1002").Selectable);
        Assert.False(next.Lines.First(l => l.L.TracksSerial).Pieces.Single(p => p.Serial == "FR350-A1001").Selectable);
        Assert.Equal(0, next.Lines.First(l => l.L.TracksSerial).L.Available);
        // The cooker line still has one unit left to return.
        Assert.Equal(1, next.Lines.First(l => !l.L.TracksSerial).L.Available);
    }

    /// <summary>
    /// A return started from the desk autosaves as a draft, can be cancelled, and then appears on
    /// the returns tab as cancelled.
    /// </summary>
    [AvaloniaFact]
    public async Task A_return_draft_autosaves_from_the_returns_tab_and_cancels()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.NewReturnCommand.Execute(null);
        var ret = Assert.IsType<PurchaseReturnViewModel>(shell.Page);
        // NewReturn opens in picking mode with one invoice to pick from.
        await Stand.Until(() => ret.Picking && ret.PickRows.Count == 1);
        await ret.PickCommand.ExecuteAsync(ret.PickRows[0]);
        // One increment is enough to trigger the autosave polled for next.
        ret.Lines.First(l => !l.L.TracksSerial).IncCommand.Execute(null);
        await Stand.Until(() => ret.State == "saved", 6000);
        // Single asserts that this draft is the only return in the store.
        var draft = stand.Store.PurchaseReturns.Single();
        Assert.Equal(("Draft", 1), (draft.Status, draft.Lines.Single().Quantity));
        Assert.True(ret.CanCancel);

        // Cancelling leaves every purchased unit in stock and returns to the desk.
        await ret.CancelCommand.ExecuteAsync(null);
        Assert.Equal("Cancelled", draft.Status);
        Assert.All(stand.Store.PurchasedUnits, u => Assert.Equal("InStock", u.State));
        var back = Assert.IsType<PurchasesViewModel>(shell.Page);
        back.SetTabCommand.Execute("returns");
        await Stand.Until(() => back.Returns.Count == 1);
        Assert.Equal("ملغى", back.Returns[0].BadgeText);
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains(draft.No, texts); // the returns row (PurchasesView.ReturnRow)
        w.Close();
    }

    [AvaloniaFact]
    public async Task The_supplier_form_warns_of_a_similar_name_and_the_new_supplier_shows_in_the_list()
    {
        var (stand, shell, desk) = await DeskAsync();
        await using var _ = stand;
        desk.NewSupplierCommand.Execute(null);
        var form = desk.SupplierForm!;
        // A name close to an existing supplier raises the similar-names warning, which the
        // rendered form also shows.
        form.Name = "الأطلس للتوزيع";
        await Stand.Until(() => form.HasSimilar);
        Assert.Contains("شركة الأطلس للتوزيع", form.Similar);
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains(form.Similar, texts);
        w.Close();

        // Saving closes the form, and the desk opens the new supplier's file. The opening amount
        // becomes the balance and the city is stored as the address.
        form.Name = "مؤسسة الواحة للتبريد";
        form.City = "البليدة";
        form.Opening = "12000";
        await form.SaveCommand.ExecuteAsync(null);
        Assert.Null(form.Error);
        Assert.Null(desk.SupplierForm);
        await Stand.Until(() => desk.SupplierRows.Any(r => r.S.Name == "مؤسسة الواحة للتبريد") && desk.File != null);
        Assert.Equal("مؤسسة الواحة للتبريد", desk.File.Supplier.Name);
        Assert.Equal(12000, desk.File.Supplier.Balance);
        Assert.Equal("البليدة", desk.File.Supplier.Address);

        // Edit reopens the form for the same supplier; the changed phone is saved to the store.
        desk.EditSupplierCommand.Execute(null);
        desk.SupplierForm!.Phone = "025 11 22 33";
        await desk.SupplierForm.SaveCommand.ExecuteAsync(null);
        Assert.Equal("025 11 22 33", stand.Store.Suppliers.Single(s => s.Name == "مؤسسة الواحة للتبريد").Phone);
    }
}
