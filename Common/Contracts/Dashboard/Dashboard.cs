/*
 * Holds the dashboard request, a list of region ids sent as repeated query keys, and the response.
 * The response holds the pickup and drop-off event counts along with the status of each portal.
 * Event pairs a customer name with per-product counts.
 */
using Common.Core.Models;

namespace Common.Contracts.Dashboard;

public static class Permissions
{
    public const string ReadDashboard = "read:dashboard";
}

public class GetDashboardRequest
{
    public List<int> RegionIds { get; set; } = new();
}

public class GetDashboardResponse
{
    /// <summary>
    /// Both arrays start empty, so a response missing them still reads as no events instead of
    /// null.
    /// </summary>
    public int[] Last7DaysPickupEvents { get; set; } = [];
    public int[] Last7DaysDropoffEvents { get; set; } = [];
    public List<PortalDetails> PortalStatuses { get; set; } = new();
}

public class PortalDetails
{
    public int PortalId { get; set; }
    public string? PortalName { get; set; }
    /// <summary>
    /// The status is nullable, so a portal can be listed without a known status.
    /// </summary>
    public PortalStatus? Status { get; set; }
}

public class Event
{
    public string CustomerName { get; set; } = string.Empty;
    /// <summary>Product name to count.</summary>
    public Dictionary<string, int> ProductCounts { get; set; } = new();
}
