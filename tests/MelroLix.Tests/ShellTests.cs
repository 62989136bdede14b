/*
 * Tests the signed-in desktop shell against a Stand server: menu navigation and the back stack,
 * the unsaved-work prompt, keyboard quick search, company switching, sign-out, token refresh,
 * printing, the review badge, the updater, the dashboard, shop settings and the mobile apps page.
 * Each test starts its own stand and signs in, usually as the default user. Where the UI matters
 * it shows the shell in a headless window. Show returns a function that flushes the dispatcher
 * before each read, so every call to texts() reflects the state at that moment.
 */
using System.Net.Http;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Contracts;
using MelroLix.Desktop.Services;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Views;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

public class ShellTests
{
    /// <summary>Shows the content in a window (its view found through the ViewLocator) and lists the texts it shows.</summary>
    private static (Window Window, Func<List<string>> Texts) Show(object content)
    {
        // The main window shows its view model's content; any other content gets a plain window.
        var w = content is MainWindowViewModel main ? new MainWindow { DataContext = main } : new Window { Content = content, Width = 1500, Height = 950 };
        // RunJobs builds and lays out the view before the caller searches it.
        w.Show();
        Dispatcher.UIThread.RunJobs();
        return (w, () =>
        {
            Dispatcher.UIThread.RunJobs();
            // Only effectively visible text blocks count, so hidden panels cannot satisfy an
            // assertion. A block built from inlines has its Run texts joined so its text is read
            // too.
            return w.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible)
                .Select(t => t.Inlines is { Count: > 0 } i ? string.Concat(i.OfType<Avalonia.Controls.Documents.Run>().Select(r => r.Text)) : t.Text ?? "")
                .ToList();
        });
    }

    [AvaloniaFact]
    public async Task Menu_keys_open_their_pages_soon_keys_and_price_show_the_placeholder_and_back_returns()
    {
        await using var stand = await Stand.StartAsync();
        // Adding "watch" to the admin's Soon list before sign-in makes that menu entry show the
        // coming-soon label instead of a count.
        stand.Store.Users.First(u => u.Username == "admin").Soon.Add("watch");
        var shell = await stand.SignInAsync();
        var (w, texts) = Show(shell);

        Assert.IsType<DashboardViewModel>(shell.Page);
        var watch = shell.Groups.SelectMany(g => g.Items).Single(i => i.Key == "watch");
        Assert.Equal("قريباً", watch.Count);
        Assert.Contains("قريباً", texts());

        shell.Navigate("price");
        Assert.Equal("التسعيرة", Assert.IsType<PlaceholderViewModel>(shell.Page).Title);
        Dispatcher.UIThread.RunJobs();
        // The placeholder view is expected to hold exactly two text blocks, the title and the
        // coming-soon label, in that order.
        Assert.Equal(new[] { "التسعيرة", "قريباً" }, w.GetVisualDescendants().OfType<PlaceholderView>().Single()
            .GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));
        shell.Navigate("watch");
        Assert.Equal("مراقبة الأسعار", Assert.IsType<PlaceholderViewModel>(shell.Page).Title);
        shell.Navigate("apps");
        Assert.IsType<MobileAppsViewModel>(shell.Page);
        Assert.True(shell.Groups.SelectMany(g => g.Items).Single(i => i.Key == "apps").IsActive);

        var apps = shell.Page;
        // Opening a customer pushes it over the apps page. Back must restore that same instance
        // and leave nothing further to go back to.
        shell.OpenCustomer(SeedIds.Id(8, 1));
        Assert.IsType<CustomerFileViewModel>(shell.Page);
        Assert.True(shell.CanGoBack);
        shell.BackCommand.Execute(null);
        Assert.Same(apps, shell.Page);
        Assert.False(shell.CanGoBack);
        w.Close();
    }

    /// <summary>A page with unsaved work, as the sale and purchase screens are.</summary>
    private sealed class Draft(bool saves) : ViewModelBase, ILeaveGuard
    {
        public bool AskOnLeave => true;
        public int Kept, Discarded;
        public Task<bool> KeepAsync() { Kept++; return Task.FromResult(saves); }
        public Task DiscardAsync() { Discarded++; return Task.CompletedTask; }
    }

    /// <summary>
    /// The cases are: keep with a successful save leaves; keep with a failed save stays; discard
    /// leaves; stay remains on the draft.
    /// </summary>
    [AvaloniaTheory]
    [InlineData("keep", true, true)]
    [InlineData("keep", false, false)]
    [InlineData("discard", true, true)]
    [InlineData("stay", true, false)]
    public async Task Leaving_unsaved_work_asks_and_the_prompt_keeps_discards_or_stays(string choice, bool saves, bool leaves)
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var draft = new Draft(saves);
        // Pushing the draft makes it the current page, so the next navigation has to pass its
        // guard.
        shell.Push(draft);
        var (w, texts) = Show(shell);

        // Navigation is held back: a prompt appears and the draft stays the page until the prompt
        // is answered.
        shell.Navigate("apps");
        var prompt = shell.LeavePrompt;
        Assert.NotNull(prompt);
        Assert.Same(draft, shell.Page);
        Assert.Contains("تجاهل الطلب وحذفه", w.GetVisualDescendants().OfType<Button>().Where(b => b.IsEffectivelyVisible).Select(b => b.Content as string));

        if (choice == "stay") prompt.StayCommand.Execute(null);
        else await (choice == "keep" ? prompt.KeepCommand : prompt.DiscardCommand).ExecuteAsync(null);

        Assert.Equal(leaves, shell.Page is MobileAppsViewModel);
        Assert.Equal(choice == "keep" ? 1 : 0, draft.Kept);
        Assert.Equal(choice == "discard" ? 1 : 0, draft.Discarded);
        // A keep whose save fails keeps the same prompt open and shows its error in the window.
        if (choice == "keep" && !saves)
        {
            Assert.Same(prompt, shell.LeavePrompt);
            Assert.Contains(prompt.Error!, texts());
        }
        else Assert.Null(shell.LeavePrompt);
        w.Close();
    }

    [AvaloniaFact]
    public async Task Quick_search_lists_five_of_the_matches_moves_opens_the_file_or_the_filtered_list_and_closes()
    {
        await using var stand = await Stand.StartAsync();
        // Six customers are added with accounts 20001 to 20006 and spaced phones 0699 00 00 01 to
        // 06. Their names share a prefix with one seeded customer, which makes the seven matches
        // below.
        for (var n = 1; n <= 6; n++)
            stand.Store.Customers.Add(new Customer { Id = SeedIds.Id(8, 100 + n), CompanyId = SeedIds.Company1, AccountNo = $"2000{n}", FullName = $"سعاد عميلة {n}", Phone = $"0699 00 00 0{n}" });
        var shell = await stand.SignInAsync();
        var (w, texts) = Show(shell);
        var box = w.GetVisualDescendants().OfType<TextBox>().Single(t => t.Name == "Search");

        // A button in the shell takes focus first, so Ctrl+K is pressed from outside the search
        // box.
        w.GetVisualDescendants().OfType<Button>().First(b => b.IsEffectivelyVisible).Focus();   // somewhere in the shell
        w.KeyPressQwerty(PhysicalKey.K, RawInputModifiers.Control);
        Assert.True(box.IsFocused);
        w.KeyTextInput("سع");
        await Stand.Until(() => shell.QuickOpen);
        Assert.Equal(7, shell.QuickTotal);                       // six added and فاطمة الزهراء سعيدي
        // Seven matches exist but only the best five are listed.
        Assert.Equal(5, shell.QuickHits.Count);
        Assert.Contains("أفضل 5 من 7 نتيجة", texts());
        Assert.Contains(shell.QuickHits[0].C.FullName, texts());

        w.KeyPressQwerty(PhysicalKey.ArrowDown, RawInputModifiers.None);
        Assert.True(shell.QuickHits[1].IsSelected);
        w.KeyPressQwerty(PhysicalKey.Escape, RawInputModifiers.None);
        Assert.False(shell.QuickOpen);

        // By phone: the digits match whatever the spacing.
        box.Text = "";
        box.Focus();
        // The typed digits have no spaces, yet all six spaced phones match.
        w.KeyTextInput("06990000");
        await Stand.Until(() => shell.QuickOpen);
        Assert.Equal(6, shell.QuickTotal);
        w.KeyPressQwerty(PhysicalKey.ArrowDown, RawInputModifiers.None);
        // ArrowDown moves the selection and Enter opens the selected customer's file. Opening also
        // clears the search text and closes the list.
        w.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);
        Assert.IsType<CustomerFileViewModel>(shell.Page);
        Assert.Equal("", shell.SearchText);
        Assert.False(shell.QuickOpen);

        box.Focus();
        w.KeyTextInput("20003");                                 // an account number
        await Stand.Until(() => shell.QuickOpen);
        Assert.Equal("سعاد عميلة 3", Assert.Single(shell.QuickHits).C.FullName);
        // Ctrl+Enter opens the customers list filtered by the query instead of a single file.
        w.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.Control);
        Assert.Equal("20003", Assert.IsType<CustomersViewModel>(shell.Page).Query);
        w.Close();
    }

    [AvaloniaFact]
    public async Task Switching_company_takes_new_tokens_and_reloads_the_page_under_the_other_company()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        // Sign-in is expected to leave exactly one server session, which the switch must update in
        // place.
        var session = stand.Store.Sessions.Single();
        var oldToken = session.AccessToken;
        var (w, texts) = Show(shell);

        var before = shell.Page;
        // Setting CurrentCompany is expected to exchange tokens and reload the page, so the test
        // waits for a new dashboard with data, not the old instance.
        shell.CurrentCompany = shell.Companies.Single(c => c.Code == "002");
        await Stand.Until(() => shell.Page is DashboardViewModel { Data: not null } d && d != before);
        var dash = (DashboardViewModel)shell.Page;
        Assert.Equal(SeedIds.Company2, session.CompanyId);
        Assert.NotEqual(oldToken, session.AccessToken);
        Assert.Equal(new[] { "متجر قسنطينة" }, dash.Data!.ShopSales.Select(s => s.ShopName));
        Assert.Contains(dash.Subtitle, texts());
        Assert.EndsWith("ميلروليكس للأجهزة المنزلية", dash.Subtitle);
        // Company 002 has no file awaiting review: the badge of 001's file goes.
        await Stand.Until(() => shell.Groups.SelectMany(g => g.Items).Single(i => i.Key == "review").Count == null);
        w.Close();
    }

    [AvaloniaFact]
    public async Task Sign_out_returns_to_sign_in_and_revokes_the_refresh_token()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var session = stand.Store.Sessions.Single();
        // Showing the main view model makes Show use MainWindow, which follows whichever content
        // the main view model holds.
        var (w, texts) = Show(stand.Main);

        await shell.SignOutCommand.ExecuteAsync(null);
        Assert.IsType<LoginViewModel>(stand.Main.Content);
        Assert.True(session.Revoked);
        // Revocation is checked twice: through the session flag, and by the refresh token no
        // longer finding its session.
        Assert.Null(stand.Store.FindByRefreshToken(session.RefreshToken));
        Assert.Contains("تسجيل الدخول", texts());
        w.Close();
    }

    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task An_expired_access_token_is_refreshed_once_and_a_refused_refresh_returns_to_sign_in(bool refreshExpired)
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        var session = stand.Store.Sessions.Single();
        var refresh = session.RefreshToken;
        var (w, texts) = Show(stand.Main);
        // Expires the access tokens. With true the refresh token is also refused, which is meant
        // to send the user back to sign-in.
        stand.Store.ExpireAccessTokens(refreshExpired);

        shell.Navigate("dash");
        if (!refreshExpired)
        {
            var dash = (DashboardViewModel)shell.Page;
            await Stand.Until(() => dash.Data != null);
            Assert.Same(shell, stand.Main.Content);
            // A successful refresh rotates the refresh token and keeps the shell in place.
            Assert.NotEqual(refresh, session.RefreshToken);
        }
        else
        {
            await Stand.Until(() => stand.Main.Content is LoginViewModel);
            Assert.Equal("انتهت الجلسة. سجّل الدخول من جديد.", ((LoginViewModel)stand.Main.Content!).Error);
            Assert.Contains("انتهت الجلسة. سجّل الدخول من جديد.", texts());
        }
        w.Close();
    }

    [AvaloniaTheory]
    [InlineData("statement", "00000008-0000-0000-0000-000000000002", "فاطمة الزهراء سعيدي")]
    [InlineData("invoice", "00000009-0000-0000-0000-000000000002", "تلفاز 55 بوصة")]
    [InlineData("schedule", "00000009-0000-0000-0000-000000000002", "جدول أقساط الفاتورة")]
    [InlineData("supplier", "00000007-0000-0000-0000-000000000001", "شركة الأطلس للتوزيع")]
    public async Task Printing_asks_a_link_to_a_page_built_from_the_store_and_an_unknown_id_shows_the_servers_error(string kind, string id, string shown)
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();

        // Printing registers a page in the store under a token. The page is then fetched from
        // /print/{token} with a plain HttpClient and must contain the expected text.
        await shell.PrintAsync(kind, Guid.Parse(id));
        Assert.NotEqual("المستند المطلوب للطباعة غير موجود.", shell.Page.Error);
        var token = Assert.Single(stand.Store.PrintedPages).Key;
        using var http = new HttpClient();
        var html = await http.GetStringAsync($"{stand.Url}/print/{token}");
        Assert.Contains(shown, html);

        // A random id matches no document, so the page shows the server's not-found message.
        await shell.PrintAsync(kind, Guid.NewGuid());
        Assert.Equal("المستند المطلوب للطباعة غير موجود.", shell.Page.Error);
    }

    [AvaloniaFact]
    public async Task The_review_entry_shows_the_count_of_customers_awaiting_review()
    {
        await using var stand = await Stand.StartAsync();
        stand.Store.Customers.First(c => c.AccountNo == "10001").Review = "Pending";
        // A customer of the second company is also set to pending, so the badge count of 2 is
        // checked against data that includes another company's customer.
        stand.Store.Customers.First(c => c.CompanyId == SeedIds.Company2).Review = "Pending";   // another company's
        var shell = await stand.SignInAsync();
        var review = shell.Groups.SelectMany(g => g.Items).Single(i => i.Key == "review");
        await Stand.Until(() => review.Count != null);
        Assert.Equal("2", review.Count);
        var (w, texts) = Show(shell);
        Assert.Contains("2", texts());
        w.Close();
    }

    [AvaloniaFact]
    public async Task A_newer_release_is_offered_downloaded_with_progress_and_Later_closes()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        // The seeded store offers release 1.1.0, which shows as the update label in the shell.
        await stand.Main.CheckForUpdatesAsync();
        Assert.Equal("تحديث متاح · 1.1.0", stand.Main.UpdateLabel);
        var (shellWindow, shellTexts) = Show(shell);
        Assert.Contains("تحديث متاح · 1.1.0", shellTexts());
        shellWindow.Close();

        // The update view model is built directly from the offered manifest, outside the shell.
        var vm = new UpdateViewModel(stand.Url, stand.Main.AvailableUpdate!);
        Assert.Equal(new[] { "الإصدار 1.1.0" }, vm.Releases.Select(r => r.Title));
        var window = new UpdateWindow { DataContext = vm };
        window.Show();
        var seen = new List<double>();
        // Records each Progress value as it changes, to check that the download reports in steps.
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.Progress)) seen.Add(vm.Progress); };
        await vm.DownloadCommand.ExecuteAsync(null);
        Assert.Equal(UpdateStage.Downloaded, vm.Stage);
        Assert.Equal(100, seen.Last());
        // More than two reports ending at 100 means progress was reported during the download, not
        // only at its end.
        Assert.True(seen.Count > 2);
        var file = Path.Combine(Path.GetTempPath(), "MelroLix-1.1.0-setup.exe");
        // The installer is written to the temp folder under a versioned name and must match the
        // stored package byte for byte.
        Assert.Equal(stand.Store.Releases.Single(r => r.Version == "1.1.0").Package, File.ReadAllBytes(file));
        Dispatcher.UIThread.RunJobs();
        Assert.Contains("التحديث جاهز للتثبيت", window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text));

        var closed = false;
        window.Closed += (_, _) => closed = true;
        // Later closes the update window.
        vm.LaterCommand.Execute(null);
        Assert.True(closed);
    }

    [AvaloniaFact]
    public async Task A_damaged_download_fails_with_its_message_and_no_manifest_means_no_update()
    {
        await using var stand = await Stand.StartAsync();
        var manifest = await Updater.CheckAsync(stand.Url);
        // Byte 10 of the stored package is changed after the manifest was read, so the downloaded
        // file no longer matches it and the download must fail with the damaged-file message.
        stand.Store.Releases.Single(r => r.Version == manifest!.Version).Package[10] ^= 1;
        var vm = new UpdateViewModel(stand.Url, manifest!);
        await vm.DownloadCommand.ExecuteAsync(null);
        Assert.Equal(UpdateStage.Failed, vm.Stage);
        Assert.Equal("الملف المنزّل تالف. أعد المحاولة.", vm.Error);

        // With no releases there is no manifest: the main view model offers no update and
        // FetchAsync returns null.
        stand.Store.Releases.Clear();
        await stand.Main.CheckForUpdatesAsync();
        Assert.False(stand.Main.HasUpdate);
        Assert.Null(await Updater.FetchAsync(stand.Url));
    }

    /// <summary>
    /// Cancels the token on the first progress report, so the download is stopped right after it
    /// starts.
    /// </summary>
    private sealed class CancelAtFirst(CancellationTokenSource cts) : IProgress<(long Done, long Total)>
    {
        public void Report((long Done, long Total) value) => cts.Cancel();
    }

    [AvaloniaFact]
    public async Task Cancelling_a_download_stops_it_and_leaves_no_file()
    {
        await using var stand = await Stand.StartAsync();
        var manifest = (await Updater.CheckAsync(stand.Url))!;
        var file = Path.Combine(Path.GetTempPath(), $"MelroLix-{manifest.Version}-setup.exe");
        using var cts = new CancellationTokenSource();
        // ThrowsAnyAsync also accepts derived exceptions such as TaskCanceledException. The check
        // that follows requires that no partial file is left behind.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => Updater.DownloadAsync(stand.Url, manifest, new CancelAtFirst(cts), cts.Token));
        Assert.False(File.Exists(file));
    }

    [AvaloniaFact]
    public async Task After_an_update_the_dialog_tells_what_is_new_in_the_running_version()
    {
        await using var stand = await Stand.StartAsync();
        // With justUpdated set the dialog opens finished and lists the notes of the running
        // version.
        var vm = new UpdateViewModel(stand.Url, (await Updater.FetchAsync(stand.Url))!, justUpdated: true);
        Assert.True(vm.IsDone);
        Assert.Equal(new[] { "الإصدار " + Updater.CurrentText }, vm.Releases.Select(r => r.Title));
        Assert.Contains("البحث السريع عن العملاء من أعلى الشاشة.", vm.Releases[0].Notes);
    }

    [AvaloniaTheory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task The_dashboard_shows_figures_from_the_store_and_a_decided_approval_leaves_the_list(bool approve)
    {
        await using var stand = await Stand.StartAsync();
        var store = stand.Store;
        var today = store.Today;
        // A sale in the Oran shop this month, and a payment today.
        store.Invoices.Add(new Invoice
        {
            Id = Guid.NewGuid(), CompanyId = SeedIds.Company1, CustomerId = SeedIds.Id(8, 1), ShopId = SeedIds.ShopOran, No = "T1", Date = today,
            Lines = { new InvoiceLine { ItemName = "x", UnitPrice = 2_500_000 } },
            Installments = { new Installment { Seq = 1, DueDate = today.AddMonths(1), Amount = 2_500_000 } },
        });
        var shell = await stand.SignInAsync();
        var dash = Assert.IsType<DashboardViewModel>(shell.Page);
        await Stand.Until(() => dash.Data != null && !dash.IsBusy);
        var (w, texts) = Show(shell);

        // Overdue is the unpaid remainder (Amount minus Paid) of every first-company instalment
        // due before today.
        var overdue = store.Invoices.Where(i => i.CompanyId == SeedIds.Company1).SelectMany(i => i.Installments)
            .Where(x => x.DueDate < today).Sum(x => x.Amount - x.Paid);
        Assert.Equal(overdue, dash.Data!.Overdue);
        // The expected sales total is the new invoice plus every other first-company invoice dated
        // in the current month and year.
        Assert.Equal(2_500_000 + store.Invoices.Where(i => i.CompanyId == SeedIds.Company1 && i.No != "T1" && i.Date.Month == today.Month && i.Date.Year == today.Year).Sum(i => i.Total), dash.Data.SalesTotal);
        Assert.Equal("متجر وهران", dash.Shops[0].Name);
        Assert.Equal(6, dash.Data.CollectionTrend.Count);
        // The overdue buckets must together add up to the same overdue total.
        Assert.Equal(overdue, dash.Data.OverdueBuckets.Sum(b => b.Amount));
        Assert.Contains(dash.Greeting, texts());
        Assert.Contains("متجر وهران", texts());
        Assert.Equal(store.DeductionBatches.Last().Id, dash.Rec?.Id);   // the latest reconciliation's card
        Assert.Contains(dash.RecTitle, texts());

        // Pending orders and staff requests, from the other areas' data.
        var row = dash.Approvals.First(r => r.Item.Kind == "request");
        Assert.Contains(row.Title, texts());
        var count = dash.Approvals.Count;
        // The first staff request is approved or rejected depending on the case. Either way it
        // must leave the list, and its status in the store must no longer be Pending.
        await (approve ? row.ApproveCommand : row.RejectCommand).ExecuteAsync(null);
        await Stand.Until(() => !dash.IsBusy);
        Assert.DoesNotContain(dash.Approvals, r => r.Item.Id == row.Item.Id);
        Assert.NotEqual(count.ToString(), dash.PendingCount);
        Assert.NotEqual("Pending", store.StaffRequests.Single(q => q.R.Id == row.Item.Id).R.Status);
        w.Close();
    }

    [AvaloniaFact]
    public async Task Shop_settings_save_the_statement_rule_and_it_stays_after_reload()
    {
        await using var stand = await Stand.StartAsync();
        // Shop settings are opened as the manager account rather than the default sign-in.
        var shell = await stand.SignInAsync("manager", "manager123");
        shell.Navigate("shops");
        var page = Assert.IsType<ShopSettingsViewModel>(shell.Page);
        await Stand.Until(() => page.Shops.Count == 2);
        var (w, texts) = Show(shell);
        Assert.Contains("متجر الجزائر الوسطى", texts());
        Assert.Contains("1 من 2 محل مسموح له بالإرسال دون كشف الحساب", texts());

        var alger = page.Shops.Single(r => r.Shop.Id == SeedIds.ShopAlger);
        // Setting the flag saves on its own, with no save command; the toast signals that the save
        // finished.
        alger.AllowWithoutStatement = true;
        await Stand.Until(() => page.Toast != null);
        Assert.True(stand.Store.Shop(SeedIds.ShopAlger)!.AllowOrderWithoutStatement);

        // Reloading from the server shows the flag was stored, and the summary line now counts
        // both shops.
        await page.LoadCommand.ExecuteAsync(null);
        Assert.True(page.Shops.Single(r => r.Shop.Id == SeedIds.ShopAlger).AllowWithoutStatement);
        Assert.Contains("2 من 2 محلات مسموح لها بالإرسال دون كشف الحساب", texts());
        w.Close();
    }

    [AvaloniaFact]
    public async Task The_mobile_apps_page_shows_both_links_and_Copy_puts_one_on_the_clipboard()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        shell.Navigate("apps");
        var apps = Assert.IsType<MobileAppsViewModel>(shell.Page);
        var (w, texts) = Show(shell);
        var links = w.GetVisualDescendants().OfType<SelectableTextBlock>().Select(t => t.Text).ToList();
        Assert.Contains(apps.AndroidUrl, links);
        Assert.Contains(apps.IphoneUrl, links);

        // The copy button for a link is found by its label and by its Tag holding that link's URL.
        var copy = w.GetVisualDescendants().OfType<Button>().First(b => b.Content as string == "نسخ الرابط" && (string?)b.Tag == apps.IphoneUrl);
        copy.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        await Stand.Until(() => texts().Contains("تم نسخ الرابط: " + apps.IphoneUrl));
        // The headless platform's clipboard holds the copied iPhone link.
        Assert.Equal(apps.IphoneUrl, await w.Clipboard!.GetTextAsync());
        w.Close();
    }
}
