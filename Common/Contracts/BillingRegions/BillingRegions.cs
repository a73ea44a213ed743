/*
 * Holds the billing region list request, filtered by an optional parent region id, and its id and
 * name rows.
 */
namespace Common.Contracts.BillingRegions;

public class ListBillingRegionRequest
{
    public int? ParentRegionId { get; set; }
}

public class ListBillingRegionResponse
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
