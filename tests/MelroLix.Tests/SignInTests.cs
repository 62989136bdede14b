/*
 * Drives sign-in end to end through the Stand helper, with each test starting its own stand and
 * signing in through the login view model. Role differences are read from the shell's navigation
 * groups and the keys of their items. A refusal is read from the login view model's Error, and the
 * window test renders MainWindow headlessly to find the LoginView and the company names it shows.
 */
using Xunit;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Views;

namespace MelroLix.Tests;

public class SignInTests
{
    [AvaloniaFact]
    public async Task Admin_reaches_the_shell_with_every_group_and_a_seller_sees_fewer()
    {
        await using var stand = await Stand.StartAsync();
        var shell = await stand.SignInAsync();
        Assert.Equal("admin", stand.Store.Users.First(u => u.Username == "admin").Username);
        Assert.Equal(8, shell.Groups.Count);
        Assert.Contains(shell.Groups.SelectMany(g => g.Items), i => i.Key == "jrnl");

        // A second, separate stand is started for the seller, so nothing from the admin's session
        // is involved. Comparing group counts across the two stands shows that the seller's
        // narrower permissions remove whole groups, and also single items such as the journal key.
        await using var other = await Stand.StartAsync();
        var seller = await other.SignInAsync("seller", "seller123");
        Assert.True(seller.Groups.Count < shell.Groups.Count);
        Assert.DoesNotContain(seller.Groups.SelectMany(g => g.Items), i => i.Key == "jrnl");
        Assert.Contains(seller.Groups.SelectMany(g => g.Items), i => i.Key == "sale");
    }

    [AvaloniaTheory]
    [InlineData("admin", "nope", "اسم المستخدم أو كلمة المرور غير صحيحة.")] // the server's message
    [InlineData(" ", "", "أدخل اسم المستخدم وكلمة المرور.")]               // the program's own
    public async Task A_refused_sign_in_stays_on_the_sign_in_screen_with_its_message(string user, string password, string message)
    {
        await using var stand = await Stand.StartAsync();
        var login = stand.Login;
        login.Username = user;
        login.Password = password;
        await login.LoginCommand.ExecuteAsync(null);
        // Assert.Same proves that the refused attempt left the very same login view model as the
        // main content, rather than navigating or building a new page.
        Assert.Same(login, stand.Main.Content);
        Assert.Equal(message, login.Error);
    }

    [AvaloniaFact]
    public async Task The_main_window_opens_on_sign_in_with_the_stand_ins_companies()
    {
        await using var stand = await Stand.StartAsync();
        var window = new MainWindow { DataContext = stand.Main };
        window.Show();
        // The companies arrive asynchronously after the window opens, so the test polls until both
        // are in the login view model before it reads the view.
        await Stand.Until(() => stand.Login.Companies.Count == 2);
        // Running the dispatcher's queued jobs lets bindings and layout catch up, so the
        // TextBlocks carry the company names before the visual tree is searched.
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        var view = window.GetVisualDescendants().OfType<LoginView>().Single();
        Assert.True(stand.Login.Connected);
        var names = view.GetVisualDescendants().OfType<Avalonia.Controls.TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains(stand.Store.Companies[0].Name, names);
        window.Close();
    }
}
