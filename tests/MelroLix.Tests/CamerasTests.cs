/*
 * Exercises the shops setup page, the recorder connection check, the camera test page and the
 * recorder agent through the desktop view models in a headless Avalonia window. Each test runs
 * against a Stand whose Store it reads and changes directly, to seed clips and to check what the
 * server saved. TestDvr runs a Python recorder script on a free loopback port so the connection
 * check and the clip pulls have a device to reach. Tests that need one create it before the Stand
 * and dispose both at the end. OpenShopsAsync signs in and waits for the shops page to finish
 * loading, and Show mounts a page in a window so its rendered texts can be searched.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using MelroLix.Desktop.Controls;
using MelroLix.Desktop.ViewModels;
using MelroLix.Desktop.Views;
using MelroLix.Server;
using Xunit;

namespace MelroLix.Tests;

/// <summary>The stand-in DVR (stubs/dvr/dvr.py) on a free loopback port, user admin, password dvr12345.</summary>
public sealed class TestDvr : IDisposable
{
    /// <summary>
    /// The Python process; Dispose kills it together with any child processes it started.
    /// </summary>
    private readonly Process process;
    public int Port { get; }

    public TestDvr()
    {
        // Binding to port 0 makes the system pick a free port, which is read and then released
        // right away so the script can bind it itself.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        Port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        // Walks up the parent folders from the test binaries until one holds stubs/dvr/dvr.py, so
        // the script is found whatever the depth of the build output.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "stubs", "dvr", "dvr.py"))) dir = dir.Parent;
        var psi = new ProcessStartInfo("/usr/bin/python3") { RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each argument on its own, so a script path with spaces needs no
        // quoting; the script is asked for four channels on the chosen port.
        foreach (var a in new[] { Path.Combine(dir.FullName, "stubs", "dvr", "dvr.py"), "--port", Port.ToString(), "--channels", "4" })
            psi.ArgumentList.Add(a);
        process = Process.Start(psi)!;
        // Polls up to 100 times with 100 ms pauses, about ten seconds in all, and returns at the
        // first TCP connection the script accepts; the constructor throws only after every attempt
        // has failed.
        for (var i = 0; i < 100; i++)
        {
            try { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, Port); return; }
            catch (SocketException) { Thread.Sleep(100); }
        }
        throw new InvalidOperationException("the stand-in DVR did not start");
    }

    /// <summary>
    /// Kill(true) ends the whole process tree; exceptions are swallowed so a process that has
    /// already exited does not fail disposal, and the Process object is disposed either way.
    /// </summary>
    public void Dispose() { try { process.Kill(true); process.WaitForExit(); } catch { } process.Dispose(); }
}

public class CamerasTests
{
    /// <summary>
    /// Puts the page in a 1400×900 window, shows it and runs the queued dispatcher jobs so
    /// templates and bindings are applied before the visual tree is searched; First throws when no
    /// control of type T is in the tree.
    /// </summary>
    private static T Show<T>(object page) where T : Control
    {
        var w = new Window { Content = page, Width = 1400, Height = 900 };
        w.Show();
        Dispatcher.UIThread.RunJobs();
        return w.GetVisualDescendants().OfType<T>().First();
    }

    /// <summary>
    /// Waits until a shop is selected and nothing is loading, so no test acts on a half-loaded
    /// page.
    /// </summary>
    private static async Task<(ShellViewModel, ShopsSetupViewModel)> OpenShopsAsync(Stand stand)
    {
        var shell = await stand.SignInAsync();
        shell.Navigate("shops");
        var vm = Assert.IsType<ShopsSetupViewModel>(shell.Page);
        await Stand.Until(() => vm.Selected != null && !vm.IsBusy);
        return (shell, vm);
    }

    [AvaloniaFact]
    public async Task Shops_setup_saves_a_point_found_on_the_map_and_the_cameras_without_sending_the_password_back()
    {
        await using var stand = await Stand.StartAsync();
        // Queues a clip for one camera only, timed 30 minutes ago, then marks it failed directly
        // in the store; the page then lists it as retryable.
        var failed = stand.Store.QueueClips(SeedIds.Company1, SeedIds.ShopAlger, DateTimeOffset.Now.AddMinutes(-30), "Sale", null, null, allCameras: false)[0];
        (failed.Status, failed.Error) = ("Failed", "جهاز التسجيل لا يرد");
        var (_, vm) = await OpenShopsAsync(stand);
        var view = Show<ShopsSetupView>(vm);
        Assert.Equal("متجر الجزائر الوسطى", vm.Title);

        // The clip queue of the storage panel: a failed clip is retried.
        await Stand.Until(() => vm.HasQueue);
        // Filtered by Id because the queue also holds a failed clip from the seed; Single also
        // proves this clip is listed exactly once.
        var queued = vm.Queue.Single(q => q.C.Id == failed.Id);   // beside the seeded customer's failed sale clip
        Assert.True(queued.CanRetry);
        // Retry changes the store's own clip object, so its status reads Waiting without any
        // reload.
        await queued.RetryCommand.ExecuteAsync(null);
        Assert.Equal("Waiting", failed.Status);
        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "مخزن متجر الجزائر");

        // The map picker: the place search asks the stand-in's place list; a click on the map moves the marker.
        vm.PickOnMapCommand.Execute(null);
        // The map is opened first; running the jobs lets the picker's TileMap enter the visual
        // tree before Single looks for it.
        var picker = vm.Picker!;
        Dispatcher.UIThread.RunJobs();
        var map = view.GetVisualDescendants().OfType<TileMap>().Single();
        picker.Query = "الشهداء";
        await picker.SearchCommand.ExecuteAsync(null);
        var hit = Assert.Single(picker.Hits);
        // Picking the one hit copies its coordinates into the picker.
        picker.PickHitCommand.Execute(hit);
        Assert.Equal((36.7856, 3.0623), (picker.Lat, picker.Lng));
        // Moves the marker 100 px right of the map's centre at the same height; longitude grows
        // eastward, so Lng must end above the hit's 3.0623.
        map.MoveMarker(new Avalonia.Point(map.Bounds.Width / 2 + 100, map.Bounds.Height / 2));
        Assert.True(picker.Lng > 3.0623); // east of the centre
        var (lat, lng) = (picker.Lat, picker.Lng);
        // Saving closes the picker at once and stores the point in the background, hence the wait
        // on the stored longitude before the latitude is compared.
        picker.SaveCommand.Execute(null);
        Assert.Null(vm.Picker);
        await Stand.Until(() => stand.Store.SetupOf(SeedIds.ShopAlger).Longitude == lng && !vm.IsBusy);
        Assert.Equal(lat, stand.Store.SetupOf(SeedIds.ShopAlger).Latitude);

        // Cameras and DVR: a new camera, renamed and made main, saved with the stored password kept.
        vm.SetTabCommand.Execute("cams");
        vm.AddCameraCommand.Execute(null);
        // The added camera is the shop's fourth, so it sits at index 3 and, made main, gives main
        // camera channel 4 in the saved setup.
        var cam = vm.Cameras.Last();
        cam.Name = "المخزن";
        cam.MakeMainCommand.Execute(null);
        vm.Port = "9554";
        // The password field is never filled here, yet the saved password stays dvr12345: a blank
        // field keeps the stored one.
        await vm.SaveCamerasCommand.ExecuteAsync(null);
        var saved = stand.Store.SetupOf(SeedIds.ShopAlger);
        Assert.Equal((4, 4, "المخزن", 9554, "dvr12345"), (saved.Cameras.Count, saved.MainCameraChannel, saved.Cameras[3].Name, saved.DvrPort, saved.DvrPassword));
        // After the save the page reloads; HasPassword says a password is stored while the field
        // itself stays empty, because the password is not sent back.
        await Stand.Until(() => !vm.IsBusy && vm.Cameras.Count == 4);
        Assert.True(vm.HasPassword);
        Assert.Equal("", vm.DvrPassword);
    }

    [AvaloniaFact]
    public async Task Testing_the_connection_pings_a_working_recorder_and_shows_the_failing_step_of_a_wrong_password()
    {
        using var dvr = new TestDvr();
        await using var stand = await Stand.StartAsync();
        // Points the saved setup at this TestDvr's port before the page opens, so the page loads
        // that port.
        stand.Store.SetupOf(SeedIds.ShopAlger).DvrPort = dvr.Port;
        var (_, vm) = await OpenShopsAsync(stand);
        vm.SetTabCommand.Execute("cams");
        var view = Show<ShopsSetupView>(vm);

        await vm.TestConnectionCommand.ExecuteAsync(null);
        // The check's Error is passed as the assertion message, so a failure shows why the
        // recorder refused.
        Assert.True(vm.Check!.R.Ok, vm.Check.R.Error);
        Assert.True(File.Exists(vm.Check.R.SnapshotPath));
        Assert.NotNull(vm.Check.R.RecorderClock);
        // A successful check also updates the saved recorder's status on the server.
        Assert.Equal("ok", stand.Store.SetupOf(SeedIds.ShopAlger).DvrStatus);  // the saved recorder pinged
        await Stand.Until(() => vm.DvrStatusText == "متصل");
        // Runs the jobs so the step list is rendered before its titles are searched.
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "الدخول إلى الجهاز");

        // Only the password differs from the working run; Single requires exactly one failed step,
        // and the last step is reported as skip rather than bad.
        vm.DvrPassword = "wrong";
        await vm.TestConnectionCommand.ExecuteAsync(null);
        Assert.False(vm.Check!.R.Ok);
        var bad = vm.Check.R.Steps.Single(s => s.State == "bad");
        Assert.Equal("الدخول إلى الجهاز", bad.Title);
        Assert.Contains("كلمة مرور", bad.Text);
        Assert.Equal("skip", vm.Check.R.Steps.Last().State);
    }

    [AvaloniaFact]
    public async Task Camera_test_pulls_each_clip_on_this_pc_and_shows_the_step_that_failed()
    {
        using var dvr = new TestDvr();
        await using var stand = await Stand.StartAsync();
        var (shell, shops) = await OpenShopsAsync(stand);
        // Test mode replaces the shell's page, so the camera test view model is read from
        // shell.Page.
        shops.OpenTestModeCommand.Execute(null);
        var vm = Assert.IsType<CamTestViewModel>(shell.Page);
        await Stand.Until(() => vm.Place != null && !vm.IsBusy);
        // Here the window holds the whole shell, and Show finds the CamTestView inside it.
        var view = Show<CamTestView>(shell);

        // A typed recorder with a wrong password: the clip fails at the recording step and the server is told.
        vm.UseSavedCommand.Execute("typed");
        (vm.Host, vm.Port, vm.User, vm.Password) = ("127.0.0.1", dvr.Port.ToString(), "admin", "wrong");
        // The "typed" choice switches from the saved recorder to the typed fields, which point at
        // the TestDvr with a wrong password. With this camera also checked, the page counts two
        // clips, and Start gives one result row per clip.
        vm.Cameras[1].IsChecked = true;
        Assert.Equal(2, vm.ClipCount);
        await vm.StartCommand.ExecuteAsync(null);
        Assert.Equal(2, vm.Results.Count);
        var row = vm.Results[0];
        Assert.True(row.IsFailed);
        // The first step passes and the second fails.
        Assert.Equal(("ok", "bad"), (row.Steps[0].State, row.Steps[1].State));
        Assert.Contains("كلمة مرور", row.Message);
        // The failures are also reported on the server's test clips, and each of them must read
        // Failed.
        Assert.All(stand.Store.Clips.Where(c => c.IsTest), c => Assert.Equal("Failed", c.Status));
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(view.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == row.Title);

        // Delete all takes two steps.
        await vm.DeleteAllCommand.ExecuteAsync(null);
        // The first call only asked for confirmation; the second removes the rows and every test
        // clip from the store.
        Assert.True(vm.ConfirmDelete);
        await vm.DeleteAllCommand.ExecuteAsync(null);
        Assert.Empty(vm.Results);
        Assert.DoesNotContain(stand.Store.Clips, c => c.IsTest);

        // A day picked in a time row is kept after leaving the page and coming back; Start sends it.
        var window = TopLevel.GetTopLevel(view)!;
        // The window is taken first because the view leaves the tree when the shell moves on. The
        // second day is the one shown as yesterday; after visiting a customer and coming back, the
        // same view model is shown with its picked day.
        vm.Times[0].Day = vm.Days[1];
        shell.OpenCustomer(SeedIds.Id(8, 1));
        Dispatcher.UIThread.RunJobs();
        shell.Back();
        Dispatcher.UIThread.RunJobs();
        Assert.Contains(window.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == "أمس");
        // The row's start time carries the picked day's date.
        Assert.Equal(vm.Days[1].Date, vm.Times[0].Start.Date);
    }

    [AvaloniaFact]
    public async Task The_recorder_agent_pulls_a_queued_sale_clip_with_ffmpeg_and_reports_a_refused_password()
    {
        using var dvr = new TestDvr();
        await using var stand = await Stand.StartAsync();
        // The clip window is set to 2 s before and 1 s after, which keeps the pulled clip short.
        var shop = stand.Store.SetupOf(SeedIds.ShopAlger);
        (shop.DvrPort, shop.ClipBeforeSeconds, shop.ClipAfterSeconds) = (dvr.Port, 2, 1);
        var company = stand.Store.Shop(SeedIds.ShopAlger)!.CompanyId;
        // One camera only, timed 5 s ago, so Single finds exactly one queued clip.
        var clip = stand.Store.QueueClips(company, SeedIds.ShopAlger, DateTimeOffset.Now.AddSeconds(-5), "Sale", null, null, allCameras: false).Single();

        // Clearing MELROLIX_NO_AGENT only around this seller sign-in lets this shell create its
        // recorder agent; finally sets it back to 1 so later sign-ins again go without one.
        Environment.SetEnvironmentVariable("MELROLIX_NO_AGENT", null);
        Desktop.Services.RecorderAgent agent;
        try { agent = (await stand.SignInAsync("seller", "seller123")).Recorder; }
        finally { Environment.SetEnvironmentVariable("MELROLIX_NO_AGENT", "1"); }
        Assert.Equal(SeedIds.ShopAlger, agent.ShopId);

        // One pass over the queue pulls the clip, uploads it and marks it Ready; bytes 4 to 7 of
        // an mp4 file read ftyp.
        await agent.RunOnceAsync();
        Assert.Equal("Ready", clip.Status);
        Assert.Equal("ftyp", System.Text.Encoding.ASCII.GetString(clip.Data!, 4, 4)); // an mp4
        Assert.Equal(("ok", 1), (shop.DvrStatus, agent.Uploaded));

        // Only the stored password changes, so the recorder refuses the agent's next login; the
        // refusal fails the clip and marks the shop offline, both with the password message.
        shop.DvrPassword = "changed-on-the-device";
        var second = stand.Store.QueueClips(company, SeedIds.ShopAlger, DateTimeOffset.Now.AddSeconds(-5), "Sale", null, null, allCameras: false).Single();
        await agent.RunOnceAsync();
        Assert.Equal("Failed", second.Status);
        Assert.Contains("كلمة مرور", second.Error);
        Assert.Equal("offline", shop.DvrStatus);
        Assert.Contains("كلمة مرور", shop.DvrError);
        agent.Dispose();
    }
}
