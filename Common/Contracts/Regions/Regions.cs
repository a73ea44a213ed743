/*
 * Region list contracts: an empty request and an id-and-name response.
 */
namespace Common.Contracts.Regions;

public class ListRegionRequest
{
}

public class ListRegionResponse
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
