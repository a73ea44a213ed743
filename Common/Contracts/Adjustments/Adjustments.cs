/*
 * Holds the request and response for posting a stock adjustment. ProductStats maps each product
 * Statindex to a quantity, and the response returns the new adjustment's Id.
 */
using Common.Core.Models;

namespace Common.Contracts.Adjustments;

public class CreateAdjustmentRequest
{
    public DateTime TimeStamp { get; set; }
    public int RegionId { get; set; }
    public int CustomerId { get; set; }
    public int UserId { get; set; }
    public EventType TypeCode { get; set; }
    /// <summary>Product Statindex to quantity.</summary>
    public Dictionary<int, int> ProductStats { get; set; } = new();
}

public class CreateAdjustmentResponse
{
    public int Id { get; set; }
}
