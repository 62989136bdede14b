/*
 * Exercises the staff pages of the desktop client against the stand's server store. Each test
 * starts its own Stand, signs in, opens a page through the shell by its menu key, drives the
 * page's commands, and then checks both the view model and the store that the server endpoints
 * write to. Open waits until a page has its data and is no longer busy, and Show renders a page
 * headlessly to collect the texts its view displays. Several tests change the store directly and
 * then reload a page, so that a case is set up without going through the UI.
 */
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Contracts;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Views;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

public class StaffTests
{
    /// <summary>Opens the page in a window (the view found through the ViewLocator) and returns the view and every text it shows.</summary>
    private static (Control View, List<string> Texts) Show<TView>(object page) where TView : Control
    {
        // The page is set as the window's Content, so its view comes from the app's view lookup
        // and not from a view built by the test.
        var w = new Window { Content = page, Width = 1500, Height = 950 };
        w.Show();
        // Flushing the dispatcher's queued jobs lets templates, bindings and layout run, so the
        // view and its TextBlocks exist before the visual tree is searched.
        Dispatcher.UIThread.RunJobs();
        var view = w.GetVisualDescendants().OfType<TView>().Single();
        // A TextBlock bound through Text gives its text directly. One built from inline Runs has a
        // null Text, so the texts of its Runs are joined, and one with no inlines gives an empty
        // string.
        var texts = w.GetVisualDescendants().OfType<TextBlock>()
            .Select(t => t.Text ?? string.Concat(t.Inlines?.OfType<Run>().Select(r => r.Text) ?? [])).ToList();
        // Each call closes its own window, so no page stays shown after the texts have been
        // collected.
        w.Close();
        return (view, texts);
    }

    /// <summary>
    /// Navigate selects the page by its menu key, and IsType fails the test if that key leads to
    /// some other page. The wait then requires both the caller's loaded check and a cleared IsBusy,
    /// so the page is never read while it is still loading.
    /// </summary>
    private static async Task<T> Open<T>(ShellViewModel shell, string key, Func<T, bool> loaded) where T : ViewModelBase
    {
        shell.Navigate(key);
        var page = Assert.IsType<T>(shell.Page);
        await Stand.Until(() => loaded(page) && !page.IsBusy);
        return page;
    }

    /// <summary>
    /// Employee ids are seed ids built with SeedIds.Id(5, n), the same ids the store's employees
    /// carry, so a test can pick an employee by its seed number n.
    /// </summary>
    private static Guid Emp(int n) => SeedIds.Id(5, n);

    [AvaloniaFact]
    public async Task Attendance_shows_the_day_by_shop_and_state_and_steps_between_days()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var att = await Open<AttendanceViewModel>(shell, "att", p => p.Data != null);
        var day = DateOnly.FromDateTime(att.Day);
        // The expected row count is recomputed from the store with the server's own
        // StaffEndpoints.DayOf rule. It counts the company's employees who have a day entry on the
        // day shown.
        var expected = stand.Store.Employees.Count(e => e.CompanyId == SeedIds.Company1 && StaffEndpoints.DayOf(stand.Store, e, day) != null);
        Assert.Equal(expected, att.Rows.Count);
        Assert.Equal($"من {expected}", att.StaffCount);
        Assert.Equal(3, att.Shops.Count);                               // all shops, Alger, Oran
        Assert.True(att.Shops[0].Selected);

        // The "late" filter must leave at least one row, and only late ones. "present" also admits
        // rows whose status is "manual".
        att.SetFilterCommand.Execute("late");
        Assert.NotEmpty(att.Rows);
        Assert.All(att.Rows, r => Assert.Equal("late", r.Status));
        att.SetFilterCommand.Execute("present");
        Assert.All(att.Rows, r => Assert.Contains(r.Status, new[] { "present", "manual" }));
        att.SetFilterCommand.Execute("all");

        var (_, texts) = Show<AttendanceView>(att);
        Assert.Contains(att.DayText, texts);
        Assert.Contains(att.Rows[0].Name, texts);

        att.PickShopCommand.Execute(att.Shops.First(s => s.Id == SeedIds.ShopOran));
        // Picking a shop starts a reload, so the test waits until the page is idle and every row
        // belongs to that shop before checking the selection.
        await Stand.Until(() => !att.IsBusy && att.Rows.All(r => r.ShopName == "متجر وهران"));
        Assert.True(att.Shops.Single(s => s.Id == SeedIds.ShopOran).Selected);

        att.NextDayCommand.Execute(null);                              // never past today
        Assert.Equal(day, DateOnly.FromDateTime(att.Day));
        // Going back a day reloads the data, unlike the refused step forward, so the test waits
        // for the load before comparing the date.
        att.PrevDayCommand.Execute(null);
        await Stand.Until(() => !att.IsBusy && att.Data != null);
        Assert.Equal(day.AddDays(-1), DateOnly.FromDateTime(att.Day));
    }

    [AvaloniaTheory]
    [InlineData(8, "present", 0)]     // within the 10 minutes of grace
    [InlineData(25, "late", 25)]      // counted from the shift's start
    public async Task A_check_in_is_late_only_past_the_shops_grace(int minutesAfterStart, string status, int late)
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var att = await Open<AttendanceViewModel>(shell, "att", p => p.Data != null);
        var samir = stand.Store.Employees.Single(e => e.Id == Emp(2));
        var day = DateOnly.FromDateTime(att.Day);
        // Any existing record for this employee and day is removed first, so the added check-in is
        // the only one the page can see.
        stand.Store.Attendance.RemoveAll(a => a.EmployeeId == samir.Id && a.Date == day);
        // The check-in is the shift start plus the given minutes. With 25 minutes the row is late
        // by the full 25 and not by 25 minus the grace, while 8 minutes falls inside the grace and
        // gives "present" with 0 late.
        stand.Store.Attendance.Add(new AttendanceRecord { EmployeeId = samir.Id, Date = day, CheckIn = TimeOnly.Parse(samir.ShiftStart).AddMinutes(minutesAfterStart) });
        // Reloading after the direct change to the store shows that the page reads the store
        // afresh on each load.
        await att.LoadCommand.ExecuteAsync(null);
        var row = att.Rows.Single(r => r.Name == samir.FullName);
        Assert.Equal(status, row.Status);
        Assert.Equal(late, row.Late);
    }

    [AvaloniaFact]
    public async Task The_requests_desk_approves_rejects_with_a_reason_and_assigns_a_task()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var desk = await Open<RequestsViewModel>(shell, "req", p => p.Data != null);
        Assert.NotEmpty(desk.Items);
        Assert.All(desk.Items, i => Assert.True(i.CanDecide));        // "mine": what the admin may decide
        // Data.Pending is compared with the count of every Pending request in the store, not only
        // with the items listed on the desk.
        Assert.Equal(stand.Store.StaffRequests.Count(q => q.R.Status == "Pending"), desk.Data!.Pending);

        var (_, texts) = Show<RequestsView>(desk);
        Assert.Contains(desk.Selected!.Title, texts);
        Assert.Contains(desk.Chips.Single(c => c.T.Code == "leave").T.Label, texts);

        desk.Chips.Single(c => c.T.Code == "leave").PickCommand.Execute(null);
        await Stand.Until(() => !desk.IsBusy && desk.Items.All(i => i.R.Type == "leave"));
        // Filtering by the leave chip leaves exactly one leave request from employee 3. Their
        // balance is read before approval so the deduction can be measured.
        var leave = desk.Items.Single(i => i.R.EmployeeId == Emp(3));
        var layla = stand.Store.Employees.Single(e => e.Id == Emp(3));
        var balance = layla.LeaveBalance;
        leave.SelectCommand.Execute(null);

        await desk.RejectCommand.ExecuteAsync(null);                   // a rejection needs its reason
        Assert.Equal("اكتب سبب الرفض ليصل للموظف.", desk.Error);
        // The refused rejection changed nothing in the store, and the request is still Pending.
        Assert.Equal("Pending", stand.Store.StaffRequests.Single(q => q.R.Id == leave.R.Id).R.Status);

        await desk.ApproveCommand.ExecuteAsync(null);
        Assert.Equal("Approved", stand.Store.StaffRequests.Single(q => q.R.Id == leave.R.Id).R.Status);
        // Approval takes the leave's days from the balance, and the test expects three days to be
        // deducted.
        Assert.Equal(balance - 3, layla.LeaveBalance);
        Assert.DoesNotContain(desk.Items, i => i.R.Id == leave.R.Id);  // no longer waiting on me

        desk.Chips.Single(c => c.T.Code == "exit").PickCommand.Execute(null);
        await Stand.Until(() => !desk.IsBusy && desk.Items.Count == 1);
        // Stand.Show hands back the window, which the test keeps open so it can inspect the view
        // after the rejection empties the list.
        Stand.Show(desk, out var w);
        desk.RejectReason = "ضغط العمل اليوم";
        await desk.RejectCommand.ExecuteAsync(null);
        var exit = stand.Store.StaffRequests.Single(q => q.R.Type == "exit");
        Assert.Equal(("Rejected", "ضغط العمل اليوم"), (exit.R.Status, exit.R.RejectReason));
        Dispatcher.UIThread.RunJobs();                                 // the list left empty says so
        Assert.True(w.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Text == "لا توجد طلبات هنا").IsEffectivelyVisible);

        // Starting an assignment is awaited before an employee is picked, because the choice is
        // made from the desk's Employees list.
        await desk.StartAssignCommand.ExecuteAsync(null);
        desk.AssignEmployee = desk.Employees.Single(e => e.Id == Emp(22));
        desk.AssignTitle = "ترتيب واجهة المحل";
        desk.AssignDue = "25/11/2030 16:00";
        await desk.SendAssignCommand.ExecuteAsync(null);
        // A successful send closes the assignment form, and the desk returns to the "all" status,
        // where the new task is listed.
        Assert.False(desk.Assigning);
        await Stand.Until(() => !desk.IsBusy && desk.Status == "all");
        var task = stand.Store.StaffRequests.Single(q => q.R.Title == "ترتيب واجهة المحل");
        // The stored task targets employee 22, waits on the employee rather than on a manager, and
        // carries the converted due time.
        Assert.Equal((Emp(22), "employee", new DateTimeOffset(2030, 11, 25, 15, 0, 0, TimeSpan.Zero)), (task.R.EmployeeId, task.R.WaitingFor, task.R.DueAt!.Value.ToUniversalTime()));
    }

    [AvaloniaFact]
    public async Task The_desk_records_a_visitor_out_and_a_custody_return_and_shows_the_balances()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var desk = await Open<RequestsViewModel>(shell, "req", p => p.Data != null);
        // The visitor and custody requests are not all on the default list, so the status is
        // widened to "all" first.
        desk.SetStatusCommand.Execute("all");
        await Stand.Until(() => !desk.IsBusy && desk.Items.Any(i => i.R.Type == "visitor"));

        desk.Items.Single(i => i.R.Type == "visitor").SelectCommand.Execute(null);
        Assert.True(desk.Selected!.CanVisitorOut);
        // Recording the visitor's exit stamps VisitorOutAt in the store, and after that the item
        // no longer offers the action.
        await desk.VisitorOutCommand.ExecuteAsync(null);
        Assert.NotNull(stand.Store.StaffRequests.Single(q => q.R.Type == "visitor").R.VisitorOutAt);
        Assert.False(desk.Items.Single(i => i.R.Type == "visitor").CanVisitorOut);

        // Exactly one listed request can have its custody return confirmed. Confirming it stamps
        // ReturnedAt and raises the toast.
        var custody = desk.Items.Single(i => i.CanConfirmReturn);
        custody.SelectCommand.Execute(null);
        await desk.ConfirmReturnCommand.ExecuteAsync(null);
        Assert.NotNull(stand.Store.StaffRequests.Single(q => q.R.Id == custody.R.Id).R.ReturnedAt);
        Assert.Equal("أُكّد استلام العهدة", desk.Toast);

        var mission = desk.Items.Single(i => i.HasAttachment);          // the attachment goes to a temp file to open
        mission.SelectCommand.Execute(null);
        await desk.OpenAttachmentCommand.ExecuteAsync(null);
        var bytes = stand.Store.StaffRequests.Single(q => q.R.Id == mission.R.Id).Attachment;
        // The file's name carries the request id in compact N format, under a MelroLix-Docs folder
        // in the temp directory, and its bytes must equal the stored attachment.
        Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "MelroLix-Docs", $"melrolix-request-{mission.R.Id:N}.png")));

        desk.SetTabCommand.Execute("balances");
        // The balances tab loads separately, so the test waits until it has rows. There is one row
        // per employee of the company, and the first row holds the smallest remaining balance.
        await Stand.Until(() => !desk.IsBusy && desk.Balances.Count > 0);
        Assert.Equal(stand.Store.Employees.Count(e => e.CompanyId == SeedIds.Company1), desk.Balances.Count);
        Assert.Equal(desk.Balances.Min(b => b.Remaining), desk.Balances[0].Remaining);

        desk.OpenLeaveCommand.Execute(null);                           // the balances lead to the leave list
        Assert.IsType<LeaveViewModel>(shell.Page);
    }

    [AvaloniaFact]
    public async Task A_request_moves_from_the_shop_manager_to_finance_and_only_finance_decides_there()
    {
        await using var stand = await Stand.StartAsync();
        var store = stand.Store;
        var seller = store.Users.Single(u => u.Username == "seller");
        seller.Permissions.Add("requests.approve");                     // a shop manager
        // An advance of 12000 over 3 months is added for employee 21 in the seller's shop and
        // dated at the store's current time.
        var adv = store.AddRequest(store.Employees.Single(e => e.Id == Emp(21)), "advance", store.Now, r => { r.Amount = 12000; r.Months = 3; });
        var shell = await stand.SignInAsync("seller", "seller123");
        var desk = await Open<RequestsViewModel>(shell, "req", p => p.Data != null);
        Assert.All(desk.Items, i => Assert.Equal("متجر الجزائر الوسطى", i.R.ShopName));   // his own shop only

        desk.Items.Single(i => i.R.Id == adv.R.Id).SelectCommand.Execute(null);
        // A manager's approval does not finish an advance. It stays Pending, now waits on finance,
        // and the first step is marked done by the approving manager.
        await desk.ApproveCommand.ExecuteAsync(null);
        Assert.Equal(("Pending", "finance"), (adv.R.Status, adv.R.WaitingFor));
        Assert.Equal(("done", "سمير حداد"), (adv.R.Steps[0].State, adv.R.Steps[0].By));
        Assert.Contains("انتقل إلى المالية", desk.Toast);
        // Once it waits on finance, the request drops off the manager's own list.
        Assert.DoesNotContain(desk.Items, i => i.R.Id == adv.R.Id);

        desk.SetStatusCommand.Execute("pending");                     // it shows, but finance decides it
        await Stand.Until(() => !desk.IsBusy && desk.Items.Any(i => i.R.Id == adv.R.Id));
        var item = desk.Items.Single(i => i.R.Id == adv.R.Id);
        // Listed under pending, the request still cannot be decided by the manager. Approving
        // anyway returns an error and leaves WaitingFor unchanged.
        Assert.False(item.CanDecide);
        item.SelectCommand.Execute(null);
        await desk.ApproveCommand.ExecuteAsync(null);
        Assert.Equal("ليس لك البتّ في هذا الطلب في مرحلته الحالية.", desk.Error);
        Assert.Equal("finance", adv.R.WaitingFor);
    }

    [AvaloniaFact]
    public async Task Advances_show_the_months_deductions_and_confirm_a_custody_return()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var page = await Open<AdvancesViewModel>(shell, "advances", p => p.Data != null);
        var adv = Assert.Single(page.Advances);                         // Layla's 20,000 over 4 months, 3 months ago
        // 20000 over 4 months is 5000 a month, and after two deductions that gives 10000 deducted,
        // 10000 remaining and 2 months left.
        Assert.Equal((20000m, 10000m, 10000m, 2), (adv.A.Amount, adv.A.Deducted, adv.A.Remaining, adv.A.MonthsLeft));
        // The deduction month is the store's today in year-month form, and this month's deduction
        // is the 5000 monthly share.
        Assert.Equal(stand.Store.Today.ToString("yyyy-MM"), page.Data!.DeductMonth);
        Assert.Equal(5000m, page.Data.DeductThisMonth);
        Assert.Equal(2, page.Data.CustodyItems);

        var (_, texts) = Show<AdvancesView>(page);
        Assert.Contains(adv.A.FullName, texts);
        Assert.Contains(page.Custody[0].StateText, texts);

        var pending = page.Custody.Single(c => c.CanConfirm);
        Assert.Equal("طلب إرجاع بانتظار التأكيد", pending.StateText);
        await pending.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal("returned", page.Custody.Single(c => c.C.RequestId == pending.C.RequestId).C.State);
        // After the confirmation no returns are pending, and the custody count falls from 2 to 1
        // because the returned item no longer counts.
        Assert.Equal((0, 1), (page.Data!.PendingReturns, page.Data.CustodyItems));

        // Back from advances leads to the requests desk.
        page.BackCommand.Execute(null);
        Assert.IsType<RequestsViewModel>(shell.Page);
    }

    [AvaloniaFact]
    public async Task Leave_lists_by_status_and_type_and_decides_a_row()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var desk = await Open<RequestsViewModel>(shell, "req", p => p.Data != null);
        desk.SetTabCommand.Execute("balances");
        // The leave list is reached from the balances tab, as it is in the UI, and it opens
        // filtered to Pending, so its Pending total equals its row count.
        desk.OpenLeaveCommand.Execute(null);
        var leave = Assert.IsType<LeaveViewModel>(shell.Page);
        await Stand.Until(() => leave.Data != null && !leave.IsBusy);
        Assert.All(leave.Items, r => Assert.Equal("Pending", r.R.Status));
        Assert.Equal(leave.Items.Count, leave.Data!.Pending);

        var (_, texts) = Show<LeaveView>(leave);
        Assert.Contains(leave.Items[0].Meta, texts);

        leave.SetTypeCommand.Execute("leave");
        await Stand.Until(() => !leave.IsBusy && leave.Items.All(r => r.R.Type == "leave"));
        // Filtering to the leave type leaves a single pending row, which the test rejects from the
        // row's own command.
        var row = Assert.Single(leave.Items);
        await row.RejectCommand.ExecuteAsync(null);                    // no note on this screen
        Assert.Equal("Rejected", stand.Store.StaffRequests.Single(q => q.R.Id == row.R.Id).R.Status);
        // The rejected row leaves the Pending list at once.
        Assert.Empty(leave.Items);

        leave.SetFilterCommand.Execute("Rejected");
        await Stand.Until(() => !leave.IsBusy && leave.Items.Any(r => r.R.Id == row.R.Id));
        leave.SetTypeCommand.Execute("leave");                         // a second press clears the type
        await Stand.Until(() => !leave.IsBusy && leave.Items.Any(r => r.R.Type != "leave"));
        // Clearing the type keeps the status filter, so every row shown is still Rejected.
        Assert.All(leave.Items, r => Assert.Equal("Rejected", r.R.Status));
    }

    [AvaloniaFact]
    public async Task Team_performance_computes_the_period_and_opens_an_employee()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var team = await Open<TeamPerformanceViewModel>(shell, "perf", p => p.Data != null);
        // There is one row per employee of the company, and exactly one employee, employee 2,
        // needs attention.
        Assert.Equal(stand.Store.Employees.Count(e => e.CompanyId == SeedIds.Company1), team.Rows.Count);
        var samir = team.Attention.Single();
        Assert.Equal(Emp(2), samir.EmployeeId);                        // many look-ups, few sales
        var youssef = team.Rows.Single(r => r.P.EmployeeId == Emp(4));
        // 197 correct out of 200 is 98.5 %, which the page shows as 98%.
        Assert.Equal("98%", youssef.Accuracy);                          // 200 counted, 3 wrong

        var (_, texts) = Show<TeamPerformanceView>(team);
        Assert.Contains(team.Attendance, texts);
        Assert.Contains(youssef.P.FullName, texts);

        team.SetPeriodCommand.Execute("today");
        // The "today" period reloads with From equal to To. The "month" period starts on the first
        // day, so From ends in -01.
        await Stand.Until(() => !team.IsBusy && team.Data!.From == team.Data.To);
        Assert.Equal(85, team.Rows.Single(r => r.P.EmployeeId == Emp(2)).P.Score);   // late today: the 15 % for punctuality lost
        team.SetPeriodCommand.Execute("month");
        await Stand.Until(() => !team.IsBusy && team.Data!.From.EndsWith("-01"));
        // Opening an employee from the attention list carries the team page's period, here
        // "month", over to the employee page.
        team.OpenAttentionCommand.Execute(samir);
        var emp = Assert.IsType<EmployeePerformanceViewModel>(shell.Page);
        Assert.Equal("month", emp.Period);
        // Back returns to the team page, whose rows open the employee page as well.
        shell.Back();
        team.Rows.Single(r => r.P.EmployeeId == Emp(4)).OpenCommand.Execute(null);
        Assert.IsType<EmployeePerformanceViewModel>(shell.Page);
    }

    [AvaloniaFact]
    public async Task Employee_performance_shows_the_kpis_the_days_activity_and_saves_the_app_settings()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var team = await Open<TeamPerformanceViewModel>(shell, "perf", p => p.Data != null);
        team.Rows.Single(r => r.P.EmployeeId == Emp(2)).OpenCommand.Execute(null);
        var emp = Assert.IsType<EmployeePerformanceViewModel>(shell.Page);
        await Stand.Until(() => emp.Data != null && !emp.IsBusy && emp.Activity.Count > 0);
        // Seven bars are expected for the default period, and the looked-up prices count of
        // employee 2 is flagged as needing follow-up.
        Assert.Equal(7, emp.Bars.Count);
        Assert.Equal("يستحق المتابعة", emp.ViewsStatus);
        Assert.Contains(emp.Activity, a => a.A.Type == "check_in");
        Assert.Equal("08:55", emp.Activity.Single(a => a.A.Type == "check_in").Time);   // 25 minutes late, at the shops' UTC+1

        var (_, texts) = Show<EmployeePerformanceView>(emp);
        Assert.Contains(emp.Data!.FullName, texts);
        Assert.Contains(emp.Activity[0].A.Title, texts);

        // Each filter change reloads, so the test waits until every activity entry belongs to the
        // prices group.
        emp.SetGroupCommand.Execute("prices");
        await Stand.Until(() => !emp.IsBusy && emp.Activity.All(a => a.A.Group == "prices"));
        emp.PrevDayCommand.Execute(null);
        // The day label is checked against yesterday in day/month/year form.
        await Stand.Until(() => !emp.IsBusy && emp.DayText.Contains(DateTime.Today.AddDays(-1).ToString("dd/MM/yyyy")));
        emp.NextDayCommand.Execute(null);
        emp.NextDayCommand.Execute(null);                               // never past today
        Assert.Equal(DateTime.Today, emp.Day);

        // Changing a setting saves it at once, and the resulting toast is what the test waits for.
        emp.CanViewPrices = false;
        await Stand.Until(() => !emp.IsBusy && emp.Toast != null);
        emp.AllowScreenshots = true;
        // The store keeps app settings per employee as a pair of screenshots allowed and prices
        // visible, and here that pair is (true, false) after both changes.
        await Stand.Until(() => !emp.IsBusy && stand.Store.AppSettings.GetValueOrDefault(Emp(2)).AllowScreenshots);
        Assert.Equal((true, false), stand.Store.AppSettings[Emp(2)]);

        emp.BackCommand.Execute(null);                                 // opened again, it reads them back
        team.Rows.Single(r => r.P.EmployeeId == Emp(2)).OpenCommand.Execute(null);
        var again = Assert.IsType<EmployeePerformanceViewModel>(shell.Page);
        await Stand.Until(() => again.Data != null && !again.IsBusy);
        Assert.Equal((true, false), (again.AllowScreenshots, again.CanViewPrices));
        Assert.Null(again.Toast);                                       // reading them saves nothing
    }

    [AvaloniaFact]
    public async Task Price_watch_computes_the_period_and_opens_the_alerted_employee()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var watch = await Open<PriceWatchViewModel>(shell, "watch", p => p.Data != null);
        // The expected total is recomputed from the store and counts only allowed look-ups whose
        // time falls between the period's From and To, using the server's StaffEndpoints.In.
        var views = stand.Store.PriceViews.Where(v => v.Allowed && StaffEndpoints.In(v.At, DateOnly.Parse(watch.Data!.From), DateOnly.Parse(watch.Data.To))).Count();
        Assert.Equal(views, watch.Data.TotalViews);
        Assert.Equal(Emp(2), watch.Alert!.EmployeeId);
        Assert.Equal("watch", watch.Rows[0].R.Status);
        // The heat map has one row per table row, and each row has 14 cells.
        Assert.Equal(watch.Rows.Count, watch.Heat.Count);
        Assert.All(watch.Heat, h => Assert.Equal(14, h.Cells.Count));

        var (_, texts) = Show<PriceWatchView>(watch);
        Assert.Contains(watch.Alert.Title, texts);
        Assert.Contains(watch.Rows[0].R.FullName, texts);
        Assert.Contains(watch.Ratio, texts);

        // Opening the alert leads to the watch page for the alerted employee, and Back returns to
        // price watch.
        watch.OpenAlertCommand.Execute(null);
        Assert.IsType<WatchEmployeeViewModel>(shell.Page);
        shell.Back();
        watch.SetPeriodCommand.Execute("today");
        await Stand.Until(() => !watch.IsBusy && watch.Data!.From == watch.Data.To);
        Assert.False(watch.HasAlert);                                   // a day is too few look-ups to alert
        // Opened from the "today" period, the employee's watch page covers that one day, with From
        // equal to To.
        watch.Rows.Single(r => r.R.EmployeeId == Emp(3)).OpenCommand.Execute(null);
        var one = Assert.IsType<WatchEmployeeViewModel>(shell.Page);
        await Stand.Until(() => one.Data != null && !one.IsBusy);
        Assert.Equal((Emp(3), one.Data!.To), (one.Data.EmployeeId, one.Data.From));
    }

    [AvaloniaFact]
    public async Task Watching_an_employee_opens_a_case_that_queues_clips_marks_keeps_and_closes()
    {
        await using var stand = await Stand.StartAsync();
        var store = stand.Store;
        var shell = await stand.SignInAsync();
        var watch = await Open<PriceWatchViewModel>(shell, "watch", p => p.Data != null);
        watch.OpenAlertCommand.Execute(null);
        var vm = Assert.IsType<WatchEmployeeViewModel>(shell.Page);
        await Stand.Until(() => vm.Data != null && !vm.IsBusy);
        // No case exists before the first fetch.
        Assert.True(vm.NoCase);
        // The look-ups that are allowed and marked Inside are the ones expected to get clips.
        var inside = vm.Data!.Items.Count(v => v.Allowed && v.Inside);

        var (_, texts) = Show<WatchEmployeeView>(vm);
        Assert.Contains(vm.Header, texts);
        Assert.Contains(vm.Selected!.Item, texts);

        vm.BeforeMinutes = 2;
        // Fetching opens a case and queues two clips for each of those look-ups. Each clip starts
        // BeforeMinutes, here 2, before its moment and waits in the Waiting state.
        await vm.FetchCommand.ExecuteAsync(null);
        Assert.True(vm.HasCase);
        Assert.Equal(inside * 2, vm.Data!.Case.ClipsWanted);             // two cameras on in the Alger shop
        var clip = store.Clips.First(c => c.PriceViewId == vm.Selected!.V.Id);
        Assert.Equal((clip.MomentAt.AddMinutes(-2), "Waiting"), (clip.StartAt, clip.Status));

        clip.Status = "Ready"; clip.Data = new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 };   // as the shop's recorder would
        await vm.LoadCommand.ExecuteAsync(null);
        // After the reload the case counts one ready clip, and that clip's tile can be kept and
        // played.
        Assert.Equal(1, vm.Data!.Case.ClipsReady);
        var tile = vm.Selected!.Clips.Single(t => t.IsReady);
        await tile.KeepCommand.ExecuteAsync(null);
        Assert.True(clip.Keep);
        await tile.PlayCommand.ExecuteAsync(null);
        // Playing writes the clip's bytes to a file named by its id in compact N format, with an
        // .mp4 extension, under MelroLix-Clips in the temp directory.
        Assert.Equal(clip.Data, File.ReadAllBytes(Path.Combine(Path.GetTempPath(), "MelroLix-Clips", $"{clip.Id:N}.mp4")));

        var first = vm.Selected!;
        vm.Note = "تحقق مع زبون";
        // Marking a look-up stores the verdict together with the page's note on that look-up.
        await vm.MarkSuspiciousCommand.ExecuteAsync(null);
        Assert.Equal(("suspicious", "تحقق مع زبون"), (store.PriceViews.Single(v => v.Id == first.V.Id).Verdict, store.PriceViews.Single(v => v.Id == first.V.Id).VerdictNote));
        Assert.NotSame(first, vm.Selected);                            // on to the next one
        vm.SetFilterCommand.Execute("unmarked");
        // The unmarked filter no longer lists the look-up that was just marked.
        Assert.DoesNotContain(vm.Views, v => v.V.Id == first.V.Id);

        // Closing a case is a sequence of steps: start the close, choose the outcome, write its
        // note, then confirm.
        vm.StartCloseCommand.Execute(null);
        vm.SetOutcomeCommand.Execute("suspicious");
        vm.OutcomeNote = "إنذار شفهي";
        await vm.CloseCaseCommand.ExecuteAsync(null);
        var wc = store.WatchCases.Single();
        Assert.Equal(("closed", "suspicious", "إنذار شفهي"), (wc.Status, wc.Outcome, wc.OutcomeNote));
        Assert.Equal(new[] { clip.Id }, store.Clips.Where(c => c.Kind == "Watch").Select(c => c.Id));   // only the kept clip stays
        // After the case closes, the page is back to having no case, and Back returns to price
        // watch.
        Assert.True(vm.NoCase);

        vm.BackCommand.Execute(null);
        Assert.IsType<PriceWatchViewModel>(shell.Page);
    }
}
