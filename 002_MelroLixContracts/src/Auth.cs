/*
 * Plain data contracts for signing in, refreshing a session, switching company, describing the
 * signed-in user, reporting errors and paging lists; every string and list starts empty and
 * optional ids start null.
 */
using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

public class CompanyDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public string Code { get; set; } = "";
}

public class UserInfo
{
    public string FullName { get; set; } = "";
    /// Role key; "Storekeeper" may not approve counts.
    public string Role { get; set; } = "";
    public Guid CompanyId { get; set; }
    public string CompanyName { get; set; } = "";
    public List<CompanyDto> Companies { get; set; } = new();
    /// <summary>
    /// ShopId, ShopName and EmployeeId are nullable, so a user record need not name a shop or an
    /// employee.
    /// </summary>
    public Guid? ShopId { get; set; }
    public string? ShopName { get; set; }
    public Guid? EmployeeId { get; set; }
    public List<string> Permissions { get; set; } = new();
    public List<string> Soon { get; set; } = new();
}

public class LoginRequest
{
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";
    public Guid? CompanyId { get; set; }
    public string DeviceName { get; set; } = "";
}

public class LoginResponse
{
    public string AccessToken { get; set; } = "";
    public string RefreshToken { get; set; } = "";
    /// <summary>
    /// User starts as an empty UserInfo, so a new response never holds null here.
    /// </summary>
    public UserInfo User { get; set; } = new();
}

public class RefreshRequest
{
    public string RefreshToken { get; set; } = "";
}

public class SwitchCompanyRequest
{
    public Guid CompanyId { get; set; }
}

public class ApiError
{
    public string Code { get; set; } = "";
    public string Message { get; set; } = "";
}

public class PagedResult<T>
{
    public List<T> Items { get; set; } = new();
    /// <summary>
    /// Total is set apart from Items; nothing here ties it to Items.Count.
    /// </summary>
    public int Total { get; set; }
}
