using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

// ------------------------------------------------------------------ attendance: one day

/// Who came in on one day, for every shop or the one asked for.
public class StaffDay
{
    public int GraceMinutes { get; set; }
    public int OvertimeAfterMinutes { get; set; }
    public int Present { get; set; }
    public int Late { get; set; }
    public int Absent { get; set; }
    public int OnLeave { get; set; }
    /// Everyone expected that day.
    public int Staff { get; set; }
    public List<StaffDayShop> Shops { get; set; } = new();
    public List<StaffDayRow> Rows { get; set; } = new();
}

public class StaffDayShop
{
    public Guid ShopId { get; set; }
    public string Name { get; set; } = "";
    public int Present { get; set; }
    public int Staff { get; set; }
}

public class StaffDayRow
{
    /// present | late | absent | leave | manual
    public string Status { get; set; } = "";
    public string Initial { get; set; } = "";
    public string Name { get; set; } = "";
    public string JobTitle { get; set; } = "";
    public string ShopName { get; set; } = "";
    /// e.g. "09:00 – 18:00"
    public string ShiftLabel { get; set; } = "";
    /// HH:mm
    public string? CheckIn { get; set; }
    public string? CheckOut { get; set; }
    /// Minutes.
    public int Late { get; set; }
    public int Overtime { get; set; }
    /// Distance from the shop at check-in.
    public int? DistanceMeters { get; set; }
    public int MonthLate { get; set; }
    public int MonthAbsent { get; set; }
    /// Minutes.
    public int MonthOvertime { get; set; }
}

// ------------------------------------------------------------------ leave and requests

public class RequestsPage
{
    public List<EmployeeRequestDto> Items { get; set; } = new();
    public List<LeaveBalanceRow> Balances { get; set; } = new();
    public int Pending { get; set; }
    public int OnLeaveToday { get; set; }
    public int ApprovedThisMonth { get; set; }
}

public class LeaveBalanceRow
{
    public string EmployeeName { get; set; } = "";
    public string? Department { get; set; }
    /// Days taken this year.
    public int UsedThisYear { get; set; }
    /// Days left.
    public decimal Remaining { get; set; }
}
