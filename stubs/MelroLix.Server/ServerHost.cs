// Stand-in of the program's server: builds and starts it, from Program.Main or in-process from tests.
using System.Text.Json.Serialization;
using MelroLix.Contracts;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

namespace MelroLix.Server;

public static class ServerHost
{
    public const string DefaultUrl = "http://127.0.0.1:5080";

    /// <summary>The app with every endpoint mapped, not started. Reads `--urls` (default DefaultUrl) and
    /// `--AccessTokenMinutes` (default 15) from args; a given store replaces the seeded one.</summary>
    public static WebApplication Build(string[] args, Store? store = null)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(ServerHost).Assembly.GetName().Name,
            ContentRootPath = AppContext.BaseDirectory,
        });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls(DefaultUrl);
        builder.Logging.AddFilter("Microsoft", LogLevel.Warning);
        store ??= new Store { AccessTokenLifetime = TimeSpan.FromMinutes(builder.Configuration.GetValue("AccessTokenMinutes", 15.0)) };
        builder.Services.AddSingleton(store);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));

        var app = builder.Build();
        app.Use(async (ctx, next) =>
        {
            try { await next(ctx); }
            catch (Exception e) when (!ctx.Response.HasStarted)
            {
                var (status, code, message) = e switch
                {
                    ApiProblem p => (p.Status, p.Code, p.Message),
                    BadHttpRequestException b => (b.StatusCode, "bad_request", "طلب غير صالح."),
                    _ => (500, "error", "حدث خطأ في الخادم."),
                };
                if (status == 500) app.Logger.LogError(e, "Request failed");
                await Err.Of(status, code, message).ExecuteAsync(ctx);
            }
        });

        // Answers with no body (unknown route, unreadable request) get an ApiError too.
        app.UseStatusCodePages(ctx => Err.Of(ctx.HttpContext.Response.StatusCode,
            ctx.HttpContext.Response.StatusCode == 404 ? "not_found" : "bad_request", "طلب غير صالح.").ExecuteAsync(ctx.HttpContext));

        var api = app.MapGroup("api").RequireSession();
        api.MapAuth();
        api.MapPrint();
        app.MapPrintPages();

        // Each area maps its endpoints in its own file (an extension method on the api group).
        // Shell
        api.MapShell();

        // Customers
        api.MapCustomerList(); api.MapCustomers(); api.MapSetup(); api.MapAfterSale(); api.MapCustomerClips();

        // Sales
        api.MapSales();

        // Finance: deductions
        api.MapDeductions();

        // Finance: vouchers, late, cash, journal
        api.MapFinance().MapFollowUp();

        // Inventory: stock, transfers, counts
        api.MapStock().MapCounts().MapQuickItem();

        // Inventory: purchases and suppliers
        api.MapPurchases().MapSuppliers();

        // Staff
        api.MapStaff().MapWatch();

        // Shops and cameras
        api.MapCameras();

        return app;
    }

    /// <summary>Builds and starts the server on that url ("http://127.0.0.1:0" picks a free port); read the bound
    /// address with app.BaseUrl() and the data with app.Store(). Stop it with await app.DisposeAsync().</summary>
    public static async Task<WebApplication> StartAsync(string url = "http://127.0.0.1:0", Store? store = null)
    {
        var app = Build(new[] { "--urls", url }, store);
        await app.StartAsync();
        return app;
    }

    /// <summary>The address the started server listens on, e.g. "http://127.0.0.1:41234".</summary>
    public static string BaseUrl(this WebApplication app) =>
        app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();

    public static Store Store(this WebApplication app) => app.Services.GetRequiredService<Store>();
}
