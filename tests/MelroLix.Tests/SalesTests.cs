/*
 * Drives the desktop view models headlessly against a Store started by Stand: each test signs in,
 * navigates the shell, sets properties and runs commands as a user would, then checks both the
 * view model and the store's orders, invoices, agreements and cheques. SaleAsync and FillAsync
 * build the common starting sale by opening the page, picking a customer by account number, adding
 * one item and waiting for the preview. View-model work completes asynchronously, so each step
 * awaits Stand.Until on a condition before results are read. Tests that check rendered text open a
 * window with Stand.Show and close it afterwards.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Desktop.ViewModels;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

public class SalesTests
{
    /// <summary>
    /// Seeded customers in SeedIds series 8; the discount theory further down picks from the same
    /// series by number.
    /// </summary>
    static readonly Guid Customer1 = SeedIds.Id(8, 1), Customer2 = SeedIds.Id(8, 2);

    /// <summary>The new-sale page with that customer picked through the search and one item of the search added.</summary>
    static async Task<SaleViewModel> SaleAsync(Stand stand, ShellViewModel shell, Guid customer, string item)
    {
        // Navigating to "sale" should make shell.Page a SaleViewModel; IsType fails the test
        // otherwise and hands the typed page on.
        shell.Navigate("sale");
        return await FillAsync(stand, Assert.IsType<SaleViewModel>(shell.Page), customer, item);
    }

    /// <summary>Picks that customer through the search on an open new-sale page and adds one item of the search.</summary>
    static async Task<SaleViewModel> FillAsync(Stand stand, SaleViewModel sale, Guid customer, string item)
    {
        // Waiting for the shops to load and IsBusy to clear keeps the customer query from being
        // typed into a page that is still loading.
        await Stand.Until(() => sale.Shops.Count > 0 && !sale.IsBusy);
        // The search is fed the customer's account number from the store, and the first hit is
        // picked, so the account number must bring that customer up first.
        sale.CustomerQuery = stand.Store.Customer(customer)!.AccountNo;
        await Stand.Until(() => sale.CustomerResults.Count > 0);
        await sale.PickCustomerCommand.ExecuteAsync(sale.CustomerResults[0]);
        sale.ItemQuery = item;
        // AddSelected runs only once item results exist, and the wait for HasPreview means callers
        // can read Preview straight away.
        await Stand.Until(() => sale.HasItemResults);
        sale.AddSelected();
        await Stand.Until(() => sale.HasPreview);
        return sale;
    }

    [AvaloniaFact]
    public async Task A_seller_builds_a_sale_its_draft_saves_with_the_statement_and_it_goes_for_approval()
    {
        // await using disposes the stand when the test ends, including when an assertion throws.
        await using var stand = await Stand.StartAsync();
        // Signs in with the seller's credentials; the other tests use the default sign-in.
        var shell = await stand.SignInAsync("seller", "seller123");
        var sale = await SaleAsync(stand, shell, Customer1, "FR-350");
        await Stand.Until(() => sale.OpenSales.Count == 1);   // the seeded draft of this seller
        Assert.True(sale.ShopFixed);
        // The expected total is the 12-month price of item Id(6, 1), so this holds only while that
        // item is FR-350 and the sale starts on 12 months.
        var price = stand.Store.Item(SeedIds.Id(6, 1))!.Prices.First(p => p.Months == 12).Price;
        Assert.Equal(price, sale.Preview!.Total);
        sale.DownPayment = "20000";
        await Stand.Until(() => sale.HasDiscount);
        sale.SetReferralCommand.Execute("Direct");
        Assert.False(sale.CanSend);                    // CCP in this shop needs the statement
        // Two files go in and the second is then removed, so the check below shows that removal
        // reaches the stored draft, leaving only kashf.png.
        await sale.AddStatementFilesAsync(new[] { new PickedFile("kashf.png", new byte[] { 1, 2, 3 }), new PickedFile("old.pdf", new byte[] { 4 }) });
        await Stand.Until(() => sale.IsDraft && sale.Statement.All(f => !f.IsPending));
        await sale.Statement.Single(f => f.Name == "old.pdf").RemoveCommand.ExecuteAsync(null);
        // Single requires exactly one draft for Customer1, which also means the seeded draft
        // belongs to another customer.
        var draft = stand.Store.Orders.Single(o => o.Status == "Draft" && o.CustomerId == Customer1);
        Assert.Equal("kashf.png", Assert.Single(draft.Statement).FileName);

        // The rendered page's texts must include the monthly amount; the window is closed before
        // the test goes on.
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains(sale.Monthly, texts);
        w.Close();

        // Error is passed as the assertion message so a failed submit reports why.
        await sale.SubmitCommand.ExecuteAsync(null);
        Assert.True(sale.IsDone, sale.Error);
        var sent = stand.Store.Orders.Single(o => o.Id == draft.Id);
        Assert.Equal("Pending", sent.Status);
        Assert.Equal(2000, sent.ProposedDiscount);     // 10% of the down payment
        // The seller cannot approve on the spot, unlike the default user in the next test.
        Assert.False(sale.CanApproveNow);

        // The draft strip reopens the seller's other draft.
        var seeded = stand.Store.Orders.Single(o => o.Status == "Draft");
        // After submitting, the seeded draft is the only Draft left in the store, so Single finds
        // it; switching to it puts a new SaleViewModel on the shell.
        await sale.SwitchToCommand.ExecuteAsync(sale.OpenSales.Single(o => o.Id == seeded.Id));
        var other = Assert.IsType<SaleViewModel>(shell.Page);
        await Stand.Until(() => other.HasPreview);
        Assert.Equal(seeded.Lines[0].ItemId, other.Cart.Single().Item.Id);
        // A fixed delay lets the strip load before asserting it is empty, since waiting on a
        // condition cannot prove that something never appears.
        await Task.Delay(500);
        Assert.Empty(other.OpenSales);                 // the strip leaves out the draft being edited
    }

    [AvaloniaFact]
    public async Task Approve_now_turns_the_sent_order_into_an_invoice_with_its_schedule()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var sale = await SaleAsync(stand, shell, Customer1, "WM-8");
        // Plan and referral are set so the order becomes sendable; CanSend is awaited rather than
        // asserted because it updates asynchronously.
        sale.SetPlanCommand.Execute("General");
        sale.SetReferralCommand.Execute("Direct");
        await Stand.Until(() => sale.CanSend);
        await sale.SubmitCommand.ExecuteAsync(null);
        Assert.True(sale.CanApproveNow);
        await sale.ApproveNowCommand.ExecuteAsync(null);
        // Follows sale.Created to its stored order, then that order's InvoiceId to the invoice.
        var inv = stand.Store.Invoices.Single(i => i.Id == stand.Store.Orders.Single(o => o.Id == sale.Created!.Id).InvoiceId);
        Assert.Contains(inv.No, sale.DoneText);
        // A 12-month schedule whose instalments add up exactly to the invoice total.
        Assert.Equal(12, inv.Installments.Count);
        Assert.Equal(inv.Total, inv.Installments.Sum(x => x.Amount));
    }

    [AvaloniaFact]
    public async Task A_sale_started_from_a_customers_file_opens_on_that_customer_with_the_recent_sale_warning()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var customer = SeedIds.Id(8, 3);              // bought two months ago
        // NewSale opens the sale page with the customer already chosen, without going through the
        // search.
        shell.NewSale(customer);
        var sale = Assert.IsType<SaleViewModel>(shell.Page);
        await Stand.Until(() => sale.HasLastSale);
        Assert.Equal(customer, sale.Customer!.Id);
        var last = stand.Store.Invoices.Where(i => i.CustomerId == customer).MaxBy(i => i.Date)!;
        Assert.Contains(last.No, sale.LastSaleText);

        // A double click on a found item adds it once.
        Stand.Show(sale, out var w);
        // The result list is found by its name among the shown window's visual descendants.
        var list = w.GetVisualDescendants().OfType<ListBox>().Single(l => l.Name == "ItemList");
        sale.ItemQuery = "FR-350";
        // The list may show the last results for a moment; the click waits for this search's own.
        await Stand.Until(() => list.IsVisible && sale.ItemResults.All(h => h.Item.Code == "FR-350"));
        // Layout is forced so the list items have bounds before the click point is computed.
        w.UpdateLayout();
        var hit = list.GetVisualDescendants().OfType<ListBoxItem>().First();
        // The centre of the first result, translated into window coordinates for the mouse events.
        var at = hit.TranslatePoint(new Point(hit.Bounds.Width / 2, hit.Bounds.Height / 2), w)!.Value;
        // Two down-up pairs make the double click; the cart must then hold a single line of
        // quantity 1.
        for (var click = 0; click < 2; click++)
        {
            w.MouseDown(at, MouseButton.Left);
            w.MouseUp(at, MouseButton.Left);
        }
        Assert.Equal(1, sale.Cart.Single().Quantity);
        w.Close();
    }

    [AvaloniaFact]
    public async Task A_sale_whose_customer_fails_to_load_still_saves_its_draft_once_edited()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.NewSale(Guid.NewGuid());                // no such customer
        var sale = Assert.IsType<SaleViewModel>(shell.Page);
        // Waits for the load error to appear and busy to clear, then fills the page through the
        // same helper as a normal sale.
        await Stand.Until(() => sale.Error != null && !sale.IsBusy);
        await FillAsync(stand, sale, Customer2, "WM-8");
        // A stored draft for Customer2 is the evidence that editing still saved after the failed
        // load.
        await Stand.Until(() => stand.Store.Orders.Any(o => o.Status == "Draft" && o.CustomerId == Customer2));
    }

    [AvaloniaTheory]
    [InlineData(1, true)]    // pays on time: the discount on the down payment is proposed
    [InlineData(2, false)]   // owes overdue instalments: none
    public async Task The_discount_is_proposed_only_to_a_customer_with_nothing_overdue(int customer, bool discount)
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        // InlineData picks customer 1 or 2 of the seeded series.
        var sale = await SaleAsync(stand, shell, SeedIds.Id(8, customer), "FR-350");
        sale.DownPayment = "10000";
        // HasDiscount is read only after the preview reflects the 10000 down payment, so it is
        // judged on that amount.
        await Stand.Until(() => sale.Preview!.DownPayment == 10000);
        Assert.Equal(discount, sale.HasDiscount);
    }

    [AvaloniaFact]
    public async Task Leaving_a_started_sale_asks_and_keeping_it_saves_the_draft_and_discard_deletes_it()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var sale = await SaleAsync(stand, shell, Customer2, "WM-8");
        // Navigating away from a started sale leaves the same page in place and raises
        // LeavePrompt.
        shell.Navigate("orders");
        Assert.Same(sale, shell.Page);
        // Keep saves the draft and then completes the pending navigation to orders.
        await shell.LeavePrompt!.KeepCommand.ExecuteAsync(null);
        Assert.IsType<OrdersViewModel>(shell.Page);
        var draft = stand.Store.Orders.Single(o => o.Status == "Draft" && o.CustomerId == Customer2);

        var orders = (OrdersViewModel)shell.Page!;
        await Stand.Until(() => !orders.IsBusy);
        // The Draft filter lists the saved draft, and its ContinueCommand reopens it as a sale
        // page with the same item.
        orders.SetFilterCommand.Execute("Draft");
        await Stand.Until(() => orders.Orders.Any(r => r.Order.Id == draft.Id));
        orders.Orders.Single(r => r.Order.Id == draft.Id).ContinueCommand.Execute(null);
        var reopened = Assert.IsType<SaleViewModel>(shell.Page);
        await Stand.Until(() => reopened.HasPreview);
        Assert.Equal(draft.Lines[0].ItemId, reopened.Cart.Single().Item.Id);
        // Discarding removes the order from the store and returns to the orders page.
        await reopened.DiscardNowCommand.ExecuteAsync(null);
        Assert.DoesNotContain(draft, stand.Store.Orders);
        Assert.IsType<OrdersViewModel>(shell.Page);
    }

    [AvaloniaFact]
    public async Task An_approver_chooses_the_discount_then_approves_and_the_invoice_lands_on_the_customers_file()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("orders");
        var orders = Assert.IsType<OrdersViewModel>(shell.Page);
        // The seed holds one order awaiting this user's approval.
        await Stand.Until(() => orders.Orders.Count == 1);
        var row = orders.Orders[0];
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains(row.Order.No, texts);
        w.Close();

        // The first approval is refused with this message because no choice has been made on the
        // proposed discount.
        await row.ApproveCommand.ExecuteAsync(null);
        Assert.Equal("اختر قبول التخفيض المقترح أو رفضه قبل الاعتماد.", orders.Error);
        row.ChooseDiscountCommand.Execute("yes");
        await row.ApproveCommand.ExecuteAsync(null);
        Assert.Empty(orders.Orders);
        var order = stand.Store.Orders.Single(o => o.Id == row.Order.Id);
        Assert.Equal("Approved", order.Status);
        var inv = stand.Store.Invoice(order.InvoiceId!.Value)!;
        Assert.Equal(Customer1, inv.CustomerId);
        // With the discount accepted, the instalments carry the total less the down payment and
        // the discount.
        Assert.Equal(order.Total - order.DownPayment - order.ProposedDiscount, inv.Installments.Sum(x => x.Amount));

        // Under the All filter the approved order comes back carrying the new invoice's number.
        orders.SetFilterCommand.Execute("All");
        await Stand.Until(() => orders.Orders.Any(r => r.Order.Status == "Approved"));
        Assert.Equal(inv.No, orders.Orders.Single(r => r.Order.Id == order.Id).Order.InvoiceNo);
    }

    [AvaloniaFact]
    public async Task A_rejected_order_leaves_the_pending_list_without_an_invoice()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("orders");
        var orders = Assert.IsType<OrdersViewModel>(shell.Page);
        await Stand.Until(() => orders.Orders.Count == 1);
        // The invoice count before rejecting, to show that rejection adds none.
        var invoices = stand.Store.Invoices.Count;
        await orders.Orders[0].RejectCommand.ExecuteAsync(null);
        Assert.Empty(orders.Orders);
        // The check reads the store's first order as the one just rejected.
        Assert.Equal("Rejected", stand.Store.Orders.First().Status);
        Assert.Equal(invoices, stand.Store.Invoices.Count);
    }

    [AvaloniaFact]
    public async Task Agreements_are_added_with_a_shop_only_then_paused()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("agr");
        var agr = Assert.IsType<AgreementsViewModel>(shell.Page);
        // Two agreements come from the seed.
        await Stand.Until(() => agr.Agreements.Count == 2 && !agr.IsBusy);
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains(agr.Agreements[0].Dto.Name, texts);
        w.Close();

        agr.NewCommand.Execute(null);
        agr.FormName = "بلدية الأبيار";
        agr.FormPayer = "البلدية";
        // Saving without a shop is refused with a form error; after ticking the Oran shop the
        // agreement is stored with that shop only and becomes selected.
        await agr.SaveCommand.ExecuteAsync(null);
        Assert.Equal("اختر المحلات التي تُتاح فيها الاتفاقية.", agr.FormError);
        agr.Shops.First(s => s.Shop.Id == SeedIds.ShopOran).IsChecked = true;
        await agr.SaveCommand.ExecuteAsync(null);
        var added = stand.Store.Agreements.Single(a => a.Name == "بلدية الأبيار");
        Assert.Equal(new[] { SeedIds.ShopOran }, added.ShopIds);
        Assert.Equal(added.Id, agr.Selected!.Dto.Id);
        // Toggling the selected, newly added agreement deactivates it, and its row's status text
        // changes.
        await agr.ToggleCommand.ExecuteAsync(null);
        Assert.False(added.IsActive);
        Assert.Equal("موقوفة", agr.Agreements.Single(a => a.Dto.Id == added.Id).StatusText);
    }

    [AvaloniaFact]
    public async Task Saved_sale_settings_give_the_new_sale_its_durations_and_a_duration_without_prices_falls_back_to_12()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("agr");
        var agr = Assert.IsType<AgreementsViewModel>(shell.Page);
        await Stand.Until(() => agr.Durations.Count > 0 && !agr.IsBusy);
        // Turns on the 9-month duration and sets the recent-sale window to 12 months, then saves;
        // no settings error may appear.
        agr.Durations.Single(d => d.Months == 9).IsOn = true;
        agr.RecentSaleMonths = "12";
        await agr.SaveSettingsCommand.ExecuteAsync(null);
        Assert.Null(agr.SettingsError);
        Assert.Contains(9, stand.Store.Settings(SeedIds.Company1).Durations);

        var sale = await SaleAsync(stand, shell, Customer1, "AC-12");
        Assert.True(sale.HasLastSale);                // an invoice seven months old is now "recent"
        // After picking 9 months, both Months and the preview must end on 12 with no error shown.
        sale.PickMonthsCommand.Execute(sale.Durations.Single(d => d.Months == 9));
        await Stand.Until(() => sale.Months == 12 && sale.Preview?.Months == 12);
        Assert.Null(sale.Error);
    }

    [AvaloniaFact]
    public async Task An_agreement_cheque_spreads_over_the_included_customers_and_saving_pays_their_instalments()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("agr");
        var agr = Assert.IsType<AgreementsViewModel>(shell.Page);
        await Stand.Until(() => agr.Agreements.Count == 2 && !agr.IsBusy);
        // Opens the cheque page for agreement Id(12, 1).
        agr.RecordChequeCommand.Execute(null);
        var cheque = Assert.IsType<AgreementChequeViewModel>(shell.Page);
        Assert.Equal(SeedIds.Id(12, 1), cheque.Agreement!.Id);
        // The cheque covers the current and next month, in MM/yyyy form, for 50000.
        cheque.FromMonth = DateTime.Today.ToString("MM/yyyy");
        cheque.ToMonth = DateTime.Today.AddMonths(1).ToString("MM/yyyy");
        cheque.Amount = "50000";
        await Stand.Until(() => cheque.HasPreview && !cheque.Previewing);
        Assert.Equal(2, cheque.Lines.Count);
        var texts = Stand.Show(shell.Page!, out var w);
        Assert.Contains(cheque.Lines[0].Line.CustomerName, texts);
        w.Close();

        var skipped = cheque.Lines.Single(l => l.Line.CustomerName == "نور الدين عمراني");
        var paidOne = cheque.Lines.Single(l => l != skipped);
        // Excluding one customer must drop the recomputed preview to a single customer.
        skipped.Included = false;
        await Stand.Until(() => cheque.Preview!.Customers == 1 && !cheque.Previewing);
        cheque.ChequeNo = "CH-77";
        cheque.DropImageCommand.Execute(new[] { new PickedFile("cheque.pdf", new byte[] { 9, 9 }) });
        // Remaining balances of both customers before saving: afterwards the included one's falls
        // by exactly 50000 and the excluded one's stays the same.
        var before = stand.Store.Invoices.Where(i => i.CustomerId == paidOne.Line.CustomerAccountId).SelectMany(i => i.Installments).Sum(x => x.Remaining);
        var other = stand.Store.Invoices.Where(i => i.CustomerId == skipped.Line.CustomerAccountId).SelectMany(i => i.Installments).Sum(x => x.Remaining);
        await cheque.SaveCommand.ExecuteAsync(null);
        Assert.Null(cheque.Error);
        Assert.NotNull(cheque.Toast);
        Assert.Equal(before - 50000, stand.Store.Invoices.Where(i => i.CustomerId == paidOne.Line.CustomerAccountId).SelectMany(i => i.Installments).Sum(x => x.Remaining));
        Assert.Equal(other, stand.Store.Invoices.Where(i => i.CustomerId == skipped.Line.CustomerAccountId).SelectMany(i => i.Installments).Sum(x => x.Remaining));
        // The one stored cheque keeps the dropped file as its image.
        Assert.Equal("cheque.pdf", Assert.Single(stand.Store.AgreementCheques).Image!.FileName);
    }
}
