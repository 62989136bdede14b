// Stand-in of the program's server: sign-in sessions and their tokens, the bearer-token check every endpoint goes
// through, and the ApiError answers.
using System.Security.Cryptography;
using MelroLix.Contracts;
using Microsoft.AspNetCore.Authorization;

namespace MelroLix.Server;

/// <summary>One signed-in user in one company. A handler gets it as a parameter (`Session s`) or by `ctx.CurrentSession()`.</summary>
public class Session
{
    public Guid Id { get; set; }
    public User User { get; set; } = new();
    public Company Company { get; set; } = new();
    public string DeviceName { get; set; } = "";
    public string AccessToken { get; set; } = "";
    public DateTimeOffset AccessExpiresAt { get; set; }
    public string RefreshToken { get; set; } = "";
    public DateTimeOffset RefreshExpiresAt { get; set; }
    public bool Revoked { get; set; }

    public Guid CompanyId => Company.Id;
    public Guid? ShopId => User.ShopId;
    public bool Can(string permission) => User.Permissions.Contains(permission);

    public static ValueTask<Session?> BindAsync(HttpContext ctx) => ValueTask.FromResult(ctx.CurrentSession());
}

public partial class Store
{
    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();

    /// <summary>Opens a session for the user in that company, with fresh tokens.</summary>
    public Session OpenSession(User user, Company company, string device)
    {
        lock (Sync)
        {
            var s = new Session { Id = Guid.NewGuid(), User = user, DeviceName = device };
            Sessions.Add(s);
            return Rotate(s, company);
        }
    }

    /// <summary>Gives the session new access and refresh tokens (the old ones stop working), in that company.</summary>
    public Session Rotate(Session s, Company company)
    {
        lock (Sync)
        {
            s.Company = company;
            s.AccessToken = NewToken();
            s.AccessExpiresAt = Now + AccessTokenLifetime;
            s.RefreshToken = NewToken();
            s.RefreshExpiresAt = Now + RefreshTokenLifetime;
            return s;
        }
    }

    public Session? FindByAccessToken(string token)
    {
        lock (Sync)
            return Sessions.FirstOrDefault(s => !s.Revoked && s.AccessToken == token && s.AccessExpiresAt > Now);
    }

    public Session? FindByRefreshToken(string token)
    {
        lock (Sync)
            return Sessions.FirstOrDefault(s => !s.Revoked && s.RefreshToken == token && s.RefreshExpiresAt > Now);
    }

    public void Revoke(Session s)
    {
        lock (Sync) s.Revoked = true;
    }

    /// <summary>For tests: every access token expires now (and every refresh token too when asked), as time would do.</summary>
    public void ExpireAccessTokens(bool refreshTokensToo = false)
    {
        lock (Sync)
            foreach (var s in Sessions)
            {
                s.AccessExpiresAt = Now.AddSeconds(-1);
                if (refreshTokensToo) s.RefreshExpiresAt = Now.AddSeconds(-1);
            }
    }

    public UserInfo UserInfo(Session s)
    {
        lock (Sync)
            return new UserInfo
            {
                FullName = s.User.FullName,
                Role = s.User.Role,
                CompanyId = s.Company.Id,
                CompanyName = s.Company.Name,
                Companies = Companies.Where(c => s.User.CompanyIds.Contains(c.Id))
                    .Select(c => new CompanyDto { Id = c.Id, Name = c.Name, Code = c.Code }).ToList(),
                ShopId = s.User.ShopId,
                ShopName = Shop(s.User.ShopId)?.Name,
                EmployeeId = s.User.EmployeeId,
                Permissions = s.User.Permissions.ToList(),
                Soon = s.User.Soon.ToList(),
            };
    }

    public LoginResponse LoginResponse(Session s) => new()
    {
        AccessToken = s.AccessToken,
        RefreshToken = s.RefreshToken,
        User = UserInfo(s),
    };
}

/// <summary>Thrown anywhere in a handler or the store; answered as ApiError with that status.</summary>
public class ApiProblem(int status, string code, string message) : Exception(message)
{
    public int Status { get; } = status;
    public string Code { get; } = code;
}

public static class Err
{
    public static IResult Of(int status, string code, string message) =>
        Results.Json(new ApiError { Code = code, Message = message }, statusCode: status);

    public static IResult Unauthorized(string message = "انتهت الجلسة. سجّل الدخول من جديد.") => Of(401, "unauthorized", message);
    public static IResult Forbidden(string message = "ليست لديك صلاحية لهذا الإجراء.") => Of(403, "forbidden", message);
    public static IResult NotFound(string message = "العنصر غير موجود.") => Of(404, "not_found", message);
    public static IResult Bad(string code, string message) => Of(400, code, message);
}

public static class SessionExtensions
{
    private const string Key = "MelroLix.Session";

    /// <summary>The session of the request's bearer token, or null when it is missing, unknown, expired or revoked.</summary>
    public static Session? CurrentSession(this HttpContext ctx)
    {
        if (ctx.Items.TryGetValue(Key, out var found)) return (Session?)found;
        var header = ctx.Request.Headers.Authorization.ToString();
        var s = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
            ? ctx.RequestServices.GetRequiredService<Store>().FindByAccessToken(header["Bearer ".Length..].Trim())
            : null;
        ctx.Items[Key] = s;
        return s;
    }

    /// <summary>Every endpoint of the group needs a valid bearer token (401 ApiError otherwise), except those marked
    /// `.AllowAnonymous()`.</summary>
    public static RouteGroupBuilder RequireSession(this RouteGroupBuilder group) =>
        group.AddEndpointFilter(async (ctx, next) =>
        {
            if (ctx.HttpContext.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() != null) return await next(ctx);
            // A `Session` parameter that failed to bind has set 400 already: this answer replaces it.
            if (ctx.HttpContext.CurrentSession() == null) return Err.Unauthorized();
            return await next(ctx);
        });

    /// <summary>The endpoint (or group) answers 403 ApiError unless the session holds that permission.</summary>
    public static TBuilder Need<TBuilder>(this TBuilder builder, string permission) where TBuilder : IEndpointConventionBuilder =>
        builder.AddEndpointFilter(async (ctx, next) =>
            ctx.HttpContext.CurrentSession() is { } s && !s.Can(permission) ? Err.Forbidden() : await next(ctx));
}
