// Stand-in of the program's server: health, companies and sign-in (login, refresh, logout, switch company).
using MelroLix.Contracts;

namespace MelroLix.Server;

public static class AuthEndpoints
{
    public static RouteGroupBuilder MapAuth(this RouteGroupBuilder api)
    {
        api.MapGet("health", (Store store) => Results.Ok(new { status = "ok", time = store.Now })).AllowAnonymous();

        api.MapGet("auth/companies", (Store store) =>
        {
            lock (store.Sync)
                return store.Companies.OrderBy(c => c.Code)
                    .Select(c => new CompanyDto { Id = c.Id, Name = c.Name, Code = c.Code }).ToList();
        }).AllowAnonymous();

        api.MapPost("auth/login", (LoginRequest req, Store store) =>
        {
            User? user;
            Company? company;
            lock (store.Sync)
            {
                user = store.Users.FirstOrDefault(u =>
                    string.Equals(u.Username, req.Username.Trim(), StringComparison.OrdinalIgnoreCase) && u.Password == req.Password);
                if (user == null) return Err.Of(401, "bad_credentials", "اسم المستخدم أو كلمة المرور غير صحيحة.");
                var companyId = req.CompanyId ?? user.DefaultCompanyId;
                company = user.CompanyIds.Contains(companyId) ? store.Company(companyId) : null;
            }
            if (company == null) return Err.Forbidden("لا يمكنك الدخول إلى هذه الشركة.");
            return Results.Ok(store.LoginResponse(store.OpenSession(user, company, req.DeviceName)));
        }).AllowAnonymous();

        api.MapPost("auth/refresh", (RefreshRequest req, Store store) =>
        {
            var s = store.FindByRefreshToken(req.RefreshToken);
            if (s == null) return Err.Unauthorized();
            return Results.Ok(store.LoginResponse(store.Rotate(s, s.Company)));
        }).AllowAnonymous();

        api.MapPost("auth/logout", (RefreshRequest req, Store store) =>
        {
            if (store.FindByRefreshToken(req.RefreshToken) is { } s) store.Revoke(s);
            return Results.NoContent();
        }).AllowAnonymous();

        api.MapPost("auth/switch-company", (SwitchCompanyRequest req, Session s, Store store) =>
        {
            Company? company;
            lock (store.Sync)
                company = s.User.CompanyIds.Contains(req.CompanyId) ? store.Company(req.CompanyId) : null;
            if (company == null) return Err.Forbidden("لا يمكنك الدخول إلى هذه الشركة.");
            return Results.Ok(store.LoginResponse(store.Rotate(s, company)));
        });

        return api;
    }
}
