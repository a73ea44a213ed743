/*
 * Loads one device for its detail page from the Id route parameter, then its enabled GoodRead and
 * GoodRtnRead event summaries, then a status record for devices that are not Linen or Laundry
 * types. OnInitializedAsync fills the fields the markup renders, and OnParametersSetAsync, which
 * Blazor runs after that load finishes, adds the device name to the breadcrumb trail. A failed
 * load either sets the not-found flag or shows an error message.
 */
using AdminSite.Components;
using AdminSite.Features.Devices.Components.Detail.Tabs;
using AdminSite.Features.Devices.Components.Detail.Tabs.Settings;
using AdminSite.Models;
using Common.Contracts.Devices;
using Common.Contracts.Events;
using Common.Core.Models;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using MudBlazor;
using System.Linq.Expressions;
using System.Security.Claims;

namespace AdminSite.Features.Devices;

[Microsoft.AspNetCore.Authorization.Authorize]
[Microsoft.AspNetCore.Authorization.Authorize(Policy = "read:devices")]
public partial class Detail : LinenHubComponentBase
{
    private GetDeviceResponse? _device;
    private BalenaCloudSDK.Model.Device? _deviceStatus;
    private bool _doesNotExist;
    private List<ListEventSummaryResponse> _events;
    [Parameter] public string? Id { get; set; }

    [CascadingParameter]
    public required MudTheme CurrentTheme { get; set; }

    private List<BreadcrumbItem> _breadCrumbs = [new BreadcrumbItem("Home", "/"), new BreadcrumbItem("Devices", "devices")];

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // With no Id nothing is loaded, and _doesNotExist stays false.
            if (Id == null) return;

            // int.Parse throws FormatException for a non-numeric Id, which the catch below treats
            // as a missing device.
            _device = await LinenHubClient.Devices.Get(new GetDeviceRequest() { Id = int.Parse(Id) });

            // get events that are for this device
            var request = new ListEventSummaryRequest()
            {
                PortalId = int.Parse(Id), // get events for this device
                Enabled = true,
                EventTypes = [(int)EventType.GoodRead, (int)EventType.GoodRtnRead ]
            };
            var events =  await LinenHubClient.Events.ListSummaries(request);
            // When the response has no data, _events stays null.
            if (events.Data != null)
            {
                _events = events.Data.ToList();
            }

            // not balena device
            if (_device.TypeCode is DeviceType.Linen or DeviceType.Laundry)
                return;

            // Only non-Linen, non-Laundry devices reach this status call.
            _deviceStatus = await LinenHubClient.Devices.GetStatus(new GetDeviceStatusRequest
            {
                Id = int.Parse(Id)
            });
            StateHasChanged();
        }
        catch (Exception e)
        {
            // A non-numeric id or an id the server does not know is shown as "Device does not
            // exist"; any other failure, such as a network or server error, shows its message.
            if (e is FormatException or Refit.ApiException { StatusCode: System.Net.HttpStatusCode.NotFound })
                _doesNotExist = true;
            else
                ShowDefaultError(e.Message);
        }
    }

    protected override Task OnParametersSetAsync()
    {
        // A count of 2 means only Home and Devices are present, so the name is added once, not on
        // every parameter set.
        if (_device == null || _breadCrumbs.Count != 2) return Task.CompletedTask;

        // A null name leaves two items, so a later parameter set tries again.
        if (_device.Name != null)
            _breadCrumbs.Add(new BreadcrumbItem(_device.Name, null, true));

        return Task.CompletedTask;
    }
}
