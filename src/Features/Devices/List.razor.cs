/*
 * Shows the devices of the current region in a MudBlazor data grid that loads its rows page by
 * page from the server. The grid calls ServerReload for each page. ServerReload waits until the
 * base component reports Ready, then asks the devices API for that page, filtered by the search
 * text and sorted by the grid's first sort column. Pressing Enter and region changes after the
 * first load both reload the grid.
 */
using AdminSite.Models;
using AdminSite.Services;
using Common.Contracts.Devices;
using Common.Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using ApiException = Refit.ApiException;

namespace AdminSite.Features.Devices;

[Authorize, Authorize(Policy = "read:devices"), Route("/devices")]
public partial class List : LinenHubComponentBase
{
    private int _rowsPerPage = 10;

    private CancellationTokenSource _cts = new();

    private List<BreadcrumbItem> _breadCrumbs =
    [
        new BreadcrumbItem("Home", "/"),
        new BreadcrumbItem("Devices", null, true)
    ];
    private string? _searchString;

    private MudDataGrid<ListDeviceResponse>? _dataGrid;

    private async Task Search()
    {
        // Cancels the previous source and swaps in a new one, so the field always holds an
        // uncancelled source.
        await _cts.CancelAsync();
        _cts = new CancellationTokenSource();
        if (_dataGrid is not null)
        {
            await _dataGrid.ReloadServerData();
        }
    }

    protected override async Task OnRegionReadyOrChangedAsync(bool firstLoad)
    {
        // A null grid has not rendered yet, so there is nothing to reload.
        if (_dataGrid != null && !firstLoad)
        {
            await _dataGrid.ReloadServerData();
        }
    }

    private async Task KeyDownHandler(KeyboardEventArgs args)
    {
        if (args.Key == "Enter")
        {
            await Search();
        }
    }

    private async Task<GridData<ListDeviceResponse>> ServerReload(GridState<ListDeviceResponse> state)
    {
        try
        {
            // Polls every 100 ms with no timeout.
            while (!Ready)
            {
                await Task.Delay(100);
            }

            // The grid's page index is zero-based and the API's is not, so grid page 0 requests
            // PageNumber 1.
            var result = await LinenHubClient.Devices.List(new ListDeviceRequest()
            {
                RegionId = GetCurrentRegionIdOrDefault(),
                PageSize = state.PageSize,
                PageNumber = state.Page + 1,
                SearchString = _searchString,
                SortBy = state.SortDefinitions.FirstOrDefault()?.SortBy,
                SortDescending = state.SortDefinitions.FirstOrDefault()?.Descending ?? false
            });

            if (result.Data is not null)
            {
                return new GridData<ListDeviceResponse>()
                {
                    TotalItems = result.TotalCount, Items = result.Data
                };
            }
        }
        catch (ApiException)
        {
            // ignored
        }
        // An ApiException or null Data leaves the grid empty with zero items instead of raising an
        // error.
        return new GridData<ListDeviceResponse>()
        {
            TotalItems = 0, Items = new List<ListDeviceResponse>()
        };
    }
}
