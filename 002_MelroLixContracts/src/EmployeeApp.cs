using System;
using System.Collections.Generic;

namespace MelroLix.Contracts;

/// <summary>
/// Where an employee works and the rules for marking attendance there. Kind defaults to "shop", and
/// both automatic and manual check-in start enabled.
/// </summary>
public class WorkplaceDto
{
    public Guid Id { get; set; }
    public string Kind { get; set; } = "shop";
    public string Name { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    /// <summary>
    /// Whole meters, the same unit as AttendanceCheckResult.RadiusMeters.
    /// </summary>
    public int RadiusMeters { get; set; }
    public string? WifiSsid { get; set; }
    public bool AutoCheckIn { get; set; } = true;
    public bool AllowManualCheckIn { get; set; } = true;
    /// <summary>
    /// In minutes, defaulting to 10.
    /// </summary>
    public int ExitQuestionMinutes { get; set; } = 10;
}

/// Everything the employee home needs in one call, so the app is a single
/// screen after login instead of a spinner per section.
public class EmployeeHome
{
    public EmployeeDto Employee { get; set; } = new();
    public DeviceStatusDto Device { get; set; } = new();
    public ShopDto? Shop { get; set; }
    public string? TodayCheckIn { get; set; }
    public string? TodayCheckOut { get; set; }
    public List<AttendanceDay> Week { get; set; } = new();
    /// in | out
    public string Presence { get; set; } = "out";
    public int UnreadNotifications { get; set; }
    public string? PresenceSince { get; set; }
    /// <summary>
    /// Null when no exit deadline is set.
    /// </summary>
    public DateTimeOffset? ExitDeadline { get; set; }
    public string? MissionReason { get; set; }
    public string ServerTime { get; set; } = "";
    public bool CanViewPrices { get; set; }
    /// The manager's screenshot flag, so capture can start from the first call
    /// instead of waiting for the heartbeat.
    public bool AllowScreenshots { get; set; }
    /// Tasks not yet done, and work others have addressed to them.
    public int OpenTasks { get; set; }
    public int PendingAssignments { get; set; }
    public WorkplaceDto? Workplace { get; set; }
}

public class RegisterDeviceRequest
{
    public string DeviceId { get; set; } = "";
    public string Platform { get; set; } = "";
    public string? Model { get; set; }
}

public class DeviceStatusDto
{
    public string DeviceId { get; set; } = "";
    public string Status { get; set; } = "";
}

/// A request raised from the employee app. The fields someone will later print
/// go in as ordinary columns, exactly as the administration's form sends them.
public class CreateEmployeeRequest
{
    /// <summary>
    /// Only Type is non-nullable. Every other field is optional, so one shape covers every request
    /// type.
    /// </summary>
    public string Type { get; set; } = "";
    public string? Reason { get; set; }
    public string? Date { get; set; }
    public string? Time { get; set; }
    public string? EndDate { get; set; }
    public int? Minutes { get; set; }
    public string? Note { get; set; }
    public string? DeviceId { get; set; }
    public string? Kind { get; set; }
    public string? Title { get; set; }
    public decimal? Amount { get; set; }
    public int? Months { get; set; }
    public string? Place { get; set; }
    public string? TimeTo { get; set; }
    public string? VisitorName { get; set; }
    public string? VisitorPhone { get; set; }
    public string? VisitorOrg { get; set; }
    /// <summary>
    /// Nullable here, while EmployeeRequestDto.CustodyItems starts as an empty list.
    /// </summary>
    public List<string>? CustodyItems { get; set; }
    public Guid? AttachmentFileId { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
}

/// A task given to one employee.
public class CreateAssignmentRequest
{
    public Guid EmployeeId { get; set; }
    public string Title { get; set; } = "";
    public string? Note { get; set; }
    /// <summary>
    /// Optional, so a task can be given with no due time.
    /// </summary>
    public DateTimeOffset? DueAt { get; set; }
}

/// One attendance action from the employee app. The server decides whether
/// the GPS fix allows it - the app only collects the reading.
public class AttendanceCheckRequest
{
    /// in | out
    public string Type { get; set; } = "in";
    public string DeviceId { get; set; } = "";
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double AccuracyMeters { get; set; }
    public bool IsMock { get; set; }
    /// Pressed by the app itself when the work area changes, rather than by the
    /// person at a door. A rejected automatic mark is logged; a rejected manual
    /// one is answered back immediately.
    public bool Auto { get; set; }
    /// The Wi-Fi named at the area the employee left. It swings across the
    /// boundary before GPS does, so leaving is only marked once both agree.
    public string? WifiSsid { get; set; }
}

/// A request sent from the employee app, with where it stands.
public class EmployeeRequestDto
{
    public Guid Id { get; set; }
    /// permission | leave | branch | late | mission | mission_visitor | custody
    /// | stock_transfer | assignment
    public string Type { get; set; } = "";
    public string TypeLabel { get; set; } = "";
    public string? Reason { get; set; }
    public string? Date { get; set; }
    public string? Time { get; set; }
    public string? EndDate { get; set; }
    /// <summary>
    /// Days and MonthlyDeduction appear only on this read shape and have no counterpart in
    /// CreateEmployeeRequest.
    /// </summary>
    public int? Days { get; set; }
    public int? Minutes { get; set; }
    public string? Note { get; set; }
    /// pending | approved | rejected
    public string Status { get; set; } = "";
    public string? ShopName { get; set; }
    public DateTimeOffset CreatedAt { get; set; }

    /// Who the row is about, for the manager's queue. Name and job are derived
    /// on the server; the device never names itself.
    public Guid EmployeeId { get; set; }
    public string EmployeeName { get; set; } = "";
    public string? JobTitle { get; set; }
    public string? DecidedBy { get; set; }
    /// Who answers, in plain words, so the screen derives nothing.
    public string WaitingFor { get; set; } = "none";
    /// <summary>
    /// Starts empty, so a request with no route still enumerates.
    /// </summary>
    public List<ApprovalStep> Steps { get; set; } = new();

    /// Mission and custody fields.
    public string? Kind { get; set; }
    public string? Title { get; set; }
    public decimal? Amount { get; set; }
    public int? Months { get; set; }
    public decimal? MonthlyDeduction { get; set; }
    public string? Place { get; set; }
    public string? TimeTo { get; set; }
    public string? VisitorName { get; set; }
    public string? VisitorPhone { get; set; }
    public string? VisitorOrg { get; set; }
    public DateTimeOffset? VisitorOutAt { get; set; }
    /// <summary>
    /// Never null on a fresh instance, unlike the nullable list in CreateEmployeeRequest, so it can
    /// be enumerated directly.
    /// </summary>
    public List<string> CustodyItems { get; set; } = new();
    public DateTimeOffset? ReturnRequestedAt { get; set; }
    public DateTimeOffset? ReturnedAt { get; set; }

    /// An assignment is a notice to the employee, not something to approve.
    /// It is created by whoever runs the office and answered by the person it
    /// is addressed to, so it carries both ends and a third state for
    /// "given and not yet moved": pending → accepted → done.
    public string? AssignedBy { get; set; }
    public DateTimeOffset? AcceptedAt { get; set; }
    public DateTimeOffset? DoneAt { get; set; }
    public DateTimeOffset? DueAt { get; set; }
    public string? RejectReason { get; set; }
    public string? Evidence { get; set; }
    public Guid? AttachmentFileId { get; set; }
}

/// One step ahead on the route a request has to take.
public class ApprovalStep
{
    public string Label { get; set; } = "";
    /// done | current | waiting
    public string State { get; set; } = "";
    public string? By { get; set; }
    public DateTimeOffset? At { get; set; }
}

/// A capture of what is on screen right now.
public class ScreenEventRequest
{
    /// screenshot | recording
    public string Kind { get; set; } = "screenshot";
    /// <summary>
    /// The screen name and position are all optional.
    /// </summary>
    public string? Screen { get; set; }
    public double? Latitude { get; set; }
    public double? Longitude { get; set; }
}

/// <summary>
/// Inherits GeoPoint, so every lookup carries position, accuracy, the mock flag, the device id and
/// the Wi-Fi name along with the query.
/// </summary>
public class PriceLookupRequest : GeoPoint
{
    public string Query { get; set; } = "";
    /// code | name
    public string By { get; set; } = "code";
}

/// <summary>
/// A shared location reading. AccuracyMeters is a double and WifiSsid is nullable.
/// </summary>
public class GeoPoint
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double AccuracyMeters { get; set; }
    public bool IsMock { get; set; }
    public string DeviceId { get; set; } = "";
    public string? WifiSsid { get; set; }
}

public class LeftAreaRequest : GeoPoint
{
    /// <summary>
    /// Optional. Left null, no time of leaving is sent.
    /// </summary>
    public DateTimeOffset? LeftAt { get; set; }
}

public class ExitAnswerRequest
{
    /// leave | mission | reenter
    public string Choice { get; set; } = "";
    /// For leaving work: why, and how long.
    public string? Reason { get; set; }
    public string? Note { get; set; }
    public int? ExpectedMinutes { get; set; }
}

public class PresenceDto
{
    /// <summary>
    /// Starts "out", the same default as EmployeeHome.Presence.
    /// </summary>
    public string State { get; set; } = "out";
    public DateTimeOffset Since { get; set; }
    public DateTimeOffset? LeftAt { get; set; }
    public DateTimeOffset? ExitDeadline { get; set; }
    public string? MissionReason { get; set; }
    public string? Message { get; set; }
}

public class ItemHit
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Category { get; set; }
}

public class PriceLookupResult
{
    /// <summary>
    /// False on a fresh result, so a lookup reads as refused until this is set.
    /// </summary>
    public bool Allowed { get; set; }
    /// shop_coverage | not_at_shop | blocked | no_match
    public string? Reason { get; set; }
    public string? Message { get; set; }
    public int? DistanceMeters { get; set; }
    /// A part number that names more than one line comes back as the lines,
    /// rather than one of them chosen by whoever typed. The employee picks;
    /// then Item is set.
    public List<ItemHit> Matches { get; set; } = new();
    public PriceCard? Item { get; set; }
    public string Watermark { get; set; } = "";
}

public class PriceCard
{
    public Guid Id { get; set; }
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public string? Brand { get; set; }
    public string? Category { get; set; }
    /// <summary>
    /// A single cash amount. The installment options come separately in Plans.
    /// </summary>
    public decimal CashPrice { get; set; }
    public int InShop { get; set; }
    public List<PricePlan> Plans { get; set; } = new();
}

public class PricePlan
{
    public int Months { get; set; }
    /// <summary>
    /// Total and Monthly are both carried, so the screen need not derive one from the other.
    /// </summary>
    public decimal Total { get; set; }
    public decimal Monthly { get; set; }
}

/// The token APNs gave the app, handed over once so the gateway can wake it.
/// Re-registering the same token refreshes it rather than adding another row.
public class RegisterPushRequest
{
    public string DeviceId { get; set; } = "";
    public string Platform { get; set; } = "";
    public string Token { get; set; } = "";
    /// <summary>
    /// Marks a token issued by the APNs development environment rather than production.
    /// </summary>
    public bool Sandbox { get; set; }
    public string? AppVersion { get; set; }
}
