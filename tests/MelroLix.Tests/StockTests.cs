/*
 * Drives the desktop view models against a server started for each test and checks both what the
 * view models expose and what the server's Store holds. Each test signs in, navigates the shell to
 * a page and waits with Stand.Until for loads the page starts without awaiting, watching IsBusy.
 * It then runs commands and compares the results with counts taken straight from the Store. Shown
 * renders a view model in a headless window to prove its view binds the expected texts, and OnHand
 * counts an item's units in one warehouse.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Contracts;
using MelroLix.Desktop.ViewModels;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

/// <summary>Stock, quick new item, transfers, counts and their review.</summary>
public class StockTests
{
    /// <summary>Shows the view model in a window through the ViewLocator and returns the texts it shows.</summary>
    private static List<string> Shown(object vm)
    {
        // The window resolves the view for the view model from the app's templates, so a missing
        // or broken view shows up as missing texts.
        var w = new Window { Content = vm };
        w.Show();
        // Flushes queued dispatcher work so layout and bindings have run before the visual tree is
        // read; without it the text lists could come back empty.
        Dispatcher.UIThread.RunJobs();
        // Null texts become empty strings so Assert.Contains always compares plain strings, and
        // TextBox contents count alongside labels.
        var texts = w.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text ?? "")
            .Concat(w.GetVisualDescendants().OfType<TextBox>().Select(t => t.Text ?? "")).ToList();
        w.Close();
        return texts;
    }

    /// <summary>
    /// Counts units with status InStock or Held, so held units still count as on hand while, for
    /// example, Lost ones do not. First throws if no item has the code.
    /// </summary>
    private static int OnHand(Store store, string code, Guid warehouse) =>
        store.Units.Count(u => u.ItemId == store.Items.First(i => i.Code == code).Id && u.WarehouseId == warehouse && u.Status is "InStock" or "Held");

    /// <summary>
    /// Runs the test on Avalonia's headless UI thread, which the windows in Shown need.
    /// </summary>
    [AvaloniaFact]
    public async Task Stock_lists_items_from_the_units_filters_low_ones_and_opens_an_items_serials()
    {
        // await using disposes the server when the test ends, so no Store changes carry into the
        // next test.
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("items");
        var vm = Assert.IsType<StockViewModel>(shell.Page);
        // Waiting only for Count > 0 could catch a half-finished load; IsBusy going false marks
        // the load as done.
        await Stand.Until(() => vm.Items.Count > 0 && !vm.IsBusy);

        Assert.Equal(5, vm.Items.Count);                      // company 001's items
        Assert.Equal(3, vm.Warehouses.Count);
        // The expected total comes from the Store and is formatted with group separators, as the
        // view model's string is compared as text.
        var units = stand.Store.Units.Count(u => u.CompanyId == SeedIds.Company1 && u.Status is "InStock" or "Held");
        Assert.Equal(units.ToString("#,0"), vm.TotalUnits);
        Assert.Equal(2, vm.Data!.InTransit);                  // the seeded transfer on its way
        Assert.Equal(1, vm.Data.Held);
        Assert.Contains("ثلاجة 350 لتر", Shown(shell.Page!));

        vm.LowOnly = true;
        // The low filter reloads in the background; the test waits until the list size matches the
        // server's LowCount.
        await Stand.Until(() => vm.Items.Count == vm.Data!.LowCount && !vm.IsBusy);
        Assert.DoesNotContain(vm.Items, i => i.Code == "AC-12"); // 4 in each shop warehouse

        // The warehouse is chosen before LowOnly is cleared, so the reload the waiting loop sees
        // lists Alger's figures, where the fridge has one held unit.
        vm.Warehouse = vm.Warehouses.First(w => w.Id == SeedIds.WarehouseAlger);
        vm.LowOnly = false;
        await Stand.Until(() => !vm.IsBusy && vm.Items.FirstOrDefault(i => i.Code == "FR-350")?.Held == 1);
        var fridge = vm.Items.First(i => i.Code == "FR-350");
        // Alger holds 3 fridge units: 2 available plus 1 held, matching the 3 serials that Pick
        // loads.
        Assert.Equal(2, fridge.Available);
        await vm.PickCommand.ExecuteAsync(fridge);
        Assert.True(vm.HasSelected);
        Assert.Equal(3, vm.Units.Count);
        Assert.Contains(vm.Units, u => u.Status == "Held" && u.ReservedFor == "خديجة براهيمي");
    }

    [AvaloniaFact]
    public async Task Quick_item_fills_its_pickers_creates_the_item_and_hands_it_to_the_invoice()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        (ItemDto Item, int Qty, decimal Cost)? landed = null;
        // created records what would land on the invoice; close does nothing because no dialog is
        // open.
        var vm = new QuickItemViewModel(shell, "مكواة بخار", created: (item, qty, cost) => landed = (item, qty, cost), close: () => { });
        // The item code is filled in asynchronously along with the brand and category pickers, so
        // the test waits for it before asserting on them.
        await Stand.Until(() => vm.Code.Length > 0);
        Assert.Contains("كوندور", vm.Brands);
        Assert.Contains("تبريد", vm.Categories);
        Assert.Contains("مكواة بخار", Shown(vm));

        // Qty and Cost are entered as text; the created callback receives them parsed, as 3 and
        // 4500m.
        vm.Brand = "تيفال"; vm.Category = "منزلية"; vm.Qty = "3"; vm.Cost = "4500"; vm.TracksSerial = true;
        await vm.CreateCommand.ExecuteAsync(null);
        Assert.NotNull(landed);
        Assert.Equal(("مكواة بخار", 3, 4500m), (landed!.Value.Item.Name, landed.Value.Qty, landed.Value.Cost));
        var saved = stand.Store.Items.Single(i => i.Id == landed.Value.Item.Id);
        Assert.Equal(("تيفال", true), (saved.Brand, saved.TracksSerial));

        // The same code again is refused with the server's message, and nothing lands on the invoice.
        landed = null;
        var again = new QuickItemViewModel(shell, "مكواة أخرى", created: (item, qty, cost) => landed = (item, qty, cost), close: () => { });
        await Stand.Until(() => again.Code.Length > 0);
        // A code already used by a seeded item, so the server refuses the create and created is
        // never called.
        again.Code = "FR-350";
        await again.CreateCommand.ExecuteAsync(null);
        Assert.Null(landed);
        Assert.Equal("الرمز FR-350 مستعمل لصنف آخر.", again.Error);
    }

    [AvaloniaFact]
    public async Task Transfers_send_picked_units_and_receive_them_by_scan_then_all()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("trf");
        var vm = Assert.IsType<TransfersViewModel>(shell.Page);
        await Stand.Until(() => vm.Detail != null && !vm.IsBusy);
        Assert.Equal("TR-0001", vm.Detail!.No);                // the seeded one on its way
        Assert.Contains("تعزيز مخزون الصيف", Shown(shell.Page!));

        // Snapshot taken before sending, so the check after sending does not depend on seeded
        // counts.
        var before = OnHand(stand.Store, "FR-350", SeedIds.WarehouseMain);
        vm.StartCreateCommand.Execute(null);
        Assert.Equal(SeedIds.WarehouseMain, vm.From!.Id);
        vm.To = vm.Warehouses.First(w => w.Id == SeedIds.WarehouseAlger);
        vm.UnitQuery = "FR-350";
        // The available list filters in the background; every serial must start with the query
        // before picking.
        await Stand.Until(() => vm.Available.Count > 0 && vm.Available.All(a => a.U.Serial.StartsWith("FR-350")));
        foreach (var a in vm.Available.Take(2)) a.Picked = true;
        vm.Note = "طلب المحل";
        await vm.SendCommand.ExecuteAsync(null);
        Assert.Null(vm.Error);
        Assert.Equal(("Sent", 2), (vm.Detail!.Status, vm.Detail.Units));
        // The two sent units no longer count as InStock or Held in the main warehouse.
        Assert.Equal(before - 2, OnHand(stand.Store, "FR-350", SeedIds.WarehouseMain));

        // Scanning one serial and receiving takes in only that unit, so the transfer stays Sent
        // with one unit received.
        vm.Scan = vm.Detail.Lines[0].Serial;
        vm.AddScanCommand.Execute(null);
        await vm.ReceiveCommand.ExecuteAsync(null);
        Assert.Equal(("Sent", 1), (vm.Detail!.Status, vm.Detail.ReceivedUnits));
        // Once any unit is received the transfer can no longer be cancelled.
        Assert.False(vm.CanCancel);
        // Alger goes from 3 fridge units to 4 after the scanned one, then to 5 once the rest
        // arrive.
        Assert.Equal(4, OnHand(stand.Store, "FR-350", SeedIds.WarehouseAlger));

        await vm.ReceiveCommand.ExecuteAsync(null);              // nothing scanned: the rest
        Assert.Equal("Received", vm.Detail!.Status);
        Assert.Equal(5, OnHand(stand.Store, "FR-350", SeedIds.WarehouseAlger));
        // The item's per-warehouse Stock figure has to agree with the unit count.
        Assert.Equal(5, stand.Store.Items.First(i => i.Code == "FR-350").Stock[SeedIds.WarehouseAlger]);

        vm.StartCreateCommand.Execute(null);                    // a new transfer lists the sender's units again
        await Stand.Until(() => vm.Available.Count > 0);
        Assert.Contains(vm.Available[0].U.Serial, Shown(shell.Page!));
    }

    [AvaloniaFact]
    public async Task A_transfer_not_yet_received_is_cancelled_and_its_units_go_back_and_a_foreign_serial_is_refused()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("trf");
        var vm = Assert.IsType<TransfersViewModel>(shell.Page);
        await Stand.Until(() => vm.Detail != null && !vm.IsBusy);
        // Snapshot of the main warehouse, which the seeded transfer's two units return to on
        // cancel.
        var main = OnHand(stand.Store, "AC-12", SeedIds.WarehouseMain);

        // A serial outside the transfer is refused at scan time, before any receive.
        vm.Scan = "XX-1";
        vm.AddScanCommand.Execute(null);
        Assert.Equal("الرقم XX-1 ليس ضمن هذا التحويل.", vm.Error);

        Assert.True(vm.CanCancel);
        await vm.CancelTransferCommand.ExecuteAsync(null);
        // Cancelling returns the seeded transfer's 2 units to the sender.
        Assert.Equal(main + 2, OnHand(stand.Store, "AC-12", SeedIds.WarehouseMain));
        Assert.Equal("Cancelled", stand.Store.Transfers.First(t => t.No == "TR-0001").Status);
        Assert.Empty(vm.Items);                                  // the "on the way" list
    }

    [AvaloniaFact]
    public async Task Counts_list_tasks_edit_the_schedule_send_an_order_and_take_a_desk_stocktake()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("inv");
        var vm = Assert.IsType<CountTasksViewModel>(shell.Page);
        await Stand.Until(() => vm.Schedule != null && !vm.IsBusy);
        Assert.Single(vm.Tasks);
        Assert.Equal("جارٍ", vm.Tasks[0].StateText);            // 4 of 5 items counted
        Assert.Contains("متجر الجزائر الوسطى", Shown(shell.Page!)); // the task row's branch
        vm.SetStatusCommand.Execute("done");
        // Setting the status to done reloads the tasks, and the single task comes back Approved.
        await Stand.Until(() => !vm.IsBusy && vm.Tasks.Count == 1 && vm.Tasks[0].T.Status == "Approved");

        vm.EditScheduleCommand.Execute(null);
        vm.SchedDay = 5; vm.SchedStart = "07:30";
        await vm.SaveScheduleCommand.ExecuteAsync(null);
        // The schedule is read straight from the Store to prove the save reached the server.
        Assert.Equal((5, "07:30"), (stand.Store.CountSchedules[SeedIds.Company1].Day, stand.Store.CountSchedules[SeedIds.Company1].Start));
        Assert.StartsWith("القادم:", vm.NextRun);

        await vm.StartOrderCommand.ExecuteAsync(null);
        vm.Branches.First(b => b.Id == SeedIds.WarehouseOran).On = true;
        vm.AllItems = false;
        vm.Categories.First(c => c.Name == "تبريد").On = true;
        await vm.SendOrderCommand.ExecuteAsync(null);
        Assert.Null(vm.Error);
        var task = stand.Store.CountTasks.Last();
        // Only the Oran branch and the cooling category are picked, which yields 2 lines.
        Assert.Equal((SeedIds.WarehouseOran, 2), (task.WarehouseId, task.Lines.Count)); // fridge and air conditioner
        Assert.Equal(2, vm.Tasks.Count);

        vm.SetTabCommand.Execute("desk");
        var desk = vm.Desk!;
        await Stand.Until(() => desk.NewWarehouse != null && !desk.IsBusy);
        Assert.Contains("ابدأ الجرد", Shown(desk));            // the desk tab's own view
        desk.NewWarehouse = desk.Warehouses.First(w => w.Id == SeedIds.WarehouseOran);
        await desk.CreateCommand.ExecuteAsync(null);
        Assert.Null(desk.Error);
        Assert.True(desk.IsOpen);
        // Counting 3 where 4 are on hand leaves 1 missing, and approval drops on hand to 3.
        desk.Lines.First(l => l.L.Code == "AC-12").Counted = "3";  // 4 on hand
        await desk.ApproveCommand.ExecuteAsync(null);
        Assert.Equal("Approved", desk.Detail!.Status);
        Assert.Equal(1, desk.Detail.Missing);
        Assert.Equal(3, OnHand(stand.Store, "AC-12", SeedIds.WarehouseOran));
    }

    [AvaloniaFact]
    public async Task Count_review_blocks_on_a_disagreement_until_decided_then_approval_adjusts_the_stock()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("inv");
        var tasks = Assert.IsType<CountTasksViewModel>(shell.Page);
        await Stand.Until(() => tasks.Tasks.Count > 0 && !tasks.IsBusy);
        // Review replaces the shell's page, which is then read as a review view model.
        tasks.Tasks[0].ReviewCommand.Execute(null);
        var vm = Assert.IsType<CountReviewViewModel>(shell.Page);
        await Stand.Until(() => vm.Data != null && !vm.IsBusy);

        Assert.Equal((1, 1, 1, 1), (vm.Data!.Disagree, vm.Data.Short, vm.Data.Over, vm.Data.NotCounted));
        Assert.False(vm.Data.CanApprove);
        Assert.True(vm.Blocked);
        Assert.True(vm.HasUnknown);
        Assert.Equal("المفقودة: WM-8-0010", vm.Lines.First(l => l.L.Code == "WM-8").Missing);
        Assert.Contains("ثلاجة 350 لتر", Shown(shell.Page!));

        // Marks for recount only the lines that disagree or were not counted, 2 of them.
        await vm.RecountCommand.ExecuteAsync(null);              // the disagreeing and the uncounted lines
        Assert.Equal(2, stand.Store.CountTasks[0].Lines.Count(l => l.Recount));

        vm.Lines.First(l => l.L.Code == "AC-12").Approved = "4";
        await vm.SaveCommand.ExecuteAsync(null);
        Assert.True(vm.Data!.CanApprove);
        Assert.Equal(4, stand.Store.CountTasks[0].Lines.First(l => stand.Store.Item(l.ItemId)!.Code == "AC-12").Approved);
        // A decision that approves no number leaves the line undecided instead of approving zero.
        var found = stand.Store.CountTasks[0].Lines.First(l => stand.Store.Item(l.ItemId)!.Code == "CK-4");
        // Sent straight to the API, bypassing the view model, with a decision for CK-4 that gives
        // no approved number.
        await shell.Api.PutAsync<CountReviewDto>($"api/counts/{stand.Store.CountTasks[0].Id}/decisions",
            new CountDecisionRequest { Lines = { new CountDecision { LineId = found.Id } } });
        Assert.Null(found.Approved);

        await vm.ApproveCommand.ExecuteAsync(null);
        Assert.Null(vm.Error);
        Assert.Equal("Approved", vm.Data!.Task.Status);
        // WM-8 had 2 units and 1 was counted, so approval marks the uncounted serial Lost and
        // leaves 1.
        Assert.Equal(1, OnHand(stand.Store, "WM-8", SeedIds.WarehouseAlger));   // counted 1 of 2: the uncounted serial is lost
        Assert.Equal("Lost", stand.Store.Units.First(u => u.Serial == "WM-8-0010").Status);
        Assert.Equal(1, OnHand(stand.Store, "CK-4", SeedIds.WarehouseAlger));   // one found
        Assert.Equal(4, OnHand(stand.Store, "AC-12", SeedIds.WarehouseAlger));
        // A move is a change after the count; the approval's own adjustment does not count, so
        // every line shows a dash.
        Assert.All(vm.Lines, l => Assert.Equal("—", l.Moved));                  // the approval's own change is no move after the count
    }
}
