/*
 * Loads one event by its route id, along with its customer, region, product list, device and
 * nonzero counts, each time the region becomes ready or changes. CheckParameter runs first: it
 * parses the id, fetches the event and decides whether the other lookups run. Ready is set at the
 * end even when the id is bad or the event is missing.
 */
using AdminSite.Models;

using Common.Contracts.Customers;
using Common.Contracts.Devices;
using Common.Contracts.Events;
using Common.Contracts.Products;
using Common.Contracts.Regions;
using Common.Core.Models;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;

using MudBlazor;

namespace AdminSite.Features.Events;

[Authorize]
[Authorize(Policy = "read:events")]
[Route("/events/{id}")]
public partial class Detail : LinenHubComponentBase
{    
    public GetEventResponse? Event;

    public GetCustomerResponse? Customer;

    public ListRegionResponse? Region;

    public List<ListProductResponse>? Products;

    public GetDeviceResponse? Device;

    public Dictionary<int, int>? Counts;

    public bool Ready;

    [Parameter]
    public string? Id { get; set; }

    /// <summary>
    /// Starts true, so a null Id skips the check and relies on Event still being null.
    /// </summary>
    private bool _eventExists = true;

    [Parameter]
    public bool ShowBreadcrumbAndTitle { get; set; } = true;

    private List<BreadcrumbItem> _breadCrumbs = new()
    {
        new BreadcrumbItem(text: "Home", href: "/"),
        new BreadcrumbItem(text: "Events", href: "/events")
    };

    protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
    {
        if (Id is not null)
        {
            _eventExists = await CheckParameter(Id!);
        }

        if (_eventExists && Event is not null)
        {
            Customer = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Customers.Get(new GetCustomerRequest { Id = Event.CustomerId }));

            Region = await GetRegion(Event.RegionId);
            
            // Only the first 100 products are fetched, so GetProduct returns null for a stat index
            // outside that page.
            Products = (await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Products.List(new ListProductRequest { PageSize = 100 })))?.Data?.ToList();

            if(Event.PortalId is not null)
            {
                Device = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Devices.Get(new GetDeviceRequest { Id = Event.PortalId.Value }));
            }

            if (Event is not null)
            {
                // Zero entries are dropped, so {1:5, 2:0} becomes {1:5}.
                Counts = Event.Counts
                       .Where(x => x.Value != 0)
                       .ToDictionary(x => x.Key, x => x.Value);
            }
        }

        Ready = true;
    }

    private async Task<bool> CheckParameter(string id)
    {
        // A non-numeric id such as "abc" clears Event and returns false without calling the API.
        if (!int.TryParse(id, out var eventId))
        {
            Event = null;
            return false;
        }

        Event = await ExecuteTaskWithApiErrorHandlingAsync(LinenHubClient.Events.Get(new GetEventRequest { Id = eventId }));

        // A null response counts as a missing event.
        return Event != null;
    }

    private ListProductResponse? GetProduct(int statIndex)
    {
        return Products?.FirstOrDefault(x => x.Statindex == statIndex);
    }
}
