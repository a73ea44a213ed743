/*
 * Event API contracts: a read permission, one event with per-product counts, and a paged, filtered
 * summary list. A single event keys its counts by product Statindex, while a summary row keys its
 * counts by product name.
 */
using Common.Core.Models;

namespace Common.Contracts.Events;

public static class Permissions
{
    public const string ReadEvents = "read:events";
}

public class GetEventRequest
{
    public int Id { get; set; }
}

public class GetEventResponse
{
    public int Id { get; set; }
    public EventType EventType { get; set; }
    public DateTime TimeStamp { get; set; }
    public int CustomerId { get; set; }
    public int RegionId { get; set; }
    /// <summary>
    /// PortalId is nullable, so an event can have no portal.
    /// </summary>
    public int? PortalId { get; set; }
    /// <summary>Product Statindex to count.</summary>
    public Dictionary<int, int> Counts { get; set; } = new();
}

/// <summary>
/// Every filter is nullable. A single CustomerId and a CustomerIds list both exist, and event types
/// arrive as plain int numbers rather than enum values.
/// </summary>
public class ListEventSummaryRequest
{
    public int? CustomerId { get; set; }
    public List<int>? CustomerIds { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public bool? Enabled { get; set; }
    /// <summary><see cref="EventType"/> numbers.</summary>
    public List<int>? EventTypes { get; set; }
    public int? PortalId { get; set; }
    public int? RegionId { get; set; }
    public int PageSize { get; set; }
    public int PageNumber { get; set; }
    public string? SortBy { get; set; }
    public bool SortDescending { get; set; }
}

public class ListEventSummaryResponse
{
    public int Id { get; set; }
    public DateTime TimeStamp { get; set; }
    public EventType EventType { get; set; }
    /// <summary>
    /// The three name fields default to empty strings, unlike the nullable CustomerCode and
    /// DateTimeCaption.
    /// </summary>
    public string DeviceName { get; set; } = string.Empty;
    public string CustomerName { get; set; } = string.Empty;
    public string RegionName { get; set; } = string.Empty;
    public string? CustomerCode { get; set; }
    public string? DateTimeCaption { get; set; }
    /// <summary>Product name to count.</summary>
    public Dictionary<string, int>? EventSummary { get; set; }
}
