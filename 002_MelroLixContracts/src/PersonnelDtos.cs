using System;
using System.Collections.Generic;

namespace MelroLix.Contracts
{
    /// <summary>
    /// One employee's performance for the period. Everything in it is what
    /// the system already recorded — no page computes a number on its own,
    /// so the table, the dashboard tile and the employee page all agree.
    /// Policy decisions not handed here — absence policy, salary maths.
    /// </summary>
    public class EmployeePerformance
    {
        public Guid EmployeeId { get; set; }
        public string FullName { get; set; } = "";
        public string Initials { get; set; } = "";
        public string JobTitle { get; set; }
        public string ShopName { get; set; }
        public string Shift { get; set; } = "";

        /// <summary>Present days as a share of working days (0–100).</summary>
        public int AttendanceRate { get; set; }
        public int LateMinutes { get; set; }

        public int TasksDone { get; set; }
        public int TasksTotal { get; set; }
        public int TasksLate { get; set; }

        public int ItemsCounted { get; set; }
        public int CountTasks { get; set; }
        /// <summary>0–100. Null when the employee has never been judged a line — absence of information.</summary>
        public int? CountAccuracy { get; set; }

        /// <summary>Permission / advance / promotion / issue — anything they asked of the desk.</summary>
        public int Requests { get; set; }

        public int PriceViews { get; set; }
        public int Sales { get; set; }
        /// <summary>Price checks per sale.</summary>
        public double ViewsPerSale { get; set; }
        public string PriceStatus { get; set; } = "normal";

        /// <summary>0–100 blend of the sub-scores above. A number for ordering, never the whole of the picture.</summary>
        public int Score { get; set; }
        /// <summary>Short labels: "lots of scanning / few sales", "late twice this week" — readable without decoding codes.</summary>
        public List<string> Flags { get; set; } = new();
        /// <summary>Seven days, oldest first — the strip under the employee's name.</summary>
        public List<DayActivity> Days { get; set; } = new();
    }

    public class DayActivity
    {
        /// <summary>yyyy-MM-dd, ISO 8601.</summary>
        public string Date { get; set; } = "";
        /// <summary>d.m for the cell header.</summary>
        public string Label { get; set; } = "";
        public int Prices { get; set; }
        public int Counts { get; set; }
        public int Requests { get; set; }
    }

    /// <summary>The team page's numbers — same shape, for the whole branch.</summary>
    public class TeamPerformance
    {
        public string From { get; set; } = "";
        public string To { get; set; } = "";
        public int AttendanceRate { get; set; }
        public int TasksOnTimeRate { get; set; }
        public int CountsDone { get; set; }
        public int CountsTotal { get; set; }
        public int CountAccuracy { get; set; }
        public List<EmployeePerformance> Rows { get; set; } = new();
        /// <summary>Attention box — the same rule as the common attention engine (آخر المستجدات).</summary>
        public List<PriceWatchAlert> Attention { get; set; } = new();
    }

    /// <summary>The desk's roll — every request of the branch, worked or due.</summary>
    public class RequestsDesk
    {
        public List<EmployeeRequestDto> Items { get; set; } = new();
        /// <summary>The handful waiting on the manager — the roll shows these first.</summary>
        public int WaitingForMe { get; set; }
        public int Pending { get; set; }
        /// <summary>Tiles of the roll; a type is the stored `type` string, the tile words live in the UI.</summary>
        public Dictionary<string, int> TypeCounts { get; set; } = new();
    }

    /// <summary>The advances page — what money is out, and what to take back.</summary>
    public class AdvancesPage
    {
        /// <summary>Yyyy-MM — the month the schedule below shows.</summary>
        public string DeductMonth { get; set; } = "";
        /// <summary>Total still to be recovered across the open advances.</summary>
        public decimal OpenAdvances { get; set; }
        public decimal DeductThisMonth { get; set; }
        public List<AdvanceRow> Advances { get; set; } = new();
        public List<CustodyRow> Custody { get; set; } = new();
        public int CustodyItems { get; set; }
        public decimal CustodyValue { get; set; }
        public int PendingReturns { get; set; }
    }

    public class AdvanceRow
    {
        public Guid RequestId { get; set; }
        public Guid EmployeeId { get; set; }
        public string FullName { get; set; } = "";
        public string ShopName { get; set; }
        /// <summary>dd/MM/yyyy — when the manager gave it.</summary>
        public string ApprovedOn { get; set; } = "";
        public decimal Amount { get; set; }
        public decimal Deducted { get; set; }
        /// <summary>
        /// For example, 30,000 given with 10,000 deducted leaves 20,000. At 5,000 a month that is 4
        /// months left.
        /// </summary>
        public decimal Remaining { get; set; }
        public decimal Monthly { get; set; }
        public int MonthsLeft { get; set; }
    }

    public class CustodyRow
    {
        public Guid RequestId { get; set; }
        public Guid EmployeeId { get; set; }
        public string FullName { get; set; } = "";
        public string ShopName { get; set; }
        public string Items { get; set; } = "";
        /// <summary>
        /// Null when no value was recorded, which is not the same as zero.
        /// </summary>
        public decimal? Value { get; set; }
        /// <summary>dd/MM/yyyy.</summary>
        public string ReceivedOn { get; set; } = "";
        /// <summary>given / return-requested / returned.</summary>
        public string State { get; set; } = "";
        /// <summary>
        /// Only set once a return has been asked for. ReturnedAt stays null until the item is back.
        /// </summary>
        public DateTimeOffset? ReturnRequestedAt { get; set; }
        public DateTimeOffset? ReturnedAt { get; set; }
    }
}
